using System;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using AuxiliaryFunctions.IO;
using NLog;

namespace Brilato.Core
{
    /// <summary>
    /// Zips settings folders, so the files written by another program version can be restored.
    /// </summary>
    public static class SettingsArchiver
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Archives the system settings (and the settings of the job, when named) before they are
        /// rewritten by this version: Settings_&lt;version&gt;_&lt;time&gt;.zip in the configuration archive.
        /// </summary>
        public static void ArchiveBeforeSettingsUpdate(Version settingsVersion, string jobName = null)
        {
            var name = "Settings_" + settingsVersion;
            if (string.IsNullOrEmpty(jobName))
            {
                Archive(Directories.PathConfigArchive, true, name, null, Directories.PathBase, (Directories.PathConfig, null));
            }
            else
            {
                Archive(Directories.PathConfigArchive, true, name, null, Directories.PathBase, (Directories.PathConfig, null), (Path.Combine(Directories.PathJobs, jobName), null));
            }
        }

        /// <summary>
        /// Writes targetDirectory\archiveName.zip (with the time appended when asked) holding the
        /// files of each folder, named relative to baseDirectory; files matching a folder's
        /// exclude pattern are left out. A comment names the archive's purpose.
        /// </summary>
        public static string Archive(string targetDirectory, bool appendTime, string archiveName, string comment, string baseDirectory, params (string directory, Regex exclude)[] folders)
        {
            Directory.CreateDirectory(targetDirectory);
            var fileName = Path.Combine(targetDirectory, archiveName + (appendTime ? DateTime.Now.ToString("_yyyyMMdd_HHmmss") : string.Empty) + ".zip");
            using (var zip = ZipFile.Open(fileName, ZipArchiveMode.Create))
            {
                foreach (var (directory, exclude) in folders)
                {
                    if (!Directory.Exists(directory))
                    {
                        continue;
                    }
                    foreach (var file in Directory.GetFiles(directory, "*", SearchOption.AllDirectories))
                    {
                        if (exclude != null && exclude.IsMatch(file))
                        {
                            continue;
                        }
                        var entryName = file.StartsWith(baseDirectory, StringComparison.OrdinalIgnoreCase)
                            ? file.Substring(baseDirectory.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                            : Path.GetFileName(file);
                        zip.CreateEntryFromFile(file, entryName);
                    }
                }
            }
            log.Info("Settings archived in {0}{1}", fileName, comment == null ? string.Empty : " (" + comment + ")");
            return fileName;
        }
    }
}
