/*
 * Builds a roll inspection report as a PDF and saves it under the configured reports folder. The
 * public CreateReport overload starts a thread-pool task, so it returns at once. That task calls
 * the private CreateReport, which reads the roll counter and the settings. It then adds pages in a
 * fixed order: the summary page, the defect-history chart page, then the per-lane and per-size
 * statistics with the inspection settings text. Settings and services are looked up from the
 * service registry on every access. The illumination settings are kept in a static field that
 * GetFlashText reads while the statistics text is built.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using NLog;
using Brilato.Pdf;
using JalbeNix.PdfReport.Resources;
using JalbeNix.ServiceRegistry;
using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Enums.Extensions;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection.RollCounter;
using TubeContracts.PdfReport;
using TubeContracts.Localization;
using TubeResources;

namespace JalbeNix.PdfReport.Service
{
    /// <summary>
    /// Implements IService and IPdfReportService. The work is done by static helpers that share one
    /// PdfDocument passed along as a parameter.
    /// </summary>
    public class PdfReportService : IService, IPdfReportService
    {
        #region Constants

        /// <summary>
        /// Largest number of lanes put into one defect-rate table chunk when the lanes are split
        /// across several tables.
        /// </summary>
        private const int MAX_LANES_ON_PAGE = 31;
        /// <summary>
        /// If the last lane chunk has more rows than this, the defect-size table is saved on a new
        /// page instead of below the last rate table.
        /// </summary>
        private const int MAX_LANES_WITH_DEFECTSIZETABLE = 25;
        /// <summary>
        /// Lane counts above this are split into chunks of up to MAX_LANES_ON_PAGE; at or below it,
        /// a single table with a footer is built.
        /// </summary>
        private const int MAX_LANES_FOR_SINGLE_PAGE = 16;

        #endregion

        #region Members

        private static NLog.Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Static, so it is shared by every instance and every report run. CreateReport sets it
        /// from the setup before the statistics pages call GetFlashText.
        /// </summary>
        private static IIlluminationSettings m_IlluminationSettings;

        #endregion

        public PdfReportService()
        {
            // Registers this instance with the service registry from the constructor, so creating
            // it is enough to make it reachable by ServiceType.PdfReport.
            this.Register();
        }

        #region Implementation of IService

        public ServiceType ServiceType => ServiceType.PdfReport;

        #endregion

        #region Properties

        /// <summary>
        /// Passed to the roll counter service to pick which counter the report reads. It is read
        /// when the background task runs, not when CreateReport is called.
        /// </summary>
        public bool UseCurrentRoll { get; set; }

        #endregion

        #region Implementation of IPdfReportService

        /// <summary>
        /// Raised from the background task with the saved file path and the caller's show flag. It
        /// starts with an empty handler, so it can be invoked without a null check.
        /// </summary>
        public event Action<string, bool> ReportGeneratedAsync = (e, o) => { };

        /// <summary>
        /// Returns before the report exists. Any exception from building or saving is logged and
        /// not rethrown. The event fires only when a non-blank path came back, so a failed run
        /// raises nothing.
        /// </summary>
        public void CreateReport(string reportName, IPdfReportSetup setup, bool show)
        {
            string pdfFileName = string.Empty;

            Task.Run(() =>
            {
                try
                {
                    pdfFileName = this.CreateReport(reportName, this.UseCurrentRoll, setup);
                }
                catch (Exception e)
                {
                    log.Error(e, "Failed to create PDF Report for roll number {0} and name {1}", setup.RollNumber, reportName);
                }

                if (!string.IsNullOrWhiteSpace(pdfFileName))
                {
                    this.ReportGeneratedAsync(pdfFileName, show);
                }
            });
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gathers the roll counts, sets up the header and footer, adds the pages in order and
        /// saves the file. It returns the full path of the saved PDF.
        /// </summary>
        private string CreateReport(string reportName, bool currentRoll, IPdfReportSetup setup)
        {
            #region setup

            // Always Default here; every text area on every page is created with this value.
            PdfTextLanguage PrefferedLanguage = PdfTextLanguage.Default;

            //set probable or validate raconstructed roll length corresponding to roll repeat corcouter settings 
            bool m_CountNotInspactedAsBad = m_RollCounterSettings.CountNotInspectedAsDefect;
            // Every count below is read from this one counter instance, so all pages describe the
            // same roll snapshot.
            IRollCounterRead rollCounter = m_RollCounter.GetCounter(currentRoll);
            // The repeat count is passed to each counter query as the range to count over.
            int numberOfRepeats = rollCounter.GetRepeatCount();
            int numberOfLanes = m_LaneService.LaneCount;

            // Must be set before GenerateStatisticPages runs, because GetFlashText reads the
            // static field and returns an empty string while it is null.
            m_IlluminationSettings = setup.IIlluminationSettings;

            #region create date+time+PDF file name

            DateTime CreationTimeName = DateTime.Now;
            // Shown on the first page in yyyy-MM-dd HH:mm form. The file name later uses dashes in
            // place of the space and colon.
            string dateTimeString = CreationTimeName.Year.ToString("0000") + "-" + CreationTimeName.Month.ToString("00") + "-" + CreationTimeName.Day.ToString("00") + " " + CreationTimeName.Hour.ToString("00") + ":" + CreationTimeName.Minute.ToString("00");
            #endregion

            #region create text array for create report PDF

            // The lowest defect size that counts. Size columns below this level show zero in the
            // tables.
            LaneDefectSize filter = m_PdfReportSettings.InspectionDefectSizeToPdfReport;
            // Image count of one lane. CreateReport passes it both as the numberOfRepeats argument
            // of GeneratePage1 and as the chart guard of GeneratePage2.
            int numberOfLabels = rollCounter.GetImageCountOfLane(numberOfRepeats); //this is a number of labels on one line (over all lines)
            int numberOfLabelsTotal = rollCounter.GetImageCount(numberOfRepeats); //this is a total number of labels (on all lines) labels defective
            int numberOfDefectiveLabelsTotal = rollCounter.GetDefectiveImageCount(m_CountNotInspactedAsBad, filter, numberOfRepeats); //this is a total number of defective labels (on all lines)
            // Percentage of defective images over all images, for example 12 of 480 gives 2.5,
            // shown as "2.5".
            double numberOfDefectsTotalInPercent = (double)numberOfDefectiveLabelsTotal / numberOfLabelsTotal * 100.0f; //this is a total number of defective labels in percent (from all images)
            string String_numberOfDefectsTotalInPercent = numberOfDefectsTotalInPercent.ToString("0.0");
            #endregion

            #region create PDF Document mit contents | Header and Footer

            // Every page, image and table below is created from this document object. It must be
            // saved with SaveAllPagesToDocument before SaveToFile.
            PdfDocument reportPdfDocument = new PdfDocument(PdfDocumentFormat.A4);
            PdfPageHeader reportPdfHeader = reportPdfDocument.SetNewHeaderInCentimeters(2d, 0.25d, 0.25d);
            reportPdfHeader.LeftContent.Value = m_PdfReportSettings.CompanyName + "\n" +
                                                m_PdfReportSettings.AddressLine1 + "\n" +
                                                m_PdfReportSettings.AddressLine2 + "\n" +
                                                m_PdfReportSettings.AddressLine3;
            PdfImage customImage = null;
            // The logo is optional. If the combined path does not exist, the header's right side
            // is set to null instead of an image.
            string customLogoFullName = Path.Combine(setup.LogoPath, setup.CompanyLogoFileName);
            if (File.Exists(customLogoFullName))
            {
                customImage = reportPdfDocument.NewImage(customLogoFullName);
            }
            reportPdfHeader.RightContent.Value = customImage;
            PdfPageFooter reportPdfFooter = reportPdfDocument.SetNewFooterInCentimeters(1d, 0.25d, 0.25d);
            reportPdfFooter.LeftContent.Value = string.Format("Roll report created by TubeScan {0}. JalbeNix GmbH.", setup.TubeScanVersion);
            // Page counter token wrapping the translated "page m of n" pattern. GeneratePage2
            // writes the same token into its replacement footer.
            reportPdfFooter.RightContent.Value = "$PAGEMOFN(\"" + Translations.PAGE_M_OF_N + "\")$";

            PdfTextFont headerFont = reportPdfHeader.LeftContent.Font;
            PdfTextFont defaultLTFont = new PdfTextFont("Verdana", 10f);
            // The headline font has twice the em height of the header font. The paragraph headline
            // font keeps the same size in bold.
            PdfTextFont headlineFont = new PdfTextFont(headerFont.Name, 2 * headerFont.EmHeightInPoints);
            PdfTextFont paragraphHeadlineFont = new PdfTextFont(headerFont.Name, headerFont.EmHeightInPoints, FontStyle.Bold);

            #endregion

            #endregion

            #region generate pages

            // Pages are added in call order. GenerateStatisticPages writes onto the last page that
            // exists after its tables are saved, so it must run last.
            GeneratePage1(reportName, setup, PrefferedLanguage, dateTimeString, numberOfLabels, numberOfLabelsTotal, numberOfDefectiveLabelsTotal, String_numberOfDefectsTotalInPercent, reportPdfDocument, defaultLTFont, headlineFont, rollCounter, filter);
            GeneratePage2(rollCounter, numberOfRepeats, numberOfLanes, filter, numberOfLabels, reportPdfDocument);
            GenerateStatisticPages(setup, PrefferedLanguage, m_CountNotInspactedAsBad, rollCounter, numberOfRepeats, numberOfLanes, numberOfDefectiveLabelsTotal, String_numberOfDefectsTotalInPercent, reportPdfDocument, headerFont, defaultLTFont, paragraphHeadlineFont, filter);

            // Commits the pages to the document before the file is written.
            reportPdfDocument.SaveAllPagesToDocument();
            #endregion

            #region create folder and store PDF Document

            // Spaces and underscores are removed and the name upper-cased, then invalid file name
            // characters are dropped. For example "Job A_1" becomes "JOBA1". The cleaned name is
            // also the subfolder name when grouping by job.
            string fileName = reportName.Replace(" ", "");
            fileName = fileName.Replace("_", "");
            fileName = fileName.ToUpper();
            fileName = string.Concat(fileName.Split(Path.GetInvalidFileNameChars()));

            string rollNumberString = rollCounter.RollNumber.ToString(); ;
            string logTimeString = CreationTimeName.Year.ToString("0000") + "-" + CreationTimeName.Month.ToString("00") + "-" + CreationTimeName.Day.ToString("00") + "-" + CreationTimeName.Hour.ToString("00") + "-" + CreationTimeName.Minute.ToString("00");
            // The result has the form REPORT_<name>_<roll number>_<yyyy-MM-dd-HH-mm>.pdf, which
            // keeps the colon out of the file name.
            string reportFileName = "REPORT_" + fileName + "_" + rollNumberString + "_" + logTimeString + ".pdf";

            // With GroupByJobName set, each job gets its own subfolder under the reports path.
            // Directory.CreateDirectory does nothing if the folder already exists.
            string reportPath = m_PdfReportSettings.GroupByJobName ? Path.Combine(setup.ReportsPath, fileName) : setup.ReportsPath;
            Directory.CreateDirectory(reportPath);

            reportFileName = Path.Combine(reportPath, reportFileName);
            // Any failure while writing goes up to the background task in the public CreateReport,
            // which logs it.
            reportPdfDocument.SaveToFile(reportFileName);
            return reportFileName;
            #endregion
        }

        /// <summary>
        /// Summary page: a centred title, two text columns in the upper half, and an optional
        /// reference image in the lower half. Despite its name, numberOfRepeats holds the per-lane
        /// image count that CreateReport passes in.
        /// </summary>
        private static void GeneratePage1(string reportName, IPdfReportSetup setup, PdfTextLanguage PrefferedLanguage, string dateTimeString, int numberOfRepeats, int numberOfLabelsTotal, int numberOfDefectiveLabelsTotal, string String_numberOfDefectsTotalInPercent, PdfDocument reportPdfDocument, PdfTextFont defaultLTFont, PdfTextFont headlineFont, IRollCounterRead rollCounter, LaneDefectSize filter)
        {
            #region First Page - ERSTE SEITE

            #region create First Page
            PdfPage firstPage = reportPdfDocument.NewPage();
            #endregion

            #region create custom headline "Roll report created by TubeScan" -- should be "TubeScan Roll-Report" ... changed from TSColor

            string rollReportString = "TubeScan " + Translations.ROLL_REPORT;
            // The title area is one headline line tall at the top of the inner page area. The text
            // columns below are shifted down by the same height.
            PdfArea reportHeadlineArea = new PdfArea(reportPdfDocument, firstPage.PageInnerArea.PosX, firstPage.PageInnerArea.PosY, firstPage.PageInnerArea.Width, headlineFont.LineSpacingInPoints);
            PdfTextArea reportHeadlineTextArea = new PdfTextArea(headlineFont, Color.Black, reportHeadlineArea, ContentAlignment.TopCenter, rollReportString, PrefferedLanguage);
            firstPage.Add(reportHeadlineTextArea);
            #endregion

            #region create labels/lengths information strings

            double repeatHeight = m_RollSettings.PhysicalRepeatHeight_mm;

            // Total length in metres is the count times the repeat height in millimetres, divided
            // by 1000. GetLengthString repeats this conversion for display.
            double totalLength = numberOfRepeats * repeatHeight / 1000;
            string totalLengthString = GetLengthString(numberOfRepeats);
            string totalLengthOfLabelsString = GetLengthString(numberOfLabelsTotal);

            // Takes the repeat range from the counter itself rather than from the passed count.
            int noOfDefectiveRepeatsAll = rollCounter.GetDefectiveRepeatCount(m_RollCounterSettings.CountNotInspectedAsDefect, filter, rollCounter.GetRepeatCount());
            // Good length is the rest after defective repeats. For example, 1000 repeats with 40
            // defective at 200 mm give 200 m total, 192 m good and 8 m bad, shown as 96.0% and
            // 4.0%.
            double good_repeats = numberOfRepeats - noOfDefectiveRepeatsAll;
            double good_length = good_repeats * repeatHeight / 1000;
            string goodLengthString = GetLengthString(good_repeats);
            double bad_length = totalLength - good_length;
            string badLengthString = GetLengthString(numberOfRepeats - good_repeats);
            // Uses the roll-wide defective image count, so it can differ from the defective repeat
            // length when several lanes fail on the same repeat.
            double defectiveLength = numberOfDefectiveLabelsTotal * repeatHeight / 1000;
            string defectiveLengthString = GetLengthString(numberOfDefectiveLabelsTotal);
            #endregion

            #region create left upper info text

            StringBuilder LeftCorpusText = new StringBuilder();
            // The left column fills eight lines before the labels-per-lane line. That holds for
            // both branches below, since each adds two lines.
            LeftCorpusText.AppendLine();
            LeftCorpusText.AppendFormat("{0}: {1}", UserMessages.OPERATOR, setup.Operator).AppendLine();
            LeftCorpusText.AppendFormat("{0}: {1}", Translations.MACHINE_NUMBER, setup.MachineName).AppendLine();
            LeftCorpusText.AppendFormat("{0}: {1}", Translations.TIME, dateTimeString).AppendLine();
            LeftCorpusText.AppendLine();
            // A production roll shows only the report name as the roll; otherwise the name is
            // shown as the job plus a separate roll number line.
            if (setup.IsProductionRoll)
            {
                LeftCorpusText.AppendFormat("{0}: {1}", UserMessages.ROLL, reportName).AppendLine();
                LeftCorpusText.AppendLine();
            }
            else
            {
                LeftCorpusText.AppendFormat("{0}: {1}", Translations.JOB, reportName).AppendLine();
                LeftCorpusText.AppendFormat("{0}: {1}", Translations.ROLL_NUMBER, setup.RollNumber).AppendLine();
            }
            LeftCorpusText.AppendLine();
            LeftCorpusText.AppendFormat("{0}: {1}", Translations.NUMBER_OF_LABELS_PER_LANE, numberOfRepeats).AppendLine();
            LeftCorpusText.AppendFormat("{0}: {1}", Translations.NUMBER_OF_LABELS_TOTAL, numberOfLabelsTotal).AppendLine();
            LeftCorpusText.AppendFormat("{0}: {1} ({2}%)", Translations.NUMBER_OF_DEFECT_LABELS_TOTAL, numberOfDefectiveLabelsTotal, String_numberOfDefectsTotalInPercent).AppendLine();

            // Covers the full inner width of the upper half, below the headline.
            PdfArea leftCorpusTextArea = new PdfArea(reportPdfDocument, firstPage.PageInnerArea.PosX, firstPage.PageInnerArea.PosY + headlineFont.LineSpacingInPoints, firstPage.PageInnerArea.Width, (firstPage.PageInnerArea.Height / 2d) - headlineFont.LineSpacingInPoints);
            PdfTextArea leftCorpusTextReportArea = new PdfTextArea(defaultLTFont, Color.Black, leftCorpusTextArea, ContentAlignment.TopLeft, LeftCorpusText.ToString(), PrefferedLanguage);
            firstPage.Add(leftCorpusTextReportArea);
            #endregion

            #region create right upper length information text

            StringBuilder RightCorpusText = new StringBuilder();
            // Eight blank lines push the first length line down to the line of the left column's
            // labels-per-lane entry, so the two columns read side by side.
            RightCorpusText.AppendLine();
            RightCorpusText.AppendLine();
            RightCorpusText.AppendLine();
            RightCorpusText.AppendLine();
            RightCorpusText.AppendLine();
            RightCorpusText.AppendLine();
            RightCorpusText.AppendLine();
            RightCorpusText.AppendLine();
            RightCorpusText.AppendFormat("{0}: {1}", Translations.LENGTH_ROLL_TOTAL, totalLengthString).AppendLine();
            RightCorpusText.AppendFormat("{0}: {1}", Translations.LENGTH_IMAGES_TOTAL, totalLengthOfLabelsString).AppendLine();
            // Each percentage is divided by totalLength. With a zero count the double division
            // gives no finite value.
            RightCorpusText.AppendFormat("{0}: {1} ({2:0.0}%)", Translations.LENGTH_IMAGES_DEFECTIVE, defectiveLengthString, defectiveLength / totalLength * 100.0).AppendLine();
            RightCorpusText.AppendFormat("{0}: {1} ({2:0.0}%)", Translations.LENGTH_REPEATS_DEFECTIVE, badLengthString, bad_length / totalLength * 100.0).AppendLine();
            RightCorpusText.AppendFormat("{0}: {1} ({2:0.0}%)", Translations.LENGTH_ROLL_GOOD, goodLengthString, good_length / totalLength * 100.0).AppendLine();

            // Starts at half the inner width and covers the right half of the upper area.
            PdfArea rightCorpusTextArea = new PdfArea(reportPdfDocument, firstPage.PageInnerArea.PosX + firstPage.PageInnerArea.Width / 2d, firstPage.PageInnerArea.PosY + headlineFont.LineSpacingInPoints, firstPage.PageInnerArea.Width / 2d, (firstPage.PageInnerArea.Height / 2d) - headlineFont.LineSpacingInPoints);
            PdfTextArea rightCorpusTextReportArea = new PdfTextArea(defaultLTFont, Color.Black, rightCorpusTextArea, ContentAlignment.TopLeft, RightCorpusText.ToString(), PrefferedLanguage);
            firstPage.Add(rightCorpusTextReportArea);
            #endregion

            #region create lower image
            // The reference image is drawn only when the setup supplies one. It fills the lower
            // half of the inner area.
            if (setup.ReferenceImageWithExclusionRegions != null)
            {
                PdfUserImage exclusionImage = reportPdfDocument.NewUserImage(setup.ReferenceImageWithExclusionRegions);
                firstPage.AddContent(exclusionImage, 0, firstPage.PageInnerArea.Height / 2, firstPage.PageInnerArea.Width, firstPage.PageInnerArea.Height / 2);
            }
            #endregion
            #endregion
        }

        #region metric or imperial support

        private static string GetMetricOrImperialLengthString(double length_m)
        {
            // The imperial unit carries a leading space, so output reads like "500.0m" or "1640.4
            // ft".
            string unit = m_UserIOSettings.Metric ? "m" : " ft";
            return string.Format("{0:0.0}{1}", m_UserIOSettings.Metric ? length_m : AuxiliaryFunctions.Convert.Length.From_m_To_ft(length_m), unit);
        }
        /// <summary>
        /// Converts a repeat or image count to a length through the repeat height. For example,
        /// 2000 at 250 mm gives 500 m.
        /// </summary>
        private static string GetLengthString(double repeatCount)
        {
            return GetMetricOrImperialLengthString(repeatCount * m_RollSettings.PhysicalRepeatHeight_mm / 1000.0);
        }

        #endregion

        /// <summary>
        /// Always adds a page. The chart and its footer are added only when there are images on a
        /// lane, so with zero the page stays empty.
        /// </summary>
        private static void GeneratePage2(IRollCounterRead rollCounter, int repeatCount, int numberOfLanes, LaneDefectSize filter, int numberOfLabelLines, PdfDocument reportPdfDocument)
        {
            #region Second Page
            PdfPage secondPage = reportPdfDocument.NewPage();
            #region create chart with rolldata over lane/repeat
            if (numberOfLabelLines > 0)
            {
                PdfRollDefectHistoryChart rollDefectHistoryPdfChart = new PdfRollDefectHistoryChart(secondPage, 0, 0, secondPage.PageInnerArea.Width, secondPage.PageInnerArea.Height, numberOfLanes, filter, repeatCount, rollCounter);
                // The chart page gets its own footer with only the page counter on the right,
                // replacing the document footer set in CreateReport.
                PdfPageFooter footer_for_graph = secondPage.PdfDocument.CreateFooterInCentimeters(1, 0.25, 0.25);
                footer_for_graph.RightContent.Value = "$PAGEMOFN(\"" + Translations.PAGE_M_OF_N + "\")$";
                secondPage.OverwriteFooter(footer_for_graph);
                rollDefectHistoryPdfChart.SaveToDocument();
            }
            #endregion

            #endregion
        }

        /// <summary>
        /// Adds the per-lane defect-rate tables, the roll-wide defect-size table and the inspection
        /// settings text. Where each part lands depends on how many lanes end up in the last table
        /// chunk.
        /// </summary>
        private static void GenerateStatisticPages(IPdfReportSetup setup, PdfTextLanguage PrefferedLanguage, bool countNotInspactedAsBad, IRollCounterRead rollCounter, int repeatCount, int numberOfLanes, int numberOfDefectsTotal, string String_numberOfDefectsTotalInPercent, PdfDocument reportPdfDocument, PdfTextFont defaultFont, PdfTextFont defaultLTFont, PdfTextFont paragraphHeadlineFont, LaneDefectSize filter)
        {
            #region Statistical analysis page

            List<PdfTable> defectTables = new List<PdfTable>();

            // Passed by ref into each CreateDefectRateTable call, so the footer of the last chunk
            // shows sums over all lanes.
            int totalSmallDefects = 0;
            int totalMediumDefects = 0;
            int totalLargeDefects = 0;

            bool createDefectSizeTable = false;
            int addedLaneSize = 0;
            // Example: 40 lanes give chunks 0–31 and 31–40, and only the second gets a footer. The
            // last chunk has 9 lanes, so the size table follows on the same page. The settings
            // text stays at three quarters of that page.
            if (numberOfLanes > MAX_LANES_FOR_SINGLE_PAGE)
            {
                int remainingLanes = numberOfLanes;
                int pageStartIndex = 0;
                while (remainingLanes > 0)
                {
                    int newLanesMaxIndex = pageStartIndex + System.Math.Min(MAX_LANES_ON_PAGE, remainingLanes);
                    PdfTable table = CreateDefectRateTable(pageStartIndex, newLanesMaxIndex, rollCounter, filter, countNotInspactedAsBad, repeatCount, numberOfDefectsTotal, reportPdfDocument, defaultFont, Rectangle.Empty, newLanesMaxIndex == numberOfLanes, ref totalSmallDefects,
                        ref totalMediumDefects, ref totalLargeDefects);
                    defectTables.Add(table);
                    // Only the last chunk's size survives the loop. It decides both where the size
                    // table goes and whether the settings text needs a new page.
                    addedLaneSize = newLanesMaxIndex - pageStartIndex;
                    createDefectSizeTable = addedLaneSize > MAX_LANES_WITH_DEFECTSIZETABLE;

                    remainingLanes -= newLanesMaxIndex - pageStartIndex;
                    pageStartIndex = newLanesMaxIndex;
                }
            }
            else
            {
                defectTables.Add(CreateDefectRateTable(0, numberOfLanes, rollCounter, filter, countNotInspactedAsBad, repeatCount, numberOfDefectsTotal, reportPdfDocument, defaultFont, Rectangle.Empty, true, ref totalSmallDefects,
                    ref totalMediumDefects, ref totalLargeDefects));
            }


            // Places the size table 20 units below the last rate table. There is always at least
            // one table in the list, because both branches add one.
            Rectangle newPageOffset = new Rectangle(0, (int)defectTables.LastOrDefault().Height + 20, 0, 0);

            CreateDefectSizeTable(rollCounter, filter, countNotInspactedAsBad, repeatCount, numberOfDefectsTotal, reportPdfDocument, defaultFont, newPageOffset, createDefectSizeTable);


            // Add text on bottom.
            PdfPage inspectionPage = reportPdfDocument.PdfPages.Last();

            // Calculate y: bottom page in the middle
            double inspectionDataStartCorpusPosY = (inspectionPage.PageInnerArea.Height) * 3 / 4;

            // Example: 20 lanes give a single chunk of 20, which is above 16 but not above 25. The
            // size table then follows the rate table, and the settings text moves to the top of a
            // new page. With 31 lanes the size table gets its own new page and the text stays at
            // three quarters of it.
            if (addedLaneSize > MAX_LANES_FOR_SINGLE_PAGE && !createDefectSizeTable)
            {
                // If table was added to the statistic pages, make a new page.
                inspectionPage = reportPdfDocument.NewPage();
                inspectionDataStartCorpusPosY = 0;
            }

            #region create "Statistical analysis" table - or - insert text

            #region create custom headline for "Inspection Settings:" 

            string readInspect_Headline = Translations.INSPECTION_SETTINGS;
            // Heights of the headline and the inspection type line. They are added to the start
            // position so each block sits directly below the one above it.
            double insp_CorpusHeadline_Height = 1.5 * paragraphHeadlineFont.LineSpacingInPoints;
            PdfArea insp_CorpusHeadlineArea = new PdfArea(reportPdfDocument,
                inspectionPage.PageInnerArea.PosX,
                inspectionPage.PageInnerArea.PosY + inspectionDataStartCorpusPosY,
                inspectionPage.PageInnerArea.Width,
                insp_CorpusHeadline_Height);
            PdfTextArea readInspect_HeadlineTextArea = new PdfTextArea(paragraphHeadlineFont, Color.Black, insp_CorpusHeadlineArea, ContentAlignment.TopLeft, readInspect_Headline, PrefferedLanguage);
            inspectionPage.Add(readInspect_HeadlineTextArea);

            #endregion

            #region create left corpus table and values in it

            string inspectionType;

            // No value means no inspection ran, shown with the translated text; true means fine
            // inspection and false means coarse.
            if (setup.InspectionInfo.FineInspection.HasValue)
            {
                inspectionType = setup.InspectionInfo.FineInspection.Value
                    ? "Fine Inspection"
                    : "Coarse Inspection";
            }
            else
            {
                inspectionType = Translations.NO_INSPECTION;
            }

            string insp_CorpusGrid_Headline = Translations.INSPECTION_TYPE + ": " + inspectionType + "\n";

            double insp_CorpusGrid_Height = 2.5 * defaultFont.LineSpacingInPoints;
            PdfArea insp_CorpusGridArea = new PdfArea(reportPdfDocument,
                inspectionPage.PageInnerArea.PosX,
                inspectionPage.PageInnerArea.PosY + inspectionDataStartCorpusPosY + insp_CorpusHeadline_Height,
                inspectionPage.PageInnerArea.Width,
                insp_CorpusGrid_Height);
            PdfTextArea insp_CorpusGridTextArea = new PdfTextArea(defaultLTFont, Color.Black, insp_CorpusGridArea, ContentAlignment.TopLeft, insp_CorpusGrid_Headline, PrefferedLanguage);
            inspectionPage.Add(insp_CorpusGridTextArea);


            string textTable = null;

            #region create right corpus table and values in it
            // Fine inspection adds one line per light type after the three tolerance lines. Coarse
            // inspection adds the defects-in-radius value instead. With no value, textTable stays
            // null.
            if (setup.InspectionInfo.FineInspection.HasValue)
            {
                if (setup.InspectionInfo.FineInspection.Value)
                {
                    textTable = string.Format("{0}: {1} ({2}; {3}; {4})\n",
                                              Translations.DEFECT_SIZE,
                                              setup.InspectionInfo.DefectInspectionSettingName,
                                              setup.InspectionInfo.DefectMinWidth,
                                              setup.InspectionInfo.DefectMinHeight,
                                              setup.InspectionInfo.DefectSize) +
                                string.Format("{0}: {1} ({2}; {3}; {4})\n",
                                              Translations.BRIGHTNESS,
                                              setup.InspectionInfo.LightInspectionSettingName,
                                              setup.InspectionInfo.LightToleranceRed,
                                              setup.InspectionInfo.LightToleranceGreen,
                                              setup.InspectionInfo.LightToleranceBlue) +
                                string.Format("{0}: {1} ({2}; {3}; {4})\n",
                                              Translations.COLOR_SENSITIVITY,
                                              setup.InspectionInfo.ColorInspectionSettingName,
                                              setup.InspectionInfo.ColorToleranceRed,
                                              setup.InspectionInfo.ColorToleranceGreen,
                                              setup.InspectionInfo.ColorToleranceBlue) +
                                GetFlashText(LightType.FrontLight) +
                                GetFlashText(LightType.UVLight) +
                                GetFlashText(LightType.BackLight1) +
                                GetFlashText(LightType.BackLight2);
                }
                else
                {
                    textTable = string.Format("{0}: {1} ({2}; {3}; {4}; {5})\n",
                                              Translations.DEFECT_SIZE,
                                              setup.InspectionInfo.DefectInspectionSettingName,
                                              setup.InspectionInfo.DefectMinWidth,
                                              setup.InspectionInfo.DefectMinHeight,
                                              setup.InspectionInfo.DefectSize,
                                              setup.InspectionInfo.DefectsInRadius) +
                                string.Format("{0}: {1} ({2}; {3}; {4})\n",
                                              Translations.BRIGHTNESS,
                                              setup.InspectionInfo.LightInspectionSettingName,
                                              setup.InspectionInfo.LightToleranceRed,
                                              setup.InspectionInfo.LightToleranceGreen,
                                              setup.InspectionInfo.LightToleranceBlue) +
                                string.Format("{0}: {1} ({2}; {3}; {4})\n",
                                              Translations.COLOR_SENSITIVITY,
                                              setup.InspectionInfo.ColorInspectionSettingName,
                                              setup.InspectionInfo.ColorToleranceRed,
                                              setup.InspectionInfo.ColorToleranceGreen,
                                              setup.InspectionInfo.ColorToleranceBlue);
                                
                }
            }

            #endregion

            // Height of what remains of the bottom quarter after the headline and the inspection
            // type line.
            double corpusRightPosY = inspectionPage.PageInnerArea.Height / 4d - insp_CorpusHeadline_Height - insp_CorpusGrid_Height;
            PdfArea rightColumnArea = new PdfArea(reportPdfDocument, inspectionPage.PageInnerArea.PosX, inspectionPage.PageInnerArea.PosY + inspectionDataStartCorpusPosY + insp_CorpusHeadline_Height + insp_CorpusGrid_Height, inspectionPage.PageInnerArea.Width, corpusRightPosY);
            PdfTextArea rightColumnTextArea = new PdfTextArea(defaultLTFont, Color.Black, rightColumnArea, ContentAlignment.TopLeft, textTable, PrefferedLanguage);
            inspectionPage.Add(rightColumnTextArea);
            #endregion


            #endregion

            #endregion
        }

        /// <summary>
        /// Fills one defect-rate table for lanes fromLane up to, but not including, toLane. It adds
        /// each lane's size counts to the ref totals and saves the table at the offset. Totals
        /// appear in the footer only when addFooter is set.
        /// </summary>
        private static PdfTable CreateDefectRateTable(
            int fromLane,
            int toLane,
            IRollCounterRead rollCounter,
            LaneDefectSize filter,
            bool countNotInspactedAsBad,
            int repeatCount,
            int numberOfDefectsTotal,
            PdfDocument reportPdfDocument,
            PdfTextFont defaultFont,
            Rectangle offset,
            bool addFooter,
            ref int smallDefects,
            ref int mediumDefects,
            ref int largeDefects)
        {
            // Image count of the whole roll. It is the denominator for the footer percentages.
            int numberOfLabels = rollCounter.GetImageCount(repeatCount);

            #region add selected defect sizes rows over all lane into table

            DataTable resultDataTable = new DataTable();
            resultDataTable.Columns.Add(Translations.LANE_ID, typeof(int));
            resultDataTable.Columns.Add(LaneDefectSize.Small.GetDescription(), typeof(string));
            resultDataTable.Columns.Add(LaneDefectSize.Medium.GetDescription(), typeof(string));
            resultDataTable.Columns.Add(LaneDefectSize.Large.GetDescription(), typeof(string));
            resultDataTable.Columns.Add(Translations.NO_INSPECTION, typeof(string));
            resultDataTable.Columns.Add(Translations.TOTAL, typeof(string));

            for (int laneIndex = fromLane; laneIndex < toLane; laneIndex++)
            {

                // This does not depend on laneIndex, so every row uses the same per-lane
                // denominator.
                int totalCountOfLane = rollCounter.GetImageCountOfLane(repeatCount);

                int defect_all_pdf = rollCounter.GetDefectiveImageCountOfLane(laneIndex, countNotInspactedAsBad, filter, repeatCount);

                DataRow resultRow = resultDataTable.NewRow();
                // Lane numbers are shown starting from 1, while the counter is queried with the
                // zero-based index.
                resultRow[0] = laneIndex + 1;

                // Small and medium counts are read only when the filter is at or below that size;
                // otherwise they show 0. Large counts are always read.
                int defect_S_pdf = filter <= LaneDefectSize.Small ? rollCounter.GetDefectiveImageCountOfLaneOfSize(laneIndex, LaneDefectSize.Small, repeatCount) : 0;
                smallDefects += defect_S_pdf;
                resultRow[1] = GetDefectCountString(defect_S_pdf, totalCountOfLane);

                int defect_M_pdf = filter <= LaneDefectSize.Medium ? rollCounter.GetDefectiveImageCountOfLaneOfSize(laneIndex, LaneDefectSize.Medium, repeatCount) : 0;
                mediumDefects += defect_M_pdf;
                resultRow[2]  = GetDefectCountString(defect_M_pdf, totalCountOfLane);

                int defect_L_pdf = rollCounter.GetDefectiveImageCountOfLaneOfSize(laneIndex, LaneDefectSize.Large, repeatCount);
                largeDefects += defect_L_pdf;
                resultRow[3]  = GetDefectCountString(defect_L_pdf, totalCountOfLane);

                int notInspected = rollCounter.GetNotInspectedImageCountOfLane(laneIndex, repeatCount);
                resultRow[4] = GetDefectCountString(notInspected, totalCountOfLane);

                resultRow[5] = GetDefectCountString(defect_all_pdf, totalCountOfLane);

                resultDataTable.Rows.Add(resultRow);
                #endregion
            }

            PdfTable table = CreatePDFTable(reportPdfDocument, defaultFont, resultDataTable);

            // Shades the total column of every row.
            for (int i = 0, j = table.Rows.Count; i < j; i++)
            {
                table.Rows[i][5].SetColors(Color.Black, Color.LightGray);
            }

            // A width of 0 hides the not-inspected column when not-inspected images do not count
            // as defects.
            int colWidth = (countNotInspactedAsBad) ? 3 : 0;
            table.SetColumnsWidth(new int[] { 2, 3, 3, 3, colWidth, 3, 4 });

            // One spanning header over columns 1 to 5 carries the number-and-rate title. The row
            // below names each size column, and the lane column header stays blank.
            table.FirstHeadersRow[1].ColSpan = 5;
            table.FirstHeadersRow[1].SetContent(Translations.NUMBERANDRATE);
            table.FirstHeadersRow[1].SetContentAlignment(ContentAlignment.MiddleCenter);

            table.VisibleHeaders = true;
            table.HeadersRow[0].SetContent(string.Empty);
            table.HeadersRow[1].SetContent(resultDataTable.Columns[1].ColumnName);
            table.HeadersRow[2].SetContent(resultDataTable.Columns[2].ColumnName);
            table.HeadersRow[3].SetContent(resultDataTable.Columns[3].ColumnName);
            table.HeadersRow[4].SetContent(resultDataTable.Columns[4].ColumnName);
            table.HeadersRow[5].SetContent(resultDataTable.Columns[5].ColumnName);

            if (addFooter)
            {
                table.FootersRow[0].SetContent(Translations.TOTAL);
                table.FootersRow[1].SetContent(GetDefectCountString(smallDefects, numberOfLabels));
                table.FootersRow[2].SetContent(GetDefectCountString(mediumDefects, numberOfLabels));
                table.FootersRow[3].SetContent(GetDefectCountString(largeDefects, numberOfLabels));
                // Count of no inspection in roll.
                int numberOfNotInspectedLaneAll = rollCounter.GetNotInspectedImageCount(repeatCount);
                table.FootersRow[4].SetContent(GetDefectCountString(numberOfNotInspectedLaneAll, numberOfLabels));
                table.FootersRow[5].SetContent(GetDefectCountString(numberOfDefectsTotal, numberOfLabels));
            }
            else
            {
                // Footers are hidden on every chunk except the last, so the totals show once.
                table.VisibleFooters = false;
            }

            table.SaveToDocument(offset, false);
            return table;
        }

        /// <summary>
        /// Returns "0" for a zero share. Otherwise it adds the length and percentage, for example
        /// share 5 of 200 at 100 mm gives "5 / 0.5m (2.5%)".
        /// </summary>
        private static string GetDefectCountString(int share, int total)
        {
            return share.ToString() + (share > 0 ? string.Format(" / {0} ({1:N1}%)", GetLengthString(share), (double)share / total * 100.0) : string.Empty);
        }

        /// <summary>
        /// One row per defect size plus an optional not-inspected row, with absolute counts,
        /// lengths and rates over the whole roll. It is saved at the offset or on a new page,
        /// depending on onNewPage.
        /// </summary>
        private static void CreateDefectSizeTable(IRollCounterRead rollCounter, LaneDefectSize filter, bool countNotInspactedAsBad, int repeatCount, int numberOfDefectsTotal, PdfDocument reportPdfDocument, PdfTextFont defaultFont, Rectangle offset, bool onNewPage)
        {
            string GetRowValue(int labelCount)
            {
                // Zero shows as a bare count; other counts add their length, as in "5 / 0.5m".
                return labelCount == 0 ? labelCount.ToString() : string.Format("{0} / {1}", labelCount, GetLengthString(labelCount));
            }

            double GetPercentageShare(int total, int share)
            {                 
                return (double)share / total * 100.0;
            }


            #region add selected defect sizes rows over all lane into table

            DataTable resultDataTable = new DataTable();
            resultDataTable.Columns.Add(Translations.DEFECT_SIZE, typeof(string));
            resultDataTable.Columns.Add(Translations.NUMBER_OF_DEFECTS_ABSOLUTE, typeof(string));
            resultDataTable.Columns.Add(Translations.DEFECTRATE, typeof(double));

            int totalCountOfLabels = rollCounter.GetImageCount(repeatCount);

            // The values 1 to 3 are cast to LaneDefectSize, giving one row per size. Sizes below
            // the filter show a zero count.
            for (int i = 1; i <= 3; i++)
            {
                LaneDefectSize sizeIndex = (LaneDefectSize) i;
                int defectsInLane =  filter <= sizeIndex ? rollCounter.GetDefectiveImageCountOfSize(sizeIndex, repeatCount) : 0;

                DataRow resultRow = resultDataTable.NewRow();
                resultRow[0] = sizeIndex.GetDescription();
                resultRow[1] = GetRowValue(defectsInLane);
                resultRow[2] = GetPercentageShare(totalCountOfLabels, defectsInLane);
                resultDataTable.Rows.Add(resultRow);
            }

            // The not-inspected row is listed only when such images count as defects, matching the
            // hidden column in the per-lane table.
            if (countNotInspactedAsBad)
            {
                int defect_NotInspected = rollCounter.GetNotInspectedImageCount(repeatCount);
                DataRow resultRow = resultDataTable.NewRow();
                resultRow[0] = Translations.NO_INSPECTION;
                resultRow[1] = GetRowValue(defect_NotInspected);
                resultRow[2] = GetPercentageShare(totalCountOfLabels, defect_NotInspected);
                resultDataTable.Rows.Add(resultRow);
            }

            #endregion

            // Set name of columns.
            PdfTable table = CreatePDFTable(reportPdfDocument, defaultFont, resultDataTable);

            // Column names go into the first header row, because CreatePDFTable hides the regular
            // headers.
            for (int x = 0; x < resultDataTable.Columns.Count; x++)
            {
                table.FirstHeadersRow[x].SetContent(resultDataTable.Columns[x].ColumnName);
            }

            table.FootersRow[0].SetContent(Translations.TOTAL);
            table.FootersRow[1].SetContent(GetRowValue(numberOfDefectsTotal));
            // The footer rate is the roll-wide defective count over all images. The format call
            // below shows it and the row rates with one decimal.
            table.FootersRow[2].SetContent((double)numberOfDefectsTotal / totalCountOfLabels * 100.0);
            table.SetColumnContentFormat(table.Columns.Entries.Length - 1, "{0:N1}", false, true);

            table.SaveToDocument(offset, onNewPage);
        }

        /// <summary>
        /// Creates a table whose columns map one to one onto the DataTable columns and imports the
        /// rows. Headers and the last footer are hidden, so callers must set the header and footer
        /// content they want shown.
        /// </summary>
        private static PdfTable CreatePDFTable(
                    PdfDocument reportPdfDocument,
                    PdfTextFont defaultFont,
                    DataTable preparedTable)
        {
            PdfTableDescription tableDescription = new PdfTableDescription();
            for (int i = 0; i < preparedTable.Columns.Count; i++)
            {
                tableDescription.Add(new PdfColumnDesc()
                {
                    PdfColumnName = preparedTable.Columns[i].ColumnName,
                    DataColumnIdx = i,
                    PdfColumnIdx = i,
                    DataColumnType = preparedTable.Columns[i].DataType
                });
            }

            // One table row per data row and one column per data column.
            PdfTable table = reportPdfDocument.NewTable(
                defaultFont, preparedTable.Rows.Count,
                preparedTable.Columns.Count,
                3.0d,
                tableDescription);

            table.ImportDataTable(preparedTable);

            /* Remove all header and footer for now. Header wil be redefined. */
            table.VisibleHeaders = false;
            /* Remove last footer. Fotter wiil be redifined. */
            table.VisibleLastFooters = false;

            /* Set background and fore color for headers and footers. */
            table.FirstHeadersRow.SetColors(Color.White, Color.Black);
            // Headers and footers get black text on white, set here so every table from this
            // helper looks the same.
            table.HeadersRow.SetColors(Color.White, Color.Black);
            table.FootersRow.SetColors(Color.White, Color.Black);

            /* Use defualt borders: */
            table.SetBorders(Color.Black, 1.0d);

            // Every cell is centred; callers change only the headers they override.
            table.SetContentAlignment(ContentAlignment.MiddleCenter);
            return table;
        }

        /// <summary>
        /// Returns one line like "&lt;light&gt;: 50&lt;µs unit&gt;" or "&lt;light&gt;: &lt;off&gt;"
        /// for a light type. It returns an empty string when CreateReport has not yet stored
        /// illumination settings.
        /// </summary>
        public static string GetFlashText(LightType type)
        {
            if (m_IlluminationSettings == null)
            {
                return string.Empty;
            }

            // An unlisted light type leaves the label empty but still reads its settings.
            var t = "";
            switch (type)
            {
                case LightType.FrontLight:
                    t = Translations.FRONT_LIGHT;
                    break;
                case LightType.UVLight:
                    t = Translations.UV;
                    break;
                case LightType.BackLight1:
                    t = string.Format(Translations.BACK_LIGHT, 1);
                    break;
                case LightType.BackLight2:
                    t = string.Format(Translations.BACK_LIGHT, 2);
                    break;
            }
            (bool turnedOn, TimeSpan length) = m_IlluminationSettings.GetSettings(type);
            // TotalMilliseconds times 1000 gives microseconds, rounded to a whole number. For
            // example 0.05 ms becomes 50.
            string lengthText = turnedOn ? $"{(int)Math.Round(length.TotalMilliseconds * 1000.0)}{Translations.MICROSECONDS}" : Translations.OFF;
            return $"{t}: {lengthText}\n";
        }

        #endregion

        #region Properties

        /// <summary>
        /// Resolved from the registry on every access. The "as" cast gives null when the entry is
        /// missing or has another type, and the same holds for the properties below.
        /// </summary>
        private static IRollCounterReadService m_RollCounter => ServiceExtensions.Services[ServiceType.RollCounter] as IRollCounterReadService;

        private static IRollCounterSettings m_RollCounterSettings => ServiceExtensions.Settings[SettingsType.RollCounter] as IRollCounterSettings;

        private static IPdfReportSettings m_PdfReportSettings => ServiceExtensions.Settings[SettingsType.PdfReport] as IPdfReportSettings;

        private static IRollSettings m_RollSettings => ServiceExtensions.Settings[SettingsType.Roll] as IRollSettings;

        private static ILaneService m_LaneService => ServiceExtensions.Services[ServiceType.Lane] as ILaneService;

        private static IUserIOSettings m_UserIOSettings => ServiceExtensions.Settings[SettingsType.UserIO] as IUserIOSettings;

        #endregion
    }
}
