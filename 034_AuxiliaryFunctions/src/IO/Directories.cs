/*
 * Resolves the folders the application uses from one base folder. The base comes from the "path"
 * command-line argument, where "." means the entry assembly's folder, and otherwise falls back to
 * C:\. The base, config and assembly paths are computed on first read and cached in static fields;
 * the other path properties join them with fixed folder names on every call. PreEvaluatePath runs
 * its own small argument parse so the logging folder is known early. The ticket queue properties
 * return relative paths under TicketSystem. The remaining methods create timestamped folders and
 * measure used and free disk space, mapping a network drive when needed.
 */
using AuxiliaryFunctions.CommandLineParser;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace AuxiliaryFunctions.IO
{
    public static class Directories
    {
        /// <summary>
        /// The *_DIR names are joined to the base folder by the path properties. The ticket
        /// *_SUBDIR names are joined to TicketSystem alone, which gives relative paths.
        /// </summary>
        public const string BACKUP_SUBDIR = "backup";
        public const string NO_JOB_SUBDIR = "DEFAULT_JOB";
        public const string NO_ORDER_SUBDIR = "No_Order";
        public const string TICKET_SUBDIR = "TicketSystem";
        public const string LOG_DIR = "RENLATIXLog";
        public const string PROG_DIR = "RENLATIXProg";
        public const string CONFIG_DIR = "RENLATIXConfig";

        const string DEBUG_DIR = "RENLATIXDebug";
        const string RECORDINGS_DIR = "RENLATIXRecordings";
        const string DEFAULT_Q_LINK_IP_ADDRESS = "169.254.100.1";
        const string DELETED_TICKETS_SUBDIR = "Deleted";
        const string FINISHED_TICKETS_SUBDIR = "Finished";
        const string JOB_DIR = "RENLATIXJobs";
        const string ORDERS_DIR = "RENLATIXOrders";
        const string OUTPUTSIM_SUBDIR = "Output";
        const string PATHINPUTSIM_SUBDIR = "Input";
        const string PDFCOMPARISON_DIR = "RENLATIXPdfComparison";
        const string PENDING_TICKETS_SUBDIR = "Pending";
        const string PRODUCTION_TICKETS_SUBDIR = "Production";
        const string REPORT_DIR = "RENLATIXReports";
        const string RESULT_DIR = "RENLATIXResults";
        const string SEALED_TICKETS_SUBDIR = "Sealed";
        const string SIMULATION_DIR = "RENLATIXSim";
        const string SKIPPED_TICKETS_SUBDIR = "Skipped";
        const string SNAPSHOT_DIR = "RENLATIXSnapshot";
        const string TEMP_DIR = "RENLATIXTemp";

        /// <summary>
        /// Parses args into a separate Arguments object that knows only "path" and has logging off.
        /// It then stores the log folder in NLog's global diagnostics context under "LogDir".
        /// </summary>
        public static void PreEvaluatePath(string[] args)
        {
            // we need to pre-evaluate the directory path to set it
            // before any log messages are created.
            var preParseArgs = new Arguments(log: false);
            preParseArgs.AddArgument("path", subArgumentCount: 1);
            preParseArgs.EvaluateArguments(args);

            if (preParseArgs["path"].IsSet)
            {
                var path = preParseArgs["path"].Values[0];
                // "." stands for the folder holding the entry assembly, the same rule PathBase
                // applies on its own.
                if (path == ".")
                {
                    path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                }
                var LogDir = Path.Combine(path, LOG_DIR);
                // The log folder is created only in this branch; the fallback below sets the name
                // without creating the folder.
                Directory.CreateDirectory(LogDir);
                GlobalDiagnosticsContext.Set("LogDir", LogDir);
            }
            else
            {
                // PathLog reads PathBase. If Arguments.Instance has not seen "path" at this point,
                // PathBase computes and caches C:\ here, and later reads keep that value.
                GlobalDiagnosticsContext.Set("LogDir", PathLog);
            }
        }

        /// <summary>
        /// The Q-LINK share the orders folder is linked to. A "qlinkip" argument replaces the
        /// default address.
        /// </summary>
        public static string DefaultSymlinkTargetOrders
        {
            get
            {
                // The address is used verbatim, so an argument value of host1 yields
                // \\host1\QLink.
                var address = Arguments.Instance["qlinkip"].IsSet ? Arguments.Instance["qlinkip"].Values[0] : DEFAULT_Q_LINK_IP_ADDRESS;
                return @"\\" + address + @"\QLink";
            }
        }

        public static string PathAssembly
        {
            get
            {
                // Cached after the first read. The CodeBase URI is unescaped so that, for example,
                // %20 in the location becomes a space.
                if (s_PathAssembly != null)
                {
                    return s_PathAssembly;
                }

                var uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                return s_PathAssembly = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            }
        }

        public static string PathBackup
        {
            get
            {
                return Path.Combine(PathBase, "RENLATIXBackup");
            }
        }

        public static string PathBase
        {
            get
            {
                // Computed once; arguments that change after the first read no longer affect this
                // path or any path built on it.
                if (s_PathBase != null)
                {
                    return s_PathBase;
                }

                if (Arguments.Instance["path"].IsSet)
                {
                    s_PathBase = Arguments.Instance["path"].Values[0];
                    if (s_PathBase == ".")
                    {
                        s_PathBase = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                    }
                }
                else
                {
                    // Without a "path" argument every base-relative folder, such as PathJobs,
                    // lands at the root of drive C:.
                    s_PathBase = @"C:\";
                }

                return s_PathBase;
            }
        }

        /// <summary>
        /// A "configpath" argument must name an existing folder or DirectoryNotFoundException is
        /// thrown. Otherwise the path is RENLATIXConfig under the base, cached after the first read.
        /// </summary>
        public static string PathConfig
        {
            get
            {
                if (s_PathConfig != null)
                {
                    return s_PathConfig;
                }

                var configDirParam = Arguments.Instance["configpath"];
                if (configDirParam.IsSet)
                {
                    if (!Directory.Exists(configDirParam.Values[0]))
                    {
                        throw new DirectoryNotFoundException(string.Format(
                            "The config directory '{0}' from command line parameter does not exist!",
                            configDirParam.Values[0]));
                    }

                    s_PathConfig = configDirParam.Values[0];
                }
                else
                {
                    s_PathConfig = Path.Combine(PathBase, CONFIG_DIR);
                }

                return s_PathConfig;
            }
        }

        /// <summary>
        /// Overwrites the cache, so PathConfig returns this path without the existence check.
        /// Passing null makes the next PathConfig read recompute the path from the arguments.
        /// </summary>
        public static void SetConfigPath(string path)
        {
            s_PathConfig = path;
        }

        public static string PathConfigArchive
        {
            get
            {
                return Path.Combine(PathBackup, "ConfigArchive");
            }
        }

        public static string PathDebug
        {
            get
            {
                return Path.Combine(PathBase, DEBUG_DIR);
            }
        }

        public static string PathDebugDefectAreas
        {
            get
            {
                return Path.Combine(PathDebug, "DefectAreas");
            }
        }

        public static string PathDebugVDPAreas
        {
            get
            {
                return Path.Combine(PathDebug, "VDPAreas");
            }
        }

        public static string PathDefaultOrder
        {
            get
            {
                return Path.Combine(PathOrders, NO_ORDER_SUBDIR);
            }
        }

        public static string PathJobs
        {
            get
            {
                return Path.Combine(PathBase, JOB_DIR);
            }
        }

        public static IEnumerable<string> JobDirectories
        {
            get
            {
                // Directory.GetDirectories runs at once and throws if the jobs folder is missing.
                // The default job folder is dropped by an exact, case-sensitive comparison with
                // PathNoJobInJobs; both strings are built from PathJobs.
                return Directory.GetDirectories(PathJobs).ToList().Where(x => { return x != PathNoJobInJobs; });
            }
        }

        public static string PathLog
        {
            get
            {
                return Path.Combine(PathBase, LOG_DIR);
            }
        }

        public static string PathNoJobInJobs
        {
            get
            {
                return Path.Combine(PathJobs, NO_JOB_SUBDIR);
            }
        }

        public static string PathOrders
        {
            get
            {
                return Path.Combine(PathBase, ORDERS_DIR);
            }
        }

        public static string PathPdfComparison
        {
            get
            {
                return Path.Combine(PathBase, PDFCOMPARISON_DIR);
            }
        }

        public static string PathProg
        {
            get
            {
                return Path.Combine(PathBase, PROG_DIR);
            }
        }

        public static string PathReports
        {
            get
            {
                return Path.Combine(PathBase, REPORT_DIR);
            }
        }

        public static string PathResults
        {
            get
            {
                return Path.Combine(PathBase, RESULT_DIR);
            }
        }

        public static string PathSimulationInput
        {
            get
            {
                return Path.Combine(PathSimulation, PATHINPUTSIM_SUBDIR);
            }
        }

        public static string PathSimulationOutput
        {
            get
            {
                return Path.Combine(PathSimulation, OUTPUTSIM_SUBDIR);
            }
        }

        public static string PathSnapshot
        {
            get
            {
                return Path.Combine(PathBase, SNAPSHOT_DIR);
            }
        }

        public static string PathRecordings
        {
            get
            {
                return Path.Combine(PathBase, RECORDINGS_DIR);
            }
        }

        public static string PathTemp
        {
            get
            {
                return Path.Combine(PathBase, TEMP_DIR);
            }
        }

        public static string PathTicketLocks
        {
            get
            {
                // The ticket paths are relative: TicketSystem joined with one folder name, here
                // the same lock folder name that FileLock uses.
                return Path.Combine(TICKET_SUBDIR, FileLock.LOCK_DIR);
            }
        }

        public static string PathTicketQueueDeleted
        {
            get
            {
                return Path.Combine(TICKET_SUBDIR, DELETED_TICKETS_SUBDIR);
            }
        }

        public static string PathTicketQueueFinished
        {
            get
            {
                return Path.Combine(TICKET_SUBDIR, FINISHED_TICKETS_SUBDIR);
            }
        }

        public static string PathTicketQueuePending
        {
            get
            {
                return Path.Combine(TICKET_SUBDIR, PENDING_TICKETS_SUBDIR);
            }
        }

        public static string PathTicketQueueProduction
        {
            get
            {
                return Path.Combine(TICKET_SUBDIR, PRODUCTION_TICKETS_SUBDIR);
            }
        }

        public static string PathTicketQueueSealed
        {
            get
            {
                return Path.Combine(TICKET_SUBDIR, SEALED_TICKETS_SUBDIR);
            }
        }

        public static string PathTicketQueueSkipped
        {
            get
            {
                return Path.Combine(TICKET_SUBDIR, SKIPPED_TICKETS_SUBDIR);
            }
        }

        public static string[] TicketSystemDirectories
        {
            get
            {
                // Builds a new array on each call: the six queue folders, then the lock folder,
                // all relative.
                return new string[] {
                    PathTicketQueueProduction,
                    PathTicketQueuePending,
                    PathTicketQueueSealed,
                    PathTicketQueueSkipped,
                    PathTicketQueueDeleted,
                    PathTicketQueueFinished,
                    PathTicketLocks
                };
            }
        }

        private static string PathSimulation
        {
            get
            {
                return Path.Combine(PathBase, SIMULATION_DIR);
            }
        }

        /// <summary>
        /// The folder name is the local time in the given format, plus the hint when the hint has
        /// non-whitespace text. The hint is trimmed and its whitespace runs become '_' (" Job  A "
        /// becomes "Job_A"); the result then passes through Files.MakeSafeFileName. Returns the
        /// full path, or null if creating the folder throws. An existing folder counts as success,
        /// so two calls in the same minute with the same hint return the same path under the
        /// default format.
        /// </summary>
        public static string CreateDateTimeSubDir(string aBaseDirectory, string aHint = null, string format = "yyyy-MM-dd_HH-mm")
        {
            var prefix = DateTime.Now.ToString(format);

            var subdirName = string.IsNullOrWhiteSpace(aHint) ? prefix : string.Format("{0}_{1}", prefix, Files.MakeSafeFileName(Regex.Replace(aHint.Trim(), @"\s+", "_"), null, '_'));
            var subdirPath = Path.Combine(aBaseDirectory, subdirName);

            try
            {
                Directory.CreateDirectory(subdirPath);
            }
            catch
            {
                return null;
            }

            return subdirPath;
        }

        public static long GetDirectoryUsed(string path)
        {
            var diTop = new DirectoryInfo(path);
            // A missing folder counts as zero bytes rather than an error.
            if (!diTop.Exists)
            {
                return 0;
            }

            return DirSize(diTop);
        }

        /// <summary>
        /// On true the outputs hold the place queried and its free and total bytes. They start as
        /// empty and zero, and caught exceptions are logged and give false.
        /// </summary>
        public static bool GetDirectoryFree(string lookupPath, out string location, out long freeSpace, out long totalSpace)
        {
            location = string.Empty;
            totalSpace = freeSpace = 0;

            try
            {
                // Link targets and mapped drives are Windows only; elsewhere the drive holding the
                // path answers.
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                {
                    var pathDrive = new DriveInfo(Path.GetFullPath(lookupPath));
                    location = lookupPath;
                    freeSpace = pathDrive.AvailableFreeSpace;
                    totalSpace = pathDrive.TotalSize;
                    return true;
                }

                var fullLookupPath = SymbolicLink.GetTarget(lookupPath);

                // When no link target is found, a path without a volume separator, such as a UNC
                // share, is queried as it is. A path with a drive letter goes to the next block.
                if (fullLookupPath == null && !lookupPath.Contains(Path.VolumeSeparatorChar))
                {
                    fullLookupPath = lookupPath;
                }

                if (fullLookupPath == null)
                {
                    // Only the text before the first ':' is kept, so "D:\data\x" queries drive D:.
                    string driveLetter = lookupPath.Split(Path.VolumeSeparatorChar)[0];
                    var driveInfo = new DriveInfo(driveLetter + Path.VolumeSeparatorChar);

                    location = lookupPath;
                    freeSpace = driveInfo.AvailableFreeSpace;
                    totalSpace = driveInfo.TotalSize;
                    return true;
                }

                // Looks for a drive whose remote name is a case-insensitive prefix of the target.
                // The first match in drive order decides, and a failed query on it returns false
                // without trying other drives.
                foreach (var localDrive in Environment.GetLogicalDrives())
                {

                    var remotePath = NetworkDrive.GetRemoteName(localDrive);
                    if (remotePath != null && fullLookupPath.ToLower().StartsWith(remotePath.ToLower()))
                    {
                        try
                        {
                            var driveInfo = new DriveInfo(localDrive);

                            // Location reports the resolved target here, not the lookup path.
                            location = fullLookupPath;
                            freeSpace = driveInfo.AvailableFreeSpace;
                            totalSpace = driveInfo.TotalSize;
                            return true;
                        }
                        catch (Exception ex)
                        {
                            log.Warn(ex, "Couldn't query free space for {0} -> {1}", lookupPath, fullLookupPath);
                            return false;
                        }
                    }
                }

                // No mapped drive covers the target, so a free letter is mapped to it just for
                // this query.
                var freeDriveLetter = NetworkDrive.GetFreeDrive();
                // With no free drive letter the method returns false without logging.
                if (freeDriveLetter != null)
                {
                    if (NetworkDrive.MapNetworkDrive(freeDriveLetter, fullLookupPath))
                    {
                        try
                        {
                            var driveInfo = new DriveInfo(freeDriveLetter);
                            location = fullLookupPath;
                            freeSpace = driveInfo.AvailableFreeSpace;
                            totalSpace = driveInfo.TotalSize;
                        }
                        finally
                        {
                            // The drive is disconnected even if reading the sizes throws. A failed
                            // disconnect is only logged, and the sizes already read are still
                            // returned with true.
                            if (!NetworkDrive.DisconnectNetworkDrive(freeDriveLetter, true))
                            {
                                log.Warn("Couldn't disconnect {1} after query for free space for {0}", lookupPath, freeDriveLetter);
                            }
                        }

                        return true;
                    }

                    log.Warn("Couldn't map {1} to query free space for {0}", lookupPath, freeDriveLetter);
                }
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Couldn't query free space for {0}", lookupPath);
            }

            return false;
        }

        /// <summary>
        /// Sums file lengths recursively. A file or folder that cannot be read counts as zero and
        /// is skipped, so the total is a lower bound rather than an error.
        /// </summary>
        static Int64 DirSize(DirectoryInfo d)
        {
            Int64 size = 0;
            // Add file sizes.
            try
            {
                foreach (FileInfo fi in d.EnumerateFiles())
                {
                    try
                    {
                        size += fi.Length;
                    }
                    catch
                    {

                    }
                }
            }
            catch
            {

            }

            // Add subdirectory sizes.
            try
            {
                foreach (DirectoryInfo di in d.EnumerateDirectories())
                {
                    size += DirSize(di);
                }
            }
            catch
            {

            }

            return size;
        }

        private static Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Caches for PathAssembly, PathBase and PathConfig; null means not yet computed.
        /// </summary>
        private static string s_PathAssembly = null;
        private static string s_PathBase = null;
        private static string s_PathConfig = null;
    }
}
