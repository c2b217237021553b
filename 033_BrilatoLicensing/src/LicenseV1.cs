/*
 * Version 1 license content: customer, project, system serial, accepted license IDs, a map from
 * feature to validity date, and a history of changes. The ILicense view treats a feature as
 * present only when its date is not DateTime.MinValue. GetData renders the content as fixed text,
 * one "key: value" line per field, with sorted IDs and features and separator lines. LicenseBase
 * signs and verifies that text, so its order and formatting must stay stable or existing
 * signatures stop verifying.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace Brilato.Licensing
{
	internal class LicenseV1 : LicenseBase, ILicenseCreation, ILicense
	{
		public string LicenseCustomer { get; set; } = string.Empty;


		public string LicenseProject { get; set; } = string.Empty;


		public string LicenseSystemSN { get; set; } = string.Empty;


		public HashSet<string> LicenseIDs { get; set; } = new HashSet<string>();


		public Dictionary<Licenses, DateTime> Licenses { get; set; } = new Dictionary<Licenses, DateTime>();


		/// <summary>
		/// History is private and reaches JSON through the LicenseHistory array property, whose
		/// setter replaces the whole list.
		/// </summary>
		private List<LicenseItem> m_LicenseHistory = new List<LicenseItem>();

		string ILicense.SystemSN => LicenseSystemSN;

		string ILicense.Customer => LicenseCustomer;

		string ILicense.Project => LicenseProject;

		string ILicense.SystemType => string.Empty;

		[JsonIgnore]
		IEnumerable<LicenseItem> ILicense.LicenseHistory => LicenseHistory;

		public LicenseItem[] LicenseHistory
		{
			get
			{
				// A copy is returned, so changes to the array do not reach the license.
				return m_LicenseHistory.ToArray();
			}
			set
			{
				m_LicenseHistory.Clear();
				if (value != null)
				{
					m_LicenseHistory.AddRange(value);
				}
			}
		}

		/// <summary>
		/// Features stored with DateTime.MinValue are hidden from the interface view.
		/// </summary>
		IEnumerable<Licenses> ILicense.Licenses => from x in Licenses.Keys
			where Licenses[x] != DateTime.MinValue
			select x;

		public LicenseV1(RSAParameters key, string licenseFile)
			: base(key, licenseFile)
		{
			base.LicenseVersion = 1;
		}

		public void SetSystemSN(string value)
		{
			LicenseSystemSN = value;
		}

		public void SetCustomer(string value)
		{
			LicenseCustomer = value;
		}

		public void SetProject(string value)
		{
			LicenseProject = value;
		}

		/// <summary>
		/// Version 1 has no system type: the value is dropped and ILicense.SystemType stays empty.
		/// </summary>
		public void SetSystemType(string value)
		{
		}

		public void SetProductionVersion(string value)
		{
			base.ProductionVersion = value;
		}

		public DateTime GetValidity(Licenses lic)
		{
			if (Licenses.TryGetValue(lic, out var value))
			{
				return value;
			}
			// A missing feature reads as the minimum date, which callers treat as disabled.
			return DateTime.MinValue.Date;
		}

		public LicenseItem GetLicense(Licenses lic)
		{
			return new LicenseItem
			{
				Validity = GetValidity(lic),
				IssuedAt = base.ProductionDate,
				Issuer = "Production",
				License = lic,
				Project = LicenseProject
			};
		}

		public bool HasLicense(Licenses lic)
		{
			if (Licenses.ContainsKey(lic))
			{
				return Licenses[lic] != DateTime.MinValue;
			}
			return false;
		}

		public void AddLicense(Licenses lic, DateTime validTill, string issuer, string project)
		{
			bool flag;
			// History is recorded when an existing feature changes date, or when the new date is a
			// real finite expiry. The minimum date and the maximum never-expires date are recorded
			// only when they change an existing date. For example, re-adding a feature with the
			// same finite date records it again, while re-adding it with DateTime.MaxValue does
			// not.
			if (Licenses.ContainsKey(lic) && Licenses[lic].Date != validTill.Date)
			{
				flag = true;
			}
			else
			{
				DateTime date = validTill.Date;
				DateTime minValue = DateTime.MinValue;
				if (date != minValue.Date)
				{
					DateTime date2 = validTill.Date;
					DateTime maxValue = DateTime.MaxValue;
					flag = date2 < maxValue.Date;
				}
				else
				{
					flag = false;
				}
			}
			DateTime date3 = validTill.Date;
			DateTime minValue2 = DateTime.MinValue;
			// Passing the minimum date removes the feature instead of storing a disabled entry.
			if (date3 == minValue2.Date)
			{
				Licenses.Remove(lic);
			}
			else
			{
				// Only the date part is stored.
				Licenses[lic] = validTill.Date;
			}
			if (flag)
			{
				m_LicenseHistory.Add(new LicenseItem
				{
					IssuedAt = DateTime.Now,
					Issuer = issuer,
					Validity = validTill.Date,
					License = lic,
					Project = project
				});
			}
		}

		public void RemoveLicense(Licenses lic)
		{
			// Removing does not add a history entry.
			Licenses.Remove(lic);
		}

		protected override byte[] GetData()
		{
			// Fields come first, then IDs lowercased, trimmed and sorted, then features in enum
			// order with their dates, then history items only when there are any; a dashed line
			// separates the blocks. Dates are rendered as yyyy-MM-dd, so a change of time of day
			// does not alter the signed text.
			string value = "------------------";
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine(GetValue("LicenseVersion"));
			stringBuilder.AppendLine(GetValue("ModificationDate"));
			stringBuilder.AppendLine(GetValue("ProductionDate"));
			stringBuilder.AppendLine(GetValue("ProductionVersion"));
			stringBuilder.AppendLine(GetValue("LicenseCustomer"));
			stringBuilder.AppendLine(GetValue("LicenseProject"));
			stringBuilder.AppendLine(GetValue("LicenseSystemSN"));
			stringBuilder.AppendLine(value);
			foreach (string item in from x in LicenseIDs
				orderby x.ToLower().Trim()
				select x)
			{
				stringBuilder.AppendLine(GetValue("LicenseID", item.ToLower().Trim()));
			}
			stringBuilder.AppendLine(value);
			foreach (Licenses item2 in from x in Licenses.Keys
				orderby x
				select x)
			{
				stringBuilder.AppendLine(GetValue(item2.ToString(), Licenses[item2]));
			}
			if (m_LicenseHistory.Count > 0)
			{
				stringBuilder.AppendLine(value);
				foreach (LicenseItem licenseItem in LicenseHistory)
				{
					stringBuilder.AppendLine(GetValue("License", licenseItem.License));
					stringBuilder.AppendLine(GetValue("Validity", licenseItem.Validity));
					stringBuilder.AppendLine(GetValue("Issuer", licenseItem.Issuer));
					stringBuilder.AppendLine(GetValue("IssuedAt", licenseItem.IssuedAt));
					if (!string.IsNullOrWhiteSpace(licenseItem.Project))
					{
						stringBuilder.AppendLine(GetValue("Project", licenseItem.Project));
					}
				}
			}
			return Encoding.UTF8.GetBytes(stringBuilder.ToString());
		}

		private string GetValue(string property)
		{
			// The property is looked up by name on the runtime type, so renaming one of the listed
			// properties makes this lookup fail.
			object value = GetType().GetProperty(property).GetValue(this);
			return GetValue(property, value);
		}

		private static string GetValue(string key, object value)
		{
			string text;
			if (value is DateTime)
			{
				text = ((DateTime)value).ToString("yyyy-MM-dd");
			}
			else
			{
				// Non-date values are trimmed and null becomes empty, so a null and an empty
				// customer sign alike; enums render by name.
				string obj = ((value != null) ? value.ToString().Trim() : null);
				if (obj == null)
				{
					obj = string.Empty;
				}
				text = obj;
			}
			return key + ": " + text;
		}
	}
}
