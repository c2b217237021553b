/*
 * Drives LicenseTool.exe through the fixture's Run with command-line switches. Each test checks
 * the exit code, the standard output and the licence file written, read back with LicenseFactory
 * and the fixture's public key. The migration tests sign an old-format licence with the fixture
 * key, then convert it once in process and once through the tool.
 */
using System;
using System.IO;
using System.Linq;
using TubeBase;
using Xunit;

namespace Brilato.Licensing.Tests
{
    [Collection("Tool")]
    public class LicenseToolTests
    {
        /// <summary>
        /// Old-format licence text has one "Field: value" per line and one "License: name date"
        /// line per feature; QLink's 9999-12-31 is expected to become DateTime.MaxValue.Date after
        /// migration.
        /// </summary>
        private const string OLD_LICENSE = "Customer: ACME\nProject: P-9\nSystemSN: SN-9\nLicenseID: cam9\n"
            + "ProductionDate: 2019-05-01\nModificationDate: 2019-06-01\nLicense: QLink 9999-12-31\nLicense: OCR 2020-01-01\n";

        private readonly ToolFixture f;

        public LicenseToolTests(ToolFixture fixture)
        {
            f = fixture;
        }

        /// <summary>
        /// The GUID prefix keeps names unique, since every test in the collection writes into the
        /// same fixture folder.
        /// </summary>
        private string NewPath(string name) => Path.Combine(f.Dir, Guid.NewGuid().ToString("N") + name);

        [Fact]
        public void CreateKeys_WritesPrivateAndPublicKeyFileOfTheBase()
        {
            Assert.Equal(0, f.CreateKeys.Code);
            // In the .NET RSA XML format the private exponent is the <D> element, so only the
            // private key file may contain it.
            Assert.Contains("<D>", File.ReadAllText(f.PrivateKey));
            Assert.DoesNotContain("<D>", File.ReadAllText(f.PublicKey));
        }

        [Fact]
        public void CreateKeys_WithoutKeyFile_PrintsHelpAndExitsWith1()
        {
            var r = ToolFixture.Run("/CreateKeys");

            Assert.Equal(1, r.Code);
            // A missing /KeyFile makes the tool print its usage text and exit with 1.
            Assert.Contains("/KeyFile (subarguments: 1): Key file to use", r.Output);
        }

        [Fact]
        public void CreateLicense_ThenUpdate_WritesSignedLicenseWithFieldsAndFeatures()
        {
            string file = NewPath("_TubeScanLicense.txt");

            var created = ToolFixture.Run("/CreateLicense", "/KeyFile", f.PrivateKey, "/LicenseFile", file, "/Customer", "ACME",
                "/Project", "P-1", "/SerialNumber", "SN-7", "/LicenseIDs", "cam1,cam2", "/AddLicenses", "QLink,DeltaE");
            // The second run names the same file, so the tool updates it: DeltaE is removed and
            // OCR gets a limited licence until 01.01.2099, written as dd.MM.yyyy.
            var updated = ToolFixture.Run("/CreateLicense", "/KeyFile", f.PrivateKey, "/LicenseFile", file, "/Project", "P-2",
                "/RemoveLicenses", "DeltaE", "/AddLimitedLicense", "OCR", "01.01.2099", "/Issuer", "tester");

            Assert.Equal((0, "Created " + file), (created.Code, created.Output.Trim()));
            Assert.Equal((0, "Updated " + file), (updated.Code, updated.Output.Trim()));
            ILicense lic = LicenseFactory.ReadLicense(file, f.PublicKey);
            Assert.True(lic.IsValid);
            // The project of an existing licence stays; P-2 only goes into the history entry.
            Assert.Equal(("ACME", "P-1", "SN-7"), (lic.Customer, lic.Project, lic.SystemSN));
            // The stored order of IDs is not relied on, so they are sorted before comparing.
            Assert.Equal(new[] { "cam1", "cam2" }, lic.LicenseIDs.OrderBy(x => x));
            Assert.Equal(DateTime.MaxValue.Date, lic.GetValidity(Licenses.QLink));
            Assert.False(lic.HasLicense(Licenses.DeltaE));
            Assert.Equal(new DateTime(2099, 1, 1), lic.GetValidity(Licenses.OCR));
            // Only the limited OCR licence of the update shows up in the history; the features
            // added on creation left no entry.
            var item = Assert.Single(lic.LicenseHistory);
            Assert.Equal((Licenses.OCR, "tester", "P-2"), (item.License, item.Issuer, item.Project));
        }

