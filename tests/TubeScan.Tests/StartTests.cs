/*
 * Tests TubeScan's start on an empty configuration folder. Each test body runs on its own STA
 * thread with a fresh registry. It builds settings and services through StartOnEmptyConfig or
 * StartSettingsLogger and then calls ServiceExtensions.Services.Initialize. The order matters:
 * everything that has to take part in initialization, such as the SettingsLogger, is constructed
 * before Initialize is called. Tests marked WpfFact need PresentationFramework for the Q-Link
 * production service or for the WPF system settings.
 */
using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using AuxiliaryFunctions.IO;
using Brilato.Core;
using Brilato.Core.InspectionConfig;
using JalbeNix.Barcode.Configuration;
using JalbeNix.DeltaE.Configuration;
using JalbeNix.NumberRecognition.Configuration;
using JalbeNix.QLink;
using JalbeNix.QLink.Services.ProductionState;
using JalbeNix.RollCounter;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.NullServices;
using JalbeNix.ServiceRegistry.ServiceContracts;
using JalbeNix.Vision.Contracts;
using TubeContracts.Configuration;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using Xunit;

namespace TubeScan.Tests
{
    public partial class StartTests
    {
        [Fact]
        public void TheStartsServicesInitializeOnAnEmptyConfigFolder()
        {
            OnOwnRegistry(() =>
            {
                StartOnEmptyConfig();
                // Initialize returns false while any registered service is left uninitialized; the
                // message then lists those services.
                Assert.True(ServiceExtensions.Services.Initialize(), "Uninitialized: " + ServiceExtensions.Services.UninitializedServices);
            });
        }

