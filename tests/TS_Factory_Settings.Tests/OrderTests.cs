/*
 * Covers what Create Project derives from outside files: article numbers read from an order PDF,
 * and the licences, attachments and system type looked up in the CSV article lists of the config
 * folder. It also covers the width of that type and the next serial number kept in
 * LastSerialNumber.txt. The last test fills a frmCreateProject dialog through the main form's
 * private methods and checks the camera count and licence IDs that result. WritePdf builds the
 * order PDFs the tests feed in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Brilato.Core.SystemSettings;
using Brilato.Licensing;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Enums.Extensions;
using Xunit;

namespace TS_Factory_Settings.Tests
{
    /// <summary>
    /// Create Project: what the order PDF and the article lists of the production share give, and
    /// the serial number the tool proposes.
    /// </summary>
    public class OrderTests
    {
        /// <summary>
        /// Each line becomes its own paragraph; Close runs inside the using block so the PDF is
        /// complete before the stream is closed.
        /// </summary>
        static string WritePdf(string file, params string[] lines)
        {
            var doc = new iTextSharp.text.Document();
            using (var stream = File.Create(file))
            {
                iTextSharp.text.pdf.PdfWriter.GetInstance(doc, stream);
                doc.Open();
                foreach (string line in lines)
                    doc.Add(new iTextSharp.text.Paragraph(line));
                doc.Close();
            }
            return file;
        }

        [Fact]
        public void OrderArticlesGiveLicencesAttachmentsTypeAndWidth()
        {
            Ui.Run(dir =>
            {
                string config = frmMainForm.ConfigurationFolder;
                Directory.CreateDirectory(config);
                // Semicolon-separated lists with a header row; a licence followed by a number in
                // brackets lasts that many days from today, and one without lasts until
                // DateTime.MaxValue.
                File.WriteAllText(Path.Combine(config, "Artikelliste_Lizenzen.csv"),
                    "Artikelnummer;Bezeichnung;Lizenzen\n" +
                    "1000-000001;QLink;" + Licenses.QLinkTubeScan.GetDescription() + "\n" +
                    "1000-000002;Barcode 30 days;" + Licenses.Barcode.GetDescription() + "(30)\n" +
                    "1000-000003;Barcode 60 days;" + Licenses.Barcode.GetDescription() + "(60)\n");
                // Three attachments, of which only 2000-000001 is in the order.
                File.WriteAllText(Path.Combine(config, "Artikelliste_Anbauteile.csv"),
                    "Type;Name;Article;NeedToBeTested;Info\n" +
                    "Electronic;UPS APC;2000-000001;True;UPS\n" +
                    "Mechanical;Mirror;2000-000002;False;UNKNOWN\n" +
                    "Electronic;Back light;2000-000003;True;BL\n");
                File.WriteAllText(Path.Combine(config, "Artikelliste_SystemTypen.csv"), "Artikelnummer;Bezeichnung\n3000-000001;TS 60 Plus\n");
                // One row names two types, separated by a comma, with a single width.
                File.WriteAllText(Path.Combine(config, "Systemgroessen.csv"), "Types;WidthMM\nTS40, TS60;600\n");
                // Text after an article number does not become part of it, and an article with no
                // text after it is still read.
                string pdf = WritePdf(Path.Combine(dir, "Order 123456789-ACME.pdf"),
                    "Pos 1 3000-000001 TubeScan", "Pos 2 1000-000001 QLink", "Pos 3 1000-000002", "Pos 4 1000-000003", "Pos 5 2000-000001 UPS");

                // ReadPdf keeps the order of the PDF; ReadArticles loads the licence list that
                // GetLicenses then uses, so it must run first.
                var articles = CSVArticle.ReadPdf(pdf).ToList();
                CSVArticle.ReadArticles(Path.Combine(config, "Artikelliste_Lizenzen.csv"));
                var licenses = CSVArticle.GetLicenses(articles);
                // LoadAttachments fills the static d_AllAttachmentsInOrder with the order's
                // attachments and l_fullAttachmentsList with every row of the file.
                PDF_Order.LoadAttachments(articles, Path.Combine(config, "Artikelliste_Anbauteile.csv"));
                string type = PDF_Order.GetSystemTypeFromPDF(articles, Path.Combine(config, "Artikelliste_SystemTypen.csv"));

                Assert.Equal(new[] { "3000-000001", "1000-000001", "1000-000002", "1000-000003", "2000-000001" }, articles);
                Assert.Equal(DateTime.MaxValue.Date, licenses[Licenses.QLinkTubeScan]);
                // Two articles grant the barcode licence; the longer one wins.
                Assert.Equal(DateTime.Now.Date.AddDays(60), licenses[Licenses.Barcode]);
                Assert.Equal(new[] { "UPS APC" }, PDF_Order.d_AllAttachmentsInOrder.Select(a => a.Name));
                Assert.Equal(AttachmentInfo.UPS, PDF_Order.d_AllAttachmentsInOrder[0].Info);
                Assert.Equal(3, PDF_Order.l_fullAttachmentsList.Count);
                Assert.Equal("TS 60 Plus", type);
                // The test expects "TS 60 Plus" to match the row listing TS40 and TS60, giving
                // 600.
                Assert.Equal(600, frmMainForm.ReadTypeWidth(type));
            });
        }

        [Fact]
        public void OnlyTheDirectlyFollowingSerialNumberIsStored()
        {
            Ui.Run(dir =>
            {
                Directory.CreateDirectory(frmMainForm.ConfigurationFolder);
                // The last stored number is 07.041, so 07.042 is proposed.
                File.WriteAllText(Path.Combine(frmMainForm.ConfigurationFolder, "LastSerialNumber.txt"), "07.041");
                var form = Ui.ShowMainForm();

                Assert.Equal("07.042", form.GetNextSerialNumber());
                // 07.043 skips a number and is refused; 07.042 is stored, after which it is no
                // longer the next number and a second save of it is refused.
                Assert.False(form.SaveNextSerialNumber("07.043"));
                Assert.True(form.SaveNextSerialNumber("07.042"));
                Assert.Equal("07.042", File.ReadAllText(Path.Combine(frmMainForm.ConfigurationFolder, "LastSerialNumber.txt")));
                Assert.False(form.SaveNextSerialNumber("07.042"));
            });
        }

        [Fact]
        public void CreatedProjectCountsAndLicensesTheCamerasEntered()
        {
            Ui.Run(dir =>
            {
                string publicKey = LicenseTests.NewKeyPair(dir);
                var form = Ui.ShowMainForm();
                // The dialog is never shown: FillFormCreateProject fills it, the test sets its
                // fields, and GetDataFromFormCreateProject reads them back, all called through
                // reflection.
                var dlg = new frmCreateProject();
                Ui.Call(form, "FillFormCreateProject", dlg);
                dlg.SerialNumber = "07.042";
                dlg.TubeScanWidth = dlg.MasterCamera = "0";
                dlg.Resolution = "0.0555";
                // Two camera serial numbers, one per line, given in descending order.
                dlg.CameraList = "4103000002" + Environment.NewLine + "4103000001";
                Ui.Answering(DialogResult.OK, () => Ui.Call(form, "GetDataFromFormCreateProject", dlg));
                // UpdateLicense with no licences still writes the camera IDs into the licence file
                // at LicenseTests.FILE; its question is answered Yes.
                Ui.Answering(DialogResult.Yes, () => Ui.Call(form, "UpdateLicense", new Dictionary<Licenses, DateTime>(), null));

                Assert.Equal(2, ((HardwareSettings)ServiceExtensions.Settings[SettingsType.Hardware]).ExpectedCameraCount);
                // Sorting makes the check independent of the order in which the IDs are stored.
                Assert.Equal(new[] { "4103000001", "4103000002" }, LicenseFactory.ReadLicense(LicenseTests.FILE, publicKey).LicenseIDs.OrderBy(i => i));
            });
        }
    }
}
