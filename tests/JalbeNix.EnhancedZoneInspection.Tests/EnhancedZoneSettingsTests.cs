/*
 * Tests the enhanced zone inspection settings, using Fake and Isolated from the DeltaE tests. Two
 * tests register the settings on a fresh thread with a fake storage. They check that each setting
 * is found under its SettingsType, that nested edits are reported, and that the PDF report and
 * clones see the right values. The other tests need no registry and check clamping, copying of the
 * per-lane array, the mapping of percentages onto gray values, and how detached a clone is.
 */
using System.Collections.Generic;
using System.Linq;
using Brilato.Core.InspectionConfig;
using JalbeNix.EnhancedZoneInspection.Configuration;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Configuration.Inspection;
using TubeContracts.Infrastructure;
using TubeContracts.IO;
using Xunit;
using JalbeNix.DeltaE.Tests;

namespace JalbeNix.EnhancedZoneInspection.Tests
{
    /// <summary>
    /// The settings of the enhanced zone inspection. The service and its dialogs hold WPF windows
    /// and do not load without PresentationFramework.
    /// </summary>
    public class EnhancedZoneSettingsTests
    {
        [Fact]
        public void Settings_AreFoundUnderTheKeysTheServiceLooksUp_AndReportNestedEdits()
        {
            // Runs on a new thread, so this registry holds nothing from other tests.
            Isolated.Run(() =>
            {
                // This storage proxy answers every call with defaults, and it serves as both
                // system and job storage.
                var storage = Fake.Of(typeof(IStorage)).Proxy;
                // The storage answers are added after Service has already registered the proxy.
                // They still apply because the proxy reads its table on each call.
                Fake.Service(ServiceType.Storage, typeof(IStorageService)).Answer("SystemStorage", storage).Answer("JobStorage", storage);
                var text = new TextInspectionSettings();
                var texture = new TextureInspectionSettings();
                var clearLabel = new ClearLabelInspectionSettings();
                var hrDefect = new HRDefectInspectionSettings();
                var zones = new ZoneSettings();
                foreach (ISettings s in new ISettings[] { text, texture, clearLabel, hrDefect, zones }) s.Register();
                SettingsService.Register();
                // The result of Initialize is not checked here.
                ServiceExtensions.Services.Initialize();

                var settings = ServiceExtensions.Settings;
                Assert.Same(text, settings[SettingsType.TextInspection]);
                Assert.Same(texture, settings[SettingsType.TextureInspection]);
                Assert.Same(clearLabel, settings[SettingsType.ClearLabelInspection]);
                Assert.Same(hrDefect, settings[SettingsType.HRDefectInspection]);
                Assert.Same(zones, settings[SettingsType.Zone]);

                var changes = new List<string>();
                hrDefect.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
                // The two edits below come after AssignHandler. Each is expected to be reported
                // once, under the name of the nested object's property, in order.
                hrDefect.AssignHandler();
                hrDefect.LightTolerances.Blue = 0.2;
                hrDefect.GridSize.Width = 99;
                Assert.Equal(new[] { "LightTolerances", "GridSize" }, changes);
            });
        }

        [Fact]
        public void HRDefectSettings_GiveTheReportTheirGridAndRecipe_AndTheRepeatASnapshotOfTheirOwn()
        {
            Isolated.Run(() =>
            {
                var storage = Fake.Of(typeof(IStorage)).Proxy;
                Fake.Service(ServiceType.Storage, typeof(IStorageService)).Answer("SystemStorage", storage).Answer("JobStorage", storage);
                // Sets 3 and 5, which the report must show. GridX 4 is left for the snapshot to
                // keep.
                var hrDefect = new HRDefectInspectionSettings { DefectsInRadius = 3, GridX = 4, MinWidth = 5 };
                hrDefect.AssignHandler();
                ((ISettings)hrDefect).Register();
                SettingsService.Register();
                ServiceExtensions.Services.Initialize();

                // The report setup reads the registered HR defect settings, so their values reach
                // InspectionInfo.
                var info = Brilato.Core.SystemSettings.PdfReport.PdfReportSetup.Generate(1, true).InspectionInfo;
                Assert.Equal((3, 5), (info.DefectsInRadius, info.DefectMinWidth));

                // The settings logger snapshots a cloneable setting for each repeat.
                var snapshot = (HRDefectInspectionSettings)hrDefect.Clone();
                hrDefect.LightTolerances.Blue = 0.3;
                Assert.Equal((4, 0.08), (((IDefectInspectionSetting)snapshot).GridX, snapshot.LightTolerances.Blue));
            });
        }

