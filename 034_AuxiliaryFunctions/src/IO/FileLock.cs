/*
 * Marks a file as in use with a companion lock file, which the constructor tries to create at once
 * and Dispose or the finalizer deletes. The lock file sits in a Locks folder beside the file's own
 * folder, carries the file's name plus ".lock", and holds a JSON-serialized exclusive FileUser.
 * CreateNew makes creation fail when the lock file already exists; IsLocked then stays false
 * instead of the constructor throwing.
 */
using System;
using System.IO;
using NLog;
using Newtonsoft.Json;

namespace AuxiliaryFunctions.IO
{
    public class FileLock : IDisposable
    {
        private readonly string m_FileName;

        public FileLock(FileInfo f) : this(f.FullName)
        {
        }

        public FileLock(string FileName)
        {
            // For example, C:\T\Pending\a.xml maps to C:\T\Locks\a.xml.lock, and a.xml in any
            // sibling folder of Pending maps to the same lock file.
            m_FileName = Path.Combine(GetLockDir(FileName), Path.GetFileName(FileName)) + LOCK_EXTENSION;
            Lock();
        }

        private static string GetLockDir(string FileName)
        {
            // Use absolute path to avoid problems with UNC paths that are not supported by directory.createdirectory
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(FileName), "..", LOCK_DIR));
        }

        public bool IsLocked { get; private set; }

        private void Lock()
        {
            // Only IOException is swallowed, so errors such as denied access still escape the
            // constructor.
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(m_FileName));
                using (var stream = File.Open(m_FileName, FileMode.CreateNew))
                {
                    var serializedContentString = JsonConvert.SerializeObject(
                        new FileUser("ticket", FileUsage.Exclusive), Formatting.Indented
                    );
                    using (StreamWriter sw = new StreamWriter(stream))
                        sw.Write(serializedContentString);
                }

                IsLocked = true;
            }
            catch (IOException)
            {
            }
        }

        public static string[] GetOpenLocks(string path)
        {
            try
            {
                return Directory.GetFiles(path, "*" + LOCK_EXTENSION);
            }
            catch
            {
                return new string[0];
            }
        }

        private void Release()
        {
            if (IsLocked)
            {
                try
                {
                    // If deletion fails, IsLocked stays true; after Dispose the finalizer is
                    // suppressed, so no second attempt follows.
                    File.Delete(m_FileName);
                    IsLocked = false;
                }
                catch (Exception ex)
                {
                    log.Warn(ex, "Could not delete lock file '{0}'.", m_FileName);
                }
            }
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Release();
        }

        ~FileLock()
        {
            Release();
        }

        static string LOCK_EXTENSION = ".lock";
        public static string LOCK_DIR = "Locks";

        private static Logger log = LogManager.GetCurrentClassLogger();
    }
}
