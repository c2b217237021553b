/*
 * Answers license queries for the calibration tool with fixed results, and its constructor calls
 * Register on the new instance, so construction and registration happen in one step. Every feature
 * check succeeds, the service reports itself as initialized and as the license service type, and
 * the system serial number is a constant string.
 */
using Brilato.Licensing;
using JalbeNix.ServiceRegistry;
using System;
using System.Collections.Generic;
using System.Configuration.Assemblies;
using TubeContracts.Infrastructure;

namespace TubeCalibration.Services
{
    class LicenseService : IInitializableService, ILicenseService
    {
        public LicenseService()
        {
            this.Register();
        }

        public DateTime ProductionDate => throw new NotImplementedException();

        public DateTime ModificationDate => throw new NotImplementedException();

        /// <summary>
        /// Initialized is constant and Initialize has an empty body, so callers need no particular
        /// call order before using this service.
        /// </summary>
        public bool Initialized => true;

        public ServiceType ServiceType => ServiceType.License;

        public string LicenseCustomer => throw new NotImplementedException();

        public string LicenseProject => throw new NotImplementedException();

        /// <summary>
        /// A constant, so every caller sees the same serial number regardless of hardware.
        /// </summary>
        public string LicenseSystemSN => "dummyLicense";

        public string LicenseID => throw new NotImplementedException();

        public bool IsValid => throw new NotImplementedException();

        public string SystemType => throw new NotImplementedException();

        public IEnumerable<(Licenses, DateTime)> AvailableLicenses => throw new NotImplementedException();

        public string FileName => throw new NotImplementedException();

        public ILicense License => throw new NotImplementedException();

        string ILicenseService.FileName { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

        public LicenseType GetLicenseType(Licenses feature)
        {
            throw new NotImplementedException();
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// Returns true for any feature value, so every feature check made through this service
        /// passes.
        /// </summary>
        public bool IsLicenseFeatureEnabled(Licenses feature)
        {
            return true;
        }

        public int LicenseFeatureDaysAvailable(Licenses feature)
        {
            throw new NotImplementedException();
        }
    }
}
