/*
 * Answers feature queries for an application from one loaded license. The constructors fix IsValid
 * once: the license must have verified, and its modification time must lie before the moment this
 * object was created. The file-based constructor also requires a license ID to match a serial
 * number. Expiry checks compare with that creation time instead of the current clock, so answers
 * stay the same while the object lives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;

namespace Brilato.Licensing
{
	public class LicenseServiceImpl : ILicenseService
	{
		private ILicense m_License;

		private DateTime m_LoadedAt = DateTime.UtcNow;

		public ILicense License => m_License;

		public string FileName { get; set; }

		public string LicenseCustomer => m_License.Customer;

		public string LicenseProject => m_License.Project;

		public string LicenseSystemSN => m_License.SystemSN;

		public string SystemType => m_License.SystemType;

		/// <summary>
		/// Returns the alphabetically first ID, compared lowercased and trimmed, or an empty string
		/// when there are none.
		/// </summary>
		public string LicenseID => (from x in m_License.LicenseIDs
			orderby x.ToLower().Trim()
			select x).FirstOrDefault() ?? string.Empty;

		public bool IsValid { get; private set; }

		public IEnumerable<(Licenses lic, DateTime validity)> AvailableLicenses
		{
			get
			{
				if (!IsValid)
				{
					yield break;
				}
				foreach (Licenses item in m_License.Licenses)
				{
					// Features without a validity date are skipped; expired ones are still listed.
					if (m_License.GetValidity(item) > DateTime.MinValue.Date)
					{
						yield return (lic: item, validity: m_License.GetValidity(item).Date);
					}
				}
			}
		}

		public DateTime ProductionDate => m_License.ProductionDate;

		public DateTime ModificationDate => m_License.ModificationDate;

		public LicenseServiceImpl(string loadedFrom, ILicense lic, IEnumerable<string> serialNumbers)
		{
			FileName = loadedFrom;
			m_License = lic;
			// A license whose modification time is later than now, for example after the clock was
			// set back, is rejected.
			IsValid = m_License.IsValid && m_License.ModificationDate < m_LoadedAt;
			foreach (string serialNumber in serialNumbers)
			{
				// Matching ignores case and surrounding spaces. The first match returns with
				// IsValid as computed above, and no match clears it, so an empty serial list
				// always rejects the license.
				string text = serialNumber.ToLower().Trim();
				foreach (string licenseID in m_License.LicenseIDs)
				{
					string text2 = licenseID.ToLower().Trim();
					if (text == text2)
					{
						return;
					}
				}
			}
			IsValid = false;
		}

		public LicenseServiceImpl(ILicense lic)
		{
			m_License = lic;
			IsValid = lic.IsValid && lic.ModificationDate < m_LoadedAt;
		}

		public LicenseType GetLicenseType(Licenses feature)
		{
			if (!IsValid)
			{
				return LicenseType.Disabled;
			}
			if (m_License.HasLicense(feature))
			{
				DateTime validity = m_License.GetValidity(feature);
				// Validity on the last representable day means no expiry, and the minimum date
				// marks a disabled feature; an already expired date still reports
				// WithExpirationDate.
				if (validity.Date >= DateTime.MaxValue.Date)
				{
					return LicenseType.NeverExpires;
				}
				if (validity <= DateTime.MinValue.Date)
				{
					return LicenseType.Disabled;
				}
				return LicenseType.WithExpirationDate;
			}
			return LicenseType.Disabled;
		}

		public bool IsLicenseFeatureEnabled(Licenses feature)
		{
			if (!IsValid)
			{
				return false;
			}
			if (m_License.HasLicense(feature))
			{
				DateTime validity = m_License.GetValidity(feature);
				if (validity.Date >= DateTime.MaxValue.Date)
				{
					return true;
				}
				if (validity <= DateTime.MinValue.Date)
				{
					return false;
				}
				// A validity of midnight on some day counts as enabled only if this object was
				// created before that midnight.
				return validity > m_LoadedAt;
			}
			return false;
		}

		public int LicenseFeatureDaysAvailable(Licenses feature)
		{
			// Unlike the other queries, this one ignores IsValid, and an expired feature gives
			// zero or a negative count. TimeSpan.Days truncates, so 36 hours left gives 1.
			if (m_License.HasLicense(feature))
			{
				DateTime validity = m_License.GetValidity(feature);
				if (validity >= DateTime.MaxValue.Date)
				{
					return int.MaxValue;
				}
				if (validity <= DateTime.MinValue.Date)
				{
					return 0;
				}
				return (validity - m_LoadedAt).Days;
			}
			return 0;
		}
	}
}
