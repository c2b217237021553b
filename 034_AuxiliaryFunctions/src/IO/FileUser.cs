/*
 * Records which process, user and machine holds a file and for what usage. The two-argument
 * constructor fills every field from the current process and stamps the lock time in UTC, while
 * the empty constructor leaves all fields unset so Newtonsoft.Json can create an instance and then
 * assign fields. IsAlive and IsRemote compare the stored machine and process data with the running
 * system. Equals matches two records by process identity, file name, assembly and user.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security.Principal;

namespace AuxiliaryFunctions.IO
{
  public class FileUser
  {
    /// <summary>
    /// Written to JSON as the enum member's name rather than its number.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public FileUsage Usage;
    public String Name;
    public String MachineName;
    public String User;
    public String ProcessName;
    public Int32 ProcessID;
    public DateTime StartTime;
    public String Assembly;
    public DateTime LockTime;

    public FileUser()
    {
    }

    public FileUser(String name, FileUsage usage)
    {
      var process = Process.GetCurrentProcess();
      ProcessID = process.Id;
      ProcessName = process.ProcessName;
      MachineName = Environment.MachineName;
      StartTime = process.StartTime;
      Usage = usage;
      Assembly = System.Reflection.Assembly.GetEntryAssembly()?.FullName;
      User = WindowsIdentity.GetCurrent()?.Name;
      Name = name;
      // Stored in UTC so the value can be compared across machines; ToString turns it back into
      // local time for display.
      LockTime = DateTime.Now.ToUniversalTime();
    }

    public override string ToString()
    {
      return $"User '{User}' on '{MachineName}' has lock for '{Name}' as {Usage} since {LockTime.ToLocalTime()}";
    }

    [JsonIgnore]
    public bool IsAlive
    {
      get
      {
        try
        {
          // A process on another machine can't be inspected from here, so a remote lock is
          // reported as alive.
          if (Environment.MachineName != MachineName)
            return true;
          var process = Process.GetProcesses().FirstOrDefault(x => x.Id == ProcessID);
          // Process IDs can be reused, so the name and start time must also match before the lock
          // counts as held by a live process.
          return process != null && process.ProcessName == ProcessName && !process.HasExited && process.StartTime == StartTime;
        }
        catch
        {
          // Try to limit access failures
          return false;
        }
      }
    }

    [JsonIgnore]
    public bool IsRemote
    {
      get { return Environment.MachineName != MachineName; }
    }

    public override bool Equals(object o)
    {
      var other = o as FileUser;
      if (other == null)
        return false;
      // Usage and LockTime are not compared, so the same process holding the same file under a
      // different usage counts as equal.
      return (other.ProcessID == ProcessID &&
        other.ProcessName == ProcessName &&
        other.MachineName == MachineName &&
        other.StartTime == StartTime &&
        other.Name == Name &&
        other.Assembly == Assembly &&
        other.User == User);
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }
  }
}
