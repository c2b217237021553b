/*
 * Finds, reads, creates and migrates signed license files. Reading first builds a LicenseBase only
 * to learn LicenseVersion from the JSON. It then populates a LicenseV1 or LicenseV2 from the same
 * text and verifies it against a public key, which is the embedded one unless a key file is given.
 * LoadLicense walks the license directories and wraps the first file whose signature and IDs match
 * the serial numbers. Otherwise it falls back to an external tool that migrates an older license
 * directory into a temporary file signed with a throwaway key pair. CreateLicense reopens an
 * existing file for editing with its signature cleared, or seeds a new LicenseV2 from an older
 * license service.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using NLog;

namespace Brilato.Licensing
{
	public static class LicenseFactory
	{
		public const string DATE_FORMAT = "yyyy-MM-dd";

		/// <summary>
		/// Shared with LicenseBase.Store so written and read files agree. Enums are written as
		/// names, and dates are written as yyyy-MM-dd, which drops the time of day: a
		/// ModificationDate of 14:30 is read back as midnight of that day.
		/// </summary>
		public static readonly JsonSerializerSettings JSON_SETTINGS = CreateJsonSettings();

		public const string RENLATIXProg = "c:\\RENLATIXProg";

		public static void CreateKeys(string privKeyFile, string pubKeyFile)
		{
			// Generates a fresh 4096-bit pair; the private XML carries all parameters, the public
			// XML only modulus and exponent.
			RSACryptoServiceProvider rSACryptoServiceProvider = new RSACryptoServiceProvider(4096);
			string value = rSACryptoServiceProvider.ToXmlString(includePrivateParameters: false);
			string contents = rSACryptoServiceProvider.ToXmlString(includePrivateParameters: true);
			File.WriteAllText(privKeyFile, contents);
			File.WriteAllText(pubKeyFile, value);
		}

		public static string FindPrivateKeyFile(out RSAParameters privateKey)
		{
			try
			{
				DriveInfo[] drives = DriveInfo.GetDrives();
				foreach (DriveInfo driveInfo in drives)
				{
					// Drives are tried in the order returned and the first matching key wins.
					// Ready removable drives are searched at their root, and a network drive
					// mapped as Z: is searched in a fixed subfolder.
					if (driveInfo.DriveType == DriveType.Removable && driveInfo.IsReady)
					{
						RSAParameters key;
						string text = FindPrivateKey(driveInfo.Name, out key);
						if (text != null)
						{
							privateKey = key;
							return text;
						}
					}
					if (driveInfo.DriveType == DriveType.Network && driveInfo.IsReady && driveInfo.Name.ToUpper() == "Z:\\")
					{
						RSAParameters key2;
						string text2 = FindPrivateKey("Z:\\Lizenzen", out key2);
						if (text2 != null)
						{
							privateKey = key2;
							return text2;
						}
					}
				}
			}
			catch
			{
			}
			// Reached when no drive held a matching key or drive enumeration threw; the out key is
			// then default and the result null.
			privateKey = default(RSAParameters);
			return null;
		}

		internal static string FindPrivateKey(string dir, out RSAParameters key)
		{
			try
			{
				string file = Path.Combine(dir, "tsKey.private");
				if (File.Exists(file))
				{
					RSAParameters rSAParameters = LoadKey(file);
					// A key file counts only if a message signed with it verifies against the
					// embedded public key, so a private key from another pair is ignored.
					if (CheckRoundTrip(rSAParameters, GetKeyFromResource()))
					{
						key = rSAParameters;
						return file;
					}
				}
			}
			catch
			{
			}
			key = default(RSAParameters);
			return null;
		}

		public static ILicenseService LoadLicense(IEnumerable<string> serialNumbers, IEnumerable<string> licenseDirectories = null)
		{
			IEnumerable<string> GetLicenseFilesFrom(string path)
			{
				// Only the top level of each directory is searched, and a missing directory yields
				// nothing instead of throwing.
				if (Directory.Exists(path))
				{
					return Directory.EnumerateFiles(path, "*TubeScanLicense.txt", SearchOption.TopDirectoryOnly);
				}
				return Array.Empty<string>();
			}
			List<string> directories = new List<string>();
			IEnumerable<string> GetLicenseFiles()
			{
				List<string> list = new List<string>();
				foreach (string item in directories)
				{
					list.AddRange(GetLicenseFilesFrom(item));
				}
				return list;
			}
			if (licenseDirectories != null)
			{
				directories.AddRange(licenseDirectories);
			}
			// Default search places are used only when the caller passed no directories or an
			// empty sequence.
			if (directories.Count == 0)
			{
				directories.Add("c:\\RENLATIXProg");
				directories.Add(PathAssembly);
			}
			// GetLicenseFiles returns a filled list, so Any and the loop below do not scan the
			// directories twice.
			IEnumerable<string> licenseFiles = GetLicenseFiles();
			if (licenseFiles.Any())
			{
				foreach (string item in licenseFiles)
				{
					ILicense newLicense = ReadLicense(item);
					// A file must pass its signature check and then the serial-number and date
					// checks in LicenseServiceImpl; failing either moves on to the next file.
					if (!newLicense.IsValid)
					{
						continue;
					}
					LicenseServiceImpl licenseServiceImpl = new LicenseServiceImpl(item, newLicense, serialNumbers.ToArray());
					if (licenseServiceImpl.IsValid)
					{
						return licenseServiceImpl;
					}
				}
			}
			// Migration is tried per directory and the first migrated license that verifies is
			// used; this constructor does not repeat the serial-number match.
			foreach (string directory in directories)
			{
				ILicense iLicense = ReadOldLicense(directory, serialNumbers.ToArray());
				if (iLicense.IsValid)
				{
					return new LicenseServiceImpl(iLicense);
				}
			}
			// When everything else fails, the assembly folder is migrated again and the result is
			// wrapped even if invalid, so callers always receive a service object.
			return new LicenseServiceImpl(ReadOldLicense(PathAssembly, serialNumbers.ToArray()));
		}

		public static ILicenseCreation CreateLicense(string licenseFile, string privateKeyFile = null, ILicenseService oldLicense = null)
		{
			// A null key file path gives an empty RSAParameters instead of an error.
			return CreateLicense(licenseFile, (privateKeyFile != null) ? LoadKey(privateKeyFile) : default(RSAParameters), oldLicense);
		}

		public static ILicenseCreation CreateLicense(string licenseFile, RSAParameters privateKey, ILicenseService oldLicense = null)
		{
			// A missing or empty file, or one whose version is neither 1 nor 2, falls through to a
			// fresh LicenseV2 and its content is not used.
			if (File.Exists(licenseFile) && new FileInfo(licenseFile).Length > 0)
			{
				LicenseBase licenseBase = new LicenseBase(privateKey, licenseFile);
				string value = File.ReadAllText(licenseFile);
				JsonConvert.PopulateObject(value, licenseBase, JSON_SETTINGS);
				if (licenseBase.LicenseVersion == 1)
				{
					// Version 1 content is loaded as LicenseV1 and converted, so editing always
					// yields a version 2 license. The signature is cleared and the modification
					// time reset because the content is about to change.
					LicenseV1 licenseV = new LicenseV1(privateKey, licenseFile);
					JsonConvert.PopulateObject(value, licenseV, JSON_SETTINGS);
					licenseV.SignedHash = Array.Empty<byte>();
					licenseV.ModificationDate = DateTime.UtcNow;
					return new LicenseV2(licenseV);
				}
				if (licenseBase.LicenseVersion == 2)
				{
					LicenseV2 licenseV2 = new LicenseV2(privateKey, licenseFile);
					JsonConvert.PopulateObject(value, licenseV2, JSON_SETTINGS);
					licenseV2.SignedHash = Array.Empty<byte>();
					licenseV2.ModificationDate = DateTime.UtcNow;
					return licenseV2;
				}
			}
			LicenseV2 licenseV3 = new LicenseV2(privateKey, licenseFile);
			// Seeding copies identity and dates from a valid old service and re-adds each feature
			// it reports as available, with its validity.
			if (oldLicense != null && oldLicense.IsValid)
			{
				licenseV3.Customer = oldLicense.LicenseCustomer;
				licenseV3.LicenseIDs.Add(oldLicense.LicenseID);
				licenseV3.Project = oldLicense.LicenseProject;
				licenseV3.SystemSN = oldLicense.LicenseSystemSN;
				licenseV3.ProductionVersion = string.Empty;
				licenseV3.ProductionDate = oldLicense.ProductionDate;
				licenseV3.ModificationDate = oldLicense.ModificationDate;
				foreach (var availableLicense in oldLicense.AvailableLicenses)
				{
					licenseV3.AddLicense(availableLicense.Item1, availableLicense.Item2, "LicenseConverter", oldLicense.LicenseProject);
				}
				return licenseV3;
			}
			return licenseV3;
		}

		public static ILicense ReadLicense(string licenseFile, string publicKeyFile = null)
		{
			try
			{
				// The embedded public key is used unless a public key file is named.
				RSAParameters key = (publicKeyFile == null) ? GetKeyFromResource() : LoadKey(publicKeyFile);
				string value = File.ReadAllText(licenseFile);
				LicenseBase licenseBase = new LicenseBase(key, licenseFile);
				JsonConvert.PopulateObject(value, licenseBase, JSON_SETTINGS);
				if (licenseBase.LicenseVersion == 1)
				{
					licenseBase = new LicenseV1(key, licenseFile);
					JsonConvert.PopulateObject(value, licenseBase, JSON_SETTINGS);
				}
				else
				{
					// An unknown version returns an empty LicenseV2 without calling Verify, so its
					// IsValid stays false.
					if (licenseBase.LicenseVersion != 2)
					{
						return new LicenseV2(default(RSAParameters), licenseFile);
					}
					licenseBase = new LicenseV2(key, licenseFile);
					JsonConvert.PopulateObject(value, licenseBase, JSON_SETTINGS);
				}
				licenseBase.Verify();
				return licenseBase as ILicense;
			}
			catch
			{
				// Any read, parse or key error yields an invalid placeholder with an empty file
				// name instead of an exception.
				return new LicenseV2(default(RSAParameters), string.Empty);
			}
		}

		public static ILicense ReadOldLicense(string directory, string[] licenseIDs)
		{
			// Three temporary files hold the public key, the private key handed to the tool for
			// signing, and the migrated license the tool writes.
			string tempFileName = Path.GetTempFileName();
			string tempFileName2 = Path.GetTempFileName();
			string tempFileName3 = Path.GetTempFileName();
			try
			{
				CreateKeys(tempFileName2, tempFileName);
				// The tool is run from this assembly's folder with each argument quoted; the
				// serial numbers go as one comma-separated list.
				Process process = Run(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "LicenseTool.exe"), "/MigrateLicense /OldLicenseDir " + QuoteArgument(directory) + " /KeyFile " + QuoteArgument(tempFileName2) + " /LicenseFile " + QuoteArgument(tempFileName3) + " /LicenseIDs " + QuoteArgument(string.Join(",", licenseIDs)));
				process.WaitForExit();
				// Only a zero exit code is accepted. The output is then verified with the fresh
				// public key, so it is valid only if the tool signed it with the matching private
				// key.
				if (process.ExitCode == 0)
				{
					RSAParameters key = LoadKey(tempFileName);
					string value = File.ReadAllText(tempFileName3);
					LicenseBase licenseBase = new LicenseBase(key, tempFileName3);
					JsonConvert.PopulateObject(value, licenseBase, JSON_SETTINGS);
					if (licenseBase.LicenseVersion == 1)
					{
						LicenseV1 licenseV = new LicenseV1(key, tempFileName3);
						JsonConvert.PopulateObject(value, licenseV, JSON_SETTINGS);
						licenseV.Verify();
						return licenseV;
					}
					if (licenseBase.LicenseVersion == 2)
					{
						LicenseV2 licenseV2 = new LicenseV2(key, tempFileName3);
						JsonConvert.PopulateObject(value, licenseV2, JSON_SETTINGS);
						licenseV2.Verify();
						return licenseV2;
					}
				}
			}
			catch
			{
			}
			finally
			{
				// The temporary files are deleted even on success, so a returned license's
				// FileName points to a file that no longer exists.
				File.Delete(tempFileName);
				File.Delete(tempFileName2);
				File.Delete(tempFileName3);
			}
			return new LicenseV2(default(RSAParameters), string.Empty);
		}

		/// <summary>
		/// Quotes one argument so the usual Windows argument splitting reads it back unchanged.
		/// Backslashes are counted and written as-is unless they precede a quote, in which case
		/// they are doubled and one more escapes the quote. For example, say "hi" becomes "say
		/// \"hi\"", and null becomes "".
		/// </summary>
		private static string QuoteArgument(string value)
		{
			StringBuilder stringBuilder = new StringBuilder("\"");
			int backslashes = 0;
			foreach (char c in value ?? string.Empty)
			{
				if (c == '\\')
				{
					backslashes++;
					continue;
				}
				if (c == '"')
				{
					stringBuilder.Append('\\', backslashes * 2 + 1);
				}
				else
				{
					stringBuilder.Append('\\', backslashes);
				}
				stringBuilder.Append(c);
				backslashes = 0;
			}
			// Trailing backslashes are doubled so they do not escape the closing quote: C:\dir\
			// becomes "C:\dir\\".
			stringBuilder.Append('\\', backslashes * 2);
			stringBuilder.Append('"');
			return stringBuilder.ToString();
		}

		private static Process Run(string application, string args)
		{
			Process process = new Process
			{
				EnableRaisingEvents = true,
				StartInfo = new ProcessStartInfo(application, args)
				{
					UseShellExecute = false,
					CreateNoWindow = true,
					WindowStyle = ProcessWindowStyle.Hidden
				}
			};
			// The process is started without waiting; ReadOldLicense waits for it to exit.
			process.Start();
			return process;
		}

		private static RSAParameters GetKeyFromResource()
		{
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			string name = "Brilato.Licensing.tsKey.public";
			using Stream stream = executingAssembly.GetManifestResourceStream(name);
			using StreamReader streamReader = new StreamReader(stream);
			// Parses the public key stored as XML in this assembly's embedded resource.
			return KeyFromText(streamReader.ReadToEnd());
		}

		private static RSAParameters LoadKey(string file)
		{
			return KeyFromText(File.ReadAllText(file));
		}

		private static RSAParameters KeyFromText(string key)
		{
			RSACryptoServiceProvider rSACryptoServiceProvider = new RSACryptoServiceProvider();
			rSACryptoServiceProvider.FromXmlString(key);
			// Private parameters are exported only when the XML held them, so the same helper
			// loads both public and private key files.
			return rSACryptoServiceProvider.ExportParameters(!rSACryptoServiceProvider.PublicOnly);
		}

		public static string PathAssembly
		{
			get
			{
				UriBuilder uriBuilder = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
				// Unescaping the CodeBase URI path keeps folders with spaces or other escaped
				// characters usable.
				return Path.GetDirectoryName(Uri.UnescapeDataString(uriBuilder.Path));
			}
		}

		private static JsonSerializerSettings CreateJsonSettings()
		{
			return new JsonSerializerSettings
			{
				DateFormatString = DATE_FORMAT,
				Formatting = Formatting.Indented,
				Converters = 
				{
					(JsonConverter)new StringEnumConverter()
				}
			};
		}

		internal static bool CheckRoundTrip(RSAParameters privateKey, RSAParameters publicKey)
		{
			try
			{
				RSACryptoServiceProvider rSACryptoServiceProvider = new RSACryptoServiceProvider();
				rSACryptoServiceProvider.ImportParameters(privateKey);
				// Signs the current time as text with the private key and checks it with the
				// public key; success shows the two keys form a pair without needing stored test
				// data.
				byte[] array = Encoding.UTF8.GetBytes(DateTime.Now.ToString());
				byte[] signature = rSACryptoServiceProvider.SignData(array, SHA256.Create());
				RSACryptoServiceProvider rSACryptoServiceProvider2 = new RSACryptoServiceProvider();
				rSACryptoServiceProvider2.ImportParameters(publicKey);
				return rSACryptoServiceProvider2.VerifyData(array, SHA256.Create(), signature);
			}
			catch
			{
				return false;
			}
		}
	}
}
