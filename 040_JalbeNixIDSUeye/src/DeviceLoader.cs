/*
 * Finds and opens IDS uEye cameras through the driver's camera list. GetAttachedDevices reports
 * the serial and model of each listed camera. LoadDevice opens the camera whose serial matches and
 * loads its settings from an ini file in SettingsDirectory. GetSensorSize maps known model names
 * to fixed resolutions. The driver DLL in the system directory decides IsInstalled and the version
 * handed to each camera.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using NLog;
using JalbeNix.Vision;
using JalbeNix.Vision.Contracts;
using JalbeNix.Vision.Data;
using JalbeNix.Vision.DriverContracts;
using JalbeNix.Vision.Enums;
using JalbeNix.Vision.Extensions;
using JalbeNix.Vision.Services;
using uEye.Defines;
using uEye.Info;
using uEye.Types;

namespace JalbeNix.IDS.Ueye
{
	/// <summary>
	/// Loads an IDS camera driver.
	/// </summary>
	public class DeviceLoader : IDriverDeviceLoader
	{
	    private static DeviceLoader instance;

	    /// <summary>
	    /// Created on first access; later calls return the same loader.
	    /// </summary>
	    public static DeviceLoader Instance
	    {
	        get
	        {
	            if (instance == null)
	            {
	                instance = new DeviceLoader();
	            }
	            return instance;
	        }
	    }

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public string SettingsDirectory
        {
            get; set;
        }
      

        public FileVersionInfo InstalledDriverVersion
        {
            // FileVersionInfo.GetVersionInfo throws FileNotFoundException for a missing file, so
            // check IsInstalled first.
            get { return FileVersionInfo.GetVersionInfo(DriverPath); }
        }

        public bool IsInstalled
        {
            get { return File.Exists(DriverPath); }
        }

        private string DriverPath
        {
            get { return Path.Combine(Environment.SystemDirectory, "uEye_api_64.dll"); }
        }

        public string Name
        {
            get { return Assembly.GetExecutingAssembly().GetName().Name; }
        }

      

		/// <summary>
		/// An iterator: the camera list is fetched only when enumeration starts, and a null list
		/// yields nothing.
		/// </summary>
		public IEnumerable<AttachedDeviceInfo> GetAttachedDevices(bool showAllDevices = false)
		{
            CameraInformation[] cameras = GetCameras();
			if(cameras != null)
			{
				foreach (CameraInformation ci in cameras)
				{
						yield return new AttachedDeviceInfo(ci.SerialNumber, ci.Model);
				}
			}
		}

      

        /// <summary>
        /// The settings file is chosen in three cases. If ueye_{model}_{usage}_{serial}.ini exists
        /// it is loaded. Otherwise the model default ueye_{model}_{usage}.ini is loaded and saved
        /// under the serial-specific name, so the next load finds that file. With neither file the
        /// camera is returned unconfigured. For model UI124xLE-C and serial 123, the first file
        /// tried is ueye_UI124xLE-C_{usage}_123.ini, with the usage written as its enum name.
        /// </summary>
        public IAcquisitionDevice LoadDevice(AttachedDeviceInfo deviceInfo, DeviceUsage deviceUsage, IOverloadHandlerSettings overloadHandlerSettings,
            string settingsFileSuffix, ref ICameraSettingsProxy proxySettings)
        {
            CameraInformation[] cameras = GetCameras();
            foreach (CameraInformation info in cameras)
            {
                if (deviceInfo.SerialNumber == info.SerialNumber)
                {
                    // The camera is opened before any settings file is checked, so a missing file
                    // still returns an open camera.
                    Camera camera = new Camera((int)info.CameraID, info.SerialNumber, InstalledDriverVersion.ToVersion(), ref proxySettings);
                    string settingsFilePath = Path.Combine(SettingsDirectory, $"ueye_{deviceInfo.Model}_{deviceUsage}_{deviceInfo.SerialNumber}.ini");
                    if (!File.Exists(settingsFilePath))
                    {
                        string fallback = Path.Combine(SettingsDirectory, $"ueye_{deviceInfo.Model}_{deviceUsage}.ini");
                        log.Warn("No camera settings file found {0}. Trying with default file {1}!", settingsFilePath, fallback);
                        if (!File.Exists(fallback))
                        {
                            log.Warn("No default camera settings file found {0}. Returning unconfigured camera!", fallback);
                            return camera;
                        }
                        camera.Settings.Load(fallback);
                        camera.Settings.Save(settingsFilePath);
                    }
                    else
                    {
                        camera.Settings.Load(settingsFilePath);
                    }
                    
                    return camera;
                }
            }
            // Reached when no listed camera has the requested serial.
            throw new UeyeCameraException("Failed to open " + deviceInfo.Model + " camera with serial number " + deviceInfo.SerialNumber, null);
        }
     

        private CameraInformation[] GetCameras()
        {
            CameraInformation[] cameraList;
            // Fetches a fresh list from the driver on every call.
            uEye.Info.Camera.GetCameraList(out cameraList);
            return cameraList;
        }

        /// <summary>
        /// The resolution comes from a fixed table of model names, not from the device; for
        /// example, a camera listed as UI325xCP-C gives 1600 × 1200. An unlisted model throws
        /// InvalidOperationException and an unknown serial throws ArgumentException.
        /// </summary>
        public Size GetSensorSize(string serial)
        {
            foreach (CameraInformation info in GetCameras())
            {
                if (info.SerialNumber == serial)
                {
                    switch (info.Model)
                    {
                        case "UI124xLE-C":
                            return new Size(1280, 1024);
                        case "UI125xLE-C":
                            return new Size(1600, 1200);
                        case "UI318xCP-C":
                            return new Size(2592, 2048);
                        case "UI325xLE-C":
                            return new Size(1600, 1200);
                        case "UI325xCP-C":
                            return new Size(1600, 1200);
                        case "UI358xLE-C":
                            return new Size(2560, 1920);
                        default:
                            throw new InvalidOperationException($"Camera '{serial}' has unknown model '{info.Model}', can't lookup resolution");
                    }
                }
            }

            throw new ArgumentException("Unknown camera serial number '" + serial + "'");
        }
    }
}
