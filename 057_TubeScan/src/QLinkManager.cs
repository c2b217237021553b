/*
 * Finds a network storage host from the link target of the orders directory, then uses that
 * address to wake it, shut it down and read the unit's network identity. The constructor stores
 * the IPv4 host once in ip_address, and each public method does nothing more when that address is
 * empty. All remote work goes through ExecuteQLinkCommand, which starts the configured
 * communication program and returns it running. Callers read its redirected output, then wait at
 * most one second for it to exit. ReadAddressInfo writes the addresses it finds back into the
 * shared QLink settings.
 */
using AuxiliaryFunctions.IO;
using AuxiliaryFunctions.Net;
using NLog;
using JalbeNix.ServiceRegistry;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using TubeContracts.Configuration;

namespace TubeScan
{
    internal class QLinkManager
    {
        /// <summary>
        /// Holds one network device's results, stored in ReadAddressInfo under the device's IP.
        /// </summary>
        private struct HostInfo
        {
            public string IP;
            public string MAC;
            public string Name;
        }

        /// <summary>
        /// Creates the single instance on first access, so the link lookup in the constructor runs
        /// only once.
        /// </summary>
        public static QLinkManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new QLinkManager();
                }

                return instance;
            }
        }

        /// <summary>
        /// Address of the storage host. It stays empty unless the constructor finds an IPv4 host,
        /// and FoundQLink tests it.
        /// </summary>
        private string ip_address = string.Empty;

        private static QLinkManager instance = null;

        private static Logger logger = LogManager.GetCurrentClassLogger();

        private QLinkManager()
        {
            try
            {
                string osrl = SymbolicLink.GetTarget(Directories.PathOrders);

                if (osrl != null)
                {
                    // Only an IPv4 host is taken; a host name or IPv6 target leaves ip_address
                    // empty and disables every QLink operation.
                    if (Uri.TryCreate(osrl, UriKind.RelativeOrAbsolute, out Uri uri) && uri.HostNameType == UriHostNameType.IPv4 && !string.IsNullOrWhiteSpace(uri.Host))
                    {
                        ip_address = uri.Host;
                        logger.Info("Found IP-Address {0} for QLinkNAS startup and shutdown.", ip_address);
                    }
                    else
                    {
                        logger.Warn("Couldn't evaluate IP-Address of QLinkNAS. Usingdefault Address {0} for startup and shutdown", ip_address);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Couldn't evaluate IP-Address of QLinkNAS. Usingdefault Address {0} for startup and shutdown", ip_address);
            }
        }

        /// <summary>
        /// Passes the MAC address and ip_address to WOL.WakeUp. The MAC address may have been
        /// stored by ReadAddressInfo from the device whose IP equals ip_address; with no MAC,
        /// nothing is sent.
        /// </summary>
        public void StartQLinkNAS()
        {
            if (!FoundQLink)
            {
                return;
            }

            try
            {
                if (!string.IsNullOrWhiteSpace(QLinkConfig.MacAddress))
                {
                    WOL.WakeUp(QLinkConfig.MacAddress, ip_address);
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Error sending WOL Package to QLinkNAS");
            }
        }

        public void ShutDownQLinkNAS()
        {
            if (!FoundQLink)
            {
                return;
            }

            // Shuts down only when the program is not going to the OS on exit and the settings ask
            // for it. The log is flushed first so earlier entries are written out.
            if (!Brilato.Core.tsProductionData.Instance.GotoOSOnExit && QLinkConfig.ShutdownNas)
            {
                try
                {
                    logger.Info("Shutting down QLink");
                    LogManager.Flush();
                    Process proc = ExecuteQLinkCommand(QLinkConfig.ShutDownCommand);

                    // Waits one second at most; a command still running is left as it is and only
                    // logged.
                    if (proc.WaitForExit(1000))
                    {
                        logger.Info("QLinkNAS shutdown stopped with exitcode '{0}'.", proc.ExitCode);
                    }
                    else
                    {
                        logger.Warn("QLinkNAS shutdown took too long. Not waiting any longer for exit code. Please double check whether QLinkNAS is going down.");
                    }
                }
                catch (Exception ex)
                {
                    logger.Warn(ex, "Error calling QLinkNAS shutdown.");
                }
            }
        }

        /// <summary>
        /// Without a host it reports "local". Otherwise each device is queried for MAC, IP and
        /// name, keyed by IP, so devices with the same IP overwrite each other.
        /// </summary>
        public void ReadAddressInfo()
        {
            if (!FoundQLink)
            {
                QLinkConfig.PublicQLinkIPAddress = "local";
                return;
            }

            Dictionary<string, HostInfo> hostInfo = new Dictionary<string, HostInfo>();
            // The device list is comma separated, for example "eth0,eth1", and each name is put
            // into NetworkInfoCommand.
            string[] devices = QLinkConfig.NetworkDevices.Split(',');

            foreach (string device in devices)
            {
                ReadDeviceAddressInfo(device, out string mac, out string ip);
                ReadAddressName(ip, out string name);
                hostInfo[ip] = new HostInfo() { IP = ip, MAC = mac, Name = name };
            }

            // Clear internal IPs
            if (hostInfo.ContainsKey(ip_address))
            {
                // The host's own address counts as internal: its MAC goes to MacAddress for
                // waking, and the entry is removed.
                QLinkConfig.MacAddress = hostInfo[ip_address].MAC;
                hostInfo.Remove(ip_address);
            }

            // Devices that report no address share the empty key. This gives "unconnected", which
            // a remaining host below can still overwrite.
            if (hostInfo.ContainsKey(string.Empty))
            {
                QLinkConfig.PublicQLinkIPAddress = "unconnected";
                hostInfo.Remove(string.Empty);
            }

            if (hostInfo.Count > 0)
            {
                HostInfo firstHost = hostInfo[hostInfo.Keys.FirstOrDefault()];
                QLinkConfig.PublicQLinkIPAddress = firstHost.IP;
                QLinkConfig.PublicQLinkMacAddress = firstHost.MAC;
                QLinkConfig.PublicQLinkHostName = firstHost.Name;
            }
        }

        /// <summary>
        /// Both outputs start empty and stay empty if the command fails or prints no match.
        /// </summary>
        private void ReadDeviceAddressInfo(string device, out string macAddress, out string ipAddress)
        {
            ipAddress = string.Empty;
            macAddress = string.Empty;

            try
            {
                Process proc = ExecuteQLinkCommand(string.Format(QLinkConfig.NetworkInfoCommand, device));

                try
                {
                    Regex regex_mac = new Regex("HWaddr ([0-9A-Fa-f\\:]+)");
                    Regex regex_address = new Regex("inet addr\\:([0-9\\.]+)");
                    string line;

                    // Reads output to its end. When a value appears more than once, the last match
                    // wins.
                    while ((line = proc.StandardOutput.ReadLine()) != null)
                    {
                        Match match_mac = regex_mac.Match(line);

                        if (match_mac.Success)
                        {
                            macAddress = match_mac.Groups[1].Value;
                            continue;
                        }

                        // A line that gave a MAC address is skipped before this check, so one line
                        // never sets both values.
                        match_mac = regex_address.Match(line);

                        if (match_mac.Success)
                        {
                            ipAddress = match_mac.Groups[1].Value;
                        }
                    }
                }
                catch { }

                // Logs the exit code if the process ends within one second; the parsed values are
                // kept either way.
                if (proc.WaitForExit(1000))
                {
                    logger.Info("QLinkNAS {0} stopped with exit code '{1}'.", QLinkConfig.NetworkInfoCommand, proc.ExitCode);
                }
                else
                {
                    logger.Warn("QLinkNAS {0} took too long. Not waiting for result anymore.", QLinkConfig.NetworkInfoCommand);
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Error querying device info for {0}.", device);
            }
        }

        /// <summary>
        /// Looks up the name for an IP with NSLookupCommand; an empty IP skips the call and leaves
        /// the name empty.
        /// </summary>
        private void ReadAddressName(string ipAddress, out string name)
        {
            name = string.Empty;

            if (string.IsNullOrWhiteSpace(ipAddress))
            {
                return;
            }

            try
            {
                Process proc = ExecuteQLinkCommand(string.Format(QLinkConfig.NSLookupCommand, ipAddress));

                try
                {
                    // The pattern needs whitespace, then one literal space, before the name.
                    Regex regex_name = new Regex("Name\\:\\s+ (\\S+)");
                    string line;

                    while ((line = proc.StandardOutput.ReadLine()) != null)
                    {
                        Match match_name = regex_name.Match(line);

                        if (match_name.Success)
                        {
                            name = match_name.Groups[1].Value;
                        }
                    }
                }
                catch { }

                if (proc.WaitForExit(1000))
                {
                    logger.Info("QLinkNAS {0} stopped with exit code '{1}'.", QLinkConfig.NSLookupCommand, proc.ExitCode);
                }
                else
                {
                    logger.Warn("QLinkNAS {0} took too long. Not waiting for result anymore.", QLinkConfig.NSLookupCommand);
                }
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Error querying device info for {0}.", ipAddress);
            }
        }

        /// <summary>
        /// Login is formatted with ip_address as {0} and the command as {1}. Output and input are
        /// redirected, so the caller must read StandardOutput before waiting.
        /// </summary>
        private Process ExecuteQLinkCommand(string command)
        {
            Process cmd = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo()
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                WorkingDirectory = Directories.PathAssembly,
                FileName = QLinkConfig.CommunicationCommand,
                Arguments = string.Format(QLinkConfig.Login, ip_address, command),
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            cmd.StartInfo = startInfo;

            logger.Info("Trying to execute {0} on QLinkNAS", command);
            cmd.Start();
            // Writes "y" to the program's input right after start, before any output is read.
            cmd.StandardInput.WriteLine("y");

            return cmd;
        }

        private bool FoundQLink
        {
            get
            {
                return !string.IsNullOrWhiteSpace(ip_address);
            }
        }

        /// <summary>
        /// Read from the settings registry on every access; "as" gives null if the QLink entry is
        /// not an IQLinkSettings.
        /// </summary>
        private static IQLinkSettings QLinkConfig
        {
            get
            {
                return ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.QLink] as IQLinkSettings;
            }
        }
    }
}
