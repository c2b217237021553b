/*
 * Coordinates which users may hold a roll at the same time, through one JSON file per roll in a
 * shared lock directory. Every change opens that file with FileShare.None through WaitForHandle,
 * so each read-check-rewrite is serialized across processes. Entries whose owner is no longer
 * alive are dropped on each read. Registration methods map a name to a FileUsage and go through
 * AddUser or ChangeUsage, which apply the conflict rules in FillUserList and record blocking users
 * in LockingUser. Unregister and Cleanup go through RemoveUser, which deletes the file once it is
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using NLog;
using Newtonsoft.Json;
using TubeContracts.QLink;
using AuxiliaryFunctions.IO;

namespace TubeSystem.Workflow
{
  public class RollUserList
  {
    #region Fields

    /// <summary>
    /// These are WaitForHandle timeouts in milliseconds: 0 fails on the first sharing conflict, and
    /// a negative value waits without limit.
    /// </summary>
    public const int TIMEOUT_MS = 3000;
    public const int TIMEOUT_IMMEDIATE = 0;
    public const int TIMEOUT_NEVER = -1;

    internal const string USER_LIST_SUFFIX = ".json";
    /// <summary>
    /// Compared with the low 16 bits of an IOException's HResult.
    /// </summary>
    private const int ERROR_SHARING_VIOLATION = 32;

    private string m_RollId;
    private string m_Directory;
    /// <summary>
    /// Users that blocked the latest AddUser or ChangeUsage call; each of those calls clears the
    /// list first.
    /// </summary>
    private List<FileUser> m_lockingUsers = new List<FileUser>();

    private static Logger log = LogManager.GetCurrentClassLogger();

    #endregion Fields

    #region Constructor

    /// <summary>
    /// The lock directory sits beside the ticket: the parent of DeserializedFrom joined with
    /// FileLock.LOCK_DIR.
    /// </summary>
    public RollUserList(IRollTicket ticket) :
      this(Path.GetFullPath(Path.Combine(ticket.DeserializedFrom, "..", FileLock.LOCK_DIR)), ticket.RollUniqueID)
    { }

    internal RollUserList(string directory, string rollId)
    {
      try
      {
        Directory.CreateDirectory(directory);
      }
      catch (Exception e)
      {
        log.Warn(e, "Couldn't create lock directory '{0}'", directory);
      }

      // Makes sure a heartbeat ticker runs for this directory. Liveness checks of remote users
      // depend on it.
      PIDLifeTicker.GetLifeTicker(directory);
      m_RollId = rollId;
      m_Directory = directory;
    }

    #endregion Constructor

    #region Properties

    public string RollUserListFile
    {
      get { return Path.Combine(m_Directory, m_RollId) + USER_LIST_SUFFIX; }
    }

    public string RollUniqueID
    {
      get { return m_RollId; }
    }

    public FileUser[] LockingUser
    {
      get { return m_lockingUsers.ToArray(); }
    }

    #endregion Properties

    #region Registration Methods

    public bool RegisterExclusive(string name, int timeOutMS = TIMEOUT_IMMEDIATE)
    {
      FileUser user = new FileUser(name, FileUsage.Exclusive);

      return this.AddUser(user, timeOutMS);
    }

    /// <summary>
    /// Replaces the caller's existing entry with an Exclusive one. It fails when the caller is not
    /// listed or when any other user is still live.
    /// </summary>
    public bool ElevateToExclusive(string name, int timeOutMS = TIMEOUT_IMMEDIATE)
    {
      FileUser user = new FileUser(name, FileUsage.Exclusive);

      return this.ChangeUsage(user, timeOutMS);
    }

    public bool RegisterReader(string name, int timeOutMS = TIMEOUT_MS)
    {
      FileUser user = new FileUser(name, FileUsage.Read);

      return this.AddUser(user, timeOutMS);
    }

    /// <summary>
    /// RegisterEditor records FileUsage.Write and RegisterWriter records FileUsage.Edit.
    /// FillUserList allows only one live user of each at a time.
    /// </summary>
    public bool RegisterEditor(string name, int timeOutMS = TIMEOUT_MS)
    {
      FileUser user = new FileUser(name, FileUsage.Write);

      return this.AddUser(user, timeOutMS);
    }

    public bool RegisterWriter(string name, int timeOutMS = TIMEOUT_MS)
    {
      FileUser user = new FileUser(name, FileUsage.Edit);

      return this.AddUser(user, timeOutMS);
    }

    /// <summary>
    /// The Read usage only builds an entry that FileUser.Equals can match against the stored one.
    /// </summary>
    public bool Unregister(string name, int timeOutMS = TIMEOUT_MS)
    {
      FileUser user = new FileUser(name, FileUsage.Read);

      return this.RemoveUser(user, timeOutMS);
    }

    /// <summary>
    /// Passing no user removes nothing, but the file is rewritten without dead entries. With
    /// TIMEOUT_IMMEDIATE it gives up at once if another process holds the file.
    /// </summary>
    public void Cleanup()
    {
      this.RemoveUser(null, TIMEOUT_IMMEDIATE);
    }

    #endregion Registration Methods

    #region Methods

    private bool AddUser(FileUser user, int timeOutMS)
    {
      try
      {
        m_lockingUsers.Clear();

        using (FileStream file = WaitForHandle(this.RollUserListFile, timeOutMS))
        using (StreamReader sr = new StreamReader(file))
        {
          FileUser eqUser = null;
          FileUser writer = null;
          FileUser edit = null;
          FileUser exc = null;
          int count = 0;

          // users leaves out the caller's own entry, and count is the number of other live users.
          List<FileUser> users = this.ReadUserList(user, sr.ReadToEnd(), out writer, out eqUser, out exc, out edit, out count);

          // Registering the same user a second time fails and reports that user as the blocker.
          if (eqUser != null)
          {
            m_lockingUsers.Add(eqUser);
            log.Warn("Could not register {0} second time for roll {1}.", user.Name, RollUniqueID);
            return false;
          }

          bool result = FillUserList(user, file, writer, edit, exc, count, users);

          if (!result)
            this.LogLockingUsers(user.Name);

          return result;
        }
      }
      catch (System.TimeoutException tO)
      {
        log.Info(tO, "Timeout accessing roll user file {0}", RollUserListFile);
        return false;
      }

      catch (Exception e)
      {
        log.Warn(e, "Error accessing roll user file {0}", RollUserListFile);
        return false;
      }
    }

    private bool ChangeUsage(FileUser user, int timeOutMS)
    {
      try
      {
        m_lockingUsers.Clear();

        using (FileStream file = WaitForHandle(this.RollUserListFile, timeOutMS))
        using (StreamReader sr = new StreamReader(file))
        {
          FileUser eqUser = null;
          FileUser writer = null;
          FileUser edit = null;
          FileUser exc = null;
          int count = 0;

          List<FileUser> users = this.ReadUserList(user, sr.ReadToEnd(), out writer, out eqUser, out exc, out edit, out count);

          // Unlike AddUser, the caller must already be listed. FillUserList then writes the other
          // users plus the new entry, which replaces the caller's usage.
          if (eqUser == null)
          {
            log.Warn("User {0} can't be changed, since it currently isn't a user of {1}", user.Name, RollUniqueID);
            return false;
          }

          bool result = FillUserList(user, file, writer, edit, exc, count, users);

          if (!result)
            this.LogLockingUsers(user.Name);

          return result;
        }
      }
      catch (System.TimeoutException tO)
      {
        log.Info(tO, "Timeout accessing roll user file {0}", RollUserListFile);
        return false;
      }

      catch (Exception e)
      {
        log.Warn(e, "Error accessing roll user file {0}", RollUserListFile);
        return false;
      }
    }

    private bool FillUserList(FileUser user, FileStream file, FileUser writer, FileUser editor, FileUser exclusive, int count, List<FileUser> users)
    {
      // locked?
      if (exclusive != null)
      {
        // An Exclusive holder blocks every request, Read included; LockingUser stays empty in this
        // case.
        return false;
      }

      switch (user.Usage)
      {
        case FileUsage.Edit:
          if (writer != null)
          {
            m_lockingUsers.Add(writer);
            return false;
          }
          break;

        case FileUsage.Write:
          if (editor != null)
          {
            m_lockingUsers.Add(editor);
            return false;
          }
          break;

        case FileUsage.Exclusive:
          // Exclusive needs every other live user gone. One live reader makes count 1 and is
          // listed as the blocker.
          if (count > 0)
          {
            m_lockingUsers.AddRange(users);
            return false;
          }
          break;

        case FileUsage.Read:
          break;

        default:
          return false;
      }

      users.Add(user);
      // The reader has already consumed the stream, so it is rewound and truncated before the full
      // list is written back.
      file.Seek(0, SeekOrigin.Begin);
      file.SetLength(0);
      string json = JsonConvert.SerializeObject(users.ToArray(), Formatting.Indented);
      using (StreamWriter sw = new StreamWriter(file))
      {
        sw.Write(json);
      }

      return true;
    }

    public string GetUsersString()
    {
      string retVal = string.Empty;

      // Writes one line per blocking user, in FileUser's string form.
      foreach (FileUser lockU in this.LockingUser)
        retVal += lockU + Environment.NewLine;

      return retVal;
    }

    private void LogLockingUsers(string locker)
    {
      log.Info("Could not register {0} for roll {1} due to user(s):\n\t{2}", locker, RollUniqueID, this.GetUsersString());
    }

    /// <summary>
    /// Parse errors are logged and yield an empty list, so the next successful registration
    /// replaces a corrupt file. Other exceptions reach the caller's catch.
    /// </summary>
    private List<FileUser> ReadUserList(FileUser user, string json, out FileUser writer, out FileUser alreadyIn, out FileUser exclusive, out FileUser editor, out int count)
    {
      List<FileUser> users = new List<FileUser>();

      writer = null;
      alreadyIn = null;
      exclusive = null;
      editor = null;
      count = 0;

      try
      {
        FileUser[] array = JsonConvert.DeserializeObject<FileUser[]>(json);
        if (array != null)
        {
          foreach (FileUser u in array)
          {
            // don't cache dead users
            if (this.IsAlive(u))
            {
              if (u.Usage == FileUsage.Exclusive)
              {
                exclusive = u;
              }
              else if (u.Usage == FileUsage.Edit)
              {
                writer = u;
              }
              else if (u.Usage == FileUsage.Write)
              {
                editor = u;
              }

              // Entries are classified above before the caller's own entry is set aside, so the
              // caller's current usage still counts in the conflict checks.
              if (u.Equals(user))
              {
                // already registered
                alreadyIn = u;
              }
              else
              {
                users.Add(u);
                count++;
              }
            }
          }
        }
      }
      catch (JsonReaderException jre)
      {
        log.Warn(jre, "Bad RollUserList {0}: {1}", RollUserListFile, json);
      }

      return users;
    }

    private bool IsAlive(FileUser u)
    {
      // Remote entries are judged by their heartbeat file in this directory, local ones by
      // FileUser.IsAlive.
      if (u.IsRemote)
      {
        PIDLifeTicker lifeTicker = PIDLifeTicker.GetLifeTicker(m_Directory);

        return lifeTicker.IsAlive(u.ProcessID, u.MachineName);
      }
      else
      {
        return u.IsAlive;
      }
    }

    private bool RemoveUser(FileUser user, int timeOutMS)
    {
      // With no list there is nothing to remove, and WaitForHandle does not get to create an empty
      // file.
      if (!File.Exists(this.RollUserListFile))
        return false;

      bool deleteFile = false;
      try
      {
        using (FileStream file = WaitForHandle(this.RollUserListFile, timeOutMS))
        {
          bool foundDeadUser = false;
          List<FileUser> aliveUsers = GetAliveUsers(file, out foundDeadUser);

          bool result = RemoveUser(user, aliveUsers);

          // The file is rewritten only when something changed: a dead entry, unparsable content or
          // the removal itself.
          if (foundDeadUser || result)
          {
            // An empty list leaves the file truncated and marks it for deletion.
            deleteFile = SerializeUserList(file, aliveUsers);
          }

          return result;
        }
      }
      catch (System.TimeoutException tO)
      {
        log.Info(tO, "Timeout accessing roll user file");
        return false;
      }

      catch (Exception e)
      {
        log.Warn(e, "Error accessing roll user file");
        return false;
      }
      finally
      {
        // Runs after the using block has closed the handle. DeleteEmptyFile checks the length
        // again because another process may have registered in between.
        if (deleteFile)
          DeleteEmptyFile(this.RollUserListFile);
      }
    }

    private List<FileUser> GetAliveUsers(FileStream file, out bool foundDeadUser)
    {
      List<FileUser> users = new List<FileUser>();
      StreamReader sr = new StreamReader(file);
      foundDeadUser = false;
      string json = sr.ReadToEnd();
      try
      {
        var array = JsonConvert.DeserializeObject<FileUser[]>(json);
        if (array != null)
        {
          foreach (FileUser u in array)
          {
            // don't cache dead users
            if (this.IsAlive(u))
            {
              users.Add(u);
            }
            else
            {
              foundDeadUser = true;
              log.Info("{0} but is dead and will be removed from '{1}'", u, RollUserListFile);
            }
          }
        }
      }
      catch (JsonReaderException jre)
      {
        foundDeadUser = true; // invalid file should be overwriten
        log.Warn(jre, "Bad RollUserList {0}: {1}", RollUserListFile, json);
      }
      return users;
    }

    private static bool RemoveUser(FileUser user, List<FileUser> users)
    {
      if (user == null)
        return false;

      // Removes only the first entry equal to the user.
      for (int i = 0, count = users.Count; i < count; i++)
      {
        if (users[i].Equals(user))
        {
          users.RemoveAt(i);
          return true;
        }
      }
      return false;
    }

    private static bool SerializeUserList(FileStream file, List<FileUser> users)
    {
      bool deleteFile = false;
      file.Seek(0, SeekOrigin.Begin);
      file.SetLength(0);
      if (users.Count > 0)
      {
        string json = JsonConvert.SerializeObject(users.ToArray(), Formatting.Indented);
        using (StreamWriter sw = new StreamWriter(file))
        {
          sw.Write(json);
        }
      }
      else
      {
        deleteFile = true;
      }

      return deleteFile;
    }

    internal static bool DeleteEmptyFile(string file)
    {
      try
      {
        // FileShare.Delete lets File.Delete go ahead while this handle is open. If the file has
        // already gone, OpenOrCreate recreates it empty and it is deleted again.
        using (FileStream stream = File.Open(file, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Delete))
        {
          if (stream.Length == 0)
          {
            File.Delete(file);
            return true;
          }
        }
      }
      catch (Exception e)
      {
        log.Warn(e, "Can't delete empty file {0}", file);
      }
      return false;
    }

    internal static FileStream WaitForHandle(string path, int timeOut)
    {
      Stopwatch stopwatch = new Stopwatch();
      stopwatch.Start();
      try
      {
        while (true)
        {
          try
          {
            // Retried every 2 ms while another handle holds the file.
            return File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
          }
          catch (IOException tEx)
          {
            if ((tEx.HResult & 0x0000FFFF) == ERROR_SHARING_VIOLATION)
            {
              // TIMEOUT_IMMEDIATE throws on the first conflict. A positive value throws once the
              // elapsed time exceeds it (3000 ms for TIMEOUT_MS). TIMEOUT_NEVER loops until the
              // file opens.
              if (timeOut == TIMEOUT_IMMEDIATE || (timeOut > TIMEOUT_IMMEDIATE && stopwatch.ElapsedMilliseconds > timeOut))
              {
                throw new TimeoutException(string.Format("Timeout {0}ms exceeded.", timeOut), tEx);
              }
              else
              {
                Thread.Sleep(2);
              }
            }
            else
            {
              // Errors other than a sharing violation propagate unchanged.
              throw;
            }
          }
        }
      }
      finally
      {
        stopwatch.Stop();
      }
    }

    #endregion Methods
  }
}
