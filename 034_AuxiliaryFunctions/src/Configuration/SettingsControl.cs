/*
 * Manages configuration folders on disk. It copies a configuration into a time-stamped folder
 * under the archive directory, restores a configuration into the main folder after archiving the
 * current one, and finds configuration folders by walking a directory tree. Versions come from
 * SettingsChecker.CheckSettingsFile applied to a folder's XML files. GetBackupConfigs turns each
 * folder it finds into a ConfigRow whose type depends on where the folder lies: the factory
 * folder, under the archive, or anywhere else.
 */
using AuxiliaryFunctions.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace AuxiliaryFunctions.Configuration
{
    public static class SettingsControl
    {
        public const string BackupDir = @"C:\RENLATIXBackup";
        private const string ConfigFolder = "RENLATIXConfig";
        private const string ConfigArchive = @"C:\RENLATIXBackup\ConfigArchive";
        private static string RestoreDir = Path.Combine(ConfigArchive, "Restore");
        /// <summary>
        /// FactoryDir and MainConfigDir use the same folder name, one under the backup root and one
        /// at the drive root.
        /// </summary>
        public static string FactoryDir = Path.Combine(BackupDir, ConfigFolder);
        public static string MainConfigDir = Path.Combine(@"C:\", ConfigFolder);

        /// <summary>
        /// GetVersion stops counting once one version has been seen more than this many times, that
        /// is, on its ninth occurrence.
        /// </summary>
        const int MinimumVersionEntries = 8;

        public static List<ConfigRow> GetBackupConfigs(string path)
        {
            var list = new List<ConfigRow>();
            GetBackupConfigs(list,
                             path);
            return list;
        }

        public static void DeleteConfig(string path)
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }

        /// <summary>
        /// The folder name is the version, optionally followed by a space and customName.
        /// Directories.CreateDateTimeSubDir receives it with a date-time format, and a null result
        /// means nothing is copied.
        /// </summary>
        public static void SaveConfig(string path, string version, string customName = null)
        {
            var nameBuilder = new StringBuilder(version);

            if (!string.IsNullOrEmpty(customName))
            {
                // append name
                nameBuilder.Append($" {customName}");
            }

            string nameString = nameBuilder.ToString();

            // create backup dir with version name and current date time
            string newConfigDir = Directories.CreateDateTimeSubDir(ConfigArchive, nameString, "yyyy-MM-dd_HH-mm-ss");

            // copy config dir there, overwrite existing
            if (newConfigDir != null)
            {
                CopyDir.Copy(path, newConfigDir, false, true);
            }
        }

        /// <summary>
        /// Order matters: the current target is copied to the archive before it is deleted and
        /// replaced by sourceConfig, so the previous state remains in the archive.
        /// </summary>
        public static void UpdateConfig(string sourceConfig, string updateTarget = null)
        {
            // default update target
            if (string.IsNullOrEmpty(updateTarget))
            {
                updateTarget = MainConfigDir;
            }

            // backup the old config if there is anything?
            string oldConfigDir = Directories.CreateDateTimeSubDir(ConfigArchive, "Backup_Before_Restore", "yyyy-MM-dd_HH-mm-ss");
            if (oldConfigDir != null)
            {
                CopyDir.Copy(updateTarget, oldConfigDir, false, true);
            }

            // restore the config from historic backup
            // at first delete old config for not accidentially mixing settings
            if (Directory.Exists(updateTarget))
            {
                Directory.Delete(updateTarget, true);
            }
            Directory.CreateDirectory(updateTarget);

            CopyDir.Copy(sourceConfig, updateTarget, false, true);
        }

        /// <summary>
        /// With returnFirst, the first XML file that yields a version decides. Otherwise versions
        /// are counted and the most frequent wins: three files at 2.1.0 and one at 2.0.0 give
        /// 2.1.0. Files that throw are ignored.
        /// </summary>
        public static string GetVersion(string configDir, bool returnFirst = true)
        {
            if (!Directory.Exists(configDir))
            {
                return null;
            }

            var versions = new Dictionary<string, int>();

            // most likely not all settingsfiles are valid, 
            // so take the version from the majority of available ones
            foreach (string file in Directory.GetFiles(configDir)
                                            .ToList()
                                            .Where(f => f.ToLowerInvariant().EndsWith(".xml")))
            {
                try
                {
                    var version = SettingsChecker.CheckSettingsFile(file);
                    if (version != null)
                    {
                        string versionStr = version.ToString();

                        if (returnFirst)
                        {
                            return versionStr;
                        }
                        else
                        {
                            if (versions.ContainsKey(versionStr))
                            {
                                versions[versionStr] = versions[versionStr] + 1;
                                if (versions[versionStr] > MinimumVersionEntries)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                versions.Add(versionStr, 1);
                            }
                        }
                    }
                }
                catch { }
            }

            // Also reached when returnFirst is set and no file yielded a version. On a tie, the
            // Aggregate below keeps the later dictionary entry, because it picks the left one only
            // when its count is strictly greater.
            if (versions.Count == 0)
            {
                return null;
            }

            //return most frequent version
            return versions.Aggregate((l, r) => l.Value > r.Value ? l : r).Key;
        }

        /// <summary>
        /// Recurses into every subfolder without a depth limit. Under the archive, a folder counts
        /// when it yields a version. Elsewhere, a folder counts when it has a child with the
        /// configuration folder name, and that child is what gets listed.
        /// </summary>
        private static void GetBackupConfigs(List<ConfigRow> list, string path)
        {
            if (!Directory.Exists(path))
            {
                return;
            }

            // check if there is a config folder in the path
            var pathInfo = Path.Combine(path, ConfigFolder);
            if (path.StartsWith(ConfigArchive))
            {
                // if we are in the historic backup folder, add as this is one of the backups
                if (!string.IsNullOrEmpty(GetVersion(path, true)))
                {
                    list.Add(GetNewRow(path));
                }
            }
            else if (Directory.Exists(pathInfo))
            {
                // if we are anywhere else, add the config
                list.Add(GetNewRow(pathInfo));
            }

            // look for config in subfolders
            foreach (var directory in Directory.GetDirectories(path))
            {
                GetBackupConfigs(list, directory);
            }
        }

        /// <summary>
        /// Version is read with returnFirst, so a row shows the first version found, not the
        /// majority.
        /// </summary>
        private static ConfigRow GetNewRow(string configDir) => new ConfigRow()
        {
            Path = configDir,
            Type = GetType(configDir).ToString(),
            DateTime = GetDateTime(configDir),
            Version = GetVersion(configDir, true),
        };

        private static SettingsStorageType GetType(string configDir)
        {
            // Only the exact string FactoryDir is Factory. Any other path under the archive is
            // Archive, and everything else, including MainConfigDir, is Update.
            if (configDir == FactoryDir)
            {
                return SettingsStorageType.Factory;
            }
            else if (configDir.StartsWith(ConfigArchive))
            {
                return SettingsStorageType.Archive;
            }
            else
            {
                return SettingsStorageType.Update;
            }
        }

        /// <summary>
        /// Local creation time of the folder itself, not of its files, with hyphens in the time
        /// part.
        /// </summary>
        private static string GetDateTime(string configDir) => Directory.GetCreationTime(configDir).ToString("yyyy-MM-dd HH-mm-ss");
    }
}
