/*
 * Builds a snapshot of one WMI disk drive. It copies the drive's own properties, then runs
 * associator queries from the drive to its partitions and from each partition to its logical
 * disks, collecting those as VolumeModel objects. Building one issues live WMI queries, and the
 * object is read-only afterwards.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace HardwareInfo.Models
{
    public class HDDModel
    {
        public HDDModel(ManagementObject disk)
        {
            // A null in any string property makes ToString throw out of the constructor; for the
            // numeric and boolean properties Convert yields 0 or false instead.
            DeviceID = disk["DeviceID"].ToString();
            Model = disk["Model"].ToString();
            SerialNumber = disk["SerialNumber"].ToString();
            Size = Convert.ToUInt64(disk["Size"]);
            MediaType = disk["MediaType"].ToString();
            InterfaceType = disk["InterfaceType"].ToString();
            PNPDeviceID = disk["PNPDeviceID"].ToString();
            Status = GetDiskStatus(disk["Status"].ToString());
            Name = disk["Name"].ToString();
            MediaLoaded = Convert.ToBoolean(disk["MediaLoaded"]);

            // The tripled braces produce literal braces around the relative path, the object
            // reference form an associators query expects.
            var diskPartitionQuery = string.Format(
                    "associators of {{{0}}} where AssocClass = Win32_DiskDriveToDiskPartition",
                    disk.Path.RelativePath);

            var diskPartitionSearcher = new ManagementObjectSearcher(diskPartitionQuery);

            var volumes = new List<VolumeModel>();

            // A partition with no associated logical disk adds nothing, and volumes from all
            // partitions end up in one flat list in enumeration order.
            foreach (ManagementObject diskPartition in diskPartitionSearcher.Get())
            {
                var logicalDiskQuery = string.Format(
                        "associators of {{{0}}} where AssocClass = Win32_LogicalDiskToPartition",
                        diskPartition.Path.RelativePath);

                var logicalDiskSearcher = new ManagementObjectSearcher(logicalDiskQuery);

                foreach (ManagementObject logicalDisk in logicalDiskSearcher.Get())
                {
                    volumes.Add(new VolumeModel(logicalDisk));
                }
            }

            Volumes = volumes;
        }

        public string DeviceID { get; private set; }
        public string Model { get; private set; }
        public string SerialNumber { get; private set; }
        public ulong Size { get; private set; }
        public string MediaType { get; private set; }
        public string InterfaceType { get; private set; }
        public string PNPDeviceID { get; private set; }
        public DiskDriveStatus Status { get; private set; }
        public string Name { get; private set; }
        public bool MediaLoaded { get; private set; }
        public List<VolumeModel> Volumes { get; private set; }

        private static DiskDriveStatus GetDiskStatus(string statusString)
        {
            // Spaces are removed and case is ignored, so "Pred Fail" matches a member named PredFail;
            // WMI's short "NonRecover" is the member NonRecoverable.
            if (statusString == "NonRecover") return DiskDriveStatus.NonRecoverable;
            // Enum.TryParse also accepts numeric text, so "3" yields PredFail, the fourth member;
            // text such as "Starting" matches no member and falls through to Other.
            if (Enum.TryParse(statusString.Replace(" ", ""), true, out DiskDriveStatus status))
            {
                return status;
            }

            return DiskDriveStatus.Other;
        }
    }
}
