/*
 * Declares what a driver loader offers: listing attached devices and loading one as an acquisition
 * device from its usage, overload settings, file suffix and a proxy passed by reference. It also
 * reports the driver's name, install state and installed version, and a sensor size by serial.
 */
using System.Collections.Generic;
using System.Diagnostics;

using JalbeNix.Vision.Data;
using JalbeNix.Vision.Enums;
using System.Drawing;

namespace JalbeNix.Vision.DriverContracts
{
    public interface IDriverDeviceLoader
    {
        string SettingsDirectory { get; set; }

        IEnumerable<AttachedDeviceInfo> GetAttachedDevices(bool showAllDevices = false);

        Contracts.IAcquisitionDevice LoadDevice(
            AttachedDeviceInfo deviceInfo,
            DeviceUsage deviceUsage,
            Contracts.IOverloadHandlerSettings overloadHandlerSettings,
            string settingsFileSuffix,
            ref Contracts.ICameraSettingsProxy proxySettings);

        FileVersionInfo InstalledDriverVersion { get; }
        
        string Name { get; }

        bool IsInstalled { get; }

        Size GetSensorSize(string serial);
    }
}
