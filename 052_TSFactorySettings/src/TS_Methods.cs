using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using mv.impact.acquire;

namespace TS_Factory_Settings
{
    /// <summary>
    /// Queries of the factory tool about this PC (WMI), its BIOS (DELL tool), the connected
    /// cameras and the calibration files of the cameras.
    /// </summary>
    public class TS_Methods
    {
        /// <summary>
        /// The configuration the DELL BIOS tool writes: one "Setting=Value" per line.
        /// </summary>
        public static string DellBiosFile = Path.Combine(TS_Strings.DELL_TOOL_Folder, "BIOS_Settings.txt");
        public static string DellBiosTool = Path.Combine(TS_Strings.DELL_TOOL_Folder, "cctk.exe");

        public class MonitorInformation
        {
            public string Model { get; set; }
            public string SerialNumber { get; set; }
            public bool IsTouchMonitor { get; set; }
        }

        #region BIOS
        public bool DellBiosFileExists()
        {
            return File.Exists(DellBiosFile);
        }

        /// <summary>
        /// Runs the DELL tool (as administrator) to write the BIOS configuration; true when the
        /// configuration file exists afterwards.
        /// </summary>
        public bool Start_DELL_BIOS_TOOL()
        {
            if (!File.Exists(DellBiosTool))
            {
                Methods_WinHandle.msgBoxExclamation("File: " + DellBiosTool + " was not found!");
                return false;
            }
            try
            {
                var startInfo = new ProcessStartInfo(DellBiosTool, "-O \"" + DellBiosFile + "\"") { UseShellExecute = true, Verb = "runas" };
                using (var process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                }
            }
            catch
            {
                return false;
            }
            return DellBiosFileExists();
        }

        public List<string> GetBiosSettings()
        {
            if (!DellBiosFileExists())
                return new List<string>();
            return File.ReadAllLines(DellBiosFile).Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
        }
        #endregion

        #region Computer
        /// <summary>
        /// The first value of a WMI class property, or "" when there is none.
        /// </summary>
        private static string Wmi(string className, string property)
        {
            return WmiAll(className, property).FirstOrDefault() ?? "";
        }

        private static List<string> WmiAll(string className, string property)
        {
            var result = new List<string>();
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + className))
                {
                    foreach (ManagementObject item in searcher.Get())
                    {
                        result.Add((item[property] ?? "").ToString().Trim());
                    }
                }
            }
            catch
            {
            }
            return result;
        }

        public string GetComputerName()
        {
            return Environment.MachineName;
        }

        public string GetComputerDescription()
        {
            return Wmi("Win32_OperatingSystem", "Description");
        }

        public string GetComputerModel()
        {
            return Wmi("Win32_ComputerSystem", "Model");
        }

        public string GetCPU()
        {
            return Wmi("Win32_Processor", "Name");
        }

        public string GetBIOSVersion()
        {
            return Wmi("Win32_BIOS", "SMBIOSBIOSVersion");
        }

        public string GetServiceTag()
        {
            return Wmi("Win32_BIOS", "SerialNumber");
        }

        public List<string> GetVideoCardNames()
        {
            return WmiAll("Win32_VideoController", "Name");
        }

        /// <summary>
        /// Opens the Windows system information; true when it was started.
        /// </summary>
        public bool GetSystemInformation()
        {
            try
            {
                Process.Start("msinfo32.exe");
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The monitors Windows reports (WmiMonitorID); a monitor whose name holds "touch" counts
        /// as the touch monitor.
        /// </summary>
        public static List<MonitorInformation> GetAllConnectedMonitors()
        {
            var result = new List<MonitorInformation>();
            try
            {
                using (var searcher = new ManagementObjectSearcher(@"root\wmi", "SELECT * FROM WmiMonitorID"))
                {
                    foreach (ManagementObject item in searcher.Get())
                    {
                        string model = WmiText(item["UserFriendlyName"]);
                        result.Add(new MonitorInformation
                        {
                            Model = model,
                            SerialNumber = WmiText(item["SerialNumberID"]),
                            IsTouchMonitor = model.IndexOf("touch", StringComparison.OrdinalIgnoreCase) >= 0
                        });
                    }
                }
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// WmiMonitorID holds its texts as zero-padded character codes.
        /// </summary>
        private static string WmiText(object codes)
        {
            if (codes is ushort[] chars)
                return new string(chars.TakeWhile(c => c != 0).Select(c => (char)c).ToArray()).Trim();
            return "";
        }
        #endregion

        #region Software
        public string GetMatroxLibVersion()
        {
            return Methods_Software.GetEXEVersion(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "mil.dll"));
        }

        /// <summary>
        /// Lets the user pick the TubeScan setup in the installs folder and runs it as administrator.
        /// </summary>
        public void InstallTubeScan()
        {
            using (var ofd = new OpenFileDialog())
            {
                ofd.InitialDirectory = @"C:\RENLATIXInstalls";
                ofd.Filter = "Setup (*.exe;*.msi)|*.exe;*.msi";
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    Methods_WinHandle.OpenFileInWindows(ofd.FileName, "", true);
                }
            }
        }

        /// <summary>
        /// Replaces the string lists of TS_Strings with the ones the file names: the root holds
        /// one element per list, named like the TS_Strings field, with one child per entry. A
        /// missing file keeps the built-in lists.
        /// </summary>
        public void LoadXML_TS_Strings(string file)
        {
            if (!File.Exists(file))
                return;
            foreach (XElement list in XDocument.Load(file).Root.Elements())
            {
                FieldInfo field = typeof(TS_Strings).GetField(list.Name.LocalName, BindingFlags.Public | BindingFlags.Static);
                if (field != null && field.FieldType == typeof(string[]))
                {
                    field.SetValue(null, list.Elements().Select(e => e.Value).ToArray());
                }
            }
        }
        #endregion

        #region Cameras
        /// <summary>
        /// The product name of the connected MATRIX VISION camera, or "".
        /// </summary>
        public string GetCameraModel(string serialNumber)
        {
            Device dev = DeviceManager.getDeviceBySerial(serialNumber);
            return dev == null ? "" : dev.product.readS();
        }

        /// <summary>
        /// The camera settings file of a camera in the configuration folder, "" when there is
        /// none: its name holds the serial number, and the ReflectiveBright file ends in
        /// "_ReflectiveBright" (the suffix TubeScan gives it).
        /// </summary>
        public string GetFFCLocation(string serialNumber, string mode)
        {
            if (!Directory.Exists(Base_Data.PathRENLATIXConfig))
                return "";
            foreach (string file in Directory.GetFiles(Base_Data.PathRENLATIXConfig, "*" + serialNumber + "*.xml"))
            {
                bool reflectiveBright = Path.GetFileNameWithoutExtension(file).EndsWith("_ReflectiveBright");
                if (reflectiveBright == (mode == "ReflectiveBright"))
                    return file;
            }
            return "";
        }

        /// <summary>
        /// The properties of a camera settings file by name, each with its first value (e.g.
        /// "AnalogGain", "DigitalGain", "TimerDelay").
        /// </summary>
        public Dictionary<string, string> FFC_Data(string file)
        {
            var result = new Dictionary<string, string>();
            foreach (XElement property in XDocument.Load(file).Descendants("Property"))
            {
                string name = (string)property.Attribute("name");
                XElement value = property.Element("Value");
                if (name != null && value != null && !result.ContainsKey(name))
                    result.Add(name, value.Value);
            }
            return result;
        }
        #endregion
    }
}
