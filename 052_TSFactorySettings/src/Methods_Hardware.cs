/*
 * Hardware queries over WMI (System.Management): fixed disks are returned as display strings, and
 * USB devices are checked by PID and VID. UPS_IsConnected builds a ConectedDevice for
 * UsedDevices.UPS and passes its PID and VID to IsUsbDeviceConnected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace TS_Factory_Settings
{
    public static partial class Methods_Hardware
    {
        public static List<string> GetInstalledHDD()
        {
            List<string> sList = new List<string>();
            ManagementObjectSearcher searcher =
                new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive");

            foreach (ManagementObject wmi_HD in searcher.Get())
            {
                string model = wmi_HD["Caption"].ToString();
                string mediaType = wmi_HD["MediaType"].ToString();
                string size = wmi_HD["Size"].ToString();
                // Size in bytes is divided by 1024³ and rounded: 500107862016 bytes gives 466,
                // listed as "Caption (466GB)", and only when MediaType contains "Fixed".
                size = Convert.ToDouble(Math.Round(Convert.ToDouble(size)/(1024 * 1024)/1024)).ToString();
                if (mediaType.Contains("Fixed")) 
                    sList.Add(model + " (" + size + "GB)");
            }

            return sList;
        }
        public static List<string> GetPCIeDevices()
        {
            List<string> sList = new List<string>();
            return sList;
        }
        public static List<string> ConnectedPCIeHardware()
        {
            List<string> sList = new List<string>();
            return sList;
        }

        /******* USB Hardware *******/
        public enum UsedDevices
        {
            UPS,
            EthernetCard_QLink,
            PCIe_i210,
            PCIE_i350,
            QLINK_NAS
        }
        public class ConectedDevice
        {
            public string Name;
            public string PID;
            public string VID;
            public ConectedDevice() { }
            public ConectedDevice(UsedDevices dev)
            {
            }
        }

        private static bool IsUsbDeviceConnected(string pid, string vid)
        {
            // The using blocks dispose both the searcher and the collection. A device matches when
            // the text of a Win32_USBControllerDevice object contains both the PID and the VID
            // string, and the first match returns true.
            using (ManagementObjectSearcher searcher =
                new ManagementObjectSearcher(@"Select * From Win32_USBControllerDevice"))
            using (ManagementObjectCollection collection = searcher.Get())
                foreach (ManagementObject CD in collection)
                {
                    string CD_str = Convert.ToString(CD);
                    if (CD_str.Contains(pid) && CD_str.Contains(vid))
                        return true;
                }
            return false;
        }
        public static bool UPS_IsConnected()
        {
            ConectedDevice C = new ConectedDevice(UsedDevices.UPS);
            if (Methods_Hardware.IsUsbDeviceConnected(C.PID, C.VID)) return true;
            return false;
        }
    }
}