        [Fact]
        public void AddLimitedLicense_BeyondProlongationLimit_IsRefusedAndNothingWritten()
        {
            string file = NewPath("_TubeScanLicense.txt");

            // The requested end lies 60 days ahead while the limit is 30, so the tool must refuse
            // and exit with 1 before any file is created.
            var r = ToolFixture.Run("/CreateLicense", "/KeyFile", f.PrivateKey, "/LicenseFile", file,
                "/AddLimitedLicense", "OCR", DateTime.Today.AddDays(60).ToString("dd.MM.yyyy"), "/ProlongationLimit", "30");

            Assert.Equal(1, r.Code);
            Assert.Contains("prolonged too often", r.Output);
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void ListLicenses_ShowsTheCheckedFileOrAllFeatureNames()
        {
            string file = NewPath("_TubeScanLicense.txt");
            ILicenseCreation creation = LicenseFactory.CreateLicense(file, f.PrivateKey);
            creation.SetCustomer("ACME");
            creation.Store();

            var withFile = ToolFixture.Run("/ListLicenses", "/LicenseFile", file, "/KeyFile", f.PublicKey);
            var all = ToolFixture.Run("/ListLicenses");

            Assert.Equal(0, withFile.Code);
            Assert.StartsWith("Valid License:", withFile.Output);
            Assert.Contains("\"Customer\": \"ACME\"", withFile.Output);
            // Without arguments the output is a header line plus one line per value of the
            // Licenses enum; splitting on both \r and \n and dropping empty entries counts lines
            // for any newline style.
            var names = all.Output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("Existing Licenses:", names[0]);
            Assert.Equal(Enum.GetNames(typeof(Licenses)).Length, names.Length - 1);
        }

        [Fact]
        public void MigrateLicense_OldLicence_BecomesSignedNewLicenceWithItsFeatures()
        {
            string oldDir = NewPath("_old");
            Directory.CreateDirectory(oldDir);
            ToolFixture.WriteOldLicense(Path.Combine(oldDir, "system.lic"), f.PrivateKey, OLD_LICENSE);
            string file = NewPath("_TubeScanLicense.txt");

            // The steps of /MigrateLicense, with the old key given instead of the embedded one.
            var old = new BaseLicenseService();
            // The ID is given in upper case while the old licence holds cam9, and the fixture's
            // public key takes the place of the key the tool would use.
            old.InstallLicense(new[] { "CAM9" }, oldDir, f.PublicKey);
            LicenseFactory.CreateLicense(file, f.PrivateKey, old).Store();

            Assert.True(old.IsValid);
            ILicense lic = LicenseFactory.ReadLicense(file, f.PublicKey);
            Assert.True(lic.IsValid);
            Assert.Equal(("ACME", "P-9", "SN-9", "cam9"), (lic.Customer, lic.Project, lic.SystemSN, lic.LicenseIDs.Single()));
            Assert.Equal(new DateTime(2019, 5, 1), lic.ProductionDate);
            Assert.Equal(DateTime.MaxValue.Date, lic.GetValidity(Licenses.QLink));
            Assert.Equal(new DateTime(2020, 1, 1), lic.GetValidity(Licenses.OCR));
            Assert.Equal("LicenseConverter", lic.LicenseHistory.Single().Issuer);
        }

        [Fact]
        public void MigrateLicense_ByTool_WithoutShippedOldKey_FailsWithExitCode1()
        {
            string oldDir = NewPath("_old");
            Directory.CreateDirectory(oldDir);
            ToolFixture.WriteOldLicense(Path.Combine(oldDir, "system.lic"), f.PrivateKey, OLD_LICENSE);
            string file = NewPath("_TubeScanLicense.txt");

            // The tool checks the old licence against its own key, which did not sign this file,
            // so it reports the read failure, exits with 1 and writes no new file.
            var r = ToolFixture.Run("/MigrateLicense", "/OldLicenseDir", oldDir, "/KeyFile", f.PrivateKey,
                "/LicenseIDs", "cam9", "/LicenseFile", file);

            Assert.Equal(1, r.Code);
            Assert.Contains("Couldn't read old license.", r.Output);
            Assert.False(File.Exists(file));
        }
    }
}
