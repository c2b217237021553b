using System;

namespace Brilato.Licensing
{
	/// <summary>
	/// A licence opened for editing and signing (LicenseFactory.CreateLicense); Store signs it
	/// with the private key and writes it.
	/// </summary>
	public interface ILicenseCreation : ILicense
	{
		void SetCustomer(string value);

		void SetProject(string value);

		void SetSystemSN(string value);

		void SetSystemType(string value);

		void SetProductionVersion(string value);

		void AddLicense(Licenses lic, DateTime validTill, string issuer, string project);

		void RemoveLicense(Licenses lic);

		void Store();
	}
}
