/*
 * Builds the defect queue window on proxies for the user IO, camera info, placement and hardware
 * settings, with each body run through Fake.Run, and checks the listed distances, the preselected
 * entry and the visibility. Further tests cover Defect.SetRewound, the net change events of a
 * Repeat transaction, and the offsets the internal TranslationOffsets computes for two rewind
 * handlings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Brilato.Licensing;
using JalbeNix.DefectQueue.Graphical;
using JalbeNix.DefectQueue.Settings;
using JalbeNix.ServiceRegistry;
using JalbeNix.Signaling.Interface;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using Xunit;

namespace JalbeNix.DefectQueue.Tests
{
    public class DefectQueueTests
    {
        private static Fake Settings<T>(SettingsType type) => Fake.Settings(type, typeof(T));

        /// <summary>
        /// Registers all four proxies before Services.Initialize and only then builds the window.
        /// Metric chooses metres or feet and inches, while the stop line, the camera-to-target
        /// lines and the resolution set the distances.
        /// </summary>
        private static DefectQueueWindow ListWindow(List<IDefect> queue, bool metric, long stopLine, long cameraToTargetLines, double resolutionMM)
        {
            Settings<IUserIOSettings>(SettingsType.UserIO).Answer("Metric", metric);
            Fake.Service(ServiceType.CameraInfo, typeof(ICameraInfoService)).Answer("LastCameraStripe", new CameraStripeInfo { StopCameraLine = stopLine });
            Settings<IPlacementSettings>(SettingsType.Placement).Answer("CameraToTarget_lines", cameraToTargetLines);
            Settings<IHardwareSettings>(SettingsType.Hardware).Answer("StripeCameraResolutionMM", resolutionMM);
            ServiceExtensions.Services.Initialize();
            return new DefectQueueWindow(queue);
        }

        /// <summary>
        /// Searches child controls recursively; Single throws when the name matches no control or
        /// more than one.
        /// </summary>
        private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        [Fact]
        public void ListQueue_ListsBufferedDefectsAndSelectsClosest()
        {
            Fake.Run(() =>
            {
                var near = new Defect(1, 1000, 0, InspectionDefectType.InspectionDefect);
                var far = new Defect(2, 500, 0, InspectionDefectType.InspectionDefect);
                // A defect no longer in the ring buffer is left out of the list but is still
                // counted on the button.
                var gone = new Defect(3, 100, 0, InspectionDefectType.InspectionDefect) { InRingbuffer = false };
                var window = ListWindow(new List<IDefect> { far, gone, near }, true, 1200, 300, 0.5);
                var selected = new List<(IDefect, DefectSelectionAction)>();
                window.EvtPositionSelected += (d, a) => selected.Add((d, a));

                window.ShowQueue();

                var list = Find<TubeControls.nqCustomListBox>(window, "listBox_DefectQueue");
                // (1000 - 1200 + 300) lines * 0.5 mm = +0.05 m; (500 - 1200 + 300) * 0.5 mm = -0.20 m.
                Assert.Equal(new[] { "-0.20 m", "+0.05 m" }, list.Items.Cast<object>().Select(i => i.ToString()));
                // Index 1 is the +0.05 m entry, which has the smaller absolute distance of the
                // two.
                Assert.Equal(1, list.SelectedIndex);
                // Showing the queue selects that entry and raises EvtPositionSelected with
                // ForceAndVisualize.
                Assert.Equal((near, DefectSelectionAction.ForceAndVisualize), selected.Last());
                Assert.Equal("3", Find<Button>(window, "button_NumberOfDefects").Text);
                Assert.True(window.Visible);
                window.Dispose();
            });
        }

        [Fact]
        public void ListQueue_ImperialShowsTruncatedFeetAndInches()
        {
            Fake.Run(() =>
            {
                // (2000 - 3000) lines * 1 mm = -1 m = 3.28 ft: 3 ft and 3.37 in.
                var window = ListWindow(new List<IDefect> { new Defect(1, 2000, 0, InspectionDefectType.InspectionDefect) }, false, 3000, 0, 1);
                window.ShowQueue();
                // The sign comes before the feet, and the 3.37 inches are cut to 3 rather than
                // rounded.
                Assert.Equal("-3'3\"", Find<TubeControls.nqCustomListBox>(window, "listBox_DefectQueue").Items[0].ToString());
                window.Dispose();
            });
        }

        [Fact]
        public void ListQueue_EmptyQueueStaysHidden()
        {
            Fake.Run(() =>
            {
                var window = ListWindow(new List<IDefect>(), true, 0, 0, 1);
                // With nothing to list, ShowQueue leaves the window hidden.
                window.ShowQueue();
                Assert.False(window.Visible);
                window.Dispose();
            });
        }

        [Fact]
        public void Defect_SetRewoundOnlyPastCameraLineAndSticks()
        {
            var defect = new Defect(1, 10, 500, InspectionDefectType.InspectionDefect);
            // The third constructor argument, 500, is the line that must be passed. Exactly 500
            // does not count, 499 is below it and 600 is past it.
            defect.SetRewound(500);
            Assert.False(defect.Rewound);
            defect.SetRewound(499);
            defect.SetRewound(600);
            Assert.True(defect.Rewound);
        }

        [Fact]
        public void Repeat_TransactionRaisesOnlyNetChanges()
        {
            var repeat = new Repeat(7, 0);
            var raised = new List<string>();
            repeat.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            // While the transaction is open, no PropertyChanged is raised. Rewound is set and then
            // reset, so it nets out and is missing from the committed events. Those come as
            // IsDefect, Skipped and Y, with Y ending at 10.
            repeat.BeginTransaction();
            repeat.IsDefect = true;
            repeat.Rewound = true;
            repeat.Rewound = false;
            repeat.Skip(true, 40);
            Assert.Empty(raised);
            repeat.CommitTransaction();

            Assert.Equal(new[] { "IsDefect", "Skipped", "Y" }, raised);
            Assert.Equal(10, repeat.Y);
        }

        /// <summary>
        /// TranslationOffsets is internal: reached by reflection. Returns target mm, camera mm and
        /// camera lines. The defect queue settings (WPF colours, not loadable under Mono) stay
        /// unregistered: the branches tested here do not read them.
        /// </summary>
        private static double[] Offsets(RewindHandling handling, int cameraToTarget)
        {
            // The PlacementOffset_mm of 10 is the 10 in both expected 310 values. The other
            // answers fix the rewind handling, the signed camera-to-target distance and 0.5 mm per
            // line.
            Settings<IScanModeInspectionSetting>(SettingsType.ScanModeInspection).Answer("PlacementOffset_mm", 10).Answer("HeightCompensationFactor", 1.0);
            Settings<IIOControlSettings>(SettingsType.IOControl).Answer("RewindHandling", handling);
            Settings<IPlacementSettings>(SettingsType.Placement).Answer("CameraToTarget", cameraToTarget);
            // This is registered with no answers, so each of its members returns its type's
            // default.
            Settings<IImageAcquisitionSettings>(SettingsType.ImageAcquisition);
            Settings<IRollSettings>(SettingsType.Roll).Answer("PhysicalRepeatHeight_mm", 100.0);
            Settings<IHardwareSettings>(SettingsType.Hardware).Answer("StripeCameraResolutionMM", 0.5);

            var type = typeof(Repeat).Assembly.GetType("JalbeNix.DefectQueue.Graphical.TranslationOffsets");
            // The true argument lets Activator use a non-public constructor.
            object offsets = Activator.CreateInstance(type, true);
            object Get(object o, string name) => o.GetType().GetProperty(name).GetValue(o);
            // The Lines value, a long, is widened to double in the array.
            return new[] { (double)Get(Get(offsets, "TargetPosition"), "MM"), (double)Get(Get(offsets, "CameraPosition"), "MM"),
                           (long)Get(Get(offsets, "CameraPosition"), "Lines") };
        }

        /// <summary>
        /// Each case runs in its own Fake.Run, so it registers its proxies on a fresh thread.
        /// </summary>
        [Fact]
        public void TranslationOffsets_PlaceTargetAndCameraByRewindHandling()
        {
            // Rewind with the target before the camera: the target at half the distance, the
            // camera behind it plus the placement offset; 310 mm at 0.5 mm per line are 620 lines.
            Fake.Run(() => Assert.Equal(new double[] { 100, 310, 620 }, Offsets(RewindHandling.Rewind, -200)));
            // Other handlings: the target at the distance plus the offset, the camera at the start.
            Fake.Run(() => Assert.Equal(new double[] { 310, 0, 0 }, Offsets(RewindHandling.Pharma, -300)));
        }
    }
}
