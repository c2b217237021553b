/*
 * One entry of a license history: a feature, its expiry, and who issued it for which project. Both
 * dates are cut to midnight on set. The text getters trim and turn null into an empty string, so a
 * default item reads as empty strings and DateTime.MinValue.
 */
using System;

namespace Brilato.Licensing
{
	public struct LicenseItem
	{
		private Licenses m;

		private DateTime m_Validity;

		private DateTime m_IssuedAt;

		private string m_Issuer;

		private string m_Project;

		public Licenses License
		{
			readonly get
			{
				return m;
			}
			set
			{
				m = value;
			}
		}

		public DateTime Validity
		{
			get
			{
				return m_Validity;
			}
			set
			{
				m_Validity = value.Date;
			}
		}

		public string Issuer
		{
			get
			{
				if (m_Issuer != null)
				{
					return m_Issuer.Trim();
				}
				return string.Empty;
			}
			set
			{
				m_Issuer = value;
			}
		}

		public DateTime IssuedAt
		{
			get
			{
				return m_IssuedAt;
			}
			set
			{
				m_IssuedAt = value.Date;
			}
		}

		public string Project
		{
			get
			{
				if (m_Project != null)
				{
					return m_Project.Trim();
				}
				return string.Empty;
			}
			set
			{
				m_Project = value;
			}
		}
	}
}
