/*
 * Holds the hot-folder configuration, stored under StoreIn.System, and builds unique timestamped
 * backup file names. Properties with backing fields raise a change notification only when the new
 * value differs from the old one; auto-properties raise none.
 */
using JalbeNix.ServiceRegistry;
using JalbeNix.Serialization.Xml;
using System;
using System.Collections.Generic;
using System.IO;
using TubeContracts.Configuration;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace HotFolderExtension
{
	[StoreInAttribute(StoreIn.System)]
	internal class HotFolderExtensionSettings : NotifyPropertyChanged, ISettings, IHotFolderExtensionSettings
	{
		public string BackupFolder
		{
			get { return m_BackupFolder; }
			set
			{
				if (value != m_BackupFolder)
				{
					m_BackupFolder = value;
					NotifyPropertyChange();
				}
			}
		}

		private string m_Folder = FOLDER;

		private const string BACKUP_SUB_FOLDER = "CommunicationBackup";

		private const string FOLDER = @"c:\RENLATIXHotFolder";

		/// <summary>
		/// Defaults to the CommunicationBackup subfolder of the default hot folder, built by the
		/// static BACKUP_FOLDER property.
		/// </summary>
		private string m_BackupFolder = BACKUP_FOLDER;

		/// <summary>
		/// m_StoreCommunicationBackup
		/// </summary>
		private bool m_StoreCommunicationBackup;

		/// <summary>
		/// m_CleanHotFolderOnStartup
		/// </summary>
		private bool m_CleanHotFolderOnStartup = true;

		/// <summary>
		/// RunAsMaster
		/// </summary>
		public bool RunAsMaster { get; set; }

		public CommunicationMode CommunicationMode { get; set; }

		public string HostName { get; set; } = "localhost";

		public int Port { get; set; } = 12345;

		public string ApiKey { get; set; } = "0815";

		public bool EnableRestConsoleLogging { get; set; }

		public List<string> ClientFolders { get; set; } = new List<string>();

		/// <summary>
		/// SynchronizeClients is the one setting marked StoreAsUser; the master service's Serialize
		/// checks it before queuing any request for client folders.
		/// </summary>
		[StoreAsUser]
		public bool SynchronizeClients { get; set; } = true;
		public int SynchronizationTimeoutSeconds { get; set; } = 5;


		/// <summary>
		/// CleanHotFolder
		/// </summary>
		public bool CleanHotFolderOnStartup
		{
			get { return m_CleanHotFolderOnStartup; }
			set
			{
				if (value != m_CleanHotFolderOnStartup)
				{
					m_CleanHotFolderOnStartup = value;
					NotifyPropertyChange();
				}
			}
		}

		/// <summary>
		/// Folder
		/// </summary>
		public string Folder
		{
			get { return m_Folder; }
			set
			{
				if (value != m_Folder)
				{
					m_Folder = value;
					NotifyPropertyChange();
				}
			}
		}

		/// <summary>
		/// StoreCommunicationBackup
		/// </summary>
		public bool StoreCommunicationBackup
		{
			get { return m_StoreCommunicationBackup; }
			set
			{
				if (value != m_StoreCommunicationBackup)
				{
					m_StoreCommunicationBackup = value;
					NotifyPropertyChange();
				}
			}
		}

		/// <summary>
		/// Registers these settings under the Hotfolder settings type only.
		/// </summary>
		public IEnumerable<SettingsType> Types => new[] { SettingsType.Hotfolder };


		/// <summary>
		/// Places the backup in BackupFolder, or with preservePath in a CommunicationBackup folder
		/// next to filename; the folder itself is not created here.
		/// </summary>
		public string GetBackupFile(string filename, bool preservePath = false)
		{
			var path = BackupFolder;
			if (preservePath)
			{
				path = Path.Combine(Path.GetDirectoryName(filename), BACKUP_SUB_FOLDER);
			}
			// Example: filename JobLoadRequest.json gives <yyyyMMdd-HHmmss>_JobLoadRequest.json;
			// if that file exists, the loop tries <stamp>_1_JobLoadRequest.json, then _2_, and so
			// on.
			string backupFile = Path.Combine(path, $"{DateTime.Now.ToString("yyyyMMdd-HHmmss")}_{Path.GetFileName(filename)}");
			int i = 1;
			// DateTime.Now is read again on each try, so a retry that crosses a second boundary
			// gets a new stamp.
			while (File.Exists(backupFile))
			{
				backupFile = Path.Combine(path, $"{DateTime.Now.ToString("yyyyMMdd-HHmmss")}{$"_{i++}_"}{Path.GetFileName(filename)}");
			}
			return backupFile;
		}

		private static string BACKUP_FOLDER => Path.Combine(FOLDER, BACKUP_SUB_FOLDER);
	}
}
