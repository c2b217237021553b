/*
 * Creates, reads, tests and removes directory junctions. On Windows a junction is an empty
 * directory that carries a mount-point reparse point, written and read through DeviceIoControl on
 * a handle from OpenReparsePoint. Elsewhere a libc symlink takes its place and readlink reads it
 * back. Exists relies on GetTarget returning null for anything that is not a junction, and Delete
 * removes the reparse point before the directory that carries it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace TubeScan
{
    /// <summary>
    /// NTFS junctions (directory mount points): create, test, read and delete. Outside Windows a
    /// symbolic link stands for the junction.
    /// </summary>
    public static class JunctionPoint
    {
        /// <summary>
        /// These are the device control codes and the reparse tag passed to DeviceIoControl;
        /// GetTarget rejects any reparse point whose first four bytes differ from this tag.
        /// </summary>
        private const uint FSCTL_SET_REPARSE_POINT = 0x000900A4;
        private const uint FSCTL_GET_REPARSE_POINT = 0x000900A8;
        private const uint FSCTL_DELETE_REPARSE_POINT = 0x000900AC;
        private const uint IO_REPARSE_TAG_MOUNT_POINT = 0xA0000003;
        private const string NonInterpretedPathPrefix = @"\??\";

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string name, uint access, FileShare share, IntPtr security, FileMode mode, uint flags, IntPtr template);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(SafeFileHandle handle, uint code, byte[] inBuffer, int inSize, byte[] outBuffer, int outSize, out int returned, IntPtr overlapped);

        [DllImport("libc", SetLastError = true)]
        private static extern int symlink(string target, string link);

        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);

        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>
        /// Creates a junction at junctionPoint pointing at targetDir; an existing directory at
        /// junctionPoint is replaced only when overwrite is set.
        /// </summary>
        public static void Create(string junctionPoint, string targetDir, bool overwrite)
        {
            // The target is made absolute because both the reparse data and the symlink store the
            // path exactly as given.
            targetDir = Path.GetFullPath(targetDir);
            if (!Directory.Exists(targetDir))
                throw new IOException("Target path does not exist or is not a directory: " + targetDir);
            if (Directory.Exists(junctionPoint))
            {
                if (!overwrite)
                    throw new IOException("Directory already exists and overwrite parameter is false: " + junctionPoint);
                // Directory.Delete is not recursive here, so an existing directory with content
                // makes the overwrite throw.
                Directory.Delete(junctionPoint);
            }
            if (!IsWindows)
            {
                if (symlink(targetDir, junctionPoint) != 0)
                    throw new IOException("Unable to create junction point: " + junctionPoint);
                return;
            }
            // The reparse point needs an existing empty directory to sit on.
            Directory.CreateDirectory(junctionPoint);
            var target = Encoding.Unicode.GetBytes(NonInterpretedPathPrefix + targetDir);
            // Mount point reparse buffer: tag, data length, reserved, then substitute name
            // offset/length and print name offset/length, the substitute name and two zero chars.
            var buffer = new byte[8 + 8 + target.Length + 4];
            BitConverter.GetBytes(IO_REPARSE_TAG_MOUNT_POINT).CopyTo(buffer, 0);
            // Worked example: target C:\x becomes \??\C:\x, which is 8 UTF-16 chars or 16 bytes.
            // The buffer is then 36 bytes and the data length 28 (8 header, 16 name and 4
            // terminator bytes). The substitute name offset is 0 (byte 8 is left zero) and its
            // length 16. The print name offset is 18, and the print name length at byte 14 stays
            // 0.
            BitConverter.GetBytes((ushort)(target.Length + 12)).CopyTo(buffer, 4);
            BitConverter.GetBytes((ushort)target.Length).CopyTo(buffer, 10);
            BitConverter.GetBytes((ushort)(target.Length + 2)).CopyTo(buffer, 12);
            target.CopyTo(buffer, 16);
            using (var handle = OpenReparsePoint(junctionPoint, 0x40000000))
            {
                if (!DeviceIoControl(handle, FSCTL_SET_REPARSE_POINT, buffer, buffer.Length, null, 0, out _, IntPtr.Zero))
                    throw new IOException("Unable to create junction point: " + junctionPoint, Marshal.GetHRForLastWin32Error());
            }
        }

        public static void Delete(string junctionPoint)
        {
            if (!Directory.Exists(junctionPoint))
                return;
            if (IsWindows)
            {
                // Deleting needs only the header with the tag; data length and reserved stay zero.
                var buffer = new byte[8];
                BitConverter.GetBytes(IO_REPARSE_TAG_MOUNT_POINT).CopyTo(buffer, 0);
                using (var handle = OpenReparsePoint(junctionPoint, 0x40000000))
                {
                    if (!DeviceIoControl(handle, FSCTL_DELETE_REPARSE_POINT, buffer, buffer.Length, null, 0, out _, IntPtr.Zero))
                        throw new IOException("Unable to delete junction point: " + junctionPoint, Marshal.GetHRForLastWin32Error());
                }
                // With the reparse point removed, what is left is the plain directory that carried
                // it.
                Directory.Delete(junctionPoint);
            }
            else
            {
                File.Delete(junctionPoint);
            }
        }

        public static bool Exists(string path)
        {
            // The Directory.Exists check comes first and guards the File.GetAttributes call in
            // GetTarget, which throws for a missing path.
            return Directory.Exists(path) && GetTarget(path) != null;
        }

        /// <summary>
        /// The directory a junction points at, or null when path is no junction.
        /// </summary>
        public static string GetTarget(string junctionPoint)
        {
            if (!IsWindows)
            {
                var link = new byte[4096];
                var length = readlink(junctionPoint, link, link.Length);
                // readlink returns -1 on failure and writes no terminating zero, so only the
                // returned length is decoded.
                return length > 0 ? Encoding.UTF8.GetString(link, 0, length) : null;
            }
            if ((File.GetAttributes(junctionPoint) & FileAttributes.ReparsePoint) == 0)
                return null;
            var buffer = new byte[16 * 1024];
            using (var handle = OpenReparsePoint(junctionPoint, 0x80000000))
            {
                if (!DeviceIoControl(handle, FSCTL_GET_REPARSE_POINT, null, 0, buffer, buffer.Length, out _, IntPtr.Zero)
                    || BitConverter.ToUInt32(buffer, 0) != IO_REPARSE_TAG_MOUNT_POINT)
                    return null;
            }
            // The path buffer starts at byte 16; bytes 8 and 10 hold the substitute name's offset
            // and length within it, the same fields Create writes.
            var target = Encoding.Unicode.GetString(buffer, 16 + BitConverter.ToUInt16(buffer, 8), BitConverter.ToUInt16(buffer, 10));
            return target.StartsWith(NonInterpretedPathPrefix) ? target.Substring(NonInterpretedPathPrefix.Length) : target;
        }

        private static SafeFileHandle OpenReparsePoint(string path, uint access)
        {
            // FILE_FLAG_BACKUP_SEMANTICS | FILE_FLAG_OPEN_REPARSE_POINT
            var handle = CreateFile(path, access, FileShare.Read | FileShare.Write | FileShare.Delete, IntPtr.Zero, FileMode.Open, 0x02000000 | 0x00200000, IntPtr.Zero);
            if (handle.IsInvalid)
                throw new IOException("Unable to open reparse point: " + path, Marshal.GetHRForLastWin32Error());
            return handle;
        }
    }
}
