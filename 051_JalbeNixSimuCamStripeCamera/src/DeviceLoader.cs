/*
 * Discovers and creates simulated stripe cameras backed by image files. GetAttachedDevices lists
 * one device in the legacy command-line simulation mode, or else one per distinct serial-named
 * file in the SimuCam directory. LoadDevice then builds a Camera, whose constructor loads its
 * image through LoadSimulationImage, and whose settings ask GetSensorSize for dimensions. The
 * directory and enabled flag are read once into static fields when the type initialises.
 */
using System.Collections.Generic;
using JalbeNix.Vision;
using JalbeNix.Vision.Contracts;
using JalbeNix.Vision.Data;
using JalbeNix.Vision.DriverContracts;
using AuxiliaryFunctions.CommandLineParser;
using JalbeNix.Vision.Enums;
using System.Diagnostics;
using System.IO;
using System.Drawing;
using System;
using Brilato.Core.ImageProcessing;
using System.Linq;
using JalbeNix.Vision.Settings;
using System.Reflection;
using Image = Brilato.Core.ImageProcessing.Image;

namespace JalbeNix.SimuCam.StripeCamera
{
    public class DeviceLoader : IDriverDeviceLoader
    {
        public const string StripeCameraSerialPrefix = "SC0000000";
        /// <summary>
        /// Caps the reported sensor height. Taller images are clipped to this many lines, and the
        /// legacy mode always reports exactly this height.
        /// </summary>
        const int MaxSensorHeight = 2048;

        public static string SimuCamDir = SimuCamSettings.Directory;
        /// <summary>
        /// Evaluated once, so a directory created later is not seen by this process.
        /// </summary>
        public static bool UseSimuCam = SimuCamSettings.IsEnabled && Directory.Exists(SimuCamDir);

        internal static readonly List<string> SupportedExtensions = new List<string>() { ".bmp", ".png", ".jpeg", ".jpg", ".tif", ".tiff" };

        #region Properties
        public static DeviceLoader Instance
        {
            get { return instance ?? (instance = new DeviceLoader()); }
        }


        public string SettingsDirectory { get; set; }

        public FileVersionInfo InstalledDriverVersion
        {
            get { return Camera.FakeDriverVersion; }
        }

        public bool IsInstalled
        {
            get { return true; }
        }

        public bool IsOldSimulationMode
        {
            // True when the command-line arguments match the legacy usesim pattern. This mode
            // takes precedence over SimuCam files in both device listing and sensor sizing.
            get { return Arguments.Instance["usesim *(\\S+) *(\\d*) *(\\d*)"].IsSet; }
        }

        public string Name
        {
            get { return Assembly.GetExecutingAssembly().GetName().Name; }
        }
        #endregion

        #region Methods
        public IEnumerable<AttachedDeviceInfo> GetAttachedDevices(bool showAllDevices = false)
        {

            var devices = new List<AttachedDeviceInfo>();

            if (IsOldSimulationMode)
            {
                devices.Add(new AttachedDeviceInfo("SC00000001", Camera.ModelName));
            }
            else if (UseSimuCam)
            {
                // Serials are taken from the file names, one per distinct name without extension.
                var simuDevices = Directory.GetFiles(SimuCamDir)
                                            .Where(f => Path.GetFileName(f).StartsWith(StripeCameraSerialPrefix))
                                            .Select(f => Path.GetFileNameWithoutExtension(f))
                                            .Distinct()
                                            .ToList();
                simuDevices.ForEach(si => devices.Add(new AttachedDeviceInfo(si, Camera.ModelName)));
            }

            return devices;
        }

        public Size GetSensorSize(string serial)
        {
            var s = new Size();
            if (IsOldSimulationMode)
            {
                s.Width = UseSimArg.WidthInPixel;
                s.Height = MaxSensorHeight;
            }
            else
            {
                // The image is opened only to read its size and is disposed on leaving the block.
                using (var img = LoadSimulationImage(serial))
                {
                    if (img == null)
                        throw new ArgumentException($"Failed to load simulation image for serial nummber '{serial}'");

                    s.Width = img.Width;
                    s.Height = Math.Min(MaxSensorHeight, img.Height);
                }
            }
            // ensure width is multiple of 128
            if ((s.Width & 127) != 0)
            {
                // Rounds up to the next multiple of 128: width 1000 has remainder 104, so 24 is
                // added to give 1024. Widths that are already aligned are unchanged.
                s.Width += 128 - (s.Width & 127);
            }
            return s;
        }

        public IAcquisitionDevice LoadDevice(AttachedDeviceInfo deviceInfo, DeviceUsage deviceUsage, IOverloadHandlerSettings overloadHandlerSettings, string settingsFileSuffix, ref ICameraSettingsProxy proxySettings)
        {
            // All arguments are ignored. The new Camera takes its serial from a static counter, so
            // the first camera created reads image SC00000001 whichever device was chosen.
            return new Camera();
        }

        internal static Image LoadSimulationImage(string serial)
        {
            var files = new List<string>();
            // Extensions are checked in list order and the first existing file wins, so a .bmp
            // shadows a .png with the same serial. Null is returned when no file exists.
            SupportedExtensions.ForEach(ext =>
            {
                var fileName = Path.Combine(SimuCamDir, serial + ext);
                if (File.Exists(fileName))
                    files.Add(fileName);
            });

            return (files.Count > 0) ?
                    new Image(files[0], 0, 0) :
                    null;
        }
        #endregion

        #region Fields
        private static DeviceLoader instance;
        #endregion
    }
}
