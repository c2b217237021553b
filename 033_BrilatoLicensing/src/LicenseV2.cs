using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace Brilato.Licensing
{
	/// <summary>
	/// The current licence format: version 1 with the system type added and the fields named as
	/// ILicense names them. CreateLicense writes only this version.
	/// </summary>
	internal class LicenseV2 : LicenseBase, ILicenseCreation, ILicense
	{
		public string Customer { get; set; } = string.Empty;

		public string Project { get; set; } = string.Empty;

		public string SystemSN { get; set; } = string.Empty;

		public string SystemType { get; set; } = string.Empty;

		public HashSet<string> LicenseIDs { get; set; } = new HashSet<string>();

		public Dictionary<Licenses, DateTime> Licenses { get; set; } = new Dictionary<Licenses, DateTime>();

		private List<LicenseItem> m_LicenseHistory = new List<LicenseItem>();

		[JsonIgnore]
		IEnumerable<LicenseItem> ILicense.LicenseHistory => LicenseHistory;

		public LicenseItem[] LicenseHistory
		{
			get
			{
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

		IEnumerable<Licenses> ILicense.Licenses => from x in Licenses.Keys
			where Licenses[x] != DateTime.MinValue
			select x;

		public LicenseV2(RSAParameters key, string licenseFile)
			: base(key, licenseFile)
		{
			base.LicenseVersion = 2;
		}

		/// <summary>
		/// Upgrades a version 1 licence; key, file and all fields are taken over.
		/// </summary>
		public LicenseV2(LicenseV1 old)
			: this(old.m_Key, old.m_LicenseFile)
		{
			Customer = old.LicenseCustomer;
			Project = old.LicenseProject;
			SystemSN = old.LicenseSystemSN;
			LicenseIDs = new HashSet<string>(old.LicenseIDs);
			Licenses = new Dictionary<Licenses, DateTime>(old.Licenses);
			LicenseHistory = old.LicenseHistory;
			base.ProductionVersion = old.ProductionVersion;
			base.ProductionDate = old.ProductionDate;
			base.ModificationDate = old.ModificationDate;
			base.SignedHash = old.SignedHash;
		}

		public void SetSystemSN(string value)
		{
			SystemSN = value;
		}

		public void SetCustomer(string value)
		{
			Customer = value;
		}

		public void SetProject(string value)
		{
			Project = value;
		}

		public void SetSystemType(string value)
		{
			SystemType = value;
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
				Project = Project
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

		/// <summary>
		/// Same rules as version 1: MinValue removes the feature, a changed date or a new finite
		/// date is written to the history, a new permanent feature is not.
		/// </summary>
		public void AddLicense(Licenses lic, DateTime validTill, string issuer, string project)
		{
			bool flag = (Licenses.ContainsKey(lic) && Licenses[lic].Date != validTill.Date)
				|| (validTill.Date != DateTime.MinValue.Date && validTill.Date < DateTime.MaxValue.Date);
			if (validTill.Date == DateTime.MinValue.Date)
			{
				Licenses.Remove(lic);
			}
			else
			{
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
			Licenses.Remove(lic);
		}

		/// <summary>
		/// The signed text, built like version 1's with SystemType after SystemSN.
		/// </summary>
		protected override byte[] GetData()
		{
			string value = "------------------";
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine(GetValue("LicenseVersion", base.LicenseVersion));
			stringBuilder.AppendLine(GetValue("ModificationDate", base.ModificationDate));
			stringBuilder.AppendLine(GetValue("ProductionDate", base.ProductionDate));
			stringBuilder.AppendLine(GetValue("ProductionVersion", base.ProductionVersion));
			stringBuilder.AppendLine(GetValue("Customer", Customer));
			stringBuilder.AppendLine(GetValue("Project", Project));
			stringBuilder.AppendLine(GetValue("SystemSN", SystemSN));
			stringBuilder.AppendLine(GetValue("SystemType", SystemType));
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
			stringBuilder.AppendLine(value);
			foreach (LicenseItem licenseItem in m_LicenseHistory)
			{
				stringBuilder.AppendLine(GetValue("License", licenseItem.License));
				stringBuilder.AppendLine(GetValue("Validity", licenseItem.Validity));
				stringBuilder.AppendLine(GetValue("Issuer", licenseItem.Issuer));
				stringBuilder.AppendLine(GetValue("IssuedAt", licenseItem.IssuedAt));
				stringBuilder.AppendLine(GetValue("Project", licenseItem.Project));
			}
			return Encoding.UTF8.GetBytes(stringBuilder.ToString());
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
				text = ((value != null) ? value.ToString().Trim() : string.Empty);
			}
			return key + ": " + text;
		}
	}
}
