/*
 * Static helpers for settings files. Validate drops every byte in the invalid table and every byte
 * of 128 or more. Backup and Restore copy between a file and a same-named copy in a "backup"
 * subfolder. CheckFile falls back to Restore when the file is missing.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace JalbeNix.Vision.Data
{
    public static class FileValidator
    {
        // see https://www.w3.org/TR/2006/REC-xml11-20060816/#charsets
        private static readonly List<byte> invalid = new List<byte> { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x0C, 0x0E, 0x0F, 0x10, 0x11, 0x12, 0x13, 0x14, 0x15, 0x16, 0x17, 0x18, 0x19, 0x1A, 0x1B, 0x1C, 0x1D, 0x1E, 0x1F };

        public static bool Validate(string fileName, bool doOverWrite = false)
        {
            List<byte> originalFileContent = File.ReadAllBytes(fileName).ToList();

            // Remove matches
            byte[] validated = originalFileContent.Where(x => !invalid.Contains(x) && x < 128).ToArray();            

            // Equal counts mean nothing was removed, so the file is reported valid and left
            // untouched.
            if (originalFileContent.Count() == validated.Count())
            {               
                return true;
            }            

            // Without doOverWrite the file is only reported invalid; with it, the original is
            // first renamed with a timestamp, so it survives the rewrite.
            if (doOverWrite)
            {
                MakeBackupWithTimestamp(fileName);
                File.WriteAllBytes(fileName, validated);
            }


            return false;
        }

        public static bool CheckFile(string fileName)
        {
            return File.Exists(fileName) || Restore(fileName);
        }

        public static string ToBackupFileName(string fileName)
        {
            // For C:\data\cam.xml this gives C:\data\backup\cam.xml.
            return Path.Combine(Path.GetDirectoryName(fileName), "backup", Path.GetFileName(fileName));
        }

        public static bool Restore(string fileName)
        {
            string backupFile = ToBackupFileName(fileName);

            if (!File.Exists(backupFile))
            {
                return false;
            }

            File.Copy(backupFile, fileName, true);
            return true;
        }

        public static void Backup(string fileName)
        {
            string backupFile = ToBackupFileName(fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(backupFile));
            File.Copy(fileName, backupFile, true);
        }

        public static void MakeBackupWithTimestamp(string fileName)
        {
            File.Move(fileName, Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName) + "_" + System.DateTime.Now.ToString("yyyyMMdd-HHmmss") + Path.GetExtension(fileName)));
        }
    }
}
