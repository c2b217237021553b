/*
 * Tests the roll report end to end. Each test fills the service registry with fakes inside
 * Isolated.Run. It then either asks the registered report service for a report and waits for its
 * ReportGeneratedAsync event, or drives the chart class and the creation dialog's view model
 * directly. Generated files go through ReadPdf, which checks the header, the cross-reference
 * offsets and the trailer before pulling out the drawn text strings for the assertions. The
 * reports and the XML storage files the settings use all live in a folder made for each test
 * instance and deleted with it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Brilato.Pdf;
using JalbeNix.PdfReport.Service;
using JalbeNix.PdfReport.UI;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection.RollCounter;
using TubeContracts.IO;
using TubeContracts.PdfReport;
using Xunit;
using PdfReportSettings = JalbeNix.PdfReport.Settings.PdfReportSettings;

namespace JalbeNix.PdfReport.Tests
{
    /// <summary>
    /// Report inspection info with the three setting names filled in and every tolerance and size
    /// left at zero.
    /// </summary>
    public class Inspection : IPdfReportInspectionInfo
    {
        public string ColorInspectionSettingName { get; set; } = "Color A";
        public double ColorToleranceBlue { get; set; }
        public double ColorToleranceGreen { get; set; }
        public double ColorToleranceRed { get; set; }
        public string DefectInspectionSettingName { get; set; } = "Defect A";
        public int DefectMinHeight { get; set; }
        public int DefectMinWidth { get; set; }
        public int DefectsInRadius { get; set; }
        public int DefectSize { get; set; }
        public bool? FineInspection { get; set; } = true;
        public string LightInspectionSettingName { get; set; } = "Light A";
        public double LightToleranceBlue { get; set; }
        public double LightToleranceGreen { get; set; }
        public double LightToleranceRed { get; set; }
    }

    /// <summary>
    /// Setup whose Operator and RollNumber defaults are what the first test expects in the header
    /// text; ReportsPath and the illumination settings stay null unless a test sets them.
    /// </summary>
    public class Setup : IPdfReportSetup
    {
        public string CompanyLogoFileName { get; set; } = "logo.png";
        public IIlluminationSettings IIlluminationSettings { get; set; }
        public IPdfReportInspectionInfo InspectionInfo { get; set; } = new Inspection();
        public string LogoPath { get; set; } = string.Empty;
        public string MachineName { get; set; } = "M7";
        public string Operator { get; set; } = "Ann";
        public Bitmap ReferenceImageWithExclusionRegions { get; set; }
        public string ReportsPath { get; set; }
        public int RollNumber { get; set; } = 17;
        public string TubeScanVersion { get; set; } = "7.4";
        public bool IsProductionRoll { get; set; }
    }

    public class PdfReportTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test writes into its own folder under
        /// the temp path.
        /// </summary>
        private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "PdfReportTests_" + Guid.NewGuid().ToString("N"));

        public PdfReportTests() { Directory.CreateDirectory(m_Dir); }

        /// <summary>
        /// Deletes recursively, because reports may land in a subfolder named after the job and the
        /// storage writes its own files here.
        /// </summary>
        public void Dispose() { Directory.Delete(m_Dir, true); }

        /// <summary>
        /// Registry as the program fills it: storage, roll/lane services and settings (repeat 200 mm,
        /// metric), the report settings and the report service.
        /// </summary>
        private PdfReportSettings Register(int lanes, bool notInspectedAsDefect = true)
        {
            ServiceExtensions.NoStorageSystem = false;
            // System and job storage both point at the test folder, which lets the settings test
            // save files there before this runs; CurrentReportJobName answers with a fixed job
            // name.
            Fake.Service(ServiceType.Storage, typeof(IStorageService)).Answer("SystemStorage", new XmlStorage(m_Dir, StoreIn.System))
                .Answer("JobStorage", new XmlStorage(m_Dir, StoreIn.Job)).Answer("CurrentReportJobName", "Current job");
            // The lane count sets how many lanes the report lists; for example, 40 lanes split the
            // statistics into two tables in the many-lanes test.
            Fake.Service(ServiceType.Lane, typeof(ILaneService)).Answer("LaneCount", lanes);
            Fake.Service(ServiceType.QLinkProduction, typeof(IQLinkProductionService));
            // The many-lanes test passes false here and expects no Not inspected text in its
            // report.
            Fake.Settings(SettingsType.RollCounter, typeof(IRollCounterSettings)).Answer("CountNotInspectedAsDefect", notInspectedAsDefect);
            // Each repeat is 200 mm, so 100 labels make a 20.0m roll and each defective repeat
            // adds 0.2m; Metric gives the m unit in the texts.
            Fake.Settings(SettingsType.Roll, typeof(IRollSettings)).Answer("PhysicalRepeatHeight_mm", 200d);
            Fake.Settings(SettingsType.UserIO, typeof(IUserIOSettings)).Answer("Metric", true);
            var settings = new PdfReportSettings();
            settings.Register();
            // The instance is not kept; Create later fetches the report service from the registry
            // under ServiceType.PdfReport.
            new PdfReportService();
            SettingsService.Register();
            // On failure the message lists the services that did not initialize.
            Assert.True(ServiceExtensions.Services.Initialize(), ServiceExtensions.Services.UninitializedServices);
            return settings;
        }

        /// <summary>
        /// Front light on with a flash of 15000 ticks, which the first test expects as Front light:
        /// 1500ms; no other illumination member is answered, and that report shows UV: Off.
        /// </summary>
        private static IIlluminationSettings FrontLightOnly() => (IIlluminationSettings)Fake.Of(typeof(IIlluminationSettings), typeof(IIlluminationSettings))
            .Answer("FrontLightEnabled", true).Answer("FrontLightFlashDuration", TimeSpan.FromTicks(15000)).Proxy;

        /// <summary>
        /// Starts the report as the host does and waits for ReportGeneratedAsync (null if none came).
        /// </summary>
        private static (string Path, bool Show)? Create(string name, IPdfReportSetup setup, int waitMs = 60000)
        {
            var service = (IPdfReportService)ServiceExtensions.Services[ServiceType.PdfReport];
            (string, bool)? result = null;
            var done = new ManualResetEventSlim();
            // The handler is attached before CreateReport, so an event raised during the call is
            // still caught; it stores the path and show flag and releases the wait.
            service.ReportGeneratedAsync += (path, show) => { result = (path, show); done.Set(); };
            service.CreateReport(name, setup, true);
            // Wait gives up after waitMs without throwing, so a report that never arrives leaves
            // result null; the failure tests pass 5000 to keep that wait short.
            done.Wait(waitMs);
            return result;
        }

        /// <summary>
        /// The PDF's text pieces in drawing order, after checking header, cross-reference table and
        /// trailer.
        /// </summary>
        private static List<string> ReadPdf(string path)
        {
            string pdf = File.ReadAllText(path, Encoding.GetEncoding(28591));
            Assert.StartsWith("%PDF-1.4", pdf);
            Assert.EndsWith("%%EOF\n", pdf);
            // startxref holds the position of the cross-reference section, and the text there must
            // begin with xref.
            int xref = int.Parse(Regex.Match(pdf, @"startxref\n(\d+)").Groups[1].Value);
            Assert.StartsWith("xref", pdf.Substring(xref));
            // Only in-use entries (generation 00000, flag n) are taken; the loop then requires the
            // i-th one to point at object i + 1, so the writer must number objects from 1 without
            // gaps.
            var offsets = Regex.Matches(pdf.Substring(xref), @"(\d{10}) 00000 n").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToList();
            for (int i = 0; i < offsets.Count; i++) Assert.StartsWith((i + 1) + " 0 obj", pdf.Substring(offsets[i]));
            // Text pieces are read from the page contents, not from the JPEG data.
            pdf = Regex.Replace(pdf, "/DCTDecode.*?endstream", string.Empty, RegexOptions.Singleline);
            // Each literal string shown with Tj is captured, including backslash escapes such as
            // \) inside it; the second replace drops every escaping backslash, so (A\(1\)) yields
            // A(1).
            return Regex.Matches(pdf, @"\(((?:\\.|[^\\)])*)\) Tj").Cast<Match>().Select(m => Regex.Replace(m.Groups[1].Value, @"\\(.)", "$1")).ToList();
        }

        [Fact]
        public void RollReport_IsWrittenAsPdf_WithSummaryChartStatisticsAndSettings()
        {
            Isolated.Run(() =>
            {
                // Four lanes of 100 labels give 400 labels, so the four lane defects below make
                // Total Number of Defect Labels 4 (1.0%).
                var settings = Register(4);
                // With grouping by job name the report goes into a subfolder; the assertions below
                // show Job A_1 becoming JOBA1.
                settings.GroupByJobName = true;
                settings.CompanyName = "ACME Labels";
                // Roll 17 with 100 labels. By the expected statistics each tuple is label,
                // zero-based lane and size, so the defects sit on repeats 10, 50 and 70: three
                // repeats of 0.2m give 0.6m (3.0%).
                SyntheticRoll.Counter(17, 100, (10, 0, LaneDefectSize.Small), (10, 1, LaneDefectSize.Large), (50, 1, LaneDefectSize.Medium), (70, 3, LaneDefectSize.Large));
                var setup = new Setup { ReportsPath = m_Dir, IIlluminationSettings = FrontLightOnly(), ReferenceImageWithExclusionRegions = new Bitmap(40, 20) };

                var report = Create("Job A_1", setup);

                Assert.NotNull(report);
                Assert.True(report.Value.Show);
                // The file name is REPORT_, the cleaned job name, the roll, and a stamp of five
                // dash-separated numbers.
                Assert.Matches(@"REPORT_JOBA1_17_\d{4}-\d\d-\d\d-\d\d-\d\d\.pdf$", report.Value.Path);
                Assert.Equal(Path.Combine(m_Dir, "JOBA1"), Path.GetDirectoryName(report.Value.Path));
                var text = ReadPdf(report.Value.Path);
                Assert.Contains("ACME Labels", text);
                Assert.Contains("TubeScan Roll Report", text);
                Assert.Contains("Operator: Ann", text);
                Assert.Contains("Job: Job A_1", text);
                Assert.Contains("Roll Number: 17", text);
                Assert.Contains("Total Number of Defect Labels: 4 (1.0%)", text);
                Assert.Contains("Length of Roll (in/ft): 20.0m", text);
                Assert.Contains("Length of Defective Repeats (in/ft): 0.6m (3.0%)", text);
                // Chart page: lane labels; statistics: lane 2 has one large and one medium defect
                // of 100 labels.
                Assert.Contains("L04", text);
                // Jumps to the statistics header and then to the first text 2 after it, which is
                // the row label of lane 2, numbered from 1. The six texts from there are that row:
                // one medium and one large, each 0.2m and 1 of 100 labels, and the total 2 / 0.4m
                // (2.0%).
                Assert.Equal(new[] { "2", "0", "1 / 0.2m (1.0%)", "1 / 0.2m (1.0%)", "0", "2 / 0.4m (2.0%)" }, text.SkipWhile(t => t != "Number and Rate of Defects").SkipWhile(t => t != "2").Take(6));
                Assert.Contains("Front light: 1500ms", text);
                Assert.Contains("UV: Off", text);
                // With four lanes the report has three pages: summary, chart, and statistics with
                // settings.
                Assert.Contains("Page 3 of 3", text);
                // The raw file is read here because ReadPdf strips the DCTDecode streams; an image
                // is embedded as a JPEG stream.
                Assert.Contains("/Filter /DCTDecode", File.ReadAllText(report.Value.Path));
            });
        }

        [Fact]
        public void DefectHistoryChart_DrawsLaneLabels_AndOneMarkPerSpotWithTheLargestSize()
        {
            Isolated.Run(() =>
            {
                Register(2);
                // Roll 3 with 20 labels; lane 0 has a small and a large defect on the same label 5
                // and lane 1 a medium one, so one mark per spot means two marks.
                var counter = (IRollCounterRead)SyntheticRoll.Counter(3, 20, (5, 0, LaneDefectSize.Small), (5, 0, LaneDefectSize.Large), (5, 1, LaneDefectSize.Medium)).Proxy;
                var document = new PdfDocument(PdfDocumentFormat.A4);
                document.SetNewFooterInCentimeters(1d, 0.25d, 0.25d);
                PdfPage page = document.NewPage();

                new PdfRollDefectHistoryChart(page, 0, 0, page.PageInnerArea.Width, page.PageInnerArea.Height, 2, LaneDefectSize.Small, 20, counter).SaveToDocument();
                document.SaveAllPagesToDocument();
                string file = Path.Combine(m_Dir, "chart.pdf");
                document.SaveToFile(file);

                var text = ReadPdf(file);
                Assert.Contains("L01", text);
                Assert.Contains("L02", text);
                // Marks and legend lines are 8 points thick here (entry height clipped to 8).
                var widths = Regex.Matches(File.ReadAllText(file), @"8 w 0 0 0 RG\n(\S+) \S+ m\n(\S+) \S+ l")
                    .Cast<Match>().Select(m => Math.Round(double.Parse(m.Groups[2].Value) - double.Parse(m.Groups[1].Value))).ToList();
                // The five lines are legend entries and marks. The small length appears only once,
                // while the largest appears twice, so lane 0's small defect got no mark of its own
                // beside its large one.
                Assert.Equal(5, widths.Count);
                double small = widths.Min();
                Assert.Single(widths, w => w == small);
                Assert.Equal(2, widths.Count(w => w == widths.Max()));
            });
        }

        [Fact]
        public void ReportDialog_TakesNameAndRoll_KeepsOperatorsInTheSettings_AndConfirms()
        {
            Isolated.Run(() =>
            {
                var settings = Register(1);
                SyntheticRoll.Counter(17, 10);
                settings.UseLastReportName = true;
                settings.LastReportName = "Job B";
                settings.RecentOperators = new ObservableCollection<string> { "Ann", "Bob" };
                var vm = new PdfReportCreationViewModel();
                (string, int, bool)? confirmed = null;
                vm.Confirmation += (name, roll, production) => confirmed = (name, roll, production);

                // Prepare takes the last report name because UseLastReportName is set, roll 17
                // from the counter, and the first recent operator as current.
                vm.Prepare();
                Assert.Equal(("Job B", 17, "Ann"), (vm.ReportName, vm.RollNumber, vm.CurrentOperator));
                Assert.Equal(new[] { "Ann", "Bob" }, vm.Operators);

                // Adding puts the new name first in both the settings and the view model's list,
                // and selects it.
                vm.CommandAddOperator.Execute("Cy");
                Assert.Equal(new[] { "Cy", "Ann", "Bob" }, settings.RecentOperators);
                Assert.Equal(new[] { "Cy", "Ann", "Bob" }, vm.Operators);
                Assert.Equal("Cy", vm.CurrentOperator);

                vm.CurrentOperator = "Bob";
                // OK raises Confirmation with name, roll and a production flag (false here) and
                // moves the chosen operator to the front of the recent list.
                vm.Ok.Execute(null);
                Assert.Equal(("Job B", 17, false), confirmed);
                Assert.Equal(new[] { "Bob", "Cy", "Ann" }, settings.RecentOperators);
            });
        }

        [Fact]
        public void ReportSettings_LoadFromTheSystemFile_ExceptTheDefectSizeFilterWhichComesWithTheJob()
        {
            // Files are saved before Isolated.Run, so the settings registered inside it find them
            // in the system and job stores of the same folder.
            new XmlStorage(m_Dir, StoreIn.System).Save(new PdfReportSettings { CompanyName = "ACME", InspectionDefectSizeToPdfReport = LaneDefectSize.Large, RecentOperators = new ObservableCollection<string> { "Ann" } });
            new XmlStorage(m_Dir, StoreIn.Job).Save(new PdfReportSettings { CompanyName = "Other", InspectionDefectSizeToPdfReport = LaneDefectSize.Medium });
            Isolated.Run(() =>
            {
                var settings = Register(1);

                Assert.Same(settings, ServiceExtensions.Settings[SettingsType.PdfReport]);
                // Company name and operators come from the system file, with CurrentOperator its
                // first operator; the size filter is Medium from the job file, not Large.
                Assert.Equal(("ACME", "Ann", LaneDefectSize.Medium), (settings.CompanyName, settings.CurrentOperator, settings.InspectionDefectSizeToPdfReport));
            });
        }

        [Fact]
        public void ManyLanes_SplitIntoTablesOf31_WithTotalsOverAllLanesUnderTheLast_AndTheFilterApplied()
        {
            Isolated.Run(() =>
            {
                // 40 lanes of 10 labels give 400 labels; not-inspected labels are not counted as
                // defects.
                var settings = Register(40, notInspectedAsDefect: false);
                settings.InspectionDefectSizeToPdfReport = LaneDefectSize.Medium;
                // The Medium filter drops the small defect on lane 1, leaving one medium on lane 1
                // (index 0), one medium on lane 35 (index 34) and two large on lane 40 (index 39).
                SyntheticRoll.Counter(5, 10, (1, 0, LaneDefectSize.Small), (2, 0, LaneDefectSize.Medium), (3, 34, LaneDefectSize.Medium), (4, 39, LaneDefectSize.Large), (5, 39, LaneDefectSize.Large));

                var text = ReadPdf(Create("Job", new Setup { ReportsPath = m_Dir }).Value.Path);

                // Pages: summary, chart, lanes 1-31, lanes 32-40 with the size table and settings.
                Assert.Contains("Page 4 of 4", text);
                // Lane 40's row label is where the next assertion starts. Skip(5) passes that
                // row's five texts, and the next five are the totals: 2 medium and 2 large, each
                // 0.4m and 0.5% of 400, and 4 / 0.8m (1.0%) in all.
                Assert.Contains("40", text);
                // Small defects are below the filter; totals add lane 1 (first table) and lanes 35
                // and 40 (second table) out of 400 labels.
                Assert.Equal(new[] { "Total", "0", "2 / 0.4m (0.5%)", "2 / 0.4m (0.5%)", "4 / 0.8m (1.0%)" }, text.SkipWhile(t => t != "Number and Rate of Defects").SkipWhile(t => t != "40").Skip(5).Take(5));
                Assert.DoesNotContain("Not inspected", text);
            });
        }

        [Fact]
        public void ReportThatCannotBeWritten_IsOnlyLogged_AndRaisesNoEvent()
        {
            Isolated.Run(() =>
            {
                Register(1);
                SyntheticRoll.Counter(1, 10);
                // A plain file sits at the reports path, so the report cannot be written below it.
                string notAFolder = Path.Combine(m_Dir, "file");
                File.WriteAllText(notAFolder, string.Empty);

                // No event comes within 5 seconds, so Create returns null.
                Assert.Null(Create("Job", new Setup { ReportsPath = notAFolder }, 5000));
            });
        }

        [Fact]
        public void JobNameWithASlash_GivesAReportInTheReportsFolder()
        {
            Isolated.Run(() =>
            {
                Register(1);
                SyntheticRoll.Counter(1, 10);

                // The slash is removed from the name, so no subfolder is made and the file lands
                // directly in the reports folder.
                var report = Create("Job/7", new Setup { ReportsPath = m_Dir }, 5000);

                Assert.NotNull(report);
                Assert.Equal(m_Dir, Path.GetDirectoryName(report.Value.Path));
                // The 1 is the roll given to SyntheticRoll.Counter, not the 17 of
                // Setup.RollNumber.
                Assert.StartsWith("REPORT_JOB7_1_", Path.GetFileName(report.Value.Path));
            });
        }

        [Fact]
        public void AddingOperators_KeepsTenAtMost_AndDropsEarlierCopiesWhateverTheirCase()
        {
            Isolated.Run(() =>
            {
                var settings = Register(1);
                // Ten operators, Op1 to Op10, already fill the list to its limit.
                settings.RecentOperators = new ObservableCollection<string>(Enumerable.Range(1, 10).Select(i => "Op" + i));
                var vm = new PdfReportCreationViewModel();

                // OP3 replaces Op3 although the case differs, goes to the front, and the list
                // stays at ten.
                vm.CommandAddOperator.Execute("OP3");
                Assert.Equal(new[] { "OP3", "Op1", "Op2", "Op4", "Op5", "Op6", "Op7", "Op8", "Op9", "Op10" }, settings.RecentOperators);
                // A name not yet in the list pushes out the last one, Op10, to keep ten.
                vm.CommandAddOperator.Execute("New");
                Assert.Equal(10, settings.RecentOperators.Count);
                Assert.Equal(new[] { "New", "OP3" }, settings.RecentOperators.Take(2));
                Assert.DoesNotContain("Op10", settings.RecentOperators);
            });
        }
    }
}
