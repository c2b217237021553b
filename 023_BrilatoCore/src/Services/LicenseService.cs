using System;
using System.Collections.Generic;
using Brilato.Licensing;
using JalbeNix.ServiceRegistry;
using TubeContracts.Infrastructure;

namespace Brilato.Core.Services
{
    /// <summary>
    /// The licence of the system, loaded when the services start: the first licence file that
    /// verifies and names one of the system's serial numbers. Without one the licence is not
    /// valid and no feature is enabled.
    /// </summary>
    public class LicenseService : ILicenseService, IInitializableService
    {
        private ILicenseService m_License;

        public LicenseService()
        {
            this.Register();
        }

        public ServiceType ServiceType => ServiceType.License;

        public bool Initialized => m_License != null;

        public void Initialize()
        {
            // The licence is read once the serial numbers are known; until then it stays
            // uninitialized and the registry retries in its next round.
            if (ServiceExtensions.Services[ServiceType.SerialNumber] is ISerialNumberService serialNumbers)
            {
                m_License = LicenseFactory.LoadLicense(serialNumbers.CameraSerialNumbers);
            }
        }

        public ILicense License => m_License.License;

        public string FileName { get { return m_License.FileName; } set { m_License.FileName = value; } }

        public string LicenseCustomer => m_License.LicenseCustomer;

        public string LicenseProject => m_License.LicenseProject;

        public string LicenseSystemSN => m_License.LicenseSystemSN;

        public string SystemType => m_License.SystemType;

        public string LicenseID => m_License.LicenseID;

        public bool IsValid => m_License.IsValid;

        public IEnumerable<(Licenses lic, DateTime validity)> AvailableLicenses => m_License.AvailableLicenses;

        public DateTime ProductionDate => m_License.ProductionDate;

        public DateTime ModificationDate => m_License.ModificationDate;

        public LicenseType GetLicenseType(Licenses feature) => m_License.GetLicenseType(feature);

        public bool IsLicenseFeatureEnabled(Licenses feature) => m_License.IsLicenseFeatureEnabled(feature);

        public int LicenseFeatureDaysAvailable(Licenses feature) => m_License.LicenseFeatureDaysAvailable(feature);
    }
}
