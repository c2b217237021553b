using System;
using System.Collections.Generic;

namespace Brilato.Licensing
{
	/// <summary>
	/// The loaded licence as the programs query it (LicenseFactory.LoadLicense).
	/// </summary>
	public interface ILicenseService
	{
		ILicense License { get; }

		string FileName { get; set; }

		string LicenseCustomer { get; }

		string LicenseProject { get; }

		string LicenseSystemSN { get; }

		string SystemType { get; }

		string LicenseID { get; }

		bool IsValid { get; }

		IEnumerable<(Licenses lic, DateTime validity)> AvailableLicenses { get; }

		DateTime ProductionDate { get; }

		DateTime ModificationDate { get; }

		LicenseType GetLicenseType(Licenses feature);

		bool IsLicenseFeatureEnabled(Licenses feature);

		int LicenseFeatureDaysAvailable(Licenses feature);
	}
}
