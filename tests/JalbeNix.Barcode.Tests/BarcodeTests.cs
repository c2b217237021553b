/*
 * Tests the barcode feature's settings, zone data, CSV-driven reader and result objects without a
 * UI. Registered fakes the hardware settings and storage service, then registers both barcode
 * settings objects and the settings service before Services.Initialize runs. The three settings
 * tests call it inside Isolated.Run. The reader test chains CSVBarcodeReader, StaticCodeStrategy
 * and ViewableInspectionResult the way a zone would: a reference read, then live reads judged
 * against it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AuxiliaryFunctions.CommandLineParser;
using Brilato.Core.VDPEmulation;
using JalbeNix.Barcode.Configuration;
using JalbeNix.Barcode.Data;
using JalbeNix.InspectionFeatureLogic.ResultEvaluation;
using JalbeNix.Serialization.Xml;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection.Features.Barcode;
using TubeContracts.IO;
using Xunit;
using JalbeNix.DeltaE.Tests;

namespace JalbeNix.Barcode.Tests
{
    /// <summary>
    /// The parts of the barcode feature that run without WPF: settings, zone data, the no-MIL
    /// reader and zone results. The service, the zone objects (WPF reference image) and the
    /// windows need PresentationCore/PresentationFramework.
    /// </summary>
    public class BarcodeTests
    {
        /// <summary>
        /// The barcode settings registered as at program start (Program registers both).
        /// </summary>
        private static (BarcodeSystemSettings, BarcodeZoneSettings) Registered()
        {
            // The hardware settings answer with a camera resolution of 0.1. One storage proxy
            // answers for both SystemStorage and JobStorage.
            Fake.Settings(SettingsType.Hardware, typeof(IHardwareSettings)).Answer("StripeCameraResolutionMM", 0.1);
            var storage = Fake.Of(typeof(IStorage)).Proxy;
            Fake.Service(ServiceType.Storage, typeof(IStorageService)).Answer("SystemStorage", storage).Answer("JobStorage", storage);
            var system = new BarcodeSystemSettings();
            var zones = new BarcodeZoneSettings();
            system.Register();
            zones.Register();
            SettingsService.Register();
            ServiceExtensions.Services.Initialize();
            return (system, zones);
        }

        [Fact]
        public void Settings_AreFoundUnderTheKeysTheFeatureLooksUp_AndZonesAreReadyOnceTheSystemSettingsAre()
        {
            Isolated.Run(() =>
            {
                var (system, zones) = Registered();

                Assert.Same(zones, BarcodeZoneSettings.Instance);
                Assert.Same(system, ServiceExtensions.Settings[SettingsType.Barcode]);
                // Zones count as initialized once registration and Initialize have run, since the
                // system settings are then in place.
                Assert.True(zones.Initialized);
            });
        }

        [Fact]
        public void ZoneSettings_WrittenAndReadBack_KeepTheZones_AndACloneSharesNoZone()
        {
            Isolated.Run(() =>
            {
                var (_, settings) = Registered();
                // The first zone carries a code type and data. The second carries only a rotation,
                // so the two zones differ.
                settings.Zones = new List<IBarcodeZoneData> { new BarcodeZoneData { BarcodeType = "EAN 13", ZoneDataString = "4006381333931" }, new BarcodeZoneData { RotationDegrees = 90 } };
                // A GUID in the file name keeps runs from sharing a file, and the finally block
                // deletes it.
                var file = Path.Combine(Path.GetTempPath(), "BarcodeZoneSettings_" + Guid.NewGuid().ToString("N") + ".xml");
                try
                {
                    CustomXmlSerializer.SerializeToFile(settings, file, 1, "BarcodeZoneSettings", FileOptions.None);
                    // BarcodeZoneData is registered for IBarcodeZoneData, the element type of
                    // Zones, before the file is read back.
                    CustomXmlDeserializer.AddTypeMapping<BarcodeZoneData>(typeof(IBarcodeZoneData));
                    var read = CustomXmlDeserializer.DeserializeTypeFile<BarcodeZoneSettings>(file);

                    Assert.Equal(("EAN 13", "4006381333931", 90), (read.Zones[0].BarcodeType, read.Zones[0].ZoneDataString, read.Zones[1].RotationDegrees));
                    // The zone read back equals its original, but the second zone must not equal
                    // the first.
                    Assert.True(((BarcodeZoneData)read.Zones[0]).Equals(settings.Zones[0]));
                    Assert.False(((BarcodeZoneData)read.Zones[1]).Equals(settings.Zones[0]));
                }
                finally
                {
                    File.Delete(file);
                }

                // Changing the clone's first zone must leave the original "EAN 13". So the clone
                // copies the zones rather than sharing them.
                var clone = (IBarcodeZoneSettings)settings.Clone();
                clone.Zones[0].BarcodeType = "QRCode";
                Assert.Equal("EAN 13", settings.Zones[0].BarcodeType);
            });
        }

        [Fact]
        public void NewZone_StartsAsTheDefault_AndMarkingAZoneAsDefaultMakesItTheDefault()
        {
            Isolated.Run(() =>
            {
                var (_, settings) = Registered();
                settings.DefaultZone.BarcodeType = "EAN 13";

                // A zone created after DefaultZone was changed starts with "EAN 13", which shows
                // new zones take their values from the registered default.
                var zone = new BarcodeZoneData();
                Assert.Equal("EAN 13", zone.BarcodeType);
                Assert.True(zone.EqualsDefault);

                zone.CheckQuietZone = true;
                Assert.False(zone.EqualsDefault);

                // Setting EqualsDefault to true copies the zone into the default.
                // DefaultZone.CheckQuietZone therefore becomes true.
                zone.EqualsDefault = true;
                Assert.True(settings.DefaultZone.CheckQuietZone);
                Assert.True(zone.EqualsDefault);
            });
        }

        [Fact]
        public void Grading_LevelNoneSwitchesItOff_OverallGradeIsTheFirstLetter_AndSingleGradesAreMaskedPerCodeKind()
        {
            // This test needs no registered settings, so it runs without Registered.
            var zone = new BarcodeZoneData();
            zone.GradingAcceptanceLevel = BarcodeGradingAcceptanceLevel.NONE;
            Assert.False(zone.IsGradingEnabled);
            zone.GradingAcceptanceLevel = BarcodeGradingAcceptanceLevel.C;
            Assert.True(zone.IsGradingEnabled);

            // The overall grade is the first letter, so "D43210" gives D. An empty string gives A
            // with an empty grade text.
            zone.DetectedGrading = "D43210";
            Assert.Equal((BarcodeGradingAcceptanceLevel.D, "D"), (zone.OverallGrade, zone.OverallGradeString));
            zone.DetectedGrading = "";
            Assert.Equal((BarcodeGradingAcceptanceLevel.A, ""), (zone.OverallGrade, zone.OverallGradeString));

            var system = new BarcodeSystemSettings();
            // Index 2 is zero-based. It clears the third character of the eight-character 1D mask
            // and leaves the nine-character 2D mask untouched.
            system.SetGradeIsEnabled(2, false);
            Assert.Equal(("11011111", "111111111"), (system.EnableIndividualGrade1D, system.EnableIndividualGrade2D));
            Assert.False(system.Get1DGradeIsEnabled(2));
            Assert.True(system.Get2DGradeIsEnabled(2));
        }

        [Fact]
        public void NoMilRun_ReadsTheCsvInTurn_AndFlagsACodeOtherThanTheReferenceInResultAndCsvLine()
        {
            var file = Path.GetTempFileName();
            // Each line is code;grade. The first line is taken by the reference read. The next two
            // are live reads, and a third live read finds the file exhausted.
            File.WriteAllLines(file, new[] { "ABC;B", "ABC;A", "ABD;A" });
            try
            {
                Arguments.Instance.AddArgument(TubeScanArguments.NoMIL);
                // Arguments.Instance is global. The /NoMIL argument points the CSV reader at this
                // file.
                Arguments.Instance.EvaluateArguments(new[] { "/NoMIL:" + file });
                IBarcodeReader reader = new CSVBarcodeReader { IsGradingEnabled = true };
                var zone = new BarcodeZoneData();

                // As a zone does: the reference reading starts the evaluation, live reads are judged against it.
                IBarcodeInspectionResult reference = new BarcodeInspectionResult();
                reader.Process(ref reference);
                var strategy = new StaticCodeStrategy();
                // The strategy takes the reference data "ABC", and each live read is judged
                // against it.
                strategy.Initialize(reference.Data, 0, out var error);
                Assert.Equal(DetectionLogicError.Success, error);

                var results = new ViewableInspectionResult[3];
                for (int i = 0; i < 3; i++)
                {
                    // ID 1 shows up as the second field of the CSV line.
                    IBarcodeInspectionResult read = results[i] = new ViewableInspectionResult { ID = 1 };
                    reader.Process(ref read);
                    strategy.Evaluate(zone, results[i]);
                }

                Assert.False(results[0].IsDefect);
                // The CSV line holds the ID, the error text (empty when the read matches), the
                // data and the grade.
                Assert.Equal(";1;;ABC;A", results[0].CreateCsvString(1));
                Assert.True(results[1].IsDefect);
                Assert.Equal(";1;EvaluationFailed;ABD;A", results[1].CreateCsvString(1));
                Assert.Equal("#EvaluationFailed\n[A]", results[1].DisplayData);
                // The code is masked because DefectCode can carry more flags than NotFound.
                // DisplayData below lists both NotFound and EvaluationFailed.
                Assert.Equal(BarcodeDetectionErrorId.NotFound, results[2].DefectCode & BarcodeDetectionErrorId.NotFound);
                Assert.Equal("#NotFound, EvaluationFailed", results[2].DisplayData);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ResultHistory_TakesOverAnotherBarcodeResult_AndDescribesBarcodeAndLogicErrorsApart()
        {
            var entry = new ViewableInspectionResult();
            // Assign takes over ID, Repeat, Data, GradingResult and DefectCode. IsDefect then
            // reads true because flags are set. DefectDescription joins the two flags with "|",
            // unlike the ", " used in DisplayData.
            entry.Assign(new ViewableInspectionResult { ID = 2, Repeat = 5, Data = "X", GradingResult = "C", DefectCode = BarcodeDetectionErrorId.QuietZone | BarcodeDetectionErrorId.NumberConversionFailed });

            Assert.Equal((2, 5, "X", "C", true), (entry.ID, entry.Repeat, entry.Data, entry.GradingResult, entry.IsDefect));
            Assert.Equal("QuietZone|NumberConversionFailed", entry.DefectDescription);
            Assert.Equal(InspectionDefectType.BarcodeDefect, entry.InspectionDefectType);
        }
    }
}
