/*
 * Gathers version and hardware facts once, in a static constructor that runs on first use of the
 * class. It counts attached camera devices and collects their names and driver versions. It reads
 * the entry assembly's product and assembly versions and, unless the usesim argument is set, asks
 * the native driver DLL for its version. The driver versions are compared with the DLL version to
 * derive the mismatch text and HasHardwareCameraTimer. A background task then logs system
 * information, installed updates and the DLL version.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AuxiliaryFunctions.CommandLineParser;
using AuxiliaryFunctions.Hardware;
using AuxiliaryFunctions.IO;
using NLog;

namespace AuxiliaryFunctions
{
    // Teste auf Version mit IDS-Kamera-Treiber Version

    public static class nqTubeScanVersion
    {
        public const string DRIVER_DLL_NAME = @"ueye_api_64.dll";
        public static readonly string TubeScanVersion;
        public static readonly string TubeScanAssemblyVersion;
        public static readonly Version IdsDllVersion;
        public static readonly string IdsDllVersionString;

        /// <summary>
        /// Public and writable; the static constructor only ever leaves it false or sets it from
        /// the USB3 and version check.
        /// </summary>
        public static bool HasHardwareCameraTimer = false;

        /// <summary>
        /// Holds the out value from the device query, not the device count; the count is
        /// NumberOfAttachedCameras.
        /// </summary>
        public static int TotalNumberOfCamera;

        private static string cameraMatch = "uEye";
        private static string cameraMatch_USB2 = "UI-1";
        private static string cameraMatch_USB3 = "UI-3";

        [DllImport(DRIVER_DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
        private static extern int is_GetDLLVersion();

        /// <summary>
        /// Tube Scan Executable version
        /// </summary>
        private static string GetTubeScanVersion()
        {
            Assembly assembly = Assembly.GetEntryAssembly();
            if (assembly != null)
            {
                // Drops everything after a plus sign in the product version, so 1.2.3+abc becomes
                // 1.2.3.
                return FileVersionInfo.GetVersionInfo(assembly.Location).ProductVersion.Split('+')[0];
            }

            return @"unknown entry assembly";
        }

        /// <summary>
        /// Tube Scan Assembly version
        /// </summary>
        private static string GetTubeScanAssemblyVersion()
        {
            Assembly assembly = Assembly.GetEntryAssembly();
            if (assembly != null)
            {
                return assembly.GetName().Version.ToString();
            }

            return @"unknown tubescan version";
        }

        /// <summary>
        /// dynamic linked ids usb-driver dll version.
        /// </summary>
        private static Version GetIdsDllVersion()
        {
            // Only the value from the second call is decoded.
            is_GetDLLVersion();
            int tmp = is_GetDLLVersion();
            // Bits 0–15 hold the build, 16–23 the minor and 24–31 the major version. For example
            // 0x0446000A gives build 10, minor 0x46 = 70 and major 4, i.e. 4.70.10.0.
            int build = tmp & 0xFFFF;
            tmp >>= 16;
            int minor = tmp & 0xFF;
            tmp >>= 8;
            int major = tmp & 0xFF;

            return new Version(major, minor, build, 0);
        }

        public static int NumberOfAttachedCameras => numberOfAttachedCameras;
        public static string[] AttachedCameraNames => attachedCameraNames;
        public static Version[] AttachedCameraDrivers => attachedCameraDrivers;
        public static bool HasUSB3Camera => hasUSB3Camera;
        public static bool HasUSB2Camera => hasUSB2Camera;
        public static bool HasVersionMismatch => versionMismatch;
        public static string VersionMismatchCameraDrivers => versionMismatchCameraDrivers;

        private static int numberOfAttachedCameras;
        private static string[] attachedCameraNames;
        private static Version[] attachedCameraDrivers;
        private static bool hasUSB3Camera;
        private static bool hasUSB2Camera;
        private static bool versionMismatch;
        private static string versionMismatchCameraDrivers;

        private static int GetCameraHardware()
        {
            nqHardwareHelperLib lib = new nqHardwareHelperLib();
            int retValue;
            var deviceList = lib.GetAll(DeviceNameMatch, out retValue);
            // One attached camera is counted for each entry of the returned device list.
            numberOfAttachedCameras = deviceList.Count();
            // Each group's elements are flattened and de-duplicated, so two cameras on the same
            // driver yield one Version entry. Unread driver versions (null) are left out.
            attachedCameraDrivers = deviceList.ToDictionary(x => x.Key, x => x.ToArray())
                                .SelectMany(x => x.Value)
                                .Where(v => v != null)
                                .Distinct()
                                .ToArray();

            attachedCameraNames = deviceList.Select(o => o.Key).ToArray();
            // USB2 and USB3 are detected from model prefixes in the device names, so a system can
            // report both.
            hasUSB3Camera = attachedCameraNames.Any(o => o.Contains(cameraMatch_USB3));
            hasUSB2Camera = attachedCameraNames.Any(o => o.Contains(cameraMatch_USB2));

            return retValue;
        }

        private static bool DeviceNameMatch(string aDeviceName)
        {
            // A device qualifies only when its name contains the general camera marker and also a
            // USB2 or USB3 model prefix.
            return aDeviceName.Contains(cameraMatch) &&
                   (aDeviceName.Contains(cameraMatch_USB2) || aDeviceName.Contains(cameraMatch_USB3));
        }

        static Logger log = LogManager.GetCurrentClassLogger();

        static nqTubeScanVersion()
        {
            // Runs first because the mismatch check below reads attachedCameraDrivers.
            TotalNumberOfCamera = GetCameraHardware();
            TubeScanVersion = GetTubeScanVersion();
            TubeScanAssemblyVersion = GetTubeScanAssemblyVersion();

            // With the simulation argument set, the DLL is never queried. IdsDllVersion and
            // IdsDllVersionString then stay null, and the mismatch values and
            // HasHardwareCameraTimer keep their defaults.
            if (!Arguments.Instance[@"usesim *(\S+) *(\d*) *(\d*)"].IsSet)
            {
                try
                {
                    // Set before the native call so that if the call throws, the string keeps this
                    // placeholder while the version becomes 0.0.0.0.
                    IdsDllVersionString = @"000.000.000";
                    IdsDllVersion = GetIdsDllVersion();
                    IdsDllVersionString = IdsDllVersion.ToString();
                }
                catch (Exception e)
                {
                    log.Error(e, @"Error reading ueye_api_64.dll version.");
                    IdsDllVersion = new Version(0, 0, 0, 0);
                }

                versionMismatch = attachedCameraDrivers.Any(o => o.Major != IdsDllVersion.Major ||
                                                                 o.Minor != IdsDllVersion.Minor ||
                                                                 o.Build != IdsDllVersion.Build);

                versionMismatchCameraDrivers = string.Empty;
                if (versionMismatch)
                {
                    foreach (Version version in attachedCameraDrivers.Where(o => o.Major != IdsDllVersion.Major ||
                                                                                 o.Minor != IdsDllVersion.Minor ||
                                                                                 o.Build != IdsDllVersion.Build))
                    {
                        // A comma separator is added only once the text is non-blank, giving a
                        // list like 4.61.0, 4.80.2.
                        if (!string.IsNullOrWhiteSpace(versionMismatchCameraDrivers))
                        {
                            versionMismatchCameraDrivers += ", ";
                        }

                        versionMismatchCameraDrivers += version?.ToString();
                    }

                    HasHardwareCameraTimer = false;
                }
                else
                {
                    // Requires a USB3 camera, a major version of at least 4 and a minor version of
                    // at least 70; a DLL version of 4.80.x passes.
                    HasHardwareCameraTimer = HasUSB3Camera && IdsDllVersion.Major >= 4 && IdsDllVersion.Minor >= 70;
                }
            }

            // The task is not awaited, so the static constructor returns before the system
            // information is logged.
            Task.Run(() => VersionLog());
        }

        private static void VersionLog()
        {
            try
            {
                StringBuilder sb = new StringBuilder("SystemInfo:");
                string info = GetSystemInfo();
                // The width of the Hostname label plus its following whitespace becomes the
                // padding, so the added labels line up with the systeminfo value column. If there
                // is no match, padding stays 0 and the labels are not padded.
                Match match = Regex.Match(info, @"Hostname:\s+");
                int padding = 0;
                if (match.Success)
                {
                    padding = match.Length;
                }

                sb.AppendLine(info);
                try
                {
                    // Searches the Windows Update COM session offline for installed, non-hidden
                    // updates. Any failure here skips the OS, service pack and update lines but
                    // still logs the rest.
                    dynamic installer = Activator.CreateInstance(Type.GetTypeFromProgID(@"Microsoft.Update.Session"));
                    dynamic searcher = installer.CreateUpdateSearcher();
                    searcher.Online = false;
                    dynamic updates = searcher.Search("IsInstalled=1 And IsHidden=0");

                    sb.AppendLine(@"Environment OS: ".PadRight(padding) + Environment.OSVersion);
                    sb.AppendLine(@"ServicePack: ".PadRight(padding) + Environment.OSVersion.ServicePack);
                    foreach (dynamic update in updates.Updates)
                    {
                        sb.AppendLine(@"Installed Update: ".PadRight(padding) + update.Title);
                    }
                }
                catch (Exception e)
                {
                    log.Warn(e, @"Error reading windows update information.");
                }

                // With the simulation argument set, the string is null and the line ends after the
                // label.
                sb.AppendLine(@"ueye_api_64.dll Version: ".PadRight(padding) + IdsDllVersionString);
                log.Info(sb);
            }
            catch (Exception e)
            {
                log.Warn(e, @"Error logging system info");
            }
        }

        /// <summary>
        /// Calls systeminfo.exe to get information about the current system.
        /// </summary>
        /// <returns>systeminfo output as string</returns>
        private static string GetSystemInfo()
        {
            try
            {
                Process process = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                startInfo.CreateNoWindow = true;
                startInfo.WorkingDirectory = Directories.PathAssembly;
                startInfo.FileName = @"systeminfo";
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardOutput = true;
                // systeminfo output is decoded with code page 850 instead of the default encoding.
                startInfo.StandardOutputEncoding = Encoding.GetEncoding(850);
                process.StartInfo = startInfo;
                process.Start();
                // ReadToEnd blocks until the process closes its output.
                return process.StandardOutput.ReadToEnd();
            }
            catch (Exception e)
            {
                log.Warn(e, @"Error reading system information.");
                // This placeholder contains no Hostname label, so VersionLog uses zero padding.
                return @"System info not readable.";
            }
        }
    }
}
