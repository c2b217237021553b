/*
 * Copies the properties of one WMI logical disk, as found by HDDModel's partition walk, into
 * read-only properties. Compressed keeps the value's text form rather than a boolean.
 */
using System;
using System.Management;

namespace HardwareInfo.Models
{
    public class VolumeModel
    {
        public VolumeModel(ManagementObject volume)
        {
            Name = volume["Name"].ToString();
            DeviceId = volume["DeviceId"].ToString();
            Compressed = volume["Compressed"].ToString();
            // Convert turns a missing free-space or size value into 0, whereas a null among the
            // string properties makes ToString throw.
            FreeSpace = Convert.ToUInt64(volume["FreeSpace"]);
            Size = Convert.ToUInt64(volume["Size"]);
            FileSystem = volume["FileSystem"].ToString();
            VolumeName = volume["VolumeName"].ToString();
            VolumeSerialNumber = volume["VolumeSerialNumber"].ToString();

        }
        public string Name { get; private set; }
        public string DeviceId { get; private set; }
        public string Compressed { get; private set; }
        public string FileSystem { get; private set; }
        public ulong FreeSpace { get; private set; }
        public ulong Size { get; private set; }
        public string VolumeName { get; private set; }
        public string VolumeSerialNumber { get; private set; }
    }
}
