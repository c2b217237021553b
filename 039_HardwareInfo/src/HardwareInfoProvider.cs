/*
 * Lists the machine's fixed hard disks through WMI and turns each into an HDDModel, which also
 * gathers that disk's volumes. Any failure while enumerating or building a model is logged and
 * reported as null.
 */
using HardwareInfo.Models;
using NLog;
using System;
using System.Collections.Generic;
using System.Management;


namespace HardwareInfo
{
    public class HardwareInfoProvider : IHardwareInfoProvider
    {
        private readonly ManagementObjectSearcher m_Searcher = new ManagementObjectSearcher(c_QueryDiskDrive);

        private readonly Logger m_log = LogManager.GetCurrentClassLogger();

        private const string c_QueryDiskDrive = "SELECT * FROM Win32_DiskDrive WHERE MediaType = 'Fixed hard disk media'";
        public List<HDDModel> GetHDDInfo()
        {
            var hddModels = new List<HDDModel>();
            try
            {
                foreach (ManagementObject disk in m_Searcher.Get())
                {
                    if (disk != null)
                    {
                        hddModels.Add(new HDDModel(disk));
                    }

                }
            }
            catch (Exception ex)
            {
                m_log.Error(ex, "An attempt occurred while receiving HDD data");
                // Null, rather than the disks read so far, lets callers tell a failure from an
                // empty list, which means no fixed disk matched.
                return null;
            }
            return hddModels;
        }
    }
}
