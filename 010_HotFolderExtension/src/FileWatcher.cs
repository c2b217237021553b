/*
 * Polls a directory once a second on a timer and raises Created for files that match any of the
 * semicolon-separated patterns and can be opened exclusively. The first successful scan reports
 * every ready file. Later scans compare the new snapshot with the previous one and report only
 * files whose directory, name and write time are new, unless a file of the same name vanished or
 * changed between scans. m_fileList holds the snapshot and UpdateFileList replaces it. Each
 * reported file is then removed from it, so a file still present and ready on the next tick is
 * reported again. Handler exceptions are logged per file.
 */
using NLog;
using JalbeNix.ServiceRegistry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace HotFolderExtension
{
	internal class FileWatcher : IDisposable
	{
		public static readonly TimeSpan TIMER_INTERVAL = new TimeSpan(0, 0, 1);

		#region Logger
		private static NLog.Logger log = LogManager.GetCurrentClassLogger();
		#endregion

		#region Members
		private Timer m_timer;

		private DateTime m_directoryDate = DateTime.MinValue;

		private FileInfo[] m_fileList = null;

		object m_lock = new object();

		private string m_filter = "";

		private string m_path = "";

		public NotifyFilters NotifyFilter { get; set; }

		private bool m_timerRunning = false;

		private bool m_wasAccessible = false;

		private bool m_includeSubdirectories = false;
		#endregion

		#region Properties

		public string Filter => m_filter;

		public string Path
		{
			get => m_path;
			set
			{
				m_path = value;
			}
		}

		public bool IncludeSubdirectories
		{
			get => m_includeSubdirectories;
			set
			{
				m_includeSubdirectories = value;
			}
		}
		#endregion

		#region Events
		public event FileSystemEventHandler Created = delegate { };

		#endregion

		#region Constructors
		public FileWatcher(string path, string filter, bool includeSubDirs)
		{
			m_path = path;
			m_filter = filter;
			m_includeSubdirectories = includeSubDirs;
			m_timer = new Timer(OnTimer, null, TIMER_INTERVAL, TIMER_INTERVAL);
		}
		#endregion

		#region Methods
		private void OnTimer(object state)
		{
			// Timer callbacks can overlap when a scan outlasts the one-second period; a tick that
			// arrives while another is still running returns at once.
			if (m_timerRunning)
			{
				return;
			}
			m_timerRunning = true;

			try
			{
				// If UpdateFileList throws here, for example because the directory is missing,
				// m_fileList stays null and the full initial report is retried on the next tick.
				if (m_fileList == null)
				{
					UpdateFileList();
					foreach (var file in m_fileList)
					{
						try
						{
							Created(this, new FileSystemEventArgs(WatcherChangeTypes.Created, file.DirectoryName, file.Name));
						}
						catch (Exception e)
						{
							log.Error(e, $"Created handler failed for '{file.FullName}'.");
						}
					}
					return;
				}

				DirectoryInfo dirInfo = new DirectoryInfo(m_path);
				dirInfo.Refresh();

				var fileListOld = m_fileList;
				var fileList = UpdateFileList();

				// Example: old {a.json@T1}, new {a.json@T2, b.json@T3}; linqQuery is {a@T2, b@T3},
				// fileListChangedInBetween is {a@T1}, and the name match removes a, so only b.json
				// is reported.
				var linqQuery = fileList.Except(fileListOld, new FileChangedComparer());
				var fileListChangedInBetween = fileListOld.Except(fileList, new FileChangedComparer());
				var newFiles = linqQuery.Except(fileListChangedInBetween, new FileNameComparer());

				foreach (var file in newFiles)
				{
					try
					{
						Created(this, new FileSystemEventArgs(WatcherChangeTypes.Created, file.DirectoryName, file.Name));
					}
					catch (Exception e)
					{
						log.Error(e, $"Created handler failed for '{file.FullName}'.");
					}
					finally
					{
						// Removal by reference matches here because file came from the array that
						// UpdateFileList just stored in m_fileList.
						m_fileList = m_fileList.Except(new FileInfo[] { file }).ToArray();
					}
				}
			}
			catch (UnauthorizedAccessException e)
			{
				log.Warn(e, $"No directory access. Stopping Timer");
				// Polling stops for good on missing access rights; nothing in this class restarts
				// the timer.
				m_timer.Dispose();
			}
			catch (DirectoryNotFoundException e)
			{
				// Warns only on the first failure after the directory was reachable; the finally
				// block then clears m_wasAccessible, so repeated misses stay quiet.
				if (m_wasAccessible)
				{
					log.Warn(e, $"Directory '{m_path}' not found.");
				}
			}
			catch (IOException e)
			{
				if (m_wasAccessible)
				{
					log.Warn(e, $"Directory access failed '{m_path}' not found.");
				}
			}
			finally
			{
				// Flips m_wasAccessible whenever the directory's existence differs from the last
				// tick, and logs when access comes back.
				if (Directory.Exists(m_path) != m_wasAccessible)
				{
					if (!m_wasAccessible)
					{
						log.Info("Directory access successful: {0}", m_path);
					}
					m_wasAccessible = !m_wasAccessible;
				}

				m_timerRunning = false;
			}
		}

		private FileInfo[] UpdateFileList()
		{
			DirectoryInfo dirInfo = new DirectoryInfo(m_path);
			SearchOption searchOption = m_includeSubdirectories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
			FileInfo[] fileList = GetFiles(dirInfo, searchOption).ToArray();
			m_directoryDate = dirInfo.LastWriteTimeUtc;
			m_fileList = fileList;
			return fileList;
		}

		private IEnumerable<FileInfo> GetFiles(DirectoryInfo dir, SearchOption option)
		{
			// A file that matches several patterns is yielded once per pattern.
			string[] patterns = Filter.Split(';');
			foreach (var pattern in patterns)
			{
				foreach (var info in dir.EnumerateFiles(pattern, option))
				{
					bool isReady = false;

					try
					{
						// The exclusive ReadWrite open fails while another process holds the file,
						// for example while it is still being written, so such files are left out
						// until a later tick.
						using (var stream = info.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None))
						{
						}

						isReady = true;
					}
					catch
					{
					}

					if (isReady)
					{
						yield return info;
					}
				}
			}
		}

		public void Dispose()
		{
			m_timer?.Dispose();
			m_timer = null;
		}
		#endregion
	}

	internal class FileChangedComparer : IEqualityComparer<FileInfo>
	{
		public bool Equals(FileInfo f1, FileInfo f2)
		{
			if (f1 == null && f2 == null)
			{
				return true;
			}
			if (f1 == null || f2 == null)
			{
				return false;
			}
			// The name comparison is case-sensitive. Hashing by Name alone stays consistent
			// because equal files always share a name.
			return f1.LastWriteTimeUtc.Equals(f2.LastWriteTimeUtc) && f1.DirectoryName.Equals(f2.DirectoryName) && f1.Name.Equals(f2.Name);
		}

		public int GetHashCode(FileInfo obj)
		{
			return obj.Name.GetHashCode();
		}
	}

	internal class FileNameComparer : IEqualityComparer<FileInfo>
	{
		public bool Equals(FileInfo f1, FileInfo f2)
		{
			if (f1 == null && f2 == null)
			{
				return true;
			}
			if (f1 == null || f2 == null)
			{
				return false;
			}
			// Ignores the directory, so with IncludeSubdirectories, files with equal names in
			// different folders count as the same file.
			return f1.Name.Equals(f2.Name);
		}

		public int GetHashCode(FileInfo obj)
		{
			return obj.Name.GetHashCode();
		}
	}

}
