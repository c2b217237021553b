/*
 * Finds attached cameras through the mvIMPACT Acquire DeviceManager, creates a BlueFox or
 * BlueCougar camera object from the serial number prefix, and loads that camera's settings from an
 * XML file in SettingsDirectory. Settings are looked up first per serial number and then per model
 * and usage; when only the default exists, it is loaded and saved under the per-serial name.
 * SettingsDirectory must be set before LoadDevice, because Path.Combine throws
 * ArgumentNullException on null. Driver presence and version come from mvDeviceManager.dll in the
 * system directory, and sensor size is read from GenICam image format control, opening the device
 * briefly when needed.
 */
using mv.impact.acquire;
using JalbeNix.MV.BlueCougar;
using JalbeNix.Vision;
using JalbeNix.Vision.Contracts;
using JalbeNix.Vision.Data;
using JalbeNix.Vision.DriverContracts;
using JalbeNix.Vision.Enums;
using JalbeNix.Vision.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using GenICam = mv.impact.acquire.GenICam;

namespace JalbeNix.MV
{
    public class DeviceLoader : IDriverDeviceLoader
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Created on the first read of Instance and returned on every later read.
        /// </summary>
        private static DeviceLoader instance = null;
        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static DeviceLoader Instance { get { if (instance == null) { instance = new DeviceLoader(); } return instance; } }

        public string SettingsDirectory { get; set; }

        /// <summary>
        /// GetVersionInfo throws FileNotFoundException when the DLL is absent, so callers should
        /// check IsInstalled first.
        /// </summary>
        public FileVersionInfo InstalledDriverVersion { get { return FileVersionInfo.GetVersionInfo(DriverPath); } }


        public bool IsInstalled { get { return File.Exists(DriverPath); } }

        private string DriverPath { get { return Path.Combine(System.Environment.SystemDirectory, "mvDeviceManager.dll"); } }

        public string Name { get { return Assembly.GetExecutingAssembly().GetName().Name; } }


        public IEnumerable<AttachedDeviceInfo> GetAttachedDevices(bool showAllDevices = false)
        {
            if (!showAllDevices)
            {
                // By default only serials that start with the bluefox or cougar prefix are kept.
                return GetAttachedDeviceList().Where(x => x.SerialNumber.StartsWith(CameraSpecific.SerialNumberPrefixes["bluefox"])
                || x.SerialNumber.StartsWith(CameraSpecific.SerialNumberPrefixes["cougar"]));
            }
            return GetAttachedDeviceList();
        }

        /// <summary>
        /// As an iterator, it refreshes the device list each time enumeration starts, not when it
        /// is called, and yields only devices whose state reads dsPresent.
        /// </summary>
        private IEnumerable<AttachedDeviceInfo> GetAttachedDeviceList()
        {
            DeviceManager.updateDeviceList();
            foreach (Device device in DeviceManager.deviceList)
            {

                string serialNumber = device.serial.readS();
                Device _pDev = DeviceManager.getDeviceBySerial(serialNumber);
                if (_pDev.state.read() == TDeviceState.dsPresent)
                {
                    yield return new AttachedDeviceInfo(serialNumber, device.product.readS());
                }
            }
        }

        /// <summary>
        /// Loads the device.
        /// </summary>
        /// <param name="deviceInfo">The device information.</param>
        /// <param name="deviceUsage">The device usage.</param>
        /// <param name="overloadHandlerSettings">The overload handler settings.</param>
        /// <returns></returns>
        public IAcquisitionDevice LoadDevice(AttachedDeviceInfo deviceInfo, DeviceUsage deviceUsage,
            IOverloadHandlerSettings overloadHandlerSettings,
            string settingsFileSuffix,
            ref ICameraSettingsProxy proxySettings)
        {
            IAcquisitionDevice result;
            string cameraName;

            // The serial prefix alone chooses the camera class, and an unknown prefix throws
            // before any settings file is touched.
            if (deviceInfo.SerialNumber.StartsWith(CameraSpecific.SerialNumberPrefixes["bluefox"]))
            {
                result = new BlueFox.Camera(deviceInfo.SerialNumber,
                    InstalledDriverVersion.ToVersion(), proxySettings);
                cameraName = "bluefox";
            }
            else if (deviceInfo.SerialNumber.StartsWith(CameraSpecific.SerialNumberPrefixes["cougar"]))
            {
                result = new BlueCougar.Camera(deviceInfo.SerialNumber,
                    InstalledDriverVersion.ToVersion(), proxySettings);
                cameraName = "cougar";
            }
            else
            {
                throw new MVCameraException($"Invalid prefix detected in serial number '{deviceInfo.SerialNumber}' for device '{deviceInfo.Model}'");
            }

            // For model M, usage U and serial S on a bluefox camera, this is "bluefox_M_U_S.xml";
            // the default name below leaves out the serial.
            string filename = Path.Combine(SettingsDirectory,
                $"{cameraName}_{deviceInfo.Model}_{deviceUsage}_{deviceInfo.SerialNumber}.xml");
            if (!File.Exists(filename))
            {
                string defaultFilename = Path.Combine(SettingsDirectory,
                        $"{cameraName}_{deviceInfo.Model}_{deviceUsage}.xml");
                string message = "No camera settings file found " + filename + ". Trying with default file " + defaultFilename + "!";
                log.Warn(message);
                if (!File.Exists(defaultFilename))
                {
                    string message2 = "No default camera settings file found " + defaultFilename + ". Returning unconfigured camera!";
                    log.Warn(message2);
                    // Without either file, the user is shown an error box and the camera is
                    // returned with no settings loaded.
                    MessageBox.Show(message2, "Camera Settings Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return result;
                }

                MessageBox.Show(message, "Camera Settings Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                result.Settings.Load(defaultFilename);
                // Saving the default under the per-serial name means later loads of this camera
                // take the else branch.
                result.Settings.Save(filename);
            }
            else
            {
                // FileSuffix is assigned before Load is called.
                result.Settings.FileSuffix = settingsFileSuffix;
                result.Settings.Load(filename);
            }
            return result;
        }

        public System.Drawing.Size GetSensorSize(string serial)
        {
            Device device = DeviceManager.getDeviceBySerial(serial);

            bool alreadyOpen = device.isOpen;
            if (alreadyOpen == false)
            {
                // A device that is not yet open is switched from the DeviceSpecific layout to
                // GenICam before open(), so the GenICam image format control below can be built
                // for it.
                if (device.interfaceLayout.readS() == "DeviceSpecific")
                {
                    device.interfaceLayout.writeS("GenICam");
                }
                device.open();
            }
            GenICam.ImageFormatControl ifc = new GenICam.ImageFormatControl(device);
            System.Drawing.Size sensorSize = new System.Drawing.Size((int)ifc.sensorWidth.read(), (int)ifc.sensorHeight.read());
            if (alreadyOpen == false)
            {
                // Only a device opened here is closed; one that was already open stays open, and
                // the layout change is not undone.
                device.close();
            }
            return sensorSize;
        }
    }
}