        [Fact]
        public void ClearLabelRadii_AreClampedTo0To20_AndAClampToTheSameValueIsNoChange()
        {
            var settings = new ClearLabelInspectionSettings();
            var changes = new List<string>();
            settings.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            // 35 is clamped to 20 and raises an event. 25 also clamps to 20, which is no change,
            // so it raises nothing. -3 clamps to 0 and raises one event.
            settings.LiveImageDilationRadiusX = 35;
            settings.LiveImageDilationRadiusX = 25;
            settings.ReferenceImageErosionRadiusY = -3;

            Assert.Equal(20, settings.LiveImageDilationRadiusX);
            Assert.Equal(0, settings.ReferenceImageErosionRadiusY);
            Assert.Equal(new[] { "LiveImageDilationRadiusX", "ReferenceImageErosionRadiusY" }, changes);
        }

        [Fact]
        public void FilledHolesPerLane_AreKeptFor64Lanes_AsACopy()
        {
            var settings = new TextureInspectionSettings();
            var changes = new List<string>();
            settings.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
            // Sixty values, 1 to 60: fewer than the 64 lanes that are kept.
            var input = Enumerable.Range(1, 60).ToArray();

            settings.MaximumNumberOfFilledHolesPerLane = input;
            // Changing the caller's array after the set must not reach the stored one.
            input[0] = 77;
            // Setting a copy of the stored array with equal contents raises no second event.
            settings.MaximumNumberOfFilledHolesPerLane = settings.MaximumNumberOfFilledHolesPerLane.ToArray();

            var stored = settings.MaximumNumberOfFilledHolesPerLane;
            Assert.Equal(64, stored.Length);
            Assert.Equal(new[] { 1, 2 }, stored.Take(2));
            // Indices 59 to 63 hold 60 and then four padded lanes of 10.
            Assert.Equal(new[] { 60, 10, 10, 10, 10 }, stored.Skip(59));
            Assert.Equal(new[] { "MaximumNumberOfFilledHolesPerLane" }, changes);
        }

        [Fact]
        public void LightTolerancePercentage_IsClampedAndMappedOntoGrayValues()
        {
            // 150 is clamped to 100, which maps to 255.
            var settings = new TextureInspectionSettings { BlobsLightTolerancePercentage = 150 };
            Assert.Equal(100, settings.BlobsLightTolerancePercentage);
            Assert.Equal(255, settings.BlobsLightTolerance);

            settings.BlobsLightTolerancePercentage = 8;
            // 8 percent of 255 is 20.4, and 20 is expected.
            Assert.Equal(20, settings.BlobsLightTolerance);
        }

        [Fact]
        public void Clone_IsADetachedSnapshotOfTheSettings()
        {
            var settings = new TextureInspectionSettings { BlurRadius = 3, IsEnabled = true };
            settings.LightTolerances.Red = 0.3;

            // Taken before the edits below, which must not reach the clone.
            var clone = (ITextureInspectionSettings)settings.Clone();
            settings.BlurRadius = 5;
            settings.LightTolerances.Red = 0.5;
            settings.LanesArea[0] = 42;

            Assert.Equal((3, true, 0.3), (clone.BlurRadius, clone.IsEnabled, clone.LightTolerances.Red));
            Assert.Equal(64, clone.LanesArea.Length);
            Assert.Equal(10.0, clone.LanesArea[0]);
            // The clone is another class behind the same interface.
            Assert.IsNotType<TextureInspectionSettings>(clone);

            // The text settings clone keeps the values set on the original.
            var textClone = (ITextInspectionSettings)new TextInspectionSettings { ShowCorners = true, ErosionSize = 4 }.Clone();
            Assert.Equal((true, 4), (textClone.ShowCorners, textClone.ErosionSize));
        }
    }
}
