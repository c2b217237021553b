/*
 * Keeps a heartbeat file for this process in a shared lock directory, so that other processes,
 * possibly on other machines, can tell whether it still runs. GetLifeTicker hands out one ticker
 * per directory from a static registry. The constructor writes the first timestamp and starts a
 * timer that truncates the file again every period. The first successful write also sweeps the
 * directory: it deletes stale lock files and stale heartbeat files and drops dead entries from
 * roll user lists. IsAlive answers for any process and machine by checking how recently that
 * process's heartbeat file was written.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace TubeSystem.Workflow
{
  public class PIDLifeTicker : IDisposable
  {
    #region Fields

    private int m_ProcessID;
    private string m_MachineName;

    private Timer m_Timer;
    private string m_Directory;
    private TimeSpan m_PeriodSeconds;
    private TimeSpan m_delta = TimeSpan.Zero;

    private bool m_initialized = false;
    private bool m_executing = false;

    private const string LIFE_TICKER_SUFFIX = ".pid";
    private const int LIFE_TICKER_PERIOD_SECONDS = 60;

    /// <summary>
    /// Holds one ticker per directory path, guarded by locking the dictionary itself.
    /// </summary>
    private static Dictionary<string, PIDLifeTicker> s_LifeTickers = new Dictionary<string, PIDLifeTicker>();

    private static Logger log = LogManager.GetCurrentClassLogger();

    #endregion Fields

    #region Constructors

    private PIDLifeTicker(string directory, int periodSeconds)
    {
      // The ticker is registered before WriteTimeStamp runs the cleanups. RollUserList instances
      // built during CleanupRollUserLists therefore get this same ticker back from GetLifeTicker,
      // since the Monitor lock is reentrant on the same thread.
      s_LifeTickers.Add(directory, this);

      m_Directory = directory;

      Process process = Process.GetCurrentProcess();

      m_ProcessID = process.Id;
      m_MachineName = Environment.MachineName;

      m_PeriodSeconds = new TimeSpan(0, 0, periodSeconds);

      WriteTimeStamp();

      // A due time of zero fires a tick right after the constructor's own write, then one every
      // period.
      m_Timer = new Timer(this.WriteLifeTick, null, TimeSpan.Zero, m_PeriodSeconds);
      AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
    }

    #endregion Constructors

    #region Methods

    public void Dispose()
    {
      lock (s_LifeTickers)
      {
        PIDLifeTicker registered;
        // Removes the entry only while it still points at this instance.
        if (s_LifeTickers.TryGetValue(m_Directory, out registered) && registered == this)
          s_LifeTickers.Remove(m_Directory);
      }

      AppDomain.CurrentDomain.ProcessExit -= OnProcessExit;

      m_Timer?.Dispose();
      m_Timer = null;
    }

    public void WriteLifeTick(object state)
    {
      // Skips a tick while a previous one is still writing.
      if (m_executing)
        return;

      m_executing = true;
      try
      {
        WriteTimeStamp();
      }
      finally
      {
        m_executing = false;
      }
    }

    public bool IsAlive(int processID, string machineName)
    {
      try
      {
        return this.IsAlive(new FileInfo(this.GetFilePath(processID, machineName)));
      }
      catch
      {
        // When the check throws, the process is treated as alive.
        return true;
      }
    }

    private bool IsAlive(FileInfo info)
    {
      if (!info.Exists)
        return false;

      // m_delta shifts the file system's timestamp onto the local clock. Before the first own
      // write, every existing file counts as alive. Afterwards a file is deleted and reported dead
      // once it is older than two periods: with the 60 s default, a file last written at 10:00:00
      // is dead after 10:02:00.
      DateTime time = info.LastWriteTime.Add(m_delta);

      if (m_initialized)
      {
        if (time.Add(m_PeriodSeconds).Add(m_PeriodSeconds) < DateTime.Now)
        {
          try
          {
            info.Delete();
          }

          catch { }

          return false;
        }
      }

      return true;
    }

    private void OnProcessExit(object sender, EventArgs e)
    {
      try
      {
        m_Timer?.Dispose();
        m_Timer = null;

        File.Delete(this.FilePath);
      }

      catch { }
    }

    private string GetFilePath(int processID, string machineName)
    {
      // In the machine name, characters other than letters, digits, '-', '.' and ',' become '_'.
      // Machine "WS 01" with process 4711 gives "WS_01.4711.pid".
      return Path.Combine(m_Directory, Regex.Replace(machineName, @"[^A-Z,a-z,0-9\-\.]", "_", RegexOptions.Compiled) + "." + processID.ToString() + LIFE_TICKER_SUFFIX); ;
    }

    private void WriteTimeStamp()
    {
      try
      {
        using (FileStream file = File.Open(this.FilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
        {
          // Truncating updates the last write time, which is the heartbeat; the file stays empty.
          file.SetLength(0);
        }

        FileInfo info = new FileInfo(this.FilePath);

        // This is the gap between the local clock and the time the file system stored. IsAlive
        // applies it to other processes' files.
        m_delta = DateTime.Now.Subtract(info.LastWriteTime);

        if (!m_initialized)
        {
          // Set before the cleanups, so that their IsAlive calls already apply the age rule.
          m_initialized = true;

          CleanupFileLocks();
          CleanupPIDFiles();
          CleanupRollUserLists();
        }
      }

      catch (Exception ex)
      {
        log.Warn(ex, "Error writing .pid file {0}", this.FilePath);
      }
    }

    private void CleanupRollUserLists()
    {
      int deleted = 0;

      foreach (string file in Directory.GetFiles(m_Directory, "*" + RollUserList.USER_LIST_SUFFIX))
      {
        RollUserList list = new RollUserList(m_Directory, Path.GetFileNameWithoutExtension(file));

        list.Cleanup();
      }

      log.Info(string.Format("CleanupRollUserLists - {0} deleted Userlists", deleted));
    }

    private void CleanupPIDFiles()
    {
      int deleted = 0;

      try
      {
        foreach (string file in Directory.GetFiles(m_Directory, "*" + LIFE_TICKER_SUFFIX))
        {
          // Called only for its effect of deleting heartbeat files older than two periods.
          this.IsAlive(new FileInfo(file)); ;
        }
      }
      catch { }

      log.Info(string.Format("CleanupPIDFiles - {0} deleted files", deleted));
    }

    private void CleanupFileLocks()
    {
      int deleted = 0;

      foreach (string file in AuxiliaryFunctions.IO.FileLock.GetOpenLocks(m_Directory))
      {
        try
        {
          AuxiliaryFunctions.IO.FileUser user;

          using (StreamReader sr = File.OpenText(file))
          {
            user = Newtonsoft.Json.JsonConvert.DeserializeObject<AuxiliaryFunctions.IO.FileUser>(sr.ReadToEnd());
          }

          // A lock file is deleted when it holds null, when it belongs to a remote process whose
          // heartbeat is stale or missing, or when FileUser.IsAlive is false. Unreadable or
          // unparsable files are deleted in the catch.
          if (user == null || ((user.IsRemote && !this.IsAlive(user.ProcessID, user.MachineName)) || !user.IsAlive))
          {
            File.Delete(file);
            deleted++;
          }
        }
        catch
        {
          try
          {
            File.Delete(file);
            deleted++;
          }
          catch { }
        }
      }

      log.Info(string.Format("CleanupFileLocks - {0} deleted files", deleted));
    }

    #endregion Methods

    #region Properties

    public static PIDLifeTicker GetLifeTicker(string directory)
    {
      lock (s_LifeTickers)
      {
        if (s_LifeTickers.ContainsKey(directory))
          return s_LifeTickers[directory];

        // Constructed inside the lock, so two threads asking for the same directory cannot both
        // create a ticker.
        return new PIDLifeTicker(directory, LIFE_TICKER_PERIOD_SECONDS);
      }
    }

    private string FilePath
    {
      get { return GetFilePath(m_ProcessID, m_MachineName); }
    }

    #endregion Properties
  }
}
