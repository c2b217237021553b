/*
 * Checks how InspectionTaskService initializes against the services it depends on and how it
 * reacts to their events. Feature is a minimal subclass that counts the callbacks the base class
 * makes. The test registers fake services and settings on an isolated thread. It leaves out the
 * reference validation service so that initialization first fails, then adds it. After a second
 * Initialize call it raises one event per dependency and checks the counts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using JalbeNix.ServiceRegistry.ServiceContracts;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.IO;
using Xunit;

namespace JalbeNix.ServiceRegistry.Tests
{
    public class InspectionTaskServiceTests
    {
        private class Feature : InspectionTaskService
        {
            /// <summary>
            /// Counters and last values set by the overrides below and read by the assertions.
            /// </summary>
            public int LaneMaskUpdates, DebugImageRefreshes;
            public List<IVDPRegion> Regions;
            public bool? InspectionEnabled;

            public override ServiceType ServiceType => ServiceType.Barcode;
            public override bool Enabled => true;
            /// <summary>
            /// Holds lowercase barcode; the test expects the Barcode region to be passed on and the
            /// Text region to be left out.
            /// </summary>
            public override List<string> SupportedVDPTypes { get; protected set; } = new List<string> { "barcode" };
            public override bool HasZones => true;
            public override void RecalculateLaneMasks() => LaneMaskUpdates++;
            public override void RefreshDebugImageSaver() => DebugImageRefreshes++;
            protected override void OnNewVDPRegions(List<IVDPRegion> newVDPRegions) => Regions = newVDPRegions;
            protected override void OnInspectionServiceInspectionChanged(object sender, InspectionChangedEventArgs args) => InspectionEnabled = args.InspectionEnabled;
            public override void OpenEditor(Size windowSize, Point location) { }
            protected override void ApplyCalibrationOnZoneData() { }
            public override void ClearAllZones() { }
            public override void SetResultWindowState(ResultWindowState state) { }
            public override void StopOffline() { }
            public override void OnNewReferenceImage(Bitmap newReference) { }
            public override void OnRepeatSequenceDiscontinued() { }
            public override void StartUI() { }
            public override void OnJobLoadFinished(bool doRefreshLiveView) { }
            public override void OnActivateInspection() { }
            public override void OnNewRoll() { }
            public override void RemoveCsvFile() { }
            public override void CleanUpCsvDirectory() { }
        }

        private static Fake Settings(SettingsType type, Type contract)
        {
            // ISettings is the main interface and the contract is added to it; Types is answered
            // before Register is called.
            var fake = Fake.Of(typeof(ISettings), contract).Answer("Types", new[] { type });
            ((ISettings)fake.Proxy).Register();
            return fake;
        }

        [Fact]
        public void Initialize_WaitsForAllItsServices_ThenWiresTheirEventsOnce()
        {
            Isolated.Run(_ =>
            {
                var feature = new Feature();
                Fake.Service(ServiceType.License, typeof(Brilato.Licensing.ILicenseService));
                var inspection = Fake.Service(ServiceType.Inspection, typeof(IInspectionService));
                Fake.Service(ServiceType.Lane, typeof(ILaneService));
                Fake.Service(ServiceType.Distortion, typeof(IDistortionService));
                Fake.Service(ServiceType.RollCounter, typeof(IRollCounterWriteService));
                var lanes = Fake.Service(ServiceType.SnapshotLane, typeof(ISnapshotLaneService));
                Fake.Service(ServiceType.Storage, typeof(IStorageService));
                var global = Settings(SettingsType.GlobalInspectionFeature, typeof(IGlobalInspectionFeatureSettings));
                Settings(SettingsType.WebViewing, typeof(IWebViewingSettings)).Answer("RotateLiveImage", true);
                SettingsService.Register();

                // No ReferenceValidation service is registered yet, so initialization fails and
                // the feature alone is reported as uninitialized.
                Assert.False(ServiceExtensions.Services.Initialize());
                Assert.False(feature.Initialized);
                Assert.Equal("Barcode", ServiceExtensions.Services.UninitializedServices);

                // Two fake regions that answer their Type: one the feature supports and one it
                // does not.
                var regions = new[] { "Barcode", "Text" }.Select(t => (IVDPRegion)Fake.Of(typeof(IVDPRegion)).Answer("Type", t).Proxy).ToArray();
                // Registering this service with its regions is what lets the next Initialize
                // succeed.
                var validation = Fake.Service(ServiceType.ReferenceValidation, typeof(IReferenceValidationService)).Answer("VDPRegions", regions);
                Assert.True(ServiceExtensions.Services.Initialize());
                Assert.True(feature.Initialized);
                // Rotated follows RotateLiveImage from the WebViewing settings, which is answered
                // true above.
                Assert.True(feature.Rotated);

                // A second Initialize; the counts of 1 below show that the event handlers are not
                // attached twice.
                feature.Initialize();
                validation.Raise("ReferenceValidated");
                lanes.Raise("LanesUpdated");
                inspection.Raise("InspectionChanged", null, new InspectionChangedEventArgs(true));
                // Only the debug-image setting is expected to refresh the saver; the second
                // property change leaves the count at 1.
                global.Raise("PropertyChanged", global.Proxy, new PropertyChangedEventArgs(nameof(IGlobalInspectionFeatureSettings.SaveInspectionFeatureDebugImages)));
                global.Raise("PropertyChanged", global.Proxy, new PropertyChangedEventArgs(nameof(IGlobalInspectionFeatureSettings.UseCalibratedImagesInEditor)));

                Assert.Equal(new[] { regions[0] }, feature.Regions);
                // One lane update from LanesUpdated, one refresh from the debug-image property,
                // and the enabled flag from InspectionChanged.
                Assert.Equal((1, 1, true), (feature.LaneMaskUpdates, feature.DebugImageRefreshes, feature.InspectionEnabled));
            });
        }
    }
}
