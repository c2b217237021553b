using System;
using System.Collections.Generic;

namespace Brilato.Licensing
{
	/// <summary>
	/// A licence file as read and verified (LicenseFactory.ReadLicense).
	/// </summary>
	public interface ILicense
	{
		string Customer { get; }

		string Project { get; }

		string SystemSN { get; }

		string SystemType { get; }

		HashSet<string> LicenseIDs { get; }

		/// <summary>
		/// The features the file holds, without the disabled ones.
		/// </summary>
		IEnumerable<Licenses> Licenses { get; }

		IEnumerable<LicenseItem> LicenseHistory { get; }

		bool IsValid { get; }

		DateTime ModificationDate { get; }

		DateTime ProductionDate { get; }

		string FileName { get; }

		DateTime GetValidity(Licenses lic);

		bool HasLicense(Licenses lic);

		LicenseItem GetLicense(Licenses lic);
	}
}
