/*
 * Opens a path without following its reparse point, reads the raw reparse data, and turns the
 * substitute name of a symbolic link or junction into a usable path. A path that is no reparse
 * point, or that carries another tag, yields null. Other failures throw Win32Exception. The using
 * block releases the handle on every path out of GetTarget.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace AuxiliaryFunctions.IO
{
  /// <summary>
  /// Reads where a symbolic link or junction points to (kernel32 reparse point data).
  /// </summary>
  public static class SymbolicLink
  {
    private const uint FILE_SHARE_ALL = 0x00000007;
    private const uint OPEN_EXISTING = 3;
    private const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;
    private const uint FILE_FLAG_OPEN_REPARSE_POINT = 0x00200000;
    private const uint FSCTL_GET_REPARSE_POINT = 0x000900A8;
    private const int ERROR_NOT_A_REPARSE_POINT = 4390;
    private const uint IO_REPARSE_TAG_MOUNT_POINT = 0xA0000003;
    private const uint IO_REPARSE_TAG_SYMLINK = 0xA000000C;
    private const int MAXIMUM_REPARSE_DATA_BUFFER_SIZE = 16 * 1024;

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern SafeFileHandle CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes,
      uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool DeviceIoControl(SafeFileHandle device, uint ioControlCode, IntPtr inBuffer, int inBufferSize,
      byte[] outBuffer, int outBufferSize, out int bytesReturned, IntPtr overlapped);

    /// <summary>
    /// Returns the target of the link at path (\??\UNC\host\share becomes \\host\share), or null when path is no link.
    /// </summary>
    public static string GetTarget(string path)
    {
      // Access 0 requests no read or write rights. Backup semantics lets directories such as
      // junctions be opened, and the reparse flag opens the link itself, not its target.
      using (var handle = CreateFile(path, 0, FILE_SHARE_ALL, IntPtr.Zero, OPEN_EXISTING,
        FILE_FLAG_BACKUP_SEMANTICS | FILE_FLAG_OPEN_REPARSE_POINT, IntPtr.Zero))
      {
        if (handle.IsInvalid)
          throw new Win32Exception();

        var buffer = new byte[MAXIMUM_REPARSE_DATA_BUFFER_SIZE];
        if (!DeviceIoControl(handle, FSCTL_GET_REPARSE_POINT, IntPtr.Zero, 0, buffer, buffer.Length, out _, IntPtr.Zero))
        {
          // The error is read straight after the failed call, which SetLastError on the import
          // makes possible.
          var error = Marshal.GetLastWin32Error();
          if (error == ERROR_NOT_A_REPARSE_POINT)
            return null;
          throw new Win32Exception(error);
        }

        // REPARSE_DATA_BUFFER: tag, data length, reserved, substitute name offset/length, print name offset/length,
        // then (symbolic links only) flags, then the path buffer.
        var tag = BitConverter.ToUInt32(buffer, 0);
        // Symbolic link data has an extra four-byte flags field, so its path buffer starts at byte
        // 20 instead of 16.
        int pathBuffer;
        if (tag == IO_REPARSE_TAG_SYMLINK)
          pathBuffer = 20;
        else if (tag == IO_REPARSE_TAG_MOUNT_POINT)
          pathBuffer = 16;
        else
          return null;

        // Bytes 8 and 10 hold the substitute name's offset and length in bytes, relative to the
        // path buffer. For example, on a symlink with offset 0 and length 40, this reads 20 UTF-16
        // characters from byte 20.
        var target = Encoding.Unicode.GetString(buffer, pathBuffer + BitConverter.ToUInt16(buffer, 8), BitConverter.ToUInt16(buffer, 10));
        // The UNC prefix is tested first because it also starts with \??\. For example, \??\C:\dir
        // becomes C:\dir.
        if (target.StartsWith(@"\??\UNC\"))
          return @"\\" + target.Substring(8);
        if (target.StartsWith(@"\??\"))
          return target.Substring(4);
        return target;
      }
    }
  }
}
