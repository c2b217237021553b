/*
 * Lists fixed disk drives from a WMI Win32_DiskDrive query as caption plus rounded gigabyte size,
 * while the PCIe lookup always returns an empty list.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Management;

#endregion

namespace TS_Factory_Settings
{
    public class TS_HardwareInformation
    {
        public List<string> GetHDDInfo()
        {
            List<string> hddInfo = new List<string>();
            ManagementObjectSearcher objSearcher = new ManagementObjectSearcher(new ObjectQuery("SELECT * FROM Win32_DiskDrive"));
            foreach (ManagementObject drive in objSearcher.Get())
            {
                // Both values are needed below, so drives lacking either are skipped.
                if (drive["MediaType"] == null || drive["Size"] == null)
                {
                    continue;
                }
                string caption = drive["Caption"].ToString();
                string mediaType = drive["MediaType"].ToString();
                string size = (drive["Size"]).ToString();
                // Dividing by 1048576 and then 1024 divides by 2^30, so 500107862016 bytes gives
                // 465.76, which rounds to 466.
                size = Convert.ToDouble(Math.Round(Convert.ToDouble(size) / 1048576 / 1024)).ToString(); // Convert from bytes to GB
                // Keeps only media types containing "Fixed", matched case-sensitively.
                if (mediaType.Contains("Fixed"))
                {
                    hddInfo.Add(caption + " (" + size + "GB)");
                }
            }

            return hddInfo;
        }
        
        public List<string> GetPCIeDevices()
        {
            return new List<string>();
        }
    }
}
