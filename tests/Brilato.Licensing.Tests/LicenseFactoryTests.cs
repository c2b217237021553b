/*
 * Builds a licence file signed with the fixture's private key, with one never-expiring, one
 * expired and one running feature, and reads it back with the public key. LicenseServiceImpl then
 * judges each feature, a foreign serial number, an edited file and the program's own loader.
 */
using System;
using System.IO;
using Xunit;

namespace Brilato.Licensing.Tests
{
    [Collection("Tool")]
    public class LicenseFactoryTests
    {
        private readonly ToolFixture f;

        public LicenseFactoryTests(ToolFixture fixture)
        {
            f = fixture;
        }

        private string CreateLicense()
        {
            // Each licence gets its own subfolder, so the LoadLicense test finds only this file in
            // the folder it searches.
            string dir = Path.Combine(f.Dir, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "SN1_TubeScanLicense.txt");
            ILicenseCreation creation = LicenseFactory.CreateLicense(file, f.PrivateKey);
            creation.SetCustomer("ACME");
            creation.LicenseIDs.Add("cam1");
            // DateTime.MaxValue marks QLink as never expiring, 2020-01-01 is already past for OCR,
            // and DeltaE runs ten days from today.
            creation.AddLicense(Licenses.QLink, DateTime.MaxValue, "tester", "P-1");
            creation.AddLicense(Licenses.OCR, new DateTime(2020, 1, 1), "tester", "P-1");
            creation.AddLicense(Licenses.DeltaE, DateTime.Today.AddDays(10), "tester", "P-1");
            creation.Store();
            return file;
        }

        [Fact]
        public void ReadLicense_ReportsNeverExpiringExpiredAndRunningFeatures()
        {
            string file = CreateLicense();

            // The ID is passed as " CAM1 " while the licence holds "cam1", so matching is expected
            // to ignore surrounding blanks and letter case.
            var service = new LicenseServiceImpl(file, LicenseFactory.ReadLicense(file, f.PublicKey), new[] { " CAM1 " });

            Assert.True(service.IsValid);
            Assert.Equal((true, LicenseType.NeverExpires, int.MaxValue),
                (service.IsLicenseFeatureEnabled(Licenses.QLink), service.GetLicenseType(Licenses.QLink), service.LicenseFeatureDaysAvailable(Licenses.QLink)));
            Assert.Equal((false, LicenseType.WithExpirationDate),
                (service.IsLicenseFeatureEnabled(Licenses.OCR), service.GetLicenseType(Licenses.OCR)));
            Assert.True(service.LicenseFeatureDaysAvailable(Licenses.OCR) < 0);
            Assert.True(service.IsLicenseFeatureEnabled(Licenses.DeltaE));
            // Accepts 9 or 10 for a validity set ten days ahead, so the check does not hang on how
            // the remaining days are rounded.
            Assert.InRange(service.LicenseFeatureDaysAvailable(Licenses.DeltaE), 9, 10);
            // Barcode was never added, so it reads as disabled with zero days.
            Assert.Equal((false, LicenseType.Disabled, 0),
                (service.IsLicenseFeatureEnabled(Licenses.Barcode), service.GetLicenseType(Licenses.Barcode), service.LicenseFeatureDaysAvailable(Licenses.Barcode)));
        }

        [Fact]
        public void LicenseService_ForOtherSerialNumber_IsInvalid()
        {
            string file = CreateLicense();

            var service = new LicenseServiceImpl(file, LicenseFactory.ReadLicense(file, f.PublicKey), new[] { "cam2" });

            Assert.False(service.IsValid);
            Assert.False(service.IsLicenseFeatureEnabled(Licenses.QLink));
        }

        [Fact]
        public void TamperedLicenceFile_FailsTheSignature()
        {
            string file = CreateLicense();
            // Editing the OCR date after signing must break the signature; the replacement assumes
            // the file writes that date as 2020-01-01.
            File.WriteAllText(file, File.ReadAllText(file).Replace("2020-01-01", "2099-01-01"));

            ILicense lic = LicenseFactory.ReadLicense(file, f.PublicKey);
            var service = new LicenseServiceImpl(lic);

            Assert.False(lic.IsValid);
            Assert.False(service.IsLicenseFeatureEnabled(Licenses.OCR));
            // With a failed signature even QLink, which never expires, reads as disabled.
            Assert.Equal(LicenseType.Disabled, service.GetLicenseType(Licenses.QLink));
        }

        [Fact]
        public void LoadLicense_OfTheProgram_DoesNotAcceptALicenceSignedWithATestKey()
        {
            string file = CreateLicense();

            // LoadLicense gets only IDs and a folder, no key file, and a licence signed with the
            // fixture's generated key is expected to be rejected.
            ILicenseService service = LicenseFactory.LoadLicense(new[] { "cam1" }, new[] { Path.GetDirectoryName(file) });

            Assert.False(service.IsValid);
            Assert.False(service.IsLicenseFeatureEnabled(Licenses.QLink));
        }
    }
}
