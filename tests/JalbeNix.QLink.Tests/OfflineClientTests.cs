/*
 * Checks that the offline client loads a recorded roll in inverted order and shows its reference
 * image turned the right way. Record writes a film and a waste stream into the roll's folder. The
 * test registers fake settings and starts a WPF dispatcher on its own STA thread. It then gives
 * the client a fake image view, whose recorded calls show what it was asked to display. The whole
 * body runs inside Isolated.Run, so all registrations stay on one thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Brilato.Core;
using JalbeNix.QLink.Services;
using JalbeNix.QLink.UI;
using Native;
using PerformanceMonitoring;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Inspection;
using TubeRecorder.DefectFile;
using TubeSystem.Objects;
using TubeSystem.Objects.RollMap;
using Xunit;

namespace JalbeNix.QLink.Tests
{
    public class OfflineClientTests
    {
        /// <summary>
        /// What the recorder leaves in a roll's folder: the film with one reference, and the waste
        /// stream with lane 2 of 3 in waste from repeat 10 to 15 (the web from 12).
        /// </summary>
        private static void Record(string dir)
        {
            var image = new ExclusiveNativeBuffer("image", 8, 4);
            using (var film = new nqDefectFile(dir, "rollmap", 10, 3, 8, 4))
                Assert.True(film.DefectFileCreateReferenceEntry(100, 1, 0.9, image, 100, 1, 8));
            var recorded = new DefectsData { Position = 10 };
            recorded.AddInspectionDefectOnCurrentPosition(InspectionDefectType.InspectionDefect, 2, 0, WasteState.Waste | WasteState.Start, LaneDefectSize.Small, null);
            recorded.Position = 12;
            recorded.AddWebWaste(WasteState.Start);
            recorded.Position = 16;
            recorded.AddInspectionDefectOnCurrentPosition(InspectionDefectType.InspectionDefect, 2, 0, WasteState.Stop, LaneDefectSize.Small, null);
            recorded.AddWebWaste(WasteState.Stop);
            // The stream file sits beside the film under the same base name.
            using (var stream = File.Create(Path.Combine(dir, "rollmap.tbp")))
                recorded.SaveData(stream);
        }

        [WpfFact]
        public void OfflineClient_LoadsTheRecordedRoll_InvertedAndItsImagesTurnedAsAsked()
        {
            Isolated.Run(() =>
            {
                new NullPerformanceMonitoringService();
                Fake.Settings(SettingsType.RollMap, typeof(IRollMapSettings));
                Fake.Settings(SettingsType.RollManagement, typeof(IRollManagementSettings));
                // The rewinder turns its live image, the press that made the roll did not.
                Fake.Settings(SettingsType.WebViewing, typeof(IWebViewingSettings)).Answer("RotateLiveImage", true);
                var roll = Isolated.Ticket(Isolated.NewFolder("offline"), "R1");
                // With 21 repeats counted, the loaded roll's maximum is expected to be 20.
                roll.RepeatCounter = 21;
                Directory.CreateDirectory(roll.AbsoluteDirectory);
                Record(roll.AbsoluteDirectory);

                Window parent = null;
                Dispatcher ui = null;
                var ready = new ManualResetEventSlim();
                // WPF needs an STA thread with a running dispatcher. The window and the dispatcher
                // are created on that thread and handed out through ready before Dispatcher.Run
                // blocks. The thread runs in the background, so it cannot keep the process alive.
                var uiThread = new Thread(() => { parent = new Window(); ui = Dispatcher.CurrentDispatcher; ready.Set(); Dispatcher.Run(); }) { IsBackground = true };
                uiThread.SetApartmentState(ApartmentState.STA);
                uiThread.Start();
                ready.Wait();
                tsMemory.Instance = new tsMemory();
                // The same type is passed twice, so Fake.Of adds no extra interface.
                var view = Fake.Of(typeof(IDefectImageViewController), typeof(IDefectImageViewController));
                var data = new RewinderDefectsData(new DefectPresentersRegistrar());
                // Mask 0b111 selects all three lanes.
                var inverted = new RollPreparation(roll, 0b111UL, inverted: true, singleLaneMode: false);

                using (var client = new RollProtocollOfflineClient((IDefectImageViewController)view.Proxy, ui, "QLinkRewinder", parent))
                {
                    // Worked example for the check below: inverted repeat 7 is recorded repeat 13,
                    // which lies inside lane 2's waste, and lane 2 is now lane 0, so the mask is
                    // 1. Inverted repeat 13 is recorded repeat 7, before any waste, so the mask is
                    // 0.
                    Assert.True(client.TryLoadRoll(inverted, data, inverted, out _, interactive: false));
                    // Lane 2 became lane 0, and repeat r became 20 - r.
                    Assert.Equal((20.0, 1u, 0u), (data.Maximum, data.GetWasteMask(7), data.GetWasteMask(13)));

                    client.ShowReferenceImage();
                    // Locks Calls because Intercept adds to it from the client's thread. When no
                    // call matches, FirstOrDefault returns a default tuple whose Args is null.
                    Func<object[]> shown = () => { lock (view.Calls) return view.Calls.FirstOrDefault(c => c.Name == "ShowDefectImage").Args; };
                    // The call does not come at once, so the test polls for it.
                    Assert.True(Isolated.WaitFor(() => shown() != null));
                    // Turned for the rewinder's live image, and turned back for the inverted roll.
                    Assert.False((bool)shown()[2]);
                }
                // Ends the dispatcher loop so the UI thread finishes.
                ui.InvokeShutdown();
            });
        }
    }
}
