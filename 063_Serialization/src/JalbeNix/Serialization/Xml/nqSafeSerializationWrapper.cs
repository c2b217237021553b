using System;
using System.IO;

namespace JalbeNix.Serialization.Xml
{
	/// <summary>
	/// Reads a settings file, and its copy in the "backup" subdirectory when the file itself
	/// cannot be read.
	/// </summary>
	public static class nqSafeSerializationWrapper
	{
		private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

		public static T DeserializeFromFile<T>(string directory, string fileName, int version)
		{
			try
			{
				return CustomXmlDeserializer.DeserializeTypeFile<T>(fileName, version, directory);
			}
			catch (Exception ex)
			{
				string backupDirectory = Path.Combine(directory, "backup");
				string backupFile = Path.Combine(backupDirectory, fileName);
				if (!File.Exists(backupFile))
				{
					throw;
				}
				log.Warn(ex, "Reading {0} failed, reading the backup copy {1}", Path.Combine(directory, fileName), backupFile);
				return CustomXmlDeserializer.DeserializeTypeFile<T>(fileName, version, backupDirectory);
			}
		}
	}
}
