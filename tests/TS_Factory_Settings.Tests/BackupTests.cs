/*
 * Drives the main form of the factory-settings tool through three features: restoring a zipped
 * backup by serial number, adding attachments to the order and the final check, and opening the
 * distortion images of the cameras. Each test runs inside Ui.Run, so it gets a fresh working
 * directory and service registry. It opens its forms with Ui.ShowMainForm, which already enters
 * the project number 123456789. Message boxes are answered by Ui.Answering and the serial-number
 * dialog by Ui.Driving, each running while the click that raises them is made.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Brilato.Licensing;
using TubeContracts.Enums.Extensions;
using Xunit;

namespace TS_Factory_Settings.Tests
{
    /// <summary>
    /// Load backup, attachment lists and PDF images of the main form.
    /// </summary>
    public class BackupTests
    {
        [Fact]
        public void LoadBackupReadsProjectAndLicenceOfTheSerialNumber()
        {
            Ui.Run(dir =>
            {
                // The backup shares Z:\TubeScanBackup and Z:\Produktion\TubeScan Backup, here
                // folders of these names in the working directory; Finalize leaves the backup as
                // <SN>_<project>_<type>.zip with everything under a folder of that name.
                string backup = Path.Combine(dir, "07.042_123456789_TB_LL");
                // The licence goes into a RENLATIXProg folder and the project XML to the top of
                // the backup folder; the zip built below carries both.
                Directory.CreateDirectory(Path.Combine(backup, "RENLATIXProg"));
                Directory.CreateDirectory(Path.Combine("Z:\\TubeScanBackup", "100"));
                Directory.CreateDirectory("Z:\\Produktion\\TubeScan Backup");
                // NewKeyPair signs a licence for 07.042 that grants QLinkTubeScan with no end
                // date; moving it into the backup means the second form can only get it back from
                // the zip.
                LicenseTests.NewKeyPair(dir);
                File.Move(LicenseTests.FILE, Path.Combine(backup, "RENLATIXProg", "07.042_TubeScanLicense.txt"));
                // A first form writes the project data the backup carries: serial number and
                // customer go into the XML through the private SaveDataToXML, and 123456789 in the
                // file names is the project number ShowMainForm enters.
                var old = Ui.ShowMainForm();
                Ui.Find<TextBox>(old, "tbTS_SN").Text = "07.042";
                Ui.Find<TextBox>(old, "tbCustomer").Text = "ACME";
                Ui.Call(old, "SaveDataToXML", Path.Combine(backup, "TubeScan_07.042_123456789.xml"));
                using (var zip = new Ionic.Zip.ZipFile(Path.Combine("Z:\\TubeScanBackup", "100", "07.042_123456789_TB_LL.zip")))
                {
                    zip.AddDirectory(backup, "07.042_123456789_TB_LL");
                    // Disposing the ZipFile after Save closes the archive before the second form
                    // reads it.
                    zip.Save();
                }

                // A second, untouched form shows that the values come from the backup and not from
                // the first form's fields.
                var form = Ui.ShowMainForm();
                var menu = (ToolStripMenuItem)Ui.Find<MenuStrip>(form, "menuStrip1").Items["fileToolStripMenuItem"];
                // The load item opens frmAskSerial modally; Driving's timer fills in the serial
                // and closes the dialog with OK, once, while PerformClick waits inside the modal
                // loop.
                Ui.Driving("frmAskSerial", ask =>
                {
                    ask.Controls["tbSerialNumber"].Text = "07.042";
                    ask.DialogResult = DialogResult.OK;
                }, () => menu.DropDownItems["miLoadBackup"].PerformClick());

                // The restored fields and the licence row show both parts of the backup were read;
                // "Never expires" follows from the DateTime.MaxValue expiry NewKeyPair grants.
                Assert.Equal("07.042", Ui.Find<TextBox>(form, "tbTS_SN").Text);
                Assert.Equal("ACME", Ui.Find<TextBox>(form, "tbCustomer").Text);
                var row = Ui.Find<ListView>(form, "lvLicenses").Items.Cast<ListViewItem>().First(i => i.Text == Licenses.QLinkTubeScan.GetDescription());
                Assert.Equal("Never expires", row.SubItems[1].Text);
            });
        }

        [Fact]
        public void AttachmentsAreAddedOnceAndLoadIntoTheFinalCheck()
        {
            Ui.Run(dir =>
            {
                var form = Ui.ShowMainForm();
                var list = Ui.Find<ListBox>(form, "listAttachmentsEl");
                var combo = Ui.Find<ComboBox>(form, "cbAttachementsListEl");
                // Any confirmation the clicks raise is answered Yes; button14 adds the combo text
                // to the electrical attachment list and button13 copies the list into the final
                // check.
                Ui.Answering(DialogResult.Yes, () =>
                {
                    combo.Text = "UPS";
                    Ui.Click(form, "button14");
                    // " ups " differs from "UPS" only in case and surrounding blanks; the expected
                    // lists hold one UPS, so this click must add nothing.
                    combo.Text = " ups ";
                    Ui.Click(form, "button14");
                    combo.Text = "NAS";
                    Ui.Click(form, "button14");
                    Ui.Click(form, "button13");
                });

                // The order of adding is kept: UPS, then NAS.
                Assert.Equal(new[] { "UPS", "NAS" }, list.Items.Cast<string>());
                Assert.Equal(new[] { "UPS", "NAS" }, Ui.Find<CheckedListBox>(form, "chkListAttachmentsTested").Items.Cast<string>());
            });
        }

        [Fact]
        public void OpenPdfImagesShowsTheDistortionImageOfEachCamera()
        {
            Ui.Run(dir =>
            {
                // The image is looked up by name in the config folder, distortion_ plus the camera
                // serial number plus .bmp; an empty file is enough for this test.
                string config = AuxiliaryFunctions.IO.Directories.PathConfig;
                Directory.CreateDirectory(config);
                File.WriteAllBytes(Path.Combine(config, "distortion_F0012345.bmp"), new byte[0]);
                var form = Ui.ShowMainForm();
                Ui.Find<TextBox>(form, "tbCamera1SN").Text = "F0012345";
                // The button opens frmShowImage as a separate form, which is then found by name
                // among Application.OpenForms.
                Ui.Answering(DialogResult.Yes, () => Ui.Click(form, "btnOpenPDFImage"));

                var images = Application.OpenForms["frmShowImage"];
                Assert.NotNull(images);
                // The first tab is named after camera 1's serial number, and the test expects
                // "[ok]" once that image file exists.
                Assert.Equal("F0012345 [ok]", ((TabControl)images.Controls.Find("tabControl1", true)[0]).TabPages[0].Text);
            });
        }
    }
}
