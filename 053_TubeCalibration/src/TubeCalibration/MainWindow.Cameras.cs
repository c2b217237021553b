/*
 * Sets up the stripe cameras for the calibration window. It derives the stripe geometry from the
 * initialization parameters and sizes the shared main memory from it. It then starts the camera
 * thread and reads each camera back through one of two paths: the vision interface, or the nqEye
 * objects of the camera thread. Each camera's AOI, gains and serial number then feed the image
 * layout, the device combo box and the stored settings files. The layout must be initialized
 * before the per-camera infos are added, and the combo box is filled only after every serial
 * number has been collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AuxiliaryFunctions.CommandLineParser;
using JalbeNix.CameraLogic.CameraControl;
using JalbeNix.ServiceRegistry;
using JalbeNix.Vision.Contracts;
using TubeContracts.Configuration;
using TubeContracts.Configuration.EagleView;
using TubeContracts.Hardware;
using TubeHardware;

namespace TubeCalibration
{
    public partial class MainWindow
    {
        /// <summary>
        /// Opens the stripe cameras with the geometry of initParams (the whole sensor, or in stripe
        /// mode one stripe at the global and per-camera offsets), allocates the main memory for
        /// them, and fills the layout, the camera choice and the gains. The cameras are shown
        /// without mirroring; the production mirroring goes into saved camera settings. Returns the
        /// number of stripe cameras opened.
        /// </summary>
        private int InitializeCameras(CameraInitializationParams initParams)
        {
            int numberOfCameras = m_HardwareSettings.ExpectedCameraCount;
            int sensorWidth = m_StripeCameraSettings.StripeCameraSensorWidthPX;
            int sensorHeight = m_StripeCameraSettings.StripeCameraSensorHeightPX;
            // Outside stripe mode the whole sensor is one stripe with no global offset. For
            // example, a 1200 line sensor gives stripeHeight 1200 and globalStripeOffset 0.
            int stripeHeight = initParams.StripeModeEnabled ? initParams.StripeHeight : sensorHeight;
            int globalStripeOffset = initParams.StripeModeEnabled ? initParams.GlobalStripeOffset : 0;
            int[] stripeOffsets = initParams.GetStripeOffsets();
            GD_Settings_StripeWidthPerCamera = sensorWidth;

            m_imageLayout.Initialize(initParams);

            var motorOptions = (IStepperMotorConfiguration)(ServiceExtensions.Settings[SettingsType.EagleViewStepperMotor] as IStepperMotor);
            cameraThreadClass = new uEyeCalibrationThreadClass(numberOfCameras, m_HardwareSettings.TraversingCameraExpected, nqEyeSimulation.UseSimulation,
                false, motorOptions, ThreadPriority.Normal);

            // The main memory holds all cameras side by side. For example, 3 cameras with 1280 px
            // sensors give a buffer 3840 px wide and stripeHeight lines tall.
            uEyeThread_ReinitMainMemory(sensorWidth * numberOfCameras, stripeHeight, numberOfCameras, sensorWidth, sensorHeight, 0,
                GD_Settings_NumberOfTubeScanImageBuffersForTraversingCamera);

            var webViewing = ServiceExtensions.Settings[SettingsType.WebViewing] as IWebViewingSettings;
            // The mirror flags are copied from the web viewing settings into fields rather than
            // passed to InitCameras, which receives no mirror values.
            mirrorLeftRightStartOfVisionCam = webViewing.MirrorLeftRight;
            mirrorUpDownStartOfVisionCam = webViewing.MirrorUpDown;

            // An empty or whitespace strobe mode setting falls back to the default mode; any other
            // text is converted by the explicit cast.
            var strobeMode = string.IsNullOrWhiteSpace(StrobeIlluminationSettings.StrobeMode) ? nqStrobeMode.Default : (nqStrobeMode)StrobeIlluminationSettings.StrobeMode;
            // The stripe height and offsets computed above go to the camera thread, and the uint
            // out value is discarded.
            cameraThreadClass.InitCameras(new Dictionary<byte, SerialPortType>(),
                m_StripeCameraSettings.ReconnectTimeout_ms,
                m_CameraSettings,
                (IHardwareSettings)ServiceExtensions.Settings[SettingsType.Hardware],
                0,
                EncoderStripeHeight_EncoderPulses,
                strobeMode.ShutterMode,
                nqEyeColorConverter.IS_CONV_MODE_SOFTWARE_3X3,
                nqEyeColorConverter.IS_CONV_MODE_SOFTWARE_3X3,
                uint.MaxValue,
                AppSettings.NumberOfImageBuffers,
                false,
                false,
                stripeHeight,
                globalStripeOffset,
                stripeOffsets,
                m_StripeCameraSettings.HiddenCameraAoiExtensionBottom,
                stripeHeight,
                out uint _,
                Arguments.Instance["ForceUseRealTraversingCameraDuringSimulation"].IsSet,
                false,
                new int[numberOfCameras],
                new bool[numberOfCameras],
                GD_Settings_NumberOfCameraDriverImageBuffersForTraversingCamera,
                m_StripeCameraSettings.ColorSaturationU,
                m_StripeCameraSettings.ColorSaturationV,
                false,
                false,
                false,
                0,
                m_StripeCameraSettings.CameraHShift,
                m_StripeCameraSettings.CameraVShift,
                m_StripeCameraSettings.AoiStartOffset,
                m_StripeCameraSettings.AoiExpansionSize);

            var serialNumbers = new List<string>();
            gainSettings = new IGainSettings[numberOfCameras];
            // The settings files map is cleared so that entries from earlier cameras do not
            // remain. It is keyed by serial number, so a repeated serial overwrites the earlier
            // entry.
            ExistingVisionCameraSettingsFiles.Clear();
            for (int i = 0; i < numberOfCameras; i++)
            {
                System.Drawing.Rectangle aoi;
                if (VisionInterfaceEnabled)
                {
                    IAcquisitionDevice camera = StripeCameraControl.Instance.GetCamera(i);
                    serialNumbers.Add(camera.SerialNumber);
                    aoi = ((IWriteableCameraDeviceSettings)camera.Settings).Aoi;
                    gainSettings[i] = cameraThreadClass.GetGainSettings(i);
                    ExistingVisionCameraSettingsFiles[camera.SerialNumber] = GetExistingCameraSettings(camera.SerialNumber);
                    // The sensor size is taken only when the layout has no earlier running state.
                    // Inside the loop each camera overwrites it, so the last camera's size stands.
                    if (!m_imageLayout.CameraHasBeenRunningBefore)
                    {
                        m_imageLayout.CameraSensorSize = camera.Settings.SensorSize;
                    }
                }
                else
                {
                    nqEye camera = cameraThreadClass.StripeCameras[i];
                    serialNumbers.Add(camera.GetSerialNumber());
                    camera.GetAoi(out aoi);
                    var gain = new GainSetting();
                    gain.Load(camera);
                    gainSettings[i] = gain;
                    // The gain calls number cameras from 1, while StripeCameras and gainSettings
                    // are indexed from 0.
                    cameraThreadClass.SetMasterGain(i + 1, gain.MasterGain, gain.RedGain, gain.GreenGain, gain.BlueGain);
                    cameraThreadClass.SetGainBoost(i + 1, gain.BoostEnabled);
                    if (!m_imageLayout.CameraHasBeenRunningBefore)
                    {
                        m_imageLayout.CameraSensorSize = FromResolution(camera.GetResolution());
                    }
                }

                // One buffer info is added per camera, in camera order, so its index matches the
                // camera index.
                m_imageLayout.AddCameraInfo(new ImageBufferInfo(aoi));
            }

            // Entry 0 shows all cameras side by side; a single camera system lists only its camera.
            ComboBox_DeviceID.Items.Clear();
            // With a single camera its serial is entry 0. With 3 cameras, "All cameras" is entry 0
            // and the serials are entries 1 to 3.
            if (numberOfCameras > 1)
            {
                ComboBox_DeviceID.Items.Add("All cameras");
            }
            serialNumbers.ForEach(s => ComboBox_DeviceID.Items.Add(s));

            if (VisionInterfaceEnabled)
            {
                FillCameraSettingsComboBox();
            }
            // The camera size is updated only after the layout and sensor size have been filled
            // in.
            UpdateCameraSize();

            // The value returned is the configured expected count read at the start, not a count
            // taken from the cameras.
            return numberOfCameras;
        }
    }
}
