/*
 * Connects, queries and removes drive letter mappings to network shares through the WNet functions
 * in mpr.dll. Every drive argument passes through GetDrive, which reduces "z", "Z:" or "z:\" to
 * "Z:". MapNetworkDrive drops any existing connection at that letter before adding the new one.
 * IsDriveMapped and GetFreeDrive look only at Environment.GetLogicalDrives, so local disks count
 * as taken letters too. Win32 return codes are turned into booleans, with zero meaning success.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace AuxiliaryFunctions.IO
{
  public class NetworkDrive
  {
    private enum ResourceScope : int
    {
      RESOURCE_CONNECTED = 0x00000001,
      RESOURCE_GLOBALNET = 0x00000002,
      RESOURCE_REMEMBERED = 0x00000003,
      RESOURCE_RECENT = 0x00000004,
      RESOURCE_CONTEXT = 0x00000005
    }

    private enum ResourceType : int
    {
      RESOURCETYPE_ANY = 0x00000000,
      RESOURCETYPE_DISK = 0x00000001,
      RESOURCETYPE_PRINT = 0x00000002,
      RESOURCETYPE_RESERVED = 0x00000003
    }

    private enum ResourceUsage : int
    {
      RESOURCEUSAGE_CONNECTABLE = 0x00000001,
      RESOURCEUSAGE_CONTAINER = 0x00000002,
      RESOURCEUSAGE_NOLOCALDEVICE = 0x00000004,
      RESOURCEUSAGE_SIBLING = 0x00000008,
      RESOURCEUSAGE_ATTACHED = 0x00000010
    }

    private enum ResourceDisplayType : int
    {
      RESOURCEDISPLAYTYPE_GENERIC = 0x00000000,
      RESOURCEDISPLAYTYPE_DOMAIN = 0x00000001,
      RESOURCEDISPLAYTYPE_SERVER = 0x00000002,
      RESOURCEDISPLAYTYPE_SHARE = 0x00000003,
      RESOURCEDISPLAYTYPE_FILE = 0x00000004,
      RESOURCEDISPLAYTYPE_GROUP = 0x00000005,
      RESOURCEDISPLAYTYPE_NETWORK = 0x00000006,
      RESOURCEDISPLAYTYPE_ROOT = 0x00000007,
      RESOURCEDISPLAYTYPE_SHAREADMIN = 0x00000008,
      RESOURCEDISPLAYTYPE_DIRECTORY = 0x00000009,
      RESOURCEDISPLAYTYPE_TREE = 0x0000000A,
      RESOURCEDISPLAYTYPE_NDSCONTAINER = 0x0000000B
    }

    /// <summary>
    /// Marshalled field by field in declaration order, so the order must match the Win32
    /// NETRESOURCE layout: scope, type, display type, usage, then the four strings.
    /// </summary>
    private struct NETRESOURCE
    {
      public ResourceScope oResourceScope;
      public ResourceType oResourceType;
      public ResourceDisplayType oDisplayType;
      public ResourceUsage oResourceUsage;
      public string sLocalName;
      public string sRemoteName;
      public string sComments;
      public string sProvider;
    }

    [DllImport("mpr.dll")]
    private static extern int WNetAddConnection2(ref NETRESOURCE oNetworkResource, string sPassword, string sUserName, int iFlags);

    [DllImport("mpr.dll")]
    private static extern int WNetCancelConnection2(string sLocalName, uint iFlags, int iForce);

    [DllImport("mpr.dll", CharSet = CharSet.Auto)]
    private static extern int WNetGetConnection([MarshalAs(UnmanagedType.LPTStr)] string LocalName, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder RemoteName, ref int Length);

    /// <summary>
    /// For example, drive "z" and path "\\srv\share\" give local name "Z:" and remote name
    /// "\\srv\share".
    /// </summary>
    public static bool MapNetworkDrive(string drive, string sNetworkPath)
    {
      //format the network path..remove the back slash at the end ir present
      string sLastChar = sNetworkPath.Substring(sNetworkPath.Length - 1, 1);
      if (sLastChar == Path.DirectorySeparatorChar.ToString())
        sNetworkPath = sNetworkPath.Substring(0, sNetworkPath.Length - 1);

      NETRESOURCE oNetResource = new NETRESOURCE();
      oNetResource.oResourceType = ResourceType.RESOURCETYPE_DISK;
      oNetResource.sLocalName = GetDrive(drive);
      oNetResource.sRemoteName = sNetworkPath;

      // The drive is dropped with force, so a connection still in use at that letter is removed
      // too.
      if (IsDriveMapped(drive))
      {
        //disconnect the drive that is attempting to be mapped so that it remapped 
        DisconnectNetworkDrive(drive, true);
      }
      
      // With no flags the mapping is not saved to the user profile, and the null password and user
      // name make Windows use the current user's credentials.
      int iFlags = 0;
      //map the drive
      return WNetAddConnection2(ref oNetResource, null, null, iFlags) == 0;
    }

    public static string GetRemoteName(string drive)
    {
      if (!IsDriveMapped(drive))
        return null;

      // If the remote name needs more room, WNetGetConnection reports an error and writes the
      // needed size into capacity, so this method then returns null.
      int capacity = 300;
      StringBuilder buf = new StringBuilder(capacity);

      if ((WNetGetConnection(GetDrive(drive), buf, ref capacity) == 0))
        return buf.ToString();
      return null;
    }

    public static bool DisconnectNetworkDrive(string drive, bool bForceDisconnect)
    {
      if (bForceDisconnect)
      {
        //disconnect the drive.  The force attribute forces a drive disconnection even if 
        //the drive is in use
        return WNetCancelConnection2(GetDrive(drive), 0, 1) == 0;
      }
      else
      {
        //attempt to disconnect the drive.  If it is in use then it will not be disconnected
        return WNetCancelConnection2(GetDrive(drive), 0, 0) == 0;
      }
    }

    private static string GetDrive(string drive)
    {
      // Upper-cases the input and keeps only the part before the first colon, so "z:\" becomes
      // "Z:".
      return $"{drive.ToUpper().Split(Path.VolumeSeparatorChar)[0]}{Path.VolumeSeparatorChar}";
    }

    /// <summary>
    /// Returns false for null and otherwise compares the letter against every logical drive,
    /// whether local or network.
    /// </summary>
    public static bool IsDriveMapped(string drive)
    {
      if (drive == null)
        return false;

      drive = GetDrive(drive);

      //get a list of all logical drives on the system
      string[] sysDrives = Environment.GetLogicalDrives();
      foreach (string sDrive in sysDrives)
      {
        if (GetDrive(sDrive) == drive)
          return true;
      }
      return false;
    }

    /// <summary>
    /// Tries the letters from A to Z and returns the first one, with its colon, that no logical
    /// drive uses. Returns null when all 26 letters are in use.
    /// </summary>
    public static string GetFreeDrive()
    {
      var drives = Environment.GetLogicalDrives().Select(d => GetDrive(d)).ToArray();
      for (char drive = 'A'; drive <= 'Z'; drive++)
        if (!drives.Contains(GetDrive(drive.ToString())))
          return $"{drive}{Path.VolumeSeparatorChar}";
      return null;
    }
  }
}
