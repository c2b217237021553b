/*
 * Bounds passed as the limits for color saturation values before cameras receive them.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Native;
using AuxiliaryFunctions.Extensions;
using AuxiliaryFunctions;
using AuxiliaryFunctions.IO;
using JalbeNix.Controller.Timing;
using JalbeNix.Vision.Contracts;
using JalbeNix.Vision.Data;
using JalbeNix.Vision.Extensions;
using JalbeNix.Vision.Enums;
using JalbeNix.Vision.Settings;
using JalbeNix.ServiceRegistry;
using JalbeNix.CameraLogic.Illumination;
using Brilato.Core.ImageTransfer;
using TubeContracts.Infrastructure;
using TubeContracts.Configuration;
using TubeContracts.Hardware;

#nullable enable
namespace JalbeNix.CameraLogic.CameraControl
{
    public class StripeCameraControl
    {
        /// <summary>
        /// Resolved once when the instance is built, unlike the lookup properties below, which
        /// query the registry on every read.
        /// </summary>
        private readonly IIOControlService? m_IOControlService = ServiceExtensions.Services[ServiceType.IOControl] as IIOControlService;
        /// <summary>
        /// Camera index meaning every camera; SetParameterValue writes to all cameras when it sees
        /// this value.
        /// </summary>
        private const int SetterAllCameras = (-1);

        private static StripeCameraControl? instance;
        /// <summary>
        /// Created on first access and reused afterwards; the private constructor leaves this as
        /// the only way to get an instance.
        /// </summary>
        public static StripeCameraControl Instance => instance = (instance ?? new StripeCameraControl());

        /// <summary>
        /// Assigned only in the constructor, from the device loader's list. LoadCameras does not
        /// add to it directly, so each per-camera method works on whatever that list holds when it
        /// is called.
        /// </summary>
        private readonly List<IAcquisitionDevice> m_cameras;

        private StripeCameraControl()
        {
            m_cameras = CameraService.Devices;
        }

        /// <summary>
        /// Each of these properties looks up the registry on every read, so a replaced registration
        /// is seen on the next call.
        /// </summary>
        private static IDeviceLoader? CameraService => ServiceExtensions.Services[ServiceType.DeviceLoader] as IDeviceLoader;
        private static CameraDeviceSettings? DeviceSettings => ServiceExtensions.Settings[SettingsType.CameraDevice] as CameraDeviceSettings;
        private IScanModeInspectionSetting? ScanModeInspectionSettings => ServiceExtensions.Settings[SettingsType.ScanModeInspection] as IScanModeInspectionSetting;
        private static ICameraStatusService? CameraStatusService => ServiceExtensions.Services[ServiceType.CameraStatus] as ICameraStatusService;

       
        public IOverloadHandlerSettings? OverloadHandlerSettings { get; set; }

        /// <summary>
        /// Set by LoadCameras to the camera at masterIndex; members that use Master! need a load
        /// first.
        /// </summary>
        public IAcquisitionDevice? Master { get; private set; }
        public II2C? MasterComms { get; private set; }
        public II2C? SocketComms { get; private set;}

        public static IEnhancedZoneInspectionService? EnhancedZoneInspectionService => ServiceExtensions.Services[ServiceType.EnhancedZoneInspection] as IEnhancedZoneInspectionService;

        /// <summary>
        /// One calculator per camera, in the same order as the camera list.
        /// </summary>
        public List<AoiCalculator> AoiCalculators => m_cameras.Select(c => c.Settings.AoiCalculator).ToList();

        /// <summary>
        /// Can only be true when the master has a reflective bright configuration; then a reload is
        /// needed when the master's loaded suffix differs from the current one. Example: selected
        /// key REFLECTIVE_BRIGHTFIELD gives suffix _ReflectiveBright, so a master loaded with a
        /// null suffix yields true.
        /// </summary>
        public bool RequiresReload => MasterSpec.HasReflectiveBrightConfiguration ? Master?.Settings?.FileSuffix != SettingsFileSuffix : false;
        /// <summary>
        /// Set only at the end of a LoadCameras call with at least one camera; true only if every
        /// loaded camera had a white balance configuration.
        /// </summary>
        public bool WhiteBalanceFilesAvailable { get; private set; } = false;

        #region Configuration

        /// <summary>
        /// Any other selected key gives null, and LoadCamera passes this value to the loader.
        /// </summary>
        private string? SettingsFileSuffix => ScanModeInspectionSettings!.SelectedSettingsKey == "REFLECTIVE_BRIGHTFIELD" ? "_ReflectiveBright" : null;

        /// <summary>
        /// Built anew on each read, and requires Master to be set.
        /// </summary>
        private CameraSpec MasterSpec => new CameraSpec(Master!, ConfigPath);

        private string ConfigPath => Directories.PathConfig;

        /// <summary>
        /// serials and stripeOffsets need at least numberOfCameras entries. Each camera's offset is
        /// its own entry plus globalStripeOffset, so entry 12 with a global offset of 4 gives 16.
        /// </summary>
        public void LoadCameras(string[] serials, int masterIndex, int[] stripeOffsets, int globalStripeOffset, int numberOfCameras, int numberOfStripeBuffers, int maxStripeHeight, int stripeHeight, bool mirrorLeftRight, bool mirrorUpDown)
        {
            // Read once, before the loop, and applied to every camera in it.
            IlluminationTimings illuminationTimings = IlluminationSettings.GetIlluminationTimings(ServiceExtensions.Settings[SettingsType.StrobeIllumination] as IIlluminationSettings);
            // Earlier devices and the IO controller link are released before loading again.
            this.UnloadCameras();

            List<ICameraSettingsProxy> cameraSettings = new List<ICameraSettingsProxy>();

            bool applyMirrorOnCamera = (ServiceExtensions.Settings[SettingsType.Camera] as TubeContracts.Hardware.ICameraSettings)!.ApplyMirroringOnCamera;
            // Starts true and is ANDed per camera, so one camera without a white balance
            // configuration makes the result false.
            bool hasWhiteBalanceFiles = true;
            for (int i = 0; i < numberOfCameras; i++)
            {
                var camera = LoadCamera(serials[i], numberOfStripeBuffers, maxStripeHeight, out ICameraSettingsProxy settings);
                cameraSettings.Add(settings);

                if (i == masterIndex)
                {
                    Master = camera;
                    // Both the copy parameters and the zone inspection service take the grayscale
                    // flag from the master only.
                    CopyStripeParameters.IsGrayScaleCamera = EnhancedZoneInspectionService!.IsGrayScaleCamera = camera.IsGrayScale;

                    //IMPORTANT only the master is allowed to set the CXP_I2C_WRITE_REQ registers via PCIe
                    MasterComms = Master.CreateI2cObject(0x40);
                    MasterComms.ConfigureGPIOForI2C();

                    SocketComms = Master.CreateI2cObject(0x42);
                }

                // Mirroring and the external trigger are set on every camera, the master included.
                camera.Settings.ApplyMirroringOnCamera = applyMirrorOnCamera;
                camera.Settings.MirrorLeftRight = mirrorLeftRight;
                camera.Settings.MirrorUpDown = mirrorUpDown;

                ApplyAoi(camera, stripeHeight, stripeOffsets[i] + globalStripeOffset);
                ApplyIlluminationTimings(camera, illuminationTimings);
                camera.Settings.ExternalTriggerIsEnabled = true;
                var spec = new CameraSpec(camera, ConfigPath);
                hasWhiteBalanceFiles &= spec.HasWhiteBalanceConfiguration;
            }

            // With no cameras, the device settings, digital gains, status window and
            // WhiteBalanceFilesAvailable keep their earlier state.
            if (numberOfCameras == 0)
            {
                return;
            }

            // Clearing must come after the loop, because LoadCamera looks up existing proxies by
            // serial in this list; the new list then holds the proxies returned for this load.
            DeviceSettings!.CameraSettings.Clear();
            DeviceSettings.CameraSettings = cameraSettings;

            // Gains come from the scan mode settings by camera index, so this runs once all
            // cameras are loaded.
            ApplyDigitalGains();

            CameraStatusService!.InitializeWindow();

            WhiteBalanceFilesAvailable = hasWhiteBalanceFiles;
        }

        /// <summary>
        /// Called at the start of LoadCameras, so a reload releases earlier devices first.
        /// </summary>
        public void UnloadCameras()
        {
            CameraService!.UnloadAllDevices();
            m_IOControlService!.SetController(null);
        }

        public void Pause()
        {
            log.Info("Pausing cameras.");
            // Stops each camera and leaves the global trigger as it is.
            foreach (IAcquisitionDevice camera in m_cameras)
            {
                camera.StopDevice();
            }
        }

        public void Resume()
        {
            // The global trigger is switched on only after every camera has been started.
            log.Info("Resuming cameras.");
            foreach (IAcquisitionDevice camera in m_cameras)
            {
                camera.StartDevice();
            }
            //Enable FPGA Image Acquisition pulse
            m_IOControlService!.SetGlobalTrigger(true);
        }

        public string? GetMasterCameraSettingsExtension()
        {
            return Master!.Settings.SettingsFileExtension;
        }

        /// <summary>
        /// Rereads the strobe illumination settings and writes the derived exposure time to every
        /// loaded camera.
        /// </summary>
        public void ApplyIlluminationTimings()
        {
            var illuminationSettings = ServiceExtensions.Settings[SettingsType.StrobeIllumination] as IIlluminationSettings;
            var illuminationTimings = IlluminationSettings.GetIlluminationTimings(illuminationSettings);
            m_cameras.ForEach(cam => ApplyIlluminationTimings(cam, illuminationTimings));
        }

        public void ApplyDigitalGains()
        {
            var settings = ScanModeInspectionSettings!;
            // Index i is both the camera position and the gain slot, so camera 2 gets
            // GetDigitalGain(2).
            for (int i=0, count = m_cameras.Count; i<count; i++)
            {
                m_cameras[i].Settings.DigitalGain = settings.GetDigitalGain(i);
            }
        }

        /// <summary>
        /// stripeOffsetsInPixel needs one entry per camera. Each camera gets globalStripeOffset
        /// plus its own entry, and the hardware height returned for each camera is discarded.
        /// </summary>
        public void ApplyAoi(int stripeHeightInPixel, int globalStripeOffset, int[] stripeOffsetsInPixel)
        {
            for (int i = 0; i < m_cameras.Count(); ++i)
            {
                ApplyAoi(m_cameras[i], stripeHeightInPixel, globalStripeOffset + stripeOffsetsInPixel[i]);
            }
        }

        public void ApplyAoi(int camID, int stripeHeightInPixel, int stripeOffset)
        {
            ApplyAoi(m_cameras[camID], stripeHeightInPixel, stripeOffset);
        }

        public void ApplyMirrorLeftRight(bool isMirrored)
        {
            m_cameras.ForEach(cam => cam.Settings.MirrorLeftRight = isMirrored);
        }

        public void ApplyMirrorUpDown(bool isMirrored)
        {
            m_cameras.ForEach(cam => cam.Settings.MirrorUpDown = isMirrored);
        }

        public void SetExternalTriggerState(bool isEnabled)
        {
            m_cameras.ForEach(cam => cam.Settings.ExternalTriggerIsEnabled = isEnabled);
        }

        public void SetFrameRate(double fps)
        {
            m_cameras.ForEach(cam => cam.Settings.FrameRate = fps);
        }

        /// <summary>
        /// Among the black level accessors, only this one guards an empty list; the others index
        /// the list directly and throw when it is empty or when cameraID is out of range.
        /// </summary>
        public bool GetBlackLevelAutoModeIsAdjustable(int cameraID)
        {
            if (m_cameras.Count == 0)
            {
                return false;
            }
            return m_cameras[cameraID].Settings.BlackLevelSettings.PropertyIsSupported("AutoModeEnabled");
        }

        public bool GetBlackLevelAutoMode(int cameraID)
        {
            return m_cameras[cameraID].Settings.BlackLevelSettings.AutoModeEnabled;
        }

        public double GetBlackLevelOffset(int cameraID)
        {
            return m_cameras[cameraID].Settings.BlackLevelSettings.Offset;
        }

        public void SetBlackLevelAutoMode(int cameraID, bool enabled)
        {
            m_cameras[cameraID].Settings.BlackLevelSettings.AutoModeEnabled = enabled;
        }

        public void SetBlackLevelAutoMode(bool enabled)
        {
            m_cameras.ForEach(cam => cam.Settings.BlackLevelSettings.AutoModeEnabled = enabled);
        }

        public void SetBlackLevelOffset(int cameraID, double offset)
        {
            m_cameras[cameraID].Settings.BlackLevelSettings.Offset = offset;
        }

        /// <summary>
        /// Writes to every camera, then returns what the master's settings report afterwards rather
        /// than the requested offset.
        /// </summary>
        public double SetBlackLevelOffset(double offset)
        {
            m_cameras.ForEach(cam => cam.Settings.BlackLevelSettings.Offset = offset);
            return Master!.Settings.BlackLevelSettings.Offset;
        }

        /// <summary>
        /// Negative IDs fall back to camera 0 inside GetParameterValue.
        /// </summary>
        public double GetDigitalGain(int cameraID = 0)
        {
            return GetParameterValue(cam => cam.Settings.DigitalGain, cameraID);
        }

        /// <summary>
        /// Reads the status of the DigitalGain parameter from camera 0.
        /// </summary>
        public ParameterInfo<double>? DigitalGainInfo => GetParameterInfo(nameof(IWriteableCameraDeviceSettings.DigitalGain));

        /// <summary>
        /// By default writes to all cameras. The return value is then read back from camera 0,
        /// because GetParameterValue raises -1 to 0.
        /// </summary>
        public double SetDigitalGain(double gain, int cameraID = SetterAllCameras)
        {
            return SetParameterValue((cam, val) => cam.Settings.DigitalGain = val, GetDigitalGain, gain, cameraID);
        }

        private ParameterInfo<double> GetParameterInfo(string parameterName, int cameraID = 0)
        {
            return m_cameras[cameraID].Settings.GetParameterStatus(parameterName);
        }

        #region ComboBox Options for Main Window
        //ComboBox Selection of Bayer Filter Mode
        public string GetDisplayNameOfCurrentBayerDefinition()
        {
            // Returns an empty string when the master does not support the property or offers no
            // definitions; the color processing and shutter mode getters follow the same rule.
            HardwareDefinitions definitions = Master!.DeviceDefinitions.BayerDefinitions;
            return Master.Settings.PropertyIsSupported(nameof(IWriteableCameraDeviceSettings.BayerDefinition)) && definitions.Elements.Count > 0 ? Master.Settings.BayerDefinition!.DisplayName : string.Empty;
        }

        public string GetDisplayNameOfCurrentColorProcessingMode()
        {
            HardwareDefinitions definitions = Master!.DeviceDefinitions.ColorProcessingDefinitions;
            return Master.Settings.PropertyIsSupported(nameof(IWriteableCameraDeviceSettings.ColorProcessingMode)) && definitions.Elements.Count > 0 ? Master.Settings.ColorProcessingMode!.DisplayName : string.Empty;
        }

        public string GetDisplayNameOfCurrentShutterMode()
        {
            return GetDisplayNameOfCurrentShutterMode(Master!);
        }

        public string GetDisplayNameOfCurrentShutterMode(int cameraID)
        {
            return GetDisplayNameOfCurrentShutterMode(m_cameras[cameraID]);
        }
        
        /// <summary>
        /// Shared by both shutter mode getters: the parameterless one passes Master, the other
        /// passes the camera at cameraID.
        /// </summary>
        private string GetDisplayNameOfCurrentShutterMode(IAcquisitionDevice camera)
        {
            HardwareDefinitions definitions = camera.DeviceDefinitions.ShutterModeDefinitions;
            return camera.Settings.PropertyIsSupported(nameof(IWriteableCameraDeviceSettings.ShutterMode)) && definitions.Elements.Count > 0 ? camera.Settings.ShutterMode!.DisplayName : string.Empty;
        }

        /// <summary>
        /// These setters take the entry from the master's definitions, and
        /// SetDefinitionEntryFromSettings writes it to every camera.
        /// </summary>
        public void SetCurrentBayerDefinitionFromDisplayName(string displayName)
        {
            this.SetDefinitionEntryFromSettings(Master!.DeviceDefinitions.BayerDefinitions, nameof(IWriteableCameraDeviceSettings.BayerDefinition), displayName);
        }
        public void SetCurrentShutterModeFromDisplayName(string displayName)
        {
            this.SetDefinitionEntryFromSettings(Master!.DeviceDefinitions.ShutterModeDefinitions, nameof(IWriteableCameraDeviceSettings.ShutterMode), displayName);
        }
        public void SetCurrentColorProcessingModeFromDisplayName(string displayName)
        {
            this.SetDefinitionEntryFromSettings(Master!.DeviceDefinitions.ColorProcessingDefinitions, nameof(IWriteableCameraDeviceSettings.ColorProcessingMode), displayName);
        }
        #endregion

        #region Color Saturation
        /// <summary>
        /// Returns the limited value applied to the last camera, or NaN when no camera is loaded.
        /// </summary>
        public double SetColorSaturationByMatrixCalculation(double saturation)
        {
            double lastValueApplied = double.NaN;
            m_cameras.ForEach(cam => lastValueApplied = SetColorSaturationByMatrixCalculation(cam, saturation));
            return lastValueApplied;
        }
        #endregion

        #region HSV Buttons

        public IGainSettings GetGainSettings(int cameraID)
        {
            return m_cameras[cameraID].Settings.GainSettings;
        }
        #endregion
        #endregion

        public IEnumerable<IAcquisitionDevice> Cameras => m_cameras;

        public IAcquisitionDevice? GetCamera(int cameraID)
        {   
            // Null only for an empty list; a non-empty list still throws for an index outside it.
            return m_cameras.Count > 0 ? m_cameras[cameraID] : null;
        }

        public IAcquisitionDevice? GetCamera(string serialNumber)
        {
            // Returns null when no loaded camera has this serial.
            return m_cameras.FirstOrDefault(cam => cam.SerialNumber == serialNumber);
        }

        public string? GetWhitebalanceFileName(int cameraID, string configPath, bool backingBarIsAngled)
        {
            var cam = new CameraSpec(m_cameras[cameraID], configPath);
            return cam.GetWhiteBalanceFilename(backingBarIsAngled);
        }

        /// <summary>
        /// Checks only the first camera, while LoadCameras requires every camera to have the
        /// configuration.
        /// </summary>
        public bool HasWhiteBalanceConfiguration(string configPath)
        {
            if (m_cameras.Count == 0)
            {
                return false;
            }
            var cam = new CameraSpec(m_cameras[0], configPath);
            return cam.HasWhiteBalanceConfiguration;
        }

        public double GetFps(int cameraID)
        {
            return m_cameras[cameraID].Settings.FrameRate;
        }

        // Update the white balance buffers based on recent feedback.
        public void FillWhiteBalanceBuffers(WhiteBalanceSettings settings)
        {
            // The settings arrays need one entry per camera. Each camera alternates between two
            // buffers: when UseShadowBuffers[i] is true the main buffer is filled and the flag
            // becomes false, so the next call fills the shadow buffer.
            for (int index = 0; index < m_cameras.Count; ++index)
            {
                var buffer = settings.UseShadowBuffers[index] ? settings.Buffers[index] : settings.ShadowBuffers[index];
                settings.CalculateWhiteBalanceBuffer(m_cameras[index], buffer, settings.Multiplier);
                settings.UseShadowBuffers[index] = !settings.UseShadowBuffers[index]; // automatically toggles the used buffer
            }
        }

        public void SaveCameraConfig(int cameraID, string fileName)
        {
            m_cameras[cameraID].Settings.Save(fileName);
        }

        /// <summary>
        /// Reads camera 0, not Master; returns 1 when no camera is loaded or when camera 0 is
        /// grayscale.
        /// </summary>
        public double MasterSaturation => (m_cameras.Count != 0 && m_cameras[0].IsGrayScale == false) ? m_cameras[0].Settings.Proxy.ColorSaturationByMatrixCalculation : 1d;

        /// <summary>
        /// Reads camera 0, so it throws on an empty camera list; the same holds for
        /// MasterMirrorUpDown.
        /// </summary>
        public bool MasterMirrorLeftRight => m_cameras[0].Settings.Proxy.MirrorLeftRight;

        public bool MasterMirrorUpDown => m_cameras[0].Settings.Proxy.MirrorUpDown;

        #region Harness
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Reuses an existing proxy only when its serial matches and it is a ProxySettings;
        /// otherwise returns a new proxy that carries just the serial.
        /// </summary>
        private static ProxySettings GetProxySettingsBySerial(string serialNumber)
        {
            var foundSettings = DeviceSettings!.CameraSettings.FirstOrDefault(s => s.SerialNumber == serialNumber) as ProxySettings;
            return foundSettings ?? new ProxySettings() { SerialNumber = serialNumber };
        }

        /// <summary>
        /// -1 (all cameras) and every other negative ID read camera 0; IDs past the end throw.
        /// </summary>
        private double GetParameterValue(Func<IAcquisitionDevice, double> getValue, int cameraID)
        {
            cameraID = Math.Max(0, cameraID); //< Default to first camera
            return getValue(m_cameras[cameraID]);
        }

        /// <summary>
        /// Returns 0 without writing when no camera is loaded. Otherwise it writes to all cameras
        /// for SetterAllCameras or to the one at cameraID, then returns the getter's readback for
        /// that ID.
        /// </summary>
        private double SetParameterValue(Action<IAcquisitionDevice, double> setValue, Func<int, double> getter, double value, int cameraID)
        {
            if (m_cameras.Count == 0)
            {
                return 0;
            }
            // Update settings on all cameras if ID == -1
            if (cameraID == SetterAllCameras)
            {
                m_cameras.ForEach(cam => setValue(cam, value));
            }
            // Update settings on camera referenced by ID
            else if (m_cameras.Count > 0)
            {
                setValue(m_cameras[cameraID], value);
            }
            return getter(cameraID);
        }

        /// <summary>
        /// Returns silently when the master lacks the property or has no definitions, and throws
        /// when no entry has the display name.
        /// </summary>
        private void SetDefinitionEntryFromSettings(HardwareDefinitions definitions, string propertyName, string displayName)
        {
            if (Master!.Settings.PropertyIsSupported(propertyName) == false || definitions.Elements.Count == 0)
            {
                return;
            }

            // FirstOrDefault yields a pair with a null Value when nothing matches, and the check
            // below turns that into the exception.
            KeyValuePair<int, HardwareDefinitionEntry> kv = definitions.Elements.FirstOrDefault(bd => bd.Value.DisplayName == displayName);
            if (kv.Value == null)
            {
                throw new ArgumentException("No match found for display name '" + displayName + "'!");
            }
            // The setting to write is chosen by comparing references with the master's definition
            // collections; a collection that matches none of them writes nothing.
            for (int i = 0; i < m_cameras.Count(); i++)
            {
                if (definitions == Master.DeviceDefinitions.BayerDefinitions)
                {
                    m_cameras[i].Settings.BayerDefinition = kv.Value;
                }
                else if (definitions == Master.DeviceDefinitions.ShutterModeDefinitions)
                {
                    m_cameras[i].Settings.ShutterMode = kv.Value;
                }
                else if (definitions == Master.DeviceDefinitions.ColorProcessingDefinitions)
                {
                    m_cameras[i].Settings.ColorProcessingMode = kv.Value;
                }
            }
        }


        private double SetColorSaturationByMatrixCalculation(IAcquisitionDevice camera, double saturation)
        {
            var settings = camera.Settings;
            // LimitValue receives the bounds from Constants; the limited value is both stored and
            // returned.
            var value = saturation.LimitValue(Constants.MinimumColorSaturationByMatrixValue, Constants.MaximumColorSaturationByMatrixValue);
            settings.ColorSaturationByMatrixCalculation = value;
            return value;
        }

        #region Hardware

        

        private void ApplyIlluminationTimings(IAcquisitionDevice camera, IlluminationTimings timings)
        {
            // Only the exposure time is taken from the timings, converted from the microns field
            // with FromMicrons.
            camera.Settings.ExposureTime = ((double)timings.ExposureTimeInMicrons).FromMicrons();
        }

        /// <summary>
        /// Returns the height the device reports through the out parameter; the public overloads
        /// ignore it.
        /// </summary>
        private int ApplyAoi(IAcquisitionDevice camera, int stripeHeightInPixel, int stripeOffsetInPixel)
        {
            camera.Settings.ApplyAoi(stripeHeightInPixel, stripeOffsetInPixel, out int hardwareHeight);
            return hardwareHeight;
        }

        private IAcquisitionDevice LoadCamera(string serialNumber, int numberOfStripeBuffers, int maxStripeHeight, out ICameraSettingsProxy proxySettings)
        {
            // Only attached devices are searched; an unknown serial throws before any settings are
            // touched.
            var devInfo = CameraService!.GetAttachedDevices(false).FirstOrDefault(x => x.SerialNumber == serialNumber);
            if (devInfo == null)
            {
                throw new Exception("Could not find camera " + serialNumber + "!");
            }
            // The proxy goes to LoadDevice by ref, together with SettingsFileSuffix, so the caller
            // receives whatever proxy the loader leaves there.
            proxySettings = GetProxySettingsBySerial(serialNumber);
            //loads settings from active directory
            var camera = CameraService.LoadDevice(devInfo, DeviceUsage.Stripe, OverloadHandlerSettings, SettingsFileSuffix, ref proxySettings);
            // Image memory is sized from the stripe buffer count and the maximum stripe height
            // before the AOI settings are attached.
            camera.InitializeImageMemory(numberOfStripeBuffers, maxStripeHeight);
            camera.Settings.AoiSettings = ServiceExtensions.Settings[SettingsType.ImageAcquisition] as IAoiSettings;
            return camera;
        }
        #endregion

        #endregion
    }
}
