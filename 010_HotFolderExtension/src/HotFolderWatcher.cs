/*
 * Static entry point that sets up hot-folder processing once per Initialize/Uninitialize cycle.
 * Initialize registers fresh settings and starts the master service when configured. It starts a
 * REST server unless only hot-folder communication is selected, prepares the hot and backup
 * folders and optionally moves leftover files aside. Last, it starts a FileWatcher for top-level
 * *Request.json files. Each reported file goes to one lazily created RequestContext. Uninitialize
 * disposes the watcher and stops the server, after which Initialize can run again.
 */
using NLog;
using JalbeNix.ServiceRegistry;
using System;
using TubeContracts.Configuration;
using static AuxiliaryFunctions.Processes;
using System.IO;
using System.Security.Principal;
using Grapevine.Server;

namespace HotFolderExtension
{
	public class HotFolderWatcher
	{
		public static event Action<Exception, string> OnError = delegate { };

		private static HotFolderExtensionSettings s_settings;

		private static RestServer s_server;

		private static FileWatcher s_watcher = null;

		private static RequestContext s_RequestProcessor = null;

		private static NLog.Logger log = LogManager.GetCurrentClassLogger();

		public static void Initialize()
		{
			// s_watcher acts as the initialized flag because it is assigned last; if an earlier
			// step throws, a later call runs the whole setup again.
			if (s_watcher == null)
			{
				s_settings = new HotFolderExtensionSettings();
				s_settings.Register();

				if (s_settings.RunAsMaster)
				{
					log.Info("Running as HotFolderMaster for the following clients: {0}", string.Join(", ", s_settings.ClientFolders));
					new HotFolderMasterService();
				}


				if (s_settings.CommunicationMode != CommunicationMode.HOT_FOLDER)
				{
					try
					{
						StartServer();
					}
					catch (Exception e)
					{
						// On a start failure, a URL reservation for the current Windows user is
						// added with netsh and the start is tried once more; a second failure
						// propagates out of Initialize.
						log.Warn(e, "Couldn't start server. Try to create UserACL");
						_ = WindowsIdentity.GetCurrent().Name;
						// s_server was already assigned by the failed StartServer, so its UseHttps
						// and ListenerPrefix are available for the netsh arguments.
						var code = RunAndWait(@"c:\Windows\system32\netsh.exe", new []
						{
							s_server.UseHttps? "https": "http", "add", "urlacl", "url=" + s_server.ListenerPrefix, $"user={WindowsIdentity.GetCurrent().Name}", "listen=yes"
						}, true);
						if (code != 0)
						{
							log.Warn($"Couldn't execute netsh: ExitCode={code}");
						}
						StartServer();
					}
				}

				try
				{
					Directory.CreateDirectory(s_settings.Folder);
					Directory.CreateDirectory(s_settings.BackupFolder);
				}
				catch (Exception e)
				{
					log.Warn(e, "Couldn't create folder {0}", s_settings.Folder);
				}

				// Runs before the watcher exists, so request files left from an earlier run are
				// moved aside instead of executed.
				if (s_settings.CleanHotFolderOnStartup)
				{
					string backupPath = Path.Combine(s_settings.Folder, "Cleanup", DateTime.Now.ToString("yyyyMMdd_HHmmss"));
					bool first = true;
					// Only top-level files are moved, so earlier Cleanup folders stay in place;
					// the timestamped folder is created only when there is at least one file.
					foreach (var file in Directory.EnumerateFiles(s_settings.Folder))
					{
						if (first)
						{
							log.Info("Cleaning HotFolder: moving files to {0}", backupPath);
							Directory.CreateDirectory(backupPath);
							first = false;
						}
						try
						{
							var filename = Path.GetFileName(file);
							var backup = Path.Combine(backupPath, filename);
							log.Info("Moving {0}", filename);
							File.Move(file, backup);
						}
						catch (Exception ex)
						{

							log.Warn(ex, "Couldn't cleanup {0}. Error moving file {1}", s_settings.Folder, Path.GetFileName(file));
						}
					}
				}

				// Created last, so requests can only arrive after the settings, server and folders
				// above are set up.
				s_watcher = new FileWatcher(s_settings.Folder, "*Request.json", false);
				s_watcher.Created += OnFileCreated;
			}
		}

		public static void Uninitialize()
		{
			s_watcher?.Dispose();
			s_watcher = null;
			if (s_server != null)
			{
				s_server.Stop();
				s_server.Dispose();
				s_server = null;
			}
		}

		private static void StartServer()
		{
			s_server = new RestServer()
			{
				UseHttps = s_settings.CommunicationMode == CommunicationMode.HTTPS,
				Host = s_settings.HostName,
				Port = s_settings.Port.ToString()
			};
			if (s_settings.EnableRestConsoleLogging)
			{
				s_server.LogToConsole();
			}
			s_server.Start();
		}

		internal static void FireOnError(Exception e, string msg)
		{
			OnError(e, msg);
		}

		private static void OnFileCreated(object sender, FileSystemEventArgs e)
		{
			// Created once, on the first file, with the settings current at that time;
			// Uninitialize does not reset it.
			if (s_RequestProcessor == null)
			{
				s_RequestProcessor = new RequestContext(s_settings);
			}
			s_RequestProcessor.Execute(e.FullPath);
		}
	}
}
