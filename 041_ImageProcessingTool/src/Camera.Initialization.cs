/*
 * Brings up the stripe cameras the hardware settings ask for, or their simulation, and registers
 * one Camera per device in the static Cameras list. Settings are read from the service registry
 * and used to build the camera thread object and to size its main memory. The cameras are then
 * initialised in one call, serial numbers are collected, and the thread is started before the
 * software trigger is set. Any exception on this path ends with an empty list, so callers only
 * need to check its count.
 */
namespace ImageProcessingTool
{
    #region uses

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using JalbeNix.CameraLogic.CameraControl;

    using JalbeNix.ServiceRegistry;

    using TubeContracts.Configuration;
    using TubeContracts.Hardware;

    using TubeHardware;

    #endregion

    public partial class Camera
    {
        /// <summary>
        /// Starts the stripe cameras the hardware settings expect (or their simulation), one
        /// <see cref="Camera"/> each, full sensor height per image, with a software trigger. When
        /// they can't be started the list stays empty.
        /// </summary>
        private static void InitializeCameras()
        {
            // The list is created before the try block so that Cameras is never null, even when
            // reading the settings throws.
            Cameras = new List<Camera>();
            try
            {
                var hardwareSettings = (IHardwareSettings)ServiceExtensions.Settings[SettingsType.Hardware];
                var stripeCameraSettings = (IStripeCameraSettings)ServiceExtensions.Settings[SettingsType.StripeCamera];
                var strobeSettings = ServiceExtensions.Settings[SettingsType.StrobeIllumination] as Brilato.Core.InspectionConfig.StrobeIlluminationSettings;
                int numberOfCameras = hardwareSettings.NumberOfStripeCamerasExpected;
                int sensorWidth = stripeCameraSettings.StripeCameraSensorWidthPX;
                int sensorHeight = stripeCameraSettings.StripeCameraSensorHeightPX;
                GD_Settings_StripeWidthPerCamera = sensorWidth;

                var motorOptions = (IStepperMotorConfiguration)ServiceExtensions.Settings[SettingsType.EagleViewStepperMotor];
                cameraThreadClass = new uEyeIPToolThreadClass(numberOfCameras, hardwareSettings.TraversingCameraExpected, nqEyeSimulation.UseSimulation,
                    false, motorOptions, ThreadPriority.Normal);

                // The main memory is one wide image with the cameras side by side, for example 3
                // cameras of 2048 pixels give a width of 6144 at full sensor height.
                uEyeThread_ReinitMainMemory(sensorWidth * numberOfCameras, sensorHeight, numberOfCameras, sensorWidth, sensorHeight, 0,
                    GD_Settings_NumberOfTubeScanImageBuffersForTraversingCamera);

                // A null strobe setting, or a mode that is empty or whitespace, falls back to
                // nqStrobeMode.Default; any other text goes through nqStrobeMode's explicit
                // conversion.
                var strobeMode = string.IsNullOrWhiteSpace(strobeSettings?.StrobeMode) ? nqStrobeMode.Default : (nqStrobeMode)strobeSettings.StrobeMode;
                // The serial port map is empty and the out value is discarded; the per-camera
                // arrays have one slot per expected camera.
                cameraThreadClass.InitCameras(new Dictionary<byte, SerialPortType>(),
                    stripeCameraSettings.ReconnectTimeout_ms,
                    ServiceExtensions.Settings[SettingsType.Camera] as ICameraSettings,
                    hardwareSettings,
                    0,
                    sensorHeight,
                    strobeMode.ShutterMode,
                    nqEyeColorConverter.IS_CONV_MODE_SOFTWARE_3X3,
                    nqEyeColorConverter.IS_CONV_MODE_SOFTWARE_3X3,
                    uint.MaxValue,
                    StripeOffsets16.Length,
                    false,
                    false,
                    sensorHeight,
                    0,
                    StripeOffsets16,
                    stripeCameraSettings.HiddenCameraAoiExtensionBottom,
                    sensorHeight,
                    out uint _,
                    false,
                    false,
                    new int[numberOfCameras],
                    new bool[numberOfCameras],
                    GD_Settings_NumberOfCameraDriverImageBuffersForTraversingCamera,
                    stripeCameraSettings.ColorSaturationU,
                    stripeCameraSettings.ColorSaturationV,
                    false,
                    false,
                    false,
                    0,
                    stripeCameraSettings.CameraHShift,
                    stripeCameraSettings.CameraVShift,
                    stripeCameraSettings.AoiStartOffset,
                    stripeCameraSettings.AoiExpansionSize);

                // The loop runs over the expected count from the hardware settings, so the thread
                // class or StripeCameraControl must have at least that many devices; otherwise the
                // indexer throws and the catch block takes over.
                for (int i = 0; i < numberOfCameras; i++)
                {
                    Cameras.Add(new Camera
                    {
                        // Through the vision interface the cameras are the loaded devices, not uEye cameras.
                        SerialNumber = cameraThreadClass.VISION ? StripeCameraControl.Instance.Cameras.ElementAt(i).SerialNumber : cameraThreadClass.StripeCameras[i].GetSerialNumber(),
                        Width = sensorWidth,
                        Height = sensorHeight,
                        Brightness = defaultCameraBrightness
                    });
                }

                // A failure while starting the thread or setting the trigger also lands in the
                // catch block and drops every camera that was already added.
                StartCameraThreadClassObject(cameraThreadClass);
                SetSoftwareTrigger();
            }
            catch (Exception ex)
            {
                AuxiliaryFunctions.InternalTrace.WriteLine("Camera.InitializeCameras: no cameras ({0})", ex.Message);
                // The list is cleared so that a partly filled list never remains. For example, if
                // the serial number of the second of three cameras throws, the first camera is
                // removed again.
                Cameras.Clear();
            }
        }
    }
}