        [MainFormTests.WpfFact]
        public void AChangedScanModeValueIsLoggedBySettingsLogger()
        {
            OnOwnRegistry(() =>
            {
                // The change is made after Start, so it must show up in the CSV log in this
                // start's configuration folder.
                StartSettingsLogger().Start();
                ((IScanModeInspectionSetting)ServiceExtensions.Settings[SettingsType.ScanModeInspection]).PlacementOffset_mm = 7;

                // Without FileShare.ReadWrite the open fails if the logger still holds the log
                // open for writing.
                using (var log = new StreamReader(new FileStream(Path.Combine(Directories.PathConfig, "SystemSettingsLog.csv"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    Assert.Contains("PlacementOffset_mm", log.ReadToEnd());
                }
            });
        }

        [MainFormTests.WpfFact]
        public void RepeatSettingsKeepTheValueOfTheirRepeat()
        {
            OnOwnRegistry(() =>
            {
                StartSettingsLogger().Start();
                var scanMode = (IScanModeInspectionSetting)ServiceExtensions.Settings[SettingsType.ScanModeInspection];
                scanMode.PlacementOffset_mm = 7;
                // Both the construction and the first lookup come before the value changes to 9.
                // The snapshot must therefore show 7, and a second lookup must return the same
                // object rather than a new snapshot.
                var repeat = new RepeatSettings();
                var snapshot = (IScanModeInspectionSetting)repeat[SettingsType.ScanModeInspection];
                scanMode.PlacementOffset_mm = 9;

                Assert.Equal(7, snapshot.PlacementOffset_mm);
                Assert.Same(snapshot, repeat[SettingsType.ScanModeInspection]);
                // The web viewing, zone and hardware snapshots must exist as well.
                Assert.All(new[] { SettingsType.WebViewing, SettingsType.Zone, SettingsType.Hardware }, t => Assert.NotNull(repeat[t]));
            });
        }

        [Fact]
        public void TheLookupsFindTheirCastAndTheRepeatSnapshotsKeepWebViewingZonesAndHardware()
        {
            OnOwnRegistry(() =>
            {
                // Leaving the licence out skips the minute-long licence read, which this test
                // doesn't need.
                StartOnEmptyConfig(withLicense: false);
                // RepeatSettings reads these snapshots; it finds the logger only once that is initialized (Q-Link production: WPF).
                var logger = new SettingsLogger();
                ServiceExtensions.Services.Initialize();
                var settings = ServiceExtensions.Settings;
                // Each lookup must return the registered object as the type its readers cast it
                // to.
                Assert.IsType<DeltaEZoneSettings>(settings[SettingsType.DeltaEZones]);
                Assert.IsAssignableFrom<IRollMapSettings>(settings[SettingsType.RollMap]);
                Assert.IsAssignableFrom<IPlacementSettings>(settings[SettingsType.Placement]);
                Assert.IsAssignableFrom<IAoiSettings>(settings[SettingsType.ImageAcquisition]);
                Assert.IsAssignableFrom<IPdfComparisonConfiguration>(settings[SettingsType.PdfComparison]);
                Assert.IsAssignableFrom<IDefectViewEnhancementSettings>(settings[SettingsType.DefectViewEnhancement]);

                // The snapshots are taken before the live settings change, so none of the three
                // changes may reach them.
                var webViewing = (IWebViewingSettings)logger.GetSnapshot(SettingsType.WebViewing);
                var zones = (ZoneSettings)logger.GetSnapshot(SettingsType.Zone);
                var hardware = (IHardwareSettings)logger.GetSnapshot(SettingsType.Hardware);
                ((IWebViewingSettings)settings[SettingsType.WebViewing]).MirrorLeftRight = true;
                ((ZoneSettings)settings[SettingsType.Zone]).MatrixZones.Add(new nqShape());
                ((IHardwareSettings)settings[SettingsType.Hardware]).CameraSerialNumbers[0] = "1234567890";

                Assert.False(webViewing.MirrorLeftRight);
                Assert.Empty(zones.MatrixZones);
                // The serial number stays at "0000000000", the empty-config value, even though the
                // live setting became "1234567890".
                Assert.Equal("0000000000", hardware.CameraSerialNumbers[0]);
            });
        }

        /// <summary>
        /// The barcode and number recognition zone settings answer once their system settings (WPF types) are registered.
        /// </summary>
        [MainFormTests.WpfFact]
        public void TheZoneLookupsFindTheirZoneSettings()
        {
            OnOwnRegistry(() =>
            {
                StartOnEmptyConfig(withLicense: false);
                // Both system settings must be registered before Initialize for the zone lookups
                // to answer.
                new BarcodeSystemSettings().Register();
                new NumberRecognitionSystemSettings().Register();
                ServiceExtensions.Services.Initialize();
                Assert.IsType<BarcodeZoneSettings>(ServiceExtensions.Settings[SettingsType.BarcodeZones]);
                Assert.IsType<NumberRecognitionZoneSettings>(ServiceExtensions.Settings[SettingsType.NumberRecognitionZones]);
            });
        }

        [MainFormTests.WpfFact]
        public void AJobLoadRequestThroughQLinkConnectReachesTheJobService()
        {
            OnOwnRegistry(() =>
            {
                StartOnEmptyConfig();
                // These three services join the start's services before Initialize so that a job
                // load request can be routed to the job service.
                GC.KeepAlive(new object[] { new OrderService(), new QLinkProductionService(), new JobService() });
                ServiceExtensions.Services.Initialize();
                // Without a main form the load fails inside the job service, which shows the request got there.
                var error = Assert.ThrowsAny<Exception>(() => ((IQLinkConnectService)ServiceExtensions.Services[ServiceType.QLinkConnect]).LoadJob(new JobLoadRequest { JobName = "J1" }));
                // Finding the job service's handler in the stack trace shows that the request
                // passed from QLinkConnect to JobService.
                Assert.Contains(nameof(JobService.OnLoadTemplateRequest), error.StackTrace);
            });
        }

        /// <summary>
        /// The start with the SettingsLogger. It waits on the roll counter and Q-Link production: the
        /// RollCounterService runs on the program's NullInspectionService (the InspectionService can't
        /// run under Mono); QLinkProductionService holds a WPF window, so these tests need WPF.
        /// </summary>
        static SettingsLogger StartSettingsLogger()
        {
            StartOnEmptyConfig(withLicense: false);
            GC.KeepAlive(new object[] { new NullInspectionService(), new RollCounterService(), new QLinkProductionService() });
            var logger = new SettingsLogger();
            ServiceExtensions.Services.Initialize();
            // Fails the start when the logger did not initialize, for example when the roll
            // counter or Q-Link production was not constructed before Initialize.
            Assert.True(logger.Initialized);
            return logger;
        }

        /// <summary>
        /// Under tests, registry and settings service are per thread: each body starts with empty ones (on an STA thread, as the forms need).
        /// </summary>
        internal static void OnOwnRegistry(Action body)
        {
            // The body's exception is caught on the worker thread, where xunit wouldn't see it,
            // and kept here.
            Exception error = null;
            var thread = new Thread(() =>
            {
                try { body(); }
                catch (Exception e) { error = e; }
            });
            // The apartment state must be set before Start; the forms need STA.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            // ExceptionDispatchInfo rethrows the body's exception on the test thread and keeps its
            // original stack trace, which the stack trace asserts rely on.
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }
    }
}
