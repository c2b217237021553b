/*
 * Exercises the number recognition settings, zone data, result evaluation, the CSV reader and the
 * alphabets through behaviour a change must keep: clamped ranges, the fallback to a visible font,
 * and the exact defect and CSV text. Tests that read or write registered settings run inside
 * Isolated.Run. Isolated.Settings yields the system and zone settings loaded from a given job
 * storage.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using AuxiliaryFunctions.CommandLineParser;
using Brilato.Core.VDPEmulation;
using JalbeNix.InspectionFeatureLogic.ResultEvaluation;
using JalbeNix.NumberRecognition.Configuration;
using JalbeNix.NumberRecognition.Data;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Inspection.Features.OCR;
using TubeContracts.IO;
using Xunit;

namespace JalbeNix.NumberRecognition.Tests
{
    public class NumberRecognitionTests
    {
        /// <summary>
        /// Only font and size are set; size defaults to 12, which the first test expects back for
        /// the Arial zone.
        /// </summary>
        private static INumberRecognitionZoneData Zone(string font, int size = 12) => new NumberRecognitionZoneData { Font = font, FontSize = size };

        [Fact]
        public void JobSettings_LoadFromTheJobsFiles_AndAssignedZonesGetAVisibleFont()
        {
            var job = new XmlStorage(StoreIn.Job);
            job.Save(new NumberRecognitionSystemSettings { ReadTimeout_ms = 77, UserVisibleFonts = new List<string> { "Tahoma", "Impact" } });
            // Arial is left out of UserVisibleFonts on purpose, so the later Assign has a font to
            // replace.
            job.Save(new NumberRecognitionZoneSettings { Zones = new List<INumberRecognitionZoneData> { Zone("Impact", 30), Zone("Arial") } });

            Isolated.Run(() =>
            {
                var (system, zones) = Isolated.Settings(job);

                // The loaded zone settings must be the very instance registered under
                // NumberRecognitionZones, so readers of the registry see the job's zones.
                Assert.Same(zones, ServiceExtensions.Settings[SettingsType.NumberRecognitionZones]);
                Assert.Equal(77, system.ReadTimeout_ms);
                // Plain loading keeps each font as saved, even Arial, which is not a visible font.
                Assert.Equal(new[] { ("Impact", 30), ("Arial", 12) }, zones.Zones.Select(z => (z.Font, z.FontSize)));

                // Assigning the stored settings again replaces a font outside the visible list:
                // Arial becomes Tahoma, the first visible font, while Impact is listed and stays.
                zones.Assign(job.Load(typeof(NumberRecognitionZoneSettings)));
                Assert.Equal(new[] { "Impact", "Tahoma" }, zones.Zones.Select(z => z.Font));
            });
        }

        [Fact]
        public void NewZone_StartsAsTheDefaultZone_AndOnceMarkedAsDefaultBecomesTheDefault()
        {
            Isolated.Run(() =>
            {
                var (_, zones) = Isolated.Settings(new XmlStorage(StoreIn.Job));
                zones.DefaultZone.FontSize = 24;

                var zone = new NumberRecognitionZoneData();
                // A new zone takes its size from the default zone, here 24, and starts out equal
                // to it.
                Assert.Equal((24, true), (zone.FontSize, zone.EqualsDefault));

                zone.FontSize = 30;
                Assert.False(zone.EqualsDefault);
                // Marking a zone as default copies it into DefaultZone, so 30 becomes the size of
                // every zone made afterwards.
                zone.EqualsDefault = true;
                Assert.Equal((30, true), (zones.DefaultZone.FontSize, zone.EqualsDefault));
                Assert.Equal(30, new NumberRecognitionZoneData().FontSize);
            });
        }

        [Fact]
        public void ZoneSettings_ReportZonesChanged_OnlyForOtherZonesOrAfterAZoneWasEdited()
        {
            var settings = new NumberRecognitionZoneSettings { Zones = new List<INumberRecognitionZoneData> { Zone("Arial") } };
            var changes = 0;
            settings.PropertyChanged += (s, e) => changes++;

            // Replacing the list with an equal one raises no event.
            settings.Zones = new List<INumberRecognitionZoneData> { Zone("Arial") };
            Assert.Equal(0, changes);

            settings.Zones[0].FontSize = 20;
            // Once a zone was edited, even a list equal to the edited one counts as a change, and
            // the following size 12 list counts again, giving 2.
            settings.Zones = new List<INumberRecognitionZoneData> { Zone("Arial", 20) };
            settings.Zones = new List<INumberRecognitionZoneData> { Zone("Arial") };
            Assert.Equal(2, changes);
        }

#pragma warning disable CS0612 // FontIndex: settings of older versions
        [Fact]
        public void ZoneData_KeepsSizeAndAspectLimitsInRange_AndTurnsAnOldFontIndexIntoItsName()
        {
            var zone = new NumberRecognitionZoneData { FontSize = 4, AspectRatioMinimum = 1.5, AspectRatioMaximum = 5 };
            // Each limit is brought into range: size 4 comes back as 6, maximum 5 as 2.0 and
            // minimum 1.5 as 0.9.
            Assert.Equal((6, 2.0, 0.9), (zone.FontSize, zone.AspectRatioMaximum, zone.AspectRatioMinimum));

            // An old FontIndex is turned into a font name on Assign and then cleared: 4 yields
            // Impact, and 9 yields Arial.
            zone.Assign(new NumberRecognitionZoneData { FontIndex = 4 });
            Assert.Equal(("Impact", (int?)null), (zone.Font, zone.FontIndex));
            zone.Assign(new NumberRecognitionZoneData { FontIndex = 9 });
            Assert.Equal("Arial", zone.Font);
        }
#pragma warning restore CS0612

        [Fact]
        public void ZoneData_KeepsAnAspectMinimumAboveTheFormerMaximum_WhenCopiedOrLoaded()
        {
            var saved = new NumberRecognitionZoneData { AspectRatioMaximum = 1.5, AspectRatioMinimum = 1.2 };
            var copy = new NumberRecognitionZoneData();
            // Copying and XML loading must both give back 1.2 and 1.5 unchanged, so neither limit
            // may be clamped against the receiving zone's previous value.
            copy.Assign(saved);
            Assert.Equal((1.2, 1.5), (copy.AspectRatioMinimum, copy.AspectRatioMaximum));

            var job = new XmlStorage(StoreIn.Job);
            job.Save(new NumberRecognitionZoneSettings { Zones = new List<INumberRecognitionZoneData> { saved } });
            var loaded = ((NumberRecognitionZoneSettings)job.Load(typeof(NumberRecognitionZoneSettings))).Zones.Single();
            Assert.Equal((1.2, 1.5), (loaded.AspectRatioMinimum, loaded.AspectRatioMaximum));
        }

        [Fact]
        public void ReadNumbers_CheckedByTheZonesSequence_CarryTheirDefectsIntoTheCsvEntryAndTheResultsWindow()
        {
            var zone = new NumberRecognitionZoneData { EvaluationLogic = VariableDataEvaluationLogic.Increment };
            var rule = new IncrementStrategy();
            // Starting from 41, the increment rule expects 42, 43 and so on.
            rule.Initialize("41", 0, out var error);
            Assert.Equal(DetectionLogicError.Success, error);

            var results = new[] { "42", "43", "45", null }.Select((data, i) => new ViewableInspectionResult { ID = i + 1, Data = data }).ToArray();
            results[3].DefectCode = NumberRecognitionErrorId.NotFound;

            // Evaluate returns true for a defect: 45 skips 44, and the null value carries
            // NotFound, which also fails number conversion.
            Assert.Equal(new[] { false, false, true, true }, results.Select(r => rule.Evaluate(zone, r)));
            Assert.Equal(new[] { false, false, true, true }, results.Select(r => r.IsDefect));
            // The description joins flags with '|', while the CSV field on the next line joins
            // them with ", " and stays empty for NoError; the line is ";ID;defects;data".
            Assert.Equal(new[] { "NoError", "NoError", "EvaluationFailed", "NotFound|NumberConversionFailed" }, results.Select(r => r.DefectDescription));
            Assert.Equal(new[] { ";1;;42", ";2;;43", ";3;EvaluationFailed;45", ";4;NotFound, NumberConversionFailed;" }, results.Select(r => r.CreateCsvString(r.ID)));

            var shown = new ViewableInspectionResult();
            // Assign carries ID, Data and DefectCode into the result shown in the window.
            shown.Assign(results[2]);
            Assert.Equal((3, "45", NumberRecognitionErrorId.EvaluationFailed), (shown.ID, shown.Data, shown.DefectCode));
        }

        [Fact]
        public void WithoutMIL_TheReaderReturnsTheCsvValuesInTurn_AndNotFoundOnceTheFileIsGone()
        {
            var file = Path.Combine(new XmlStorage(StoreIn.None).Directory, "results.csv");
            File.WriteAllLines(file, new[] { "0041;0042", "0043" });
            // The NoMIL argument points the CSV reader at the file in place of a live reader.
            Arguments.Instance.AddArgument("NoMIL:(.+)");
            Arguments.Instance.EvaluateArguments(new[] { "/NoMIL:" + file });

            INumberRecognition reader = new CSVNumberRecognition();
            var read = new List<string>();
            // Four reads over three values show that the values are taken across ';' and lines in
            // turn, starting over at 0041 after the last.
            for (var i = 0; i < 4; i++)
            {
                // Starting from Timeout shows that Process overwrites DefectCode with NoError.
                INumberRecognitionResult result = new NumberRecognitionResult { DefectCode = NumberRecognitionErrorId.Timeout };
                reader.Process(ref result);
                Assert.Equal(NumberRecognitionErrorId.NoError, result.DefectCode);
                read.Add(result.Data);
            }
            Assert.Equal(new[] { "0041", "0042", "0043", "0041" }, read);

            File.Delete(file);
            INumberRecognitionResult none = new NumberRecognitionResult();
            // A new reader created after the file was deleted reports NotFound with empty data.
            new CSVNumberRecognition().Process(ref none);
            Assert.Equal((NumberRecognitionErrorId.NotFound, ""), (none.DefectCode, none.Data));
        }

        [Fact]
        public void BuiltInAlphabets_IgnoreEdits_CustomOnesTakeAnyNonBlankText()
        {
            var numbers = AlphabetFactory.ASCIINumbersAlphabet;
            // Edits to a built-in alphabet are ignored, and a blank character set on a custom one
            // is rejected while its new name is taken.
            numbers.Characters = "01";
            var custom = new CustomAlphabet("Mine", "AB");
            custom.Characters = " ";
            custom.Name = "Lot";

            Assert.Equal(("0-9", "0123456789"), (numbers.Name, numbers.Characters));
            Assert.Equal(("Lot", "AB"), (custom.Name, custom.Characters));
        }
    }
}
