/*
 * Shared fields of every license version, plus signing, verifying and saving. A subclass supplies
 * the bytes to protect through GetData. Sign turns those bytes into an RSA SHA-256 signature using
 * the key given at construction, and Verify checks SignedHash against the same bytes and sets
 * IsValid. Store keeps one backup of the previous file, signs, then writes the object as JSON with
 * the factory's shared settings.
 */
using System;
using System.Security.Cryptography;
using Newtonsoft.Json;
using System.IO;

namespace Brilato.Licensing
{
	internal class LicenseBase
	{
		internal string m_LicenseFile;
		internal RSAParameters m_Key;

		public int LicenseVersion { get; set; }

		public DateTime ModificationDate { get; set; }

		public DateTime ProductionDate { get; set; }

		[JsonIgnore]
		public string FileName
		{
			get
			{
				return m_LicenseFile;
			}
		}


		[JsonIgnore]
		public bool IsValid { get; private set; }


		protected virtual byte[] GetData()
		{
			return Array.Empty<byte>();
		}

		public byte[] SignedHash { get; set; } = Array.Empty<byte>();

		public string ProductionVersion { get; set; } = string.Empty;

		public LicenseBase(RSAParameters key, string licenseFile)
		{
			this.m_Key = key;
			this.m_LicenseFile = licenseFile;
			// Both dates start at the same UTC instant; JSON populated into the object afterwards
			// overwrites them.
			this.ModificationDate = (this.ProductionDate = DateTime.UtcNow);
		}

		public void Store()
		{
			// Only one backup is kept: an older .bak file is deleted before the current file is
			// moved there.
			if (File.Exists(m_LicenseFile))
			{
				string text = m_LicenseFile + ".bak";
				if (File.Exists(text))
				{
					File.Delete(text);
				}
				File.Move(m_LicenseFile, text);
			}
			// Signing must come before serializing so the fresh SignedHash is part of the written
			// JSON.
			Sign();
			string contents = JsonConvert.SerializeObject(this, LicenseFactory.JSON_SETTINGS);
			File.WriteAllText(m_LicenseFile, contents);
		}

		public void Verify()
		{
			try
			{
				RSACryptoServiceProvider rSACryptoServiceProvider = new RSACryptoServiceProvider();
				rSACryptoServiceProvider.ImportParameters(m_Key);
				// The base GetData returns no bytes, so a plain LicenseBase only checks a
				// signature over an empty message.
				IsValid = rSACryptoServiceProvider.VerifyData(GetData(), SHA256.Create(), SignedHash);
			}
			catch (CryptographicException ex)
			{
				Console.WriteLine(ex.Message);
				IsValid = false;
			}
		}

		protected void Sign()
		{
			try
			{
				RSACryptoServiceProvider rSACryptoServiceProvider = new RSACryptoServiceProvider();
				rSACryptoServiceProvider.ImportParameters(m_Key);
				SignedHash = rSACryptoServiceProvider.SignData(GetData(), SHA256.Create());
			}
			catch (CryptographicException ex)
			{
				Console.WriteLine(ex.Message);
				// On failure SignedHash becomes null, and Store still writes the file with that
				// null signature.
				SignedHash = null;
			}
		}
	}
}
