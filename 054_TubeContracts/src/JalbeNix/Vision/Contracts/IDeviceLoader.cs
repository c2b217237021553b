using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using JalbeNix.Vision.Data;
using JalbeNix.Vision.Enums;

namespace JalbeNix.Vision.Contracts
{
    /// <summary>
    /// Discovers cameras, loads and unloads them, and gathers their errors.
    /// </summary>
    public interface IDeviceLoader
    {
        #region Properties

        event CameraErrorEventHandler CameraError;

        /// <summary>
        /// Errors grouped by a string key.
        /// </summary>
        Dictionary<string, List<ICameraError>> AllCameraErrors { get; }
        /// <summary>
        /// Key of the camera with the most severe state.
        /// </summary>
        string WorstCamera { get; }

        CameraStatusErrorLevel ErrorLevel { get; set; }

        /// <summary>
        /// Gets or sets the settings directory.
        /// </summary>
        /// <value>The settings directory.</value>
        string SettingsDirectory { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the attached devices.
        /// </summary>
        /// <param name="showAllDevices">if set to <c>true</c> [show all devices].</param>
        /// <param name="suppressedDeviceFamilies">Device families which shall not be shown.</param>
        IEnumerable<AttachedDeviceInfo> GetAttachedDevices(bool showAllDevices = false, List<string> suppressedDeviceFamilies = null);

        /// <summary>
        /// Loads the device.
        /// </summary>
        /// <param name="deviceInfo">Identifier for the system.</param>
        IAcquisitionDevice LoadDevice(
            AttachedDeviceInfo deviceInfo,
            DeviceUsage deviceUsage,
            IOverloadHandlerSettings overloadHandlerSettings,
            string settingsFileSuffix, ref ICameraSettingsProxy proxySettings);

        /// <summary>
        /// Gets the installed ueye drivers.
        /// </summary>
        IEnumerable<FileVersionInfo> AvailableDrivers { get; }

        /// <summary>
        /// Gets the devices.
        /// </summary>
        List<IAcquisitionDevice> Devices { get; }

        /// <summary>
        /// Stops the devices.
        /// </summary>
        void UnloadAllDevices();

        #endregion

        /// <summary>
        /// Gets the size of camera sensor.
        /// </summary>
        Size GetSensorSize(string serial);

        /// <summary>
        /// Summary text of the collected camera errors.
        /// </summary>
        string GetCameraErrorText();

    }
}
