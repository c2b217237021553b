/*
 * Tests the licence editor of the main form against real signed licence files. NewKeyPair, also
 * used by other test classes, makes an RSA key pair, hands the private half to the tool and writes
 * a licence for system 07.042 with it. The tests then load that licence into the form, change it
 * and save, and read the stored file back with the public key to see that the tool signed the
 * change.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using Brilato.Licensing;
using TubeContracts.Enums.Extensions;
using Xunit;

namespace TS_Factory_Settings.Tests
{
    /// <summary>
    /// Licence editor: licences are signed with a key the test makes itself.
    /// </summary>
    public class LicenseTests
    {
        // The tool's licence file of system 07.042, a file of that name in the working directory.
        internal const string FILE = "C:\\RENLATIXProg\\07.042_TubeScanLicense.txt";

        internal static string NewKeyPair(string dir)
        {
            // ExportParameters(true) includes the private part of the 2048-bit key, which signing
            // needs.
            var rsa = new RSACryptoServiceProvider(2048);
            RSAParameters key = rsa.ExportParameters(true);
            // The tool signs with the static field PrivateKey of Program, so it is set by
            // reflection; being static, the key holds for every form shown afterwards.
            typeof(frmMainForm).Assembly.GetType("TS_Factory_Settings.Program").GetField("PrivateKey").SetValue(null, key);
            string publicKey = Path.Combine(dir, "test.public");
            // Only the public half is written, as XML, for LicenseFactory.ReadLicense to verify
            // with.
            File.WriteAllText(publicKey, rsa.ToXmlString(false));
            ILicenseCreation lic = LicenseFactory.CreateLicense(FILE, key);
            lic.SetSystemSN("07.042");
            // DateTime.MaxValue is what the form shows as "Never expires"; project 123456789
            // matches the number ShowMainForm enters.
            lic.AddLicense(Licenses.QLinkTubeScan, DateTime.MaxValue, "Test", "123456789");
            lic.Store();
            return publicKey;
        }

        static ListViewItem Row(Form form, Licenses lic)
        {
            // First throws if no row carries the licence's description, so a missing licence fails
            // the test here.
            return Ui.Find<ListView>(form, "lvLicenses").Items.Cast<ListViewItem>().First(i => i.Text == lic.GetDescription());
        }

        static frmMainForm LoadLicenseOf0742()
        {
            var form = Ui.ShowMainForm();
            Ui.Find<TextBox>(form, "tbTS_SN").Text = "07.042";
            // The check prompt is answered OK; any question raised by bringing the licence list's
            // tab to the front is answered Yes.
            Ui.Answering(DialogResult.OK, () => Ui.Click(form, "btnCheckLicense"));
            Ui.Answering(DialogResult.Yes, () => Ui.Show<ListView>(form, "lvLicenses"));
            return form;
        }

        [Fact]
        public void ChangedExpiryIsSignedIntoTheLicenceFile()
        {
            Ui.Run(dir =>
            {
                string publicKey = NewKeyPair(dir);
                var form = LoadLicenseOf0742();
                Assert.Equal("Never expires", Row(form, Licenses.QLinkTubeScan).SubItems[1].Text);
                Assert.Equal("Not licensed", Row(form, Licenses.Barcode).SubItems[1].Text);

                Row(form, Licenses.Barcode).Selected = true;
                // Today plus 10 days gives "10 days left" in the third column.
                Ui.Find<DateTimePicker>(form, "dtpExpiryDate").Value = DateTime.Now.Date.AddDays(10);
                Ui.Click(form, "btnChangeExpiryDate");
                Assert.Equal("10 days left", Row(form, Licenses.Barcode).SubItems[2].Text);
                Ui.Answering(DialogResult.Yes, () => Ui.Click(form, "btnSaveLicense"));

                // IsValid confirms the file verifies with the test's public key; the untouched
                // QLink licence and the project must survive the save.
                ILicense saved = LicenseFactory.ReadLicense(FILE, publicKey);
                Assert.True(saved.IsValid);
                Assert.Equal(DateTime.Now.Date.AddDays(10), saved.GetValidity(Licenses.Barcode).Date);
                Assert.True(saved.HasLicense(Licenses.QLinkTubeScan));
                Assert.Equal("123456789", saved.Project);
            });
        }

        [Fact]
        public void DisabledLicenceIsNoLongerGrantedAfterSaving()
        {
            Ui.Run(dir =>
            {
                string publicKey = NewKeyPair(dir);
                var form = LoadLicenseOf0742();
                Row(form, Licenses.QLinkTubeScan).Selected = true;
                Ui.Click(form, "btnDisabled");
                // Disabling shows "Not licensed" in the third column before anything is saved.
                Assert.Equal("Not licensed", Row(form, Licenses.QLinkTubeScan).SubItems[2].Text);
                Ui.Answering(DialogResult.Yes, () => Ui.Click(form, "btnSaveLicense"));

                ILicense saved = LicenseFactory.ReadLicense(FILE, publicKey);
                Assert.True(saved.IsValid);
                Assert.DoesNotContain(Licenses.QLinkTubeScan, saved.Licenses);
            });
        }
    }
}
