/*
 * Checks the code that supports inspection features: CSV result files, zone rectangles under
 * calibration, default-zone database connections, tolerance change notifications and debug image
 * saving. The Global helper registers a fake storage service and the global feature settings, then
 * initializes the service registry. The CSV and debug-image tests need these services in place
 * before they create the objects under test. Tests that touch services or the file system run
 * inside Isolated.Run.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using AuxiliaryFunctions.IO;
using Brilato.Core.Inspection;
using JalbeNix.InspectionFeatureLogic;
using JalbeNix.InspectionFeatureLogic.Configuration;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.IO;
using Xunit;
using Rect = System.Windows.Rect;

namespace InspectionFeatureLogic.Tests
{
    public class FeatureTests
    {
        private class FeatureSettings : InspectionFeatureSettingsBase
        {
            /// <summary>
            /// CsvTag names the subfolder under the results directory where the writer puts its
            /// files, and Files reads that same folder.
            /// </summary>
            public FeatureSettings(string tag) : base(4, "#FF0000") { CsvTag = tag; }
            public override IEnumerable<SettingsType> Types => new[] { SettingsType.Barcode };
            public override string CsvTag { get; }
        }

        private class TextureSettings : ZoneInspectionSettingsGeneration0
        {
            /// <summary>
            /// Declares only a settings type; it exists so the test can watch the tolerance change
            /// events of the base class.
            /// </summary>
            public override IEnumerable<SettingsType> Types => new[] { SettingsType.TextureInspection };
        }

        private class DebugImages : DebugImageStorage
        {
            public DebugImages(string folder) : base(folder) { }
        }

        /// <summary>
        /// The global feature settings and a storage service, registered and initialized as at program start.
        /// </summary>
        private static GlobalInspectionFeatureSettings Global(bool calibratedEditor = false, bool saveDebugImages = false)
        {
            var storage = Fake.Of(typeof(IStorage)).Proxy;
            // System and job storage both answer with the same fake proxy, and the job is reported
            // as loaded under the name "Job/7".
            Fake.Service(ServiceType.Storage, typeof(IStorageService)).Answer("SystemStorage", storage).Answer("JobStorage", storage)
                .Answer("JobIsLoaded", true).Answer("CurrentJobName", "Job/7");
            var global = new GlobalInspectionFeatureSettings { UseCalibratedImagesInEditor = calibratedEditor, SaveInspectionFeatureDebugImages = saveDebugImages };
            global.Register();
            SettingsService.Register();
            // The failure message lists whichever services did not initialize.
            Assert.True(ServiceExtensions.Services.Initialize(), ServiceExtensions.Services.UninitializedServices);
            return global;
        }

        private static string[] Files(string tag) => Directory.GetFiles(Path.Combine(CsvFileWriter.ResultsDirectory, tag));

        [Fact]
        public void CsvResults_GoToTheJobsFile_HeaderFirst_DefectsAlwaysAndEveryOtherGoodWithHalfOfGoods()
        {
            Isolated.Run(() =>
            {
                Global();
                var settings = new FeatureSettings("Half") { CsvEntryFrequency = InspectionResultFileEntryFrequency.HalfOfGoods };
                Assert.True(CsvFileWriter.IsValidJob);

                // Two row headers plus the zone headers repeated once per zone (2 zones) form the
                // header line "Repeat;Inspection;ZoneID;Data;ZoneID;Data".
                using (var writer = new CsvFileWriter(settings, new List<string> { "Repeat", "Inspection" }, new List<string> { "ZoneID", "Data" }, 2))
                {
                    writer.WriteEntry("1;ok;1;A;2;B", false);
                    writer.WriteEntry("2;ok;1;A;2;B", false);
                    writer.WriteEntry("3;nok;1;A;2;X", true);
                    writer.WriteEntry("4;ok;1;A;2;B", false);
                }

                var file = Files("Half").Single();
                // The file name starts with the job name "Job/7", with the slash turned into an
                // underscore.
                Assert.StartsWith("Job_7_", Path.GetFileName(file));
                // HalfOfGoods keeps good entries 1 and 4 and drops entry 2, while the defect entry
                // 3 is written anyway.
                Assert.Equal(new[] { "Repeat;Inspection;ZoneID;Data;ZoneID;Data", "1;ok;1;A;2;B", "3;nok;1;A;2;X", "4;ok;1;A;2;B" }, File.ReadAllLines(file));
            });
        }

        [Fact]
        public void CsvReset_StartsANewFile_CleanUpDropsFilesWithoutEntries_AndDisabledWritesNoFile()
        {
            Isolated.Run(() =>
            {
                var settings = new FeatureSettings("Reset");
                var writer = new CsvFileWriter(settings, new List<string> { "Repeat", "Inspection" }, new List<string> { "Data" }, 1);
                writer.WriteEntry("1;ok;A", false);
                // Waits before Reset; the test then expects two separate files in the folder.
                Thread.Sleep(20);
                writer.Reset();
                writer.Dispose();
                // The first file holds the header and one entry; the file started by Reset has no
                // entries.
                Assert.Equal(2, Files("Reset").Length);

                // Cleaning up deletes the file without entries, leaving only the one with the
                // header and entry 1.
                CsvFileWriter.CleanUpDirectory(Path.Combine(CsvFileWriter.ResultsDirectory, "Reset"));
                Assert.Equal(new[] { "Repeat;Inspection;Data", "1;ok;A" }, File.ReadAllLines(Files("Reset").Single()));

                settings.CsvEntryFrequency = InspectionResultFileEntryFrequency.Disabled;
                using (var disabled = new CsvFileWriter(settings, new List<string> { "Repeat" }, new List<string>(), 0))
                    disabled.WriteEntry("2;nok", true);
                Assert.Single(Files("Reset"));
            });
        }

        [Fact]
        public void CalibratedEditorZone_IsStoredInRawPixels_WithMillimetres_AndShownCalibratedOnlyWhileSwitchedOn()
        {
            Isolated.Run(() =>
            {
                // The fake distortion subtracts 10 from a double on Distort, adds 10 on Undistort,
                // and halves a value when converting a position to millimetres.
                Fake.Service(ServiceType.Distortion, typeof(IDistortionService)).Answer("Calibrated", true)
                    .Calls("Distort", a => a[0] is double x ? (object)(x - 10) : null)
                    .Calls("Undistort", a => a[0] is double x ? (object)(x + 10) : null)
                    .Calls("GetAbsolutePositionInsideMM", a => (double)a[0] / 2);
                Fake.Settings(SettingsType.Hardware, typeof(IHardwareSettings)).Answer("StripeCameraResolutionMM", 0.5);
                var global = Global(calibratedEditor: true);

                var zone = new Zone { ZoneRectangleCalibrated = new Rect(110, 200, 50, 30) };

                // The calibrated X of 110 is stored as 100, the fake Distort's minus 10, while Y
                // and the size stay the same.
                Assert.Equal(new Rect(100, 200, 50, 30), zone.ZoneRectangle);
                // Position goes through the halving fake (100 to 50, 200 to 100); width and height
                // use the 0.5 mm camera resolution (50 to 25, 30 to 15).
                Assert.Equal((50d, 100d, 25d, 15d), (zone.X_mm, zone.Y_mm, zone.Width_mm, zone.Height_mm));
                Assert.True(zone.IsCalibrated);
                // Reading the calibrated rectangle undistorts the stored X again, 100 plus 10 back
                // to 110.
                Assert.Equal(new Rect(110, 200, 50, 30), zone.ZoneRectangleCalibrated);

                global.UseCalibratedImagesInEditor = false;
                // With the editor switch off, the calibrated rectangle is the stored raw one.
                Assert.Equal(zone.ZoneRectangle, zone.ZoneRectangleCalibrated);
            });
        }

        [Fact]
        public void DefaultZone_HandsOutCopiesOfItsDatabaseConnection()
        {
            var zone = new Zone(isDefault: true) { DatabaseConnection = new JalbeNix.VDPDatabase.DatabaseConnection { DatabaseAlias = "Lots", DatabaseFile = "lots.csv" } };

            var copy = zone.DatabaseConnection;
            // Changing the copy the getter returned must leave the zone's own connection as it
            // was.
            copy.DatabaseAlias = "Changed";

            Assert.Equal(("Lots", "lots.csv"), (zone.DatabaseConnection.DatabaseAlias, zone.DatabaseConnection.DatabaseFile));
        }

        [Fact]
        public void ZoneSettings_ReportEditsInsideTheirTolerancesAsTheirOwnChange_OnceHandlersAreAssigned()
        {
            var settings = new TextureSettings();
            var changes = new List<string>();
            settings.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
            // The handler is assigned after the subscription; the test name ties the change
            // reports to this call.
            settings.AssignHandler();

            // Editing a field inside the tolerance object is reported under the name of the
            // settings property that holds it.
            settings.LightTolerances.Red = 0.5;
            settings.ColorTolerances = new TubeContracts.DataClasses.InspectionTolerance { Red = 0.2, Green = 0.04, Blue = 0.04 };

            Assert.Equal((0.5, 0.2), (settings.LightTolerances.Red, settings.ColorTolerances.Red));
            // Distinct allows each name to be raised more than once; only the names and the order
            // they first appear are checked.
            Assert.Equal(new[] { "LightTolerances", "ColorTolerances" }, changes.Distinct());
        }

        [Fact]
        public void DebugImages_GoToTheFeaturesDebugFolder_OnlyWhileTheGlobalSwitchIsOn()
        {
            Isolated.Run(() =>
            {
                var global = Global(saveDebugImages: true);
                var debugImages = new DebugImages("Barcode");
                var folder = Path.Combine(Directories.PathDebug, "Barcode");

                using (var bitmap = new Bitmap(4, 3))
                {
                    // Written while the global switch is on, so it ends up in the Barcode debug
                    // folder.
                    debugImages.Saver.SaveFromBitmap(bitmap, "reference_uncalibrated.bmp");
                    global.SaveInspectionFeatureDebugImages = false;
                    // Refresh makes the saver pick up the switch now being off, so later.bmp is
                    // not written.
                    debugImages.Refresh();
                    debugImages.Saver.SaveFromBitmap(bitmap, "later.bmp");
                }

                var file = Directory.GetFiles(folder).Single();
                Assert.Equal("reference_uncalibrated.bmp", Path.GetFileName(file));
                // A file saved as a bitmap starts with the BMP signature bytes "BM".
                Assert.Equal("BM", new string(File.ReadAllBytes(file).Take(2).Select(b => (char)b).ToArray()));
            });
        }
    }
}
