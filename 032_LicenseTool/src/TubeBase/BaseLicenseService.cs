using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

using Brilato.Licensing;

namespace TubeBase
{
    /// <summary>
    /// Licence of the old format, read only to migrate it (LicenseTool /MigrateLicense). An old
    /// licence is a "*.lic" text file with one "Key: value" a line (Customer, Project, SystemSN,
    /// LicenseID per id, ProductionDate, ModificationDate, "License: &lt;name&gt; yyyy-MM-dd" per
    /// feature) and a last line "Signature: &lt;base64&gt;", the RSA-SHA256 signature of all text
    /// before it. It is valid when the signature verifies and one of its LicenseIDs is given.
    /// </summary>
    public class BaseLicenseService : ILicenseService
    {
        private const string DATE_FORMAT = "yyyy-MM-dd";

        private readonly Dictionary<Licenses, DateTime> m_Licenses = new Dictionary<Licenses, DateTime>();

        private readonly List<string> m_LicenseIDs = new List<string>();

        /// <summary>
        /// The old format has no licence object of the new format.
        /// </summary>
        public ILicense License => null;

        public string FileName { get; set; }

        public string LicenseCustomer { get; private set; } = string.Empty;

        public string LicenseProject { get; private set; } = string.Empty;

        public string LicenseSystemSN { get; private set; } = string.Empty;

        public string SystemType => string.Empty;

        public string LicenseID => m_LicenseIDs.OrderBy(x => x.ToLower().Trim()).FirstOrDefault() ?? string.Empty;

        public bool IsValid { get; private set; }

        public IEnumerable<(Licenses lic, DateTime validity)> AvailableLicenses => IsValid
            ? m_Licenses.Select(x => (lic: x.Key, validity: x.Value)).ToArray()
            : Array.Empty<(Licenses lic, DateTime validity)>();

        public DateTime ProductionDate { get; private set; }

        public DateTime ModificationDate { get; private set; }

        /// <summary>
        /// Reads the first licence in oldLicenseDir that is valid for one of licenseIDs.
        /// publicKeyFile null verifies with the key embedded as "TubeBase.tsKey.public".
        /// </summary>
        public void InstallLicense(string[] licenseIDs, string oldLicenseDir, string publicKeyFile)
        {
            if (!Directory.Exists(oldLicenseDir))
            {
                return;
            }
            foreach (var file in Directory.EnumerateFiles(oldLicenseDir, "*.lic", SearchOption.TopDirectoryOnly))
            {
                if (Read(file, licenseIDs, publicKeyFile))
                {
                    return;
                }
            }
        }

        public LicenseType GetLicenseType(Licenses feature)
        {
            if (!IsValid || !m_Licenses.TryGetValue(feature, out var validity))
            {
                return LicenseType.Disabled;
            }
            return validity >= DateTime.MaxValue.Date ? LicenseType.NeverExpires : LicenseType.WithExpirationDate;
        }

        public bool IsLicenseFeatureEnabled(Licenses feature)
        {
            return IsValid && m_Licenses.TryGetValue(feature, out var validity) && validity > DateTime.Now;
        }

        public int LicenseFeatureDaysAvailable(Licenses feature)
        {
            if (!m_Licenses.TryGetValue(feature, out var validity))
            {
                return 0;
            }
            return validity >= DateTime.MaxValue.Date ? int.MaxValue : (validity - DateTime.Now).Days;
        }

        private bool Read(string file, string[] licenseIDs, string publicKeyFile)
        {
            try
            {
                string text = File.ReadAllText(file);
                int signatureAt = text.LastIndexOf("Signature:", StringComparison.Ordinal);
                if (signatureAt < 0)
                {
                    return false;
                }
                var rsa = new RSACryptoServiceProvider();
                rsa.FromXmlString(publicKeyFile == null ? ReadKeyFromResource() : File.ReadAllText(publicKeyFile));
                byte[] signature = Convert.FromBase64String(text.Substring(signatureAt + "Signature:".Length).Trim());
                if (!rsa.VerifyData(Encoding.UTF8.GetBytes(text.Substring(0, signatureAt)), SHA256.Create(), signature))
                {
                    return false;
                }

                m_Licenses.Clear();
                m_LicenseIDs.Clear();
                foreach (var line in text.Substring(0, signatureAt).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int colon = line.IndexOf(':');
                    if (colon < 0)
                    {
                        continue;
                    }
                    string value = line.Substring(colon + 1).Trim();
                    switch (line.Substring(0, colon).Trim())
                    {
                        case "Customer":
                            LicenseCustomer = value;
                            break;
                        case "Project":
                            LicenseProject = value;
                            break;
                        case "SystemSN":
                            LicenseSystemSN = value;
                            break;
                        case "LicenseID":
                            m_LicenseIDs.Add(value);
                            break;
                        case "ProductionDate":
                            ProductionDate = DateTime.ParseExact(value, DATE_FORMAT, CultureInfo.InvariantCulture);
                            break;
                        case "ModificationDate":
                            ModificationDate = DateTime.ParseExact(value, DATE_FORMAT, CultureInfo.InvariantCulture);
                            break;
                        case "License":
                            var parts = value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            m_Licenses[(Licenses)Enum.Parse(typeof(Licenses), parts[0], true)] = DateTime.ParseExact(parts[1], DATE_FORMAT, CultureInfo.InvariantCulture);
                            break;
                    }
                }

                // Ids are compared lower-cased and trimmed, as the new format does.
                IsValid = m_LicenseIDs.Any(id => licenseIDs.Any(x => x.ToLower().Trim() == id.ToLower().Trim()));
                if (IsValid)
                {
                    FileName = file;
                }
                return IsValid;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        private static string ReadKeyFromResource()
        {
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TubeBase.tsKey.public"))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
