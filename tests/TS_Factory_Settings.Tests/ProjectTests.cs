/*
 * These tests drive the main form through the Ui helper. Each test runs inside Ui.Run on its own
 * STA thread with a fresh working directory, and ShowMainForm opens a form with the project number
 * already entered. The tests then set controls found by name and either invoke private methods by
 * reflection or click buttons. While a button runs, Ui.Answering replies to any message boxes. The
 * asserts read back the controls, the written files or the message texts.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TS_Factory_Settings.Tests
{
    /// <summary>
    /// Project file, field check, JSON export, report and comments of the main form.
    /// </summary>
    public class ProjectTests
    {
        /// <summary>
        /// Values in a text box, a check box and a list box are written by the private
        /// SaveDataToXML and must reappear after LoadProject.
        /// </summary>
        [Fact]
        public void SavedProjectXmlLoadsBackIntoTheFields()
        {
            Ui.Run(dir =>
            {
                var form = Ui.ShowMainForm();
                Ui.Find<TextBox>(form, "tbTS_SN").Text = "07.042";
                Ui.Find<TextBox>(form, "tbCustomer").Text = "ACME";
                Ui.Find<CheckBox>(form, "cbPCRenamed").Checked = true;
                Ui.Find<ListBox>(form, "listAttachmentsEl").Items.Add("UPS");
                string file = Path.Combine(dir, "project.xml");
                Ui.Call(form, "SaveDataToXML", file);

                // A second, fresh form makes sure the values come from the file and not from the
                // first form's state.
                var loaded = Ui.ShowMainForm();
                Ui.Call(loaded, "LoadProject", file);

                Assert.Equal("07.042", Ui.Find<TextBox>(loaded, "tbTS_SN").Text);
                Assert.Equal("ACME", Ui.Find<TextBox>(loaded, "tbCustomer").Text);
                Assert.True(Ui.Find<CheckBox>(loaded, "cbPCRenamed").Checked);
                Assert.Equal(new[] { "UPS" }, Ui.Find<ListBox>(loaded, "listAttachmentsEl").Items.Cast<string>());
            });
        }

        /// <summary>
        /// Only tbEditor is filled before the check, so tbCustomer stays empty.
        /// </summary>
        [Fact]
        public void CheckFieldsMarksOnlyEmptyFields()
        {
            Ui.Run(dir =>
            {
                var form = Ui.ShowMainForm();
                Ui.Find<TextBox>(form, "tbEditor").Text = "Tester";
                // The check must colour the empty tbCustomer LightPink and leave the filled
                // tbEditor unmarked.
                Ui.Click(form, "btnCheckAllFields");

                Assert.Equal(Color.LightPink, Ui.Find<TextBox>(form, "tbCustomer").BackColor);
                Assert.NotEqual(Color.LightPink, Ui.Find<TextBox>(form, "tbEditor").BackColor);
            });
        }

        /// <summary>
        /// The export file is named by the serial number plus ".json". Order_Number is "123456789",
        /// the project number that ShowMainForm enters, so it comes from that field.
        /// </summary>
        [Fact]
        public void ExportWritesTheProjectAsJsonNamedBySerialNumber()
        {
            Ui.Run(dir =>
            {
                // The tool exports to C:\RENLATIXBackup, here a folder of that name in the
                // working directory.
                Directory.CreateDirectory("C:\\RENLATIXBackup");
                var form = Ui.ShowMainForm();
                Ui.Find<TextBox>(form, "tbTS_SN").Text = "07.042";
                Ui.Find<TextBox>(form, "tbCustomer").Text = "ACME";
                // Any message box the export shows is answered OK so the click returns.
                Ui.Answering(DialogResult.OK, () => Ui.Click(form, "button24"));

                var json = JObject.Parse(File.ReadAllText(Path.Combine("C:\\RENLATIXBackup", "07.042.json")));
                Assert.Equal("07.042", (string)json["Serial_Number"]);
                Assert.Equal("ACME", (string)json["Customer"]);
                Assert.Equal("123456789", (string)json["Order_Number"]);
            });
        }

        /// <summary>
        /// An existing file with the same serial number already lies in the export folder.
        /// </summary>
        [Fact]
        public void ExportKeepsAnExistingFileWhenReplacingIsDeclined()
        {
            Ui.Run(dir =>
            {
                Directory.CreateDirectory("C:\\RENLATIXBackup");
                string file = Path.Combine("C:\\RENLATIXBackup", "07.042.json");
                File.WriteAllText(file, "old");
                var form = Ui.ShowMainForm();
                Ui.Find<TextBox>(form, "tbTS_SN").Text = "07.042";
                // The replace question is answered No. The file must keep "old", and one of the
                // collected box texts must contain "Export canceled".
                var shown = Ui.Answering(DialogResult.No, () => Ui.Click(form, "button24"));

                Assert.Equal("old", File.ReadAllText(file));
                Assert.Contains("Export canceled", shown);
            });
        }

        /// <summary>
        /// Export is called on a TubeScan_Project directly, without a form. Only Serial_Number is
        /// set, and the csv export runs with every box answered Yes.
        /// </summary>
        [Fact]
        public void ExportKeepsAnExistingFileWhenThereIsNothingToWrite()
        {
            Ui.Run(dir =>
            {
                string file = Path.Combine(dir, "07.042.csv");
                File.WriteAllText(file, "old");
                var project = new TubeScan_Project { Serial_Number = "07.042" };
                Ui.Answering(DialogResult.Yes, () => project.Export(dir, TubeScan_Project.ExportType.csv));

                // Even with Yes to every box, the old csv content must be unchanged.
                Assert.Equal("old", File.ReadAllText(file));
            });
        }

        [Fact]
        public void ReportHoldsTheSectionsOfTheForm()
        {
            Ui.Run(dir =>
            {
                var form = Ui.ShowMainForm();
                Ui.Find<TextBox>(form, "tbCustomer").Text = "ACME";
                Ui.Find<TextBox>(form, "tbGlobalOffsetNormal").Text = "12";
                Ui.Find<RichTextBox>(form, "tbComments").Text = "all good";
                string file = Path.Combine(dir, "report.txt");
                // CreateReport takes the form's section data in a fixed order, then an empty
                // string, the comments and the target file.
                new TS_CalibrationReport().CreateReport(form.dProjectMainInformation(), form.dHardwareInformation(), form.dSoftwareInformation(),
                    form.dLicenses(), form.dFinalCheck(), form.dGlobalOffsets(), form.dEncoderOffsets(), form.dCompFactors(), form.dAOI(),
                    form.dCamInfo1(), form.dCamInfo2(), form.dCamInfo3(), "", form.ProjectComments(), file);

                string report = File.ReadAllText(file);
                Assert.Contains("Project main information", report);
                // Report entries have the form "# Label: value", as the asserted lines show.
                Assert.Contains("# Customer: ACME", report);
                Assert.Contains("# Global Offset Normal: 12", report);
                Assert.Contains("all good", report);
            });
        }

        [Fact]
        public void CommentsShowLengthAndLineNumbers()
        {
            Ui.Run(dir =>
            {
                var form = Ui.ShowMainForm();
                var comments = Ui.Show<RichTextBox>(form, "tbComments");
                // Show brings the comments tab to the front first. "ab\ncd" is 5 characters
                // counting the newline, and Yes answers any box the change raises.
                Ui.Answering(DialogResult.Yes, () => comments.Text = "ab\ncd");

                // The counter shows length/limit, here 5 of 5000.
                Assert.Equal("5/5000", ((ToolStripStatusLabel)Ui.Find<StatusStrip>(form, "statusStrip2").Items["labelStatusComments"]).Text);
                // Empty lines are dropped before comparing, so only the numbers for the two text
                // lines count.
                Assert.Equal(new[] { "1", "2" }, Ui.Find<TextBox>(form, "TB_CommentsLine").Lines.Where(l => l != "").ToArray());
            });
        }
    }
}
