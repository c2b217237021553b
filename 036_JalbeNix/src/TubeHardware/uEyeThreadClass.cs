namespace TubeHardware
{
    using static global::uEye;
    using Native;
    using Brilato.Core;
    using JalbeNix.CameraLogic;
    using JalbeNix.CameraLogic.Illumination;
    using JalbeNix.Controller.Contracts;
    using JalbeNix.ServiceRegistry;
    using JalbeNix.Signaling.Interface;
    using JalbeNix.Vision.Contracts;
    using JalbeNix.Vision.Data;
    using JalbeNix.Vision.Enums;
    using JalbeNix.Vision.Extensions;
    using JalbeNix.Vision.Settings;
    using AuxiliaryFunctions;
    using AuxiliaryFunctions.UI;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Forms;
    using TubeContracts.Configuration;
    using TubeContracts.Configuration.EagleView;
    using TubeContracts.Hardware;
    using TubeContracts.Hardware.StepperMotor.Parameters;
    using TubeContracts.Infrastructure;
    using TubeHardware;
    using TubeLog;
    using TubeResources;
    using TubeSystem;
    using TubeUtilities;
    using Application = System.Windows.Forms.Application;
    using Message = System.Windows.Forms.Message;
    using ServiceRegistry = JalbeNix.ServiceRegistry.ServiceExtensions;
    using ICameraSettings = TubeContracts.Hardware.ICameraSettings;
    using CommandLineParser = AuxiliaryFunctions.CommandLineParser;

    /// <summary>
    /// This is the uEye camera grab main thread.
    /// </summary>
    public abstract class uEyeThreadClass : IuEyeThreadClass
    {
        /// <summary>
        /// Tunables shared by every instance; the fields are static and not readonly, so
        /// SetMissedTriggerAsEmergencyError changes the threshold for all instances at run time.
        /// </summary>
        private static class Const
        {
            /// <summary>
            /// Threshold for the direct-driver stripe loop: a per-camera missed-trigger estimate at
            /// or above this value turns the shared emergency record active. With the default 1,
            /// any single estimated missed trigger does so.
            /// </summary>
            public static int MissedTriggerAsEmergencyError = 1;
            /// <summary>
            /// Timeout in milliseconds for WaitForNextImage on slave cameras (index 1 and up) and
            /// for each reconnect retry; slaves are only polled after the master returned something
            /// other than IS_TIMED_OUT, while the master itself uses the configured
            /// WaitForNextImageMasterCameraTimeout_ms.
            /// </summary>
            public static uint WaitForNextImageSlaveCamerasTimeout = 64;
        }

        /// <summary>
        /// Signature of TraversingCameraNewImageEvent; the event's backing field
        /// _TraversingCameraNewImageEvent is protected so derived classes can raise it, since this
        /// class does not.
        /// </summary>
        public delegate void NewTraversingCameraImageEventHandler(int newTraversingCameraImageIndex, int registrationY); //!< the delegate type for NewTraversingCameraImage events
        public delegate void ShowMessageEventHandler(string message); //!< the delegate for </summary> event handling done by TubeScanController


        #region GlobalData

        /// <summary>
        /// One logger for the class; every log call here, from both camera threads and from
        /// callers, goes through it.
        /// </summary>
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        #endregion


        #region Member Variables

        /// <summary>
        /// camera settings passed to <see cref="InitCameras"/>
        /// </summary>
        private ICameraSettings cameraSettings;

        /// <summary>
        ///  Access to settings parsed from TubeScanCalibrationToGui.ini
        /// </summary>
        private TubeContracts.Configuration.IScanModeInspectionSetting m_ScanModeInspectionSettings;

        /// <summary>
        /// Height of stripes acquired from the stripe cameras [Pixel].
        /// </summary>
        private int m_StripeHeight;

        /// <summary>
        /// All opened cameras
        /// </summary>
        private nqEye[] m_uEyes;

        /// <summary>
        /// multiple access with different values 
        /// </summary>
        private volatile uEyeThreadState CurrentStripeCameraState;

        /// <summary>
        /// Target state of the stripe thread. It is written under changeStripeCameraStateLockObject
        /// by the state-change methods and also by the thread itself (initial PAUSED, PULSE falling
        /// back to PAUSED); the thread polls it on every loop pass, which is why it is volatile.
        /// </summary>
        private volatile uEyeThreadState desiredStripeCameraState;

        /// <summary>
        /// multiple access with different values 
        /// </summary>
        private volatile uEyeThreadState CurrentTraversingCameraState;

        /// <summary>
        /// Target state of the traversing thread. Besides ChangeTraversingCameraStateSync, the
        /// thread writes it itself: initial PAUSED, STARTED on its first pass out of UNINITIALIZED,
        /// and PAUSED then STARTED again when repeated timeouts force a restart.
        /// </summary>
        private volatile uEyeThreadState desiredTraversingCameraState;

        /// <summary>
        /// thread instance: stripe camera execution
        /// </summary>
        private nqThread stripeCameraThread;

        /// <summary>
        /// thread instance: traversing camera execution
        /// </summary>
        private nqThread traversingCameraThread;

        /// <summary>
        /// stepper motor configuration of the traversing camera
        /// </summary>
        private IStepperMotorConfiguration stepperMotorSettings;

        #endregion


        /// <summary>
        /// especially used for TraversingCameraMayBeClosed
        /// </summary>
        protected ThreadPriority threadPriority = ThreadPriority.Normal;

        /// <summary> 
        /// default is always -1 to choose the best suitable
        /// </summary>
        protected int CopyThreadCount = -1;

        /// <summary>
        /// lock for sending the trigger offset
        /// </summary>
        private Object lockSendTriggerOffset = new Object();

        /// <summary>
        /// Signalled in the finally block of TraversingCameraThreadMain on every exit;
        /// ExitAllCameras waits on it before closing the traversing camera so the thread is no
        /// longer using it. Being auto-reset, one Set releases exactly one wait.
        /// </summary>
        protected AutoResetEvent TraversingCameraMayBeClosed = new AutoResetEvent(false);

        /// <summary>
        /// Consulted only when ForceUseRealTraversingCameraDuringSimulation is set: each Set lets
        /// the traversing thread issue one ForceTrigger and wait for one image; if no Set arrives
        /// within the traversing timeout, that pass captures nothing.
        /// </summary>
        protected AutoResetEvent TraversingCameraForceTrigger = new AutoResetEvent(false);


        protected static readonly TimeSpan WaitBeforeTakingTraversingCameraSyncLedsImage = new TimeSpan(0, 0, 2);

        /// <summary>
        /// lock for changing stripe camera threads state
        /// </summary>
        private Object changeStripeCameraStateLockObject = new Object();

        /// <summary>
        /// lock for changing traversing camera threads state
        /// </summary>
        private Object changeTraversingCameraStateLockObject = new Object();

        /// <summary>
        /// <para>drivers control for stripe cameras</para>
        /// <para>singleton for easier read from property getter</para>
        /// </summary>
        private JalbeNix.CameraLogic.CameraControl.StripeCameraControl stripeCameras = JalbeNix.CameraLogic.CameraControl.StripeCameraControl.Instance;
        
        /// <summary>
        /// Size in bytes of UEYEIMAGEINFO, computed once and passed with imageInfo to every
        /// GetImageInfo call so the driver knows how much it may write.
        /// </summary>
        private int imageInfoSize = Marshal.SizeOf(typeof(UEYEIMAGEINFO));

        /// <summary>
        /// Single scratch struct filled by GetImageInfo in the direct-driver stripe loop for all
        /// cameras in turn, so each timestamp is copied out into timeStamps right after its call
        /// before the next camera overwrites it.
        /// </summary>
        private UEYEIMAGEINFO imageInfo;

        /// <summary>
        /// Constant factor of 1, read only inside the speed formula of the direct-driver stripe
        /// loop.
        /// </summary>
        private double fpga_mm
        {
            get { return 1; }
        }

        /// <summary>
        /// Always 1, because the new algorithm cannot be used in TubeScan
        /// </summary>
        private int iCameraStatusCycles
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Master-camera frame interval in timestamp ticks used by the VISION stripe loop to spot
        /// delayed frames; -1 means no valid reference, and every pause, missed frame, overload,
        /// restart error or timeout resets it so the next good frame relearns the interval.
        /// </summary>
        private long lastTimeStampDelta = -1;

        /// <summary>
        /// Number of master frames at or above the minimum speed that must pass before the
        /// direct-driver loop checks timestamps for missed triggers again. It is reset to 3
        /// whenever timing may be unsettled (thread start, resume, emergency recovery, a faulty
        /// master cycle, re-enabling detection, low speed); volatile because the
        /// EnableMissingTriggerDetection setter may run on another thread.
        /// </summary>
        private volatile int skipIdsTimingMeasure = 3;

        /// <summary>
        /// all kind of possible camera errors
        /// </summary>
        public tsCameraErrors CameraErrors = new tsCameraErrors();

        /// <summary>
        /// True until the traversing camera delivers its first image; read together with
        /// m_alreadySucceeded in the traversing timeout handling.
        /// </summary>
        bool m_FirstStart = true;

        /// <summary>
        /// all camera settings
        /// </summary>
        protected ICameraSettings m_CameraSettings = ServiceRegistry.Settings[SettingsType.Camera] as ICameraSettings;

        /// <summary>
        /// hardware settings
        /// </summary>
        private IHardwareSettings m_HardwareSettings = ServiceRegistry.Settings[SettingsType.Hardware] as IHardwareSettings;

        /// <summary>
        /// EagleView settings
        /// </summary>
        private IEagleViewCameraImage m_EagleViewSettings = ServiceRegistry.Settings[SettingsType.EagleViewCameraImage] as IEagleViewCameraImage;
        /// <summary>
        /// IO control service used for the global trigger, stripe height, ClearIO and
        /// StopController. Like the settings fields above, it is looked up by a field initializer,
        /// which runs before any constructor body, so the registry must be filled before an
        /// instance is created; a missing entry leaves the field null because of the as cast.
        /// </summary>
        private IIOControlService m_IOControlService = ServiceRegistry.Services[ServiceType.IOControl] as IIOControlService;

        /// <summary>
        /// EagleView illumination settings
        /// </summary>
        private IIlluminationSettings m_EagleViewIlluminationSettings = ServiceRegistry.Settings[SettingsType.EagleViewIllumination] as IIlluminationSettings;

        /// <summary>
        /// Line Illumination settings
        /// </summary>
        private IIlluminationSettings m_StrobeIlluminationSettings = ServiceRegistry.Settings[SettingsType.StrobeIllumination] as IIlluminationSettings;

        /// <summary>
        /// special for image acquisition: m_ImageAcquisitionSettings.AllowBacklog, m_ImageAcquisitionSettings.WriteImagesInSeparateThread
        /// </summary>
        private IImageAcquisitionSettings m_ImageAcquisitionSettings = ServiceRegistry.Settings[SettingsType.ImageAcquisition] as IImageAcquisitionSettings;

        /// <summary>
        /// number of stripe cameras (without traversing camera), because of simulation mode
        /// </summary>
        public readonly int NumberOfStripeCamerasExpected;

        /// <summary>
        /// is eagleview available in the system?
        /// </summary>
        public readonly bool TraversingCameraExpected;

        /// <summary>
        /// use stripe camera or traversing camera simulation
        /// </summary>
        protected readonly bool UseSimulation;

        /// <summary>
        /// is the frame rate exceded?
        /// </summary>
        protected bool _enableMissingTriggerDetection;

        /// <summary>
        /// use the real traversing camera although the simulation is active
        /// </summary>
        protected bool ForceUseRealTraversingCameraDuringSimulation;

        /// <summary>
        /// Does not set the state fields or read the expected camera counts, so
        /// NumberOfStripeCamerasExpected stays 0 and TraversingCameraExpected false; the
        /// registry-backed fields are still filled by their initializers.
        /// </summary>
        protected uEyeThreadClass()
        {
        }

        /// <summary>
        /// The following constructor is only available with a few parameters - in most cases these are constants or from the GD["..."] array.:
        /// </summary>
        /// <param name="aNumberOfStripeCamerasExpected">uEyeThreadClass - always object: m_HardwareSettings.NumberOfStripeCamerasExpected</param>  
        /// <param name="aTraversingCameraExpected">uEyeThreadClass - always object: m_HardwareSettings.TraversingCameraExpected</param>  
        /// <param name="aUseSimulation">uEyeThreadClass - always object: DEBUG</param>  
        /// <param name="aEnableMissingTriggerDetection">always object: m_CameraSettings.EnableStripeCamerasMissingTriggerDetection</param>  
        /// <param name="stepperMotorSettings">always object: ServiceRegistry.Settings[SettingsType.EagleViewStepperMotor] as EagleViewStepperMotor</param>  
        /// <param name="startupPriority">always object: m_CameraSettings.CameraThreadPriority</param>
        protected uEyeThreadClass(int aNumberOfStripeCamerasExpected, bool aTraversingCameraExpected, bool aUseSimulation, bool aEnableMissingTriggerDetection, IStepperMotorConfiguration stepperMotorSettings, ThreadPriority startupPriority) : base()
        {
            // Both threads start as UNINITIALIZED, so the state-change methods ignore requests
            // until a thread body has moved its state on, and CameraThreadReady reports false.
            CurrentStripeCameraState = uEyeThreadState.UNINITIALIZED;
            CurrentTraversingCameraState = uEyeThreadState.UNINITIALIZED;

            NumberOfStripeCamerasExpected = aNumberOfStripeCamerasExpected;
            TraversingCameraExpected = aTraversingCameraExpected;
            // Goes through the property rather than the field: since
            // _enableMissingTriggerDetection starts false, passing true also resets
            // skipIdsTimingMeasure to 3.
            EnableMissingTriggerDetection = aEnableMissingTriggerDetection;
            UseSimulation = aUseSimulation;
            this.stepperMotorSettings = stepperMotorSettings;
            // Stored here and applied when StartCameraThread creates the threads.
            threadPriority = startupPriority;
        }

        /// <summary>
        /// Current used.
        /// </summary>
        /// <param name="stepperMotorSettings">always object: ServiceRegistry.Settings[SettingsType.EagleViewStepperMotor] as EagleViewStepperMotor</param>  
        protected uEyeThreadClass(IStepperMotorConfiguration stepperMotorSettings) : base()
        {
            // As in the other constructor, requests to the state-change methods are ignored until
            // a thread body leaves UNINITIALIZED.
            CurrentStripeCameraState = uEyeThreadState.UNINITIALIZED;
            CurrentTraversingCameraState = uEyeThreadState.UNINITIALIZED;

            // These values come from the registry settings instead of parameters;
            // m_HardwareSettings and m_CameraSettings are already set at this point by their field
            // initializers.
            NumberOfStripeCamerasExpected = m_HardwareSettings.NumberOfStripeCamerasExpected;
            TraversingCameraExpected = m_HardwareSettings.TraversingCameraExpected;
            // Assigned through the property, so enabling detection here also rearms the
            // three-frame settling count.
            EnableMissingTriggerDetection = m_CameraSettings.EnableStripeCamerasMissingTriggerDetection;
            UseSimulation = CommandLineParser.UseSimArg.UseSimulation;
            this.stepperMotorSettings = stepperMotorSettings;
            threadPriority = m_CameraSettings.CameraThreadPriority;
            // Only this constructor replaces the default of -1 with the configured value.
            CopyThreadCount = m_CameraSettings.CopyThreadCount;

            // The scan-mode settings are optional: without them no change handlers are attached
            // (not even the camera-settings one) and m_StripeHeight stays 0, which is then passed
            // as stripe height in every CamLineCounters.
            m_ScanModeInspectionSettings = ServiceRegistry.Settings[SettingsType.ScanModeInspection] as IScanModeInspectionSetting;
            if(m_ScanModeInspectionSettings != null)
            {
                // Mono's WindowsBase has no WeakEventManager<,>, so off Windows the handlers are attached directly.
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    // Weak handlers let the settings objects be observed without those objects
                    // keeping this instance alive.
                    AddWeakHandlers();
                }
                else
                {
                    // Direct subscriptions: the settings objects hold strong references to this
                    // instance for as long as they live.
                    m_ScanModeInspectionSettings.PropertyChanged += OnScanModeSettingsChanged;
                    m_CameraSettings.PropertyChanged += OnCameraSettingsPropertyChanged;
                }

                // Initial height; OnScanModeSettingsChanged keeps it in step with later changes.
                m_StripeHeight = m_ScanModeInspectionSettings.CameraStripeHeight_lines; //Default value
            }
        }

        /// <summary>
        /// Subscribes through WeakEventManager by event name; nameof(...PropertyChanged) yields the
        /// string "PropertyChanged" that the manager uses to find the event.
        /// </summary>
        private void AddWeakHandlers()
        {
            WeakEventManager<System.ComponentModel.INotifyPropertyChanged, System.ComponentModel.PropertyChangedEventArgs>
                .AddHandler(m_ScanModeInspectionSettings, nameof(m_ScanModeInspectionSettings.PropertyChanged), OnScanModeSettingsChanged);

            WeakEventManager<System.ComponentModel.INotifyPropertyChanged, System.ComponentModel.PropertyChangedEventArgs>
                .AddHandler(m_CameraSettings, nameof(m_CameraSettings.PropertyChanged), OnCameraSettingsPropertyChanged);
        }

        /// <summary>
        /// Only a change of CameraThreadPriority is acted on: the new value is pushed to any
        /// existing camera threads through SetThreadPriority; other property changes are ignored.
        /// </summary>
        private void OnCameraSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(m_CameraSettings.CameraThreadPriority))
            {
                SetThreadPriority(m_CameraSettings.CameraThreadPriority);
            }
        }

        /// <summary>
        /// An empty or null property name means all properties changed under the
        /// INotifyPropertyChanged convention, so the stripe height is re-read in those cases too.
        /// The stripe thread reads m_StripeHeight without a lock when building each
        /// CamLineCounters, so a change takes effect from the next frame.
        /// </summary>
        private void OnScanModeSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(m_ScanModeInspectionSettings.CameraStripeHeight_lines):
                case "":
                case null:
                    m_StripeHeight = m_ScanModeInspectionSettings.CameraStripeHeight_lines;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Supposed to handle destroying.
        /// </summary>
        ~uEyeThreadClass()
        {
        }

        /// <summary>
        /// Use <see cref="FullNumberOfCamerasExpected"/>:
        /// Detect the stripr cameras and the traversing camera. <see cref="stripeCameras"/>
        /// </summary>
        /// <param name="aPortType">a map into the port type to call identified camera serials</param>
        /// <param name="aReconnectTimeout_ms">Timeout for reconnect if cameras are lost</param>
        /// <param name="aEncoderOffset">phyiscalOffset 0 to ??? encoder pulses</param>
        /// <param name="cameraSettings"><see cref="ICameraSettings"/> -  not used</param>  
        /// <param name="hardwareSettings"><see cref="IHardwareSettings"/> for overload fill ratio, max idle time, ...</param>  
        /// <param name="aEncoderStripeHeightCorrected_pulses"><see cref="IRollSettings.PhysicalRepeatHeight_mm"/> / 0.5f / 1000 * (double)EncoderApply.EncoderResolution</param>
        /// <param name="aStripeCameraShutterMode"><see cref="nqStrobeMode.ShutterMode"/> or <see cref="nqShutterMode.IS_SHUTTER_MODE_ROLLING_GLOBAL_START"/> for global mode</param>
        /// <param name="aStripeCameraCcMode"> (nqEyeColorConverter) GD_UserSimulation_Settings_StripeCameraSimulationColorConverter ...</param>  
        /// <param name="aTraversingCameraCcMode"> (nqEyeColorConverter) GD_UserSimulation_Settings_StripeCameraSimulationColorConverter ...</param>  
        /// <param name="aMaxPixelClock">aMaxPixelClock or all ones: 0xffffffff</param>  
        /// <param name="aNoOfStripeBuffers">aNumberOfStripeBuffers or GD_Settings_TraversingCameraNumberOfStripeBuffers</param>  
        /// <param name="aStripeCameraLeftRightMirror">(bool) GD_Settings_StripeCameraLeftRightMirror ^ GD_StartParams_Front_Dorsal</param>  
        /// <param name="aStripeCameraUpDownMirror">(bool) GD_Settings_StripeCameraUpDownMirror</param>  
        /// <param name="aStripeHeightPerCamera">(int) GD_Settings_StripeCameraStripeHeightPerCamera</param>
        /// <param name="aGlobalStripeOffset">StripeCameraSettings.StripeGlobalOffset - GD_Settings_StripeCameraSensorStripeOffsetSetting</param>
        /// <param name="aStripeOffsets">StripeCameraSettings.StripeOffsets</param>
        /// <param name="aHiddenCameraAoiExtensionBottom">StripeCameraSettings.StripeCameraHiddenAoiExtensionBottom</param>  
        /// <param name="aStripeMaxMemoryHeightPerCamera">use max(aStripeHeightPerCamera, GD_Settings_StripeCameraStripeMaxMemoryHeightPerCamera)</param>  
        /// <param name="aForceUseRealTraversingCameraDuringSimulation">TubeScanSimulation && GD_Settings_TraversingCameraUseCIS</param>  
        /// <param name="aGD_StartParams_TcGuiSimulation">GD_StartParams_TcGuiSimulation</param>  
        /// <param name="aCameraMasterGains">not used</param>  
        /// <param name="aCameraGainBoosts">not used</param>  
        /// <param name="aNumberOfCameraDriverImageBuffersForTraversingCamera">GD_Settings_NumberOfCameraDriverImageBuffersForTraversingCamera</param>  
        /// <param name="aStripeCameraColorSaturationU">not in useActually, use StripeCameraSettings.StripeCameraColorSaturationU</param>  
        /// <param name="aStripeCameraColorSaturationV">not in use - actually, use StripeCameraSettings.StripeCameraColorSaturationV</param>  
        /// <param name="aSoftwareTriggerForTraversingCameraEnabled">always false, because not supported ... because of missing "uEye.IO_FLASH_MODE_TRIGGER_HI..."<code> GD_TCProduction_SoftwareTriggerForTraversingCameraEnabled = false;</code></param>  
        /// <param name="aTraversingCameraLeftRightMirror">GD_Settings_TraversingCameraLeftRightMirro</param>  
        /// <param name="aTraversingCameraUpDownMirror">GD_Settings_TraversingCameraUpDownMirror</param>  
        /// <param name="aTraversingCameraMasterGainFactor">GD_Settings_TraversingCameraCameraMasterGainFactor</param>  
        /// <param name="aStripeCameraHShift">GD_Settings_StripeCameraSensorXShift</param>
        /// <param name="aStripeCameraVShift">GD_Settings_StripeCameraSensorYShift</param>
        /// <param name="correctionOffset">StripeCameraSettings.SensorBlockingPosition</param>
        /// <param name="correctionExpansion">StripeCameraSettings.SensorBlockingExpansion</param>
        /// <param name="aCameraPixelClock">Output: The camera pixel clock [MHz], which was configured for the EagleView.</param>  
        public void InitCameras(Dictionary<byte, SerialPortType> aPortType,
                                int aReconnectTimeout_ms,
                                ICameraSettings cameraSettings,
                                IHardwareSettings hardwareSettings,
                                int aEncoderOffset,
                                int aEncoderStripeHeightCorrected_pulses,
                                uint aStripeCameraShutterMode,
                                nqEyeColorConverter aStripeCameraCcMode,
                                nqEyeColorConverter aTraversingCameraCcMode,
                                uint aMaxPixelClock,
                                int aNoOfStripeBuffers,
                                bool aStripeCameraLeftRightMirror,
                                bool aStripeCameraUpDownMirror,
                                int aStripeHeightPerCamera,
                                int aGlobalStripeOffset,
                                int[] aStripeOffsets,
                                int aHiddenCameraAoiExtensionBottom,
                                int aStripeMaxMemoryHeightPerCamera,
                                out uint aCameraPixelClock,
                                bool aForceUseRealTraversingCameraDuringSimulation,
                                bool aGD_StartParams_TcGuiSimulation,
                                int[] aCameraMasterGains,
                                bool[] aCameraGainBoosts,
                                int aNumberOfCameraDriverImageBuffersForTraversingCamera,
                                int aStripeCameraColorSaturationU,
                                int aStripeCameraColorSaturationV,
                                bool aSoftwareTriggerForTraversingCameraEnabled,
                                bool aTraversingCameraLeftRightMirror,
                                bool aTraversingCameraUpDownMirror,
                                int aTraversingCameraMasterGainFactor,
                                int aStripeCameraHShift,
                                int aStripeCameraVShift,
                                int correctionOffset,
                                int correctionExpansion)
        {
            // Keeps the settings passed in by the caller; CheckBlackLevelOffset and
            // SetShutterModeForStripeCameras read this field, not the registry-backed
            // m_CameraSettings, so InitCameras must run before them.
            this.cameraSettings = cameraSettings;
            // Finds, assigns and configures all cameras. aStripeHeightPerCamera is passed by ref,
            // but as a value parameter here, so a height replaced by the sensor height (when 0) is
            // not returned to the caller of InitCameras.
            InitAllCameras(hardwareSettings, aPortType, aReconnectTimeout_ms, aEncoderOffset, aEncoderStripeHeightCorrected_pulses, aStripeCameraShutterMode, aStripeCameraCcMode, aTraversingCameraCcMode, aMaxPixelClock, aNoOfStripeBuffers, aStripeCameraLeftRightMirror, aStripeCameraUpDownMirror, ref aStripeHeightPerCamera, aGlobalStripeOffset, aStripeOffsets, aHiddenCameraAoiExtensionBottom, aStripeMaxMemoryHeightPerCamera, out aCameraPixelClock, aForceUseRealTraversingCameraDuringSimulation, aGD_StartParams_TcGuiSimulation, aCameraMasterGains, aCameraGainBoosts, aNumberOfCameraDriverImageBuffersForTraversingCamera, aStripeCameraColorSaturationU, aStripeCameraColorSaturationV, aSoftwareTriggerForTraversingCameraEnabled, aTraversingCameraLeftRightMirror, aTraversingCameraUpDownMirror, aTraversingCameraMasterGainFactor, aStripeCameraHShift, aStripeCameraVShift, correctionOffset, correctionExpansion);

            // Black level is set here only for the direct-driver back end; in VISION mode the
            // stripe control keeps its own values.
            if (!VISION)
            {
                // Must run before SetBlackLevelOffset so the sentinel -1 is replaced by the camera
                // default before anything is written to the cameras.
                CheckBlackLevelOffset(); // moved in front of setting the offset
                SetBlackLevelOffset(cameraSettings.BlackLevelOffset);
                SetBlackLevelModeAuto(cameraSettings.BlackLevelModeAuto);
            }

            // Set only after all initialization above returned; an exception leaves it false, and
            // ExitAllCameras clears it again.
            cameraInitializedOK = true;
            doEventUpdateInfos();
        }


        /// <summary>
        /// -1 in BlackLevelOffset means unset; it is replaced with the camera default and written
        /// back into the settings object, so later readers see the real value. If there are no
        /// direct cameras the default is itself -1, so the value stays -1.
        /// </summary>
        private void CheckBlackLevelOffset()
        {
            if (cameraSettings.BlackLevelOffset == -1)
            {
                cameraSettings.BlackLevelOffset = GetBlackLevelDefaultOffset();
            }
        }

        /// <summary>
        /// Must follow InitCameras. One stripe thread per instance (a second call throws), and a
        /// traversing thread only when one is expected and no traversing thread is running anywhere
        /// in the process.
        /// </summary>
        public virtual void StartCameraThread()
        {
            SynchronizationContext syncCtx = SynchronizationContext.Current;

            if (stripeCameraThread == null)
            {
                // The loop body is chosen once at creation: the VISION body works through
                // StripeCameraControl, the other through m_uEyes and driver return codes; changing
                // VISION later does not switch a running thread.
                if (VISION)
                {
                    stripeCameraThread = nqStripeCameraThreadFactory.Instance.CreateThread(new nqThreadBody(StripeCameraThreadFunction));
                }
                else
                {
                    stripeCameraThread = nqStripeCameraThreadFactory.Instance.CreateThread(new nqThreadBody(StripeCameraThreadFunctionOld));
                }

                log.Info("New stripe camera thread with sequency ID {0} is created.", stripeCameraThread.uniqueSequencyID);

                // Priority is set before Start so the thread never runs at the default priority.
                stripeCameraThread.Priority = threadPriority;
                stripeCameraThread.Start();
            }
            else
            {
                // A stripe thread object is still held; StopCameraThread must release it before a
                // new start.
                throw new System.InvalidOperationException("An attempt to start second instance of camera thread is detected!");
            }

            // This check runs after the stripe thread has already been started, so if it throws
            // the stripe thread keeps running.
            if (traversingCameraThread == null && TraversingCameraExpected)
            {
                // there is currently only one traverseCamera
                if (nqTraverseCameraThreadFactory.Instance.RunningThreadsCount > 0)
                {
                    throw new System.Exception("nqTraverseCameraThreadFactory.Instance.RunningThreadsCount > 0 !");
                }

                traversingCameraThread = nqTraverseCameraThreadFactory.Instance.CreateThread(new nqThreadBody(TraversingCameraThreadMain));

                log.Info("New traversing camera thread with sequency ID {0} is created.", traversingCameraThread.uniqueSequencyID);

                traversingCameraThread.Priority = threadPriority;
                traversingCameraThread.Start();
            }
        }

        /// <summary>
        /// new priority
        /// </summary>
        /// <param name="newPrio"></param>
        /// <returns>true if camera threads are running</returns>
        public bool SetThreadPriority(ThreadPriority newPrio)
        {
            // Stored first, so threads created later get the new priority even if setting it on
            // the existing ones fails.
            threadPriority = newPrio;
            // Returns true also when neither thread exists; any exception from the thread objects
            // is logged and reported as false.
            try
            {
                if (stripeCameraThread != null)
                {
                    stripeCameraThread.Priority = newPrio;
                }

                if (traversingCameraThread != null)
                {
                    traversingCameraThread.Priority = newPrio;
                }
                return true;
            }
            catch (Exception e)
            {
                log.Warn(e, "Couldn't set thread priority for camera threads");
                return false;
            }
        }

        /// <summary>
        /// Try to abort the camera thread.
        /// </summary>
        /// <param name="isTraversingCameraStopped">Returns if the traversing camera was stopped because of the stop command or because of an unexpected termination.</param>  
        /// <param name="isStripeCameraStopped">Returns if the stripe camera was stopped because of the stop command or because of an unexpected termination.</param>  
        /// <param name="aResetAllActiveSingnals">after the camera has stopped ALL signals are cleared</param>  
        public virtual void StopCameraThread(out bool isTraversingCameraStopped, out bool isStripeCameraStopped, bool aResetAllActiveSingnals)
        {
            // Each flag becomes true only for a thread that existed at the call, whether it was
            // stopped here or had already ended.
            isTraversingCameraStopped = isStripeCameraStopped = false;

            // Stop traversing camera, if it is still running
            if (traversingCameraThread != null)
            {
                // Get camera state from watchdog info. It may differ from local attribute CurrentTraversingCameraState.
                int threadID = traversingCameraThread.uniqueSequencyID;

                // The watchdog tells whether the thread still runs; for a thread that has ended,
                // waiting for it to report STOPPED would never finish, so the state change is
                // skipped.
                if (!tsThreadWatchDog.IsTraverseCameraThreadRunning)
                {
                    log.Warn("Traversing camera thread with sequency ID {0} is already unexpected terminated.", threadID);
                }
                else
                {
                    log.Info("Try to change traversing camera state for thread with sequency ID {0} to Stopped.", threadID);
                    // Blocks, pumping window messages, until the traversing thread reports
                    // STOPPED; it must come before TerminateThread so the thread can leave its
                    // loop on its own.
                    ChangeTraversingCameraStateSync(uEyeThreadState.STOPPED);
                    log.Info("Traversing camera state for thread with sequency ID {0} is changed to Stopped.", threadID);

                    // Gives the thread up to 5000 ms; a true result means it had to be aborted and
                    // is logged as an error.
                    if (nqThread.TerminateThread(ref traversingCameraThread, 5000))
                    {
                        log.Error("Traversing camera thread with sequency ID {0} is aborted after {1} milliseconds.", threadID, 5000);
                    }
                    else
                    {
                        log.Info("Traversing camera thread with sequency ID {0} is terminated normally.", threadID);
                    }
                }

                isTraversingCameraStopped = true;
            }

            // Stop stripe cameras, if they are still running
            if (stripeCameraThread != null)
            {
                // In VISION mode, unless the controller is to stay alive, the trigger is switched
                // off and the cameras paused before the thread is asked to stop, so no new frames
                // arrive while it winds down.
                if (VISION && !tsProductionData.Instance.KeepControllerAlive)
                {
                    DisableGlobalTrigger();
                    stripeCameras.Pause();
                }

                // Signals are cleared only on request, and only with a direct-driver master camera
                // or in VISION mode; the controller itself is stopped as well unless
                // KeepControllerAlive is set.
                if (aResetAllActiveSingnals)
                {
                    if (MasterCamera != null || VISION) //clear the signal but do not turn off the controllers
                    {
                        m_IOControlService.SetClearIOIgnoreMask(0);
                        m_IOControlService.ClearIO();

                        if (!tsProductionData.Instance.KeepControllerAlive)
                        {
                            m_IOControlService.StopController();
                        }
                    }
                }

                // Get camera state from watchdog info. It may differ from local attribute CurrentStripeCameraState.
                int threadID = stripeCameraThread.uniqueSequencyID;

                if (!tsThreadWatchDog.IsStripeCameraThreadRunning)
                {
                    log.Warn("Stripe camera thread with sequency ID {0} is already unexpected terminated.", threadID);
                    // Clearing the reference lets StartCameraThread create a new stripe thread
                    // later.
                    stripeCameraThread = null;
                }
                else
                {
                    log.Info("Try to change stripe camera state for thread with sequency ID {0} to Stopped.", threadID);
                    // Blocks until the stripe thread has left its loop, slept its final second and
                    // set STOPPED, so this takes at least about one second.
                    ChangeStripeCameraStateSync(uEyeThreadState.STOPPED);
                    log.Info("Stripe camera state for thread with sequency ID {0} is changed to Stopped.", threadID);

                    if (nqThread.TerminateThread(ref stripeCameraThread, 5000))
                    {
                        log.Error("Stripe camera thread with sequency ID {0} is aborted after {1} milliseconds.", threadID, 5000);
                    }
                    else
                    {
                        log.Info("Stripe camera thread with sequency ID {0} is terminated normally.", threadID);
                    }
                }

                isStripeCameraStopped = true;
            }

            // Runs whether or not any thread existed; it may block on TraversingCameraMayBeClosed
            // when the traversing state has left UNINITIALIZED.
            ExitAllCameras();
        }

        /// <summary>
        /// Installs a simulated stepper motor; with checkIfAlreadySet any motor already present,
        /// real or simulated, is kept.
        /// </summary>
        public void SetStepperMotorSimulation(bool checkIfAlreadySet, double GD_SystemSettings_TraversingCameraConfiguration_StepperMotor_TraverseResolution_mm, short GD_SystemSettings_TraversingCameraConfiguration_StepperMotor_MaxPositionX)
        {
            if (checkIfAlreadySet && TraversingCameraStepperMotor != null)
            {
                return;
            }
            // The simulator has no camera providing I2C; InitializeTraversingCamera replaces it
            // with a real nqStepperMotor when a traversing camera is found later.
            TraversingCameraStepperMotor = new nqStepperMotorSimulator()
            {
                CameraProvidingI2C = null,
                ResolutionInMM = GD_SystemSettings_TraversingCameraConfiguration_StepperMotor_TraverseResolution_mm,
                FullDistanceInSteps = GD_SystemSettings_TraversingCameraConfiguration_StepperMotor_MaxPositionX,
            };
        }

        /// <summary>
        /// Try to set the color converter for all stripe cameras.
        /// </summary>
        /// <param name="ccMode">the color converter mode to set</param>
        public void SetCurrentColorConverterForStripeCameras(nqEyeColorConverter ccMode)
        {
            // Applies the converter to each direct-driver camera in m_uEyes in order.
            foreach (nqEye uEye in m_uEyes)
            {
                CheckUEyeReturnCode(uEye.SetCurrentColorConverter(ccMode));
            }
        }

        /// <summary>
        /// Try to set the shutter mode for all stripe cameras.
        /// </summary>
        /// <param name="strobeMode">the shutter mode to set</param>
        public void SetShutterModeForStripeCameras(nqStrobeMode strobeMode)
        {
            foreach (nqEye uEye in m_uEyes)
            {
                CheckUEyeReturnCode(uEye.SetShutterMode(strobeMode.ShutterMode));
            }
            // Reads the cameraSettings passed to InitCameras, so this requires InitCameras to have
            // run.
            SetBlackLevelOffset(cameraSettings.BlackLevelOffset); //it seems in rare cases this value is set back to 0
        }

        /// <summary>
        /// Try to set the color converter for the traversing camera.
        /// </summary>
        /// <param name="mode">the color converter mode to set</param>
        /// <returns></returns>
        public int SetCurrentColorConverterForTraversingCamera(nqEyeColorConverter mode)
        {
            // Without a traversing camera the fixed code 133 is returned instead of a driver
            // result.
            if (TraversingCamera != null)
            {
                return TraversingCamera.SetCurrentColorConverter(mode);
            }
            return 133;
        }

        /// <summary>
        /// Try to set the edge enchantment value for the traversing camera.
        /// </summary>
        /// <param name="sharpenValue">the new sharpans value</param>
        /// <returns></returns>
        public int SetCurrentEdgeEnhancementForTraversingCamera(uint sharpenValue)
        {
            // Same pattern: the driver result, or 133 when no traversing camera exists.
            if (TraversingCamera != null)
            {
                return TraversingCamera.SetEdgeEnhancementValue(sharpenValue);
            }
            return 133;
        }

        /// <summary>
        /// State continues changing after this function terminates. Please wait until true.
        /// <para>this function is called from TubeScan's GUI thread and returns immediately due to thread optimization: noWait == true </para>
        /// <para>this functions is called from TubeScan's controller thread as transaction and returns if the new state is reached: noWait == false</para>
        /// </summary>
        /// <param name="desiredState">use STOPPED or PAUSED</param>
        public void ChangeStripeCameraStateSync(uEyeThreadState desiredState, bool noWait = false)
        {
            // The lock serializes all stripe state requests. A request is ignored while the thread
            // is UNINITIALIZED, STOPPED or in ERROR. With noWait false the caller loops, pumping
            // window messages and holding the lock, until CurrentStripeCameraState equals
            // desiredState, so other requesters block meanwhile.
            lock (changeStripeCameraStateLockObject)
            {
                if (CurrentStripeCameraState != uEyeThreadState.UNINITIALIZED &&
                    CurrentStripeCameraState != uEyeThreadState.STOPPED &&
                    CurrentStripeCameraState != uEyeThreadState.ERROR)
                {
                    desiredStripeCameraState = desiredState;
                    if (!noWait)
                    {
                        // Example: while STARTED, a request for PAUSED is seen at the top of the
                        // next loop pass in HandleCameraPause, which pauses the cameras and sets
                        // PAUSED, ending this wait. For STOPPED the thread leaves its loop, sleeps
                        // 1000 ms and only then sets STOPPED.
                        while (CurrentStripeCameraState != desiredState)
                        {
                            // Pumping messages keeps the calling UI thread responsive, but lets
                            // other UI handlers run re-entrantly during the wait.
                            Application.DoEvents();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Index is passed straight to the stripe control, so it is 0-based, unlike the 1-based
        /// cameraID of the mirror, gain and saturation setters.
        /// </summary>
        public IAcquisitionDevice GetStripeCamera(int cameraID)
        {
            return stripeCameras.GetCamera(cameraID);
        }

        /// <summary>
        /// Get ready to take a grab - is not supposed to by used for TubeScan
        /// </summary>
        public void PulseStripeCameraStateSync()
        {
            // Requests a single acquisition round without waiting. Trace from PAUSED:
            // HandleCameraPause sees PULSE, resumes the cameras and reports STARTED; after one
            // round the thread sets desired and current to PAUSED, and the next pass pauses the
            // cameras again.
            uEyeThreadState desiredState = uEyeThreadState.PULSE;
            lock(changeStripeCameraStateLockObject)
            {
                // this line can only set the desired state if the thread is actually running
                if(CurrentStripeCameraState != uEyeThreadState.UNINITIALIZED
                && CurrentStripeCameraState != uEyeThreadState.STOPPED
                && CurrentStripeCameraState != uEyeThreadState.ERROR
                && CurrentStripeCameraState != uEyeThreadState.STARTED)
                {
                    desiredStripeCameraState = desiredState;
                }
            }
        }

        /// <summary>
        /// <para>not used</para>
        /// <para>this functions is blocking: change the state will return function</para>
        /// </summary>
        public void ChangeStripeCameraUndefinedStateSync(uEyeThreadState desiredState)
        {
            // Unlike ChangeStripeCameraStateSync, this also accepts a thread still in
            // UNINITIALIZED and always waits for the state to be reached.
            lock (changeStripeCameraStateLockObject)
            {
                if (CurrentStripeCameraState != uEyeThreadState.STOPPED &&
                    CurrentStripeCameraState != uEyeThreadState.ERROR)
                {
                    desiredStripeCameraState = desiredState;
                    while (CurrentStripeCameraState != desiredState)
                    {
                        Application.DoEvents();
                    }
                }
            }
        }

        /// <summary>
        /// Always blocks until the traversing thread reports the state; ignored while that thread
        /// is UNINITIALIZED, STOPPED or in ERROR.
        /// </summary>
        public void ChangeTraversingCameraStateSync(uEyeThreadState desiredState)
        {
            lock (changeTraversingCameraStateLockObject)
            {
                if (CurrentTraversingCameraState != uEyeThreadState.UNINITIALIZED &&
                    CurrentTraversingCameraState != uEyeThreadState.STOPPED &&
                    CurrentTraversingCameraState != uEyeThreadState.ERROR)
                {
                    desiredTraversingCameraState = desiredState;
                    while (CurrentTraversingCameraState != desiredState)
                    {
                        Application.DoEvents();
                    }
                }
            }
        }

        public static void CheckUEyeReturnCode(int uEyeReturnCode)
        {
        }

        /// <summary>
        /// Check <paramref name="uEyeReturnCode"/> for errors.
        /// </summary>
        /// <param name="uEyeReturnCode">the current camera return code</param>
        /// <param name="message">an error message used for the <see cref="CameraOperationException"/>'s <see cref="Exception.Message"/></param>
        /// <exception cref="CameraOperationException">Throws if <paramref name="uEyeReturnCode"/> equals an error code.</exception>
        public static void CheckUEyeReturnCode(int uEyeReturnCode, string message)
        {
            // Any non-zero code counts as an error and is thrown together with the caller's
            // message.
            if (uEyeReturnCode != 0)
            {
                throw new CameraOperationException(uEyeReturnCode, message);
            }
        }


        /// <summary>
        /// Init all stripe cameras with the physical and encoder offset. Use <see cref="SmartImage.Lib.Optics.StripeCamera"/>
        /// </summary>
        /// <param name="aLeftRightMirror">(bool) GD_Settings_StripeCameraLeftRightMirror ^  GD_StartParams_Front_Dorsal</param>  
        /// <param name="aUpDownMirror">(bool) GD_Settings_StripeCameraUpDownMirror</param>  
        /// <param name="GD_Production_CameraSensorHeightOfStripeCameras">StripeCameraSettings.StripeCameraSensorHeightPX</param>  
        /// <param name="GD_Production_StripeWidthPerCamera">StripeCameraSettings.StripeCameraSensorWidthPX</param>  
        /// <param name="GD_Production_CameraStripeHeight_lines">Stripe height for each camera in pixel lines.</param>  
        /// <param name="aGlobalStripeOffset">StripeCameraSettings.StripeGlobalOffset - GD_Settings_StripeCameraSensorStripeOffsetSetting</param>  
        /// <param name="aStripeOffsets">StripeCameraSettings.StripeOffsets</param>
        /// <param name="correctionOffset">StripeCameraSettings.SensorBlockingPosition</param>
        /// <param name="correctionExpansion">StripeCameraSettings.SensorBlockingExpansion</param>
        /// <returns>Height of stripes acquired from the stripe cameras [Pixel]. Number of lines</returns>
        public int InitStripeAOIs(
                                  bool aLeftRightMirror,
                                  bool aUpDownMirror,
                                  int GD_Production_CameraSensorHeightOfStripeCameras,
                                  int GD_Production_StripeWidthPerCamera,
                                  int GD_Production_CameraStripeHeight_lines,
                                  int aGlobalStripeOffset,
                                  int[] aStripeOffsets,
                                  int correctionOffset,
                                  int correctionExpansion)
        {
            int sensorStartingPosition = 0;

            // VISION applies the AOI through the stripe control. Otherwise each non-null camera
            // gets offset global plus its own entry, e.g. global 10 and offsets {0, -4, 6} give
            // 10, 6 and 16; aStripeOffsets needs at least m_uEyes.Length entries.
            if (VISION)
            {
                stripeCameras.ApplyAoi(GD_Production_CameraStripeHeight_lines, aGlobalStripeOffset, aStripeOffsets);
            }
            else if (m_uEyes != null)
            {
                for (int i = 0; i < m_uEyes.Length; i++)
                {
                    if (m_uEyes[i] != null)
                    {
                        CheckUEyeReturnCode(m_uEyes[i].set_stripeAOI(
                            aLeftRightMirror,
                            aUpDownMirror,
                            GD_Production_CameraSensorHeightOfStripeCameras,
                            GD_Production_StripeWidthPerCamera,
                            GD_Production_CameraStripeHeight_lines,
                            aGlobalStripeOffset + aStripeOffsets[i],
                            correctionOffset,
                            correctionExpansion,
                            out sensorStartingPosition));
                    }
                }

                // Real cameras get a 200 ms pause after their AOIs are programmed; simulation
                // skips it.
                if (UseSimulation)
                {
                    sensorStartingPosition = GD_Production_CameraStripeHeight_lines;
                }
                else
                {
                    Thread.Sleep(200);
                }
            }

            // Returns the requested height unchanged; the AOI calls do not alter it.
            return GD_Production_CameraStripeHeight_lines;
        }

        /// <summary>
        /// a list, which PIDs are used
        /// </summary>
        /// <param name="aNumberOfStripesToSkip">a number of idx</param>
        public void SetSkipStripes(int[] aNumberOfStripesToSkip)
        {
            // Copies each camera's pending skip count and adds it to TotalSkipStripes rather than
            // replacing the total. SkipStripes is allocated when a stripe thread body starts, so
            // this needs a started thread, and the argument needs at least m_uEyes.Length entries.
            for (int i = 0; i < m_uEyes.Length; i++)
            {
                SkipStripes[i] = aNumberOfStripesToSkip[i];
                TotalSkipStripes += SkipStripes[i];
            }
        }

        /// <summary>
        /// only available in sim mode: used from TubeScan, but only if StripeCameraSimulationEnabled and StripeCameraSimulationSimulateXOffset are true
        /// </summary>
        /// <param name="aSimulationXOffset">in pixel</param>
        public void SetSimulationXOffset(int aSimulationXOffset)
        {
            // Has an effect only in simulation, where every camera's mEyeSim receives the same
            // offset.
            if (UseSimulation)
            {
                for (int i = 0; i < m_uEyes.Length; i++)
                {
                    m_uEyes[i].mEyeSim.SimulateXOffset(aSimulationXOffset);
                }
            }
        }

        /// <summary>
        /// not flagged with "get", but it is used in debug TubeScan dialog
        /// </summary>
        /// <param name="aNumberOfEmergencyGenerateDefects"></param>
        public void SetEmergencyGenerateDefects(int aNumberOfEmergencyGenerateDefects)
        {
            mEmergencyGenerateDefects = aNumberOfEmergencyGenerateDefects;
        }

        /// <summary>
        /// Set and get access ... not called from TubeScan, but from debug dialog of TubeScan
        /// </summary>
        /// <param name="aNumberOfMissedTriggerAsEmergencyError">number of stripes</param>
        public void SetMissedTriggerAsEmergencyError(int aNumberOfMissedTriggerAsEmergencyError)
        {
            // Writes the shared static threshold, so every instance's direct-driver loop uses it
            // from its next check.
            uEyeThreadClass.Const.MissedTriggerAsEmergencyError = aNumberOfMissedTriggerAsEmergencyError;
        }

        /// <summary>
        /// Set physical stripe height [mm] for all stripe cameras.
        /// </summary>
        /// <param name="aEncoderOffset">phyiscalOffset</param>
        /// <param name="aEncoderStripeHeightCorrected_pulses">the repeat height in encoder impulses</param>
        /// <param name="aLeftRightMirror">(bool) GD_Settings_StripeCameraLeftRightMirror ^ GD_StartParams_Front_Dorsal</param>  
        /// <param name="aUpDownMirror">(bool) GD_Settings_StripeCameraUpDownMirror</param>  
        /// <param name="aCameraSensorHeightOfStripeCameras">StripeCameraSettings.StripeCameraSensorHeightPX</param>  
        /// <param name="aStripeWidthPerCamera">StripeCameraSettings.StripeCameraSensorWidthPX</param>  
        /// <param name="aCameraStripeHeight_lines">Detailed in <see cref="InitStripeAOIs"/></param>
        /// <param name="aGlobalStripeOffset">StripeCameraSettings.StripeGlobalOffset - GD_Settings_StripeCameraSensorStripeOffsetSetting</param>
        /// <param name="aStripeOffsets">StripeCameraSettings.StripeOffsets</param>
        /// <param name="correctionOffset">StripeCameraSettings.SensorBlockingPosition</param>
        /// <param name="correctionExpansion">StripeCameraSettings.SensorBlockingExpansion</param>
        /// <returns>percent factor measured by the repeat height et al.</returns>
        public double SetPhysicalStripeHeight(int aEncoderOffset,
                                            int aEncoderStripeHeightCorrected_pulses,
                                            bool aLeftRightMirror,
                                            bool aUpDownMirror,
                                            int aCameraSensorHeightOfStripeCameras,
                                            int aStripeWidthPerCamera,
                                            int aCameraStripeHeight_lines,
                                            int aGlobalStripeOffset,
                                            int[] aStripeOffsets,
                                            int correctionOffset,
                                            int correctionExpansion,
                                            double? cameraResolution = null)
        {
            // sets the aoi right to the sensor
            int stripeHeight_lines = InitStripeAOIs(aLeftRightMirror,
                aUpDownMirror,
                aCameraSensorHeightOfStripeCameras,
                aStripeWidthPerCamera,
                aCameraStripeHeight_lines,
                aGlobalStripeOffset,
                aStripeOffsets,
                correctionOffset,
                correctionExpansion);
            // The stripe height in encoder pulses goes to the controller only when no camera
            // resolution is given.
            if (!cameraResolution.HasValue)
            {
                m_IOControlService.SetStripeHeight(aEncoderStripeHeightCorrected_pulses);
            }

            if (m_uEyes != null)
            {
                foreach (nqEye uEye in m_uEyes)
                {
                    // Each direct-driver camera gets the same encoder offset; in VISION mode
                    // m_uEyes is null and this is skipped.
                    uEye.SetEncoderOffset(aEncoderOffset);
                }
            }

            // Example: 64 lines with a resolution of 0.5 returns 32; without a resolution the
            // result is 0.
            return cameraResolution.HasValue ? stripeHeight_lines * cameraResolution.Value : 0;
        }

        /// <summary>
        /// <para>for VISION only!</para>
        /// <para>Sets the current digital gain in all stripe cameras.</para>
        /// </summary>
        public void ApplyDigitalGains()
        {
            // Does nothing outside VISION mode.
            if (VISION)
            {
                stripeCameras.ApplyDigitalGains();
            }
        }

        /// <summary>
        /// The current used version does not call the function with the <see cref="SmartImage"/> library: see <see cref="nqEye.SetIllumination(long, long, long)"/>
        /// </summary>
        public void ApplyUpdatedIlluminationData()
        {
            // Computed before the branch though only the direct-driver branch uses it.
            var strobeLineIllumination = IlluminationSettings.GetIlluminationTimings(m_StrobeIlluminationSettings);

            if (VISION)
            {
                // In VISION mode the stripe control applies its own illumination timings, and only
                // the traversing camera gets m_EagleViewIlluminationSettings timings here.
                JalbeNix.CameraLogic.CameraControl.StripeCameraControl.Instance.ApplyIlluminationTimings();

                if (TraversingCamera != null)
                {
                    SetCameraIllumination((nqEye)TraversingCamera, IlluminationSettings.GetIlluminationTimings(m_EagleViewIlluminationSettings));
                }
            }
            else
            {
                // Each direct-driver camera gets the strobe timings; SetCameraIllumination ignores
                // null entries and a null traversing camera.
                foreach (var stripeCamera in m_uEyes)
                {
                    SetCameraIllumination(stripeCamera, strobeLineIllumination);
                }
                SetCameraIllumination((nqEye)TraversingCamera, IlluminationSettings.GetIlluminationTimings(m_EagleViewIlluminationSettings));
            }
        }


        /// <summary>
        /// The delay value is applied to each non-null direct-driver camera; in VISION mode m_uEyes
        /// is null and nothing happens.
        /// </summary>
        public void SetTriggerDelayForStripeCameras(int us)
        {
            if (m_uEyes != null)
            {
                foreach (nqEye camera in m_uEyes)
                {
                    if (camera != null)
                    {
                        camera.SetTriggerDelay(us);
                    }
                }
            }
        }

        /// <summary>
        /// VISION sets the rate through the stripe control, otherwise on each non-null
        /// direct-driver camera.
        /// </summary>
        public void SetFrameRateForStripeCameras(double fps)
        {
            if (VISION)
            {
                stripeCameras.SetFrameRate(fps);
            }
            else if (m_uEyes != null)
            {
                foreach (nqEye camera in m_uEyes)
                {
                    if (camera != null)
                    {
                        camera.SetFrameRate(fps);
                    }
                }
            }
        }

        /// <summary>
        /// Only the VISION back end can save a camera configuration; otherwise the call does
        /// nothing.
        /// </summary>
        public void SaveCameraConfg(int camID, string fileName)
        {
            if (VISION)
            {
                stripeCameras.SaveCameraConfig(camID, fileName);
            }
        }


        /// <summary>
        /// Called from SetExternalTriggerEnabledState with 4097 when enabled and 4104 when
        /// disabled; only 4097 also resets the trigger delay to 0.
        /// </summary>
        private void SetTriggerForStripeCameras(int trigger)
        {
            if (m_uEyes != null)
            {
                foreach (nqEye camera in m_uEyes)
                {
                    if (camera != null)
                    {
                        // we have to set the trigger to the right value
                        camera.SetExternalTrigger(trigger);

                        if (trigger == 4097)
                        {
                            // this may only be called for external triggering, because it is not possible during free running!
                            camera.SetTriggerDelay(0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passes the trigger value through unchanged; no effect without a traversing camera.
        /// </summary>
        public void SetTriggerForTraversingCameras(int trigger)
        {
            if (TraversingCamera != null)
            {
                TraversingCamera.SetExternalTrigger(trigger);
            }
        }

        /// <summary>
        /// <para>TubeScan only addresses uEye cameras</para>
        /// <para>cannot be used, because it only depends on ...function_calling nqEye.CalculateColorCorr(...)</para>
        /// </summary>
        public void CalculateColorCorrForStripeCameras(bool[] aUseWhiteBalanceShadowBuffer,
                                                       ExclusiveNativeBuffer[] aWhiteBalanceBuffer,
                                                       ExclusiveNativeBuffer[] aWhiteBalanceShadowBuffer,
                                                       int aBlueAverage,
                                                       int aGreenAverage,
                                                       int aRedAverage,
                                                       bool aMirrorUpDown,
                                                       bool aLeftRight,
                                                       bool aBackingBarIsAngled,
                                                       bool aGenerateDebugImages)
        {
            // In VISION mode the white-balance buffers are filled from files only when those files
            // exist; the array arguments are then ignored.
            if (VISION)
            {
                if (stripeCameras.WhiteBalanceFilesAvailable)
                {
                    stripeCameras.FillWhiteBalanceBuffers(JalbeNix.CameraLogic.WhiteBalanceSettings.Instance);
                }
            }
            else
            {
                for (int i = 0; i < StripeCameras.Length; i++)
                {
                    if (StripeCameras[i] != null && !UseSimulation)
                    {
                        // Alternates between two buffers per camera: a true flag selects
                        // aWhiteBalanceBuffer[i], false the shadow buffer, and the flag is flipped
                        // afterwards. Example: flag false uses the shadow buffer and becomes true,
                        // so the next call uses the main buffer; in simulation a camera is skipped
                        // and its flag stays unchanged.
                        ExclusiveNativeBuffer whiteBalanceBufferToUse = aUseWhiteBalanceShadowBuffer[i] ? aWhiteBalanceBuffer[i] : aWhiteBalanceShadowBuffer[i];

                        StripeCameras[i].CalculateColorCorr(
                            whiteBalanceBufferToUse,
                            aBlueAverage,
                            aGreenAverage,
                            aRedAverage,
                            aMirrorUpDown,
                            aLeftRight,
                            aBackingBarIsAngled,
                            aGenerateDebugImages,
                            JalbeNix.CameraLogic.WhiteBalanceSettings.Instance.Multiplier);

                        aUseWhiteBalanceShadowBuffer[i] = !aUseWhiteBalanceShadowBuffer[i];
                    }
                }
            }
        }
        /// <summary>
        /// Gain range information comes from the stripe control, whatever back end is active.
        /// </summary>
        public ParameterInfo<double> DigitalGainInfo => stripeCameras.DigitalGainInfo;

        public double GetDigitalGain(int deviceId)
        {
            return stripeCameras.GetDigitalGain(deviceId);
        }

        public double SetDigitalGain(int deviceId, double gain)
        {
            // Note the argument order of the stripe control call: gain first, device ID second.
            return stripeCameras.SetDigitalGain(gain, deviceId);
        }


        /// <summary>
        /// VISION reads from the stripe control; otherwise -1 is returned when no direct cameras
        /// exist, and the driver value for the 0-based deviceId otherwise.
        /// </summary>
        public double GetBlackLevelOffset(int deviceId)
        {
            if (VISION)
            {
                return stripeCameras.GetBlackLevelOffset(deviceId);
            }
            else
            {
                if (m_uEyes == null)
                {
                    return -1;
                }
                int result = -1;
                m_uEyes[deviceId].GetBlackLevelOffset(ref result);
                return result;
            }
        }

        public void SetBlackLevelOffset(int deviceID, double offset)
        {
            if (VISION)
            {
                stripeCameras.SetBlackLevelOffset(deviceID, offset);
            }
            else
            {
                if (m_uEyes == null)
                {
                    return;
                }
                m_uEyes[deviceID].SetBlackLevelOffset(offset);
            }
        }

        /// <summary>
        /// Applies the offset to each non-null camera and returns the value read back from the last
        /// one; 0 when no direct cameras exist.
        /// </summary>
        public double SetBlackLevelOffset(double offset)
        {
            if (VISION)
            {
                return stripeCameras.SetBlackLevelOffset(offset);
            }
            else
            {
                if (m_uEyes == null)
                {
                    return 0;
                }
                int result = 0;
                foreach (nqEye uEye in m_uEyes)
                {
                    if (uEye != null)
                    {
                        uEye.SetBlackLevelOffset(offset);
                        uEye.GetBlackLevelOffset(ref result);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// deviceID is 0-based here, used directly as an index into m_uEyes.
        /// </summary>
        public bool GetBlackLevelModeAuto(int deviceID)
        {
            if (VISION)
            {
                return stripeCameras.GetBlackLevelAutoMode(deviceID);
            }
            else
            {
                return m_uEyes[deviceID].GetBlackLevelModeAuto();
            }
        }

        public void SetBlackLevelModeAuto(int deviceID, bool enabled)
        {
            if (VISION)
            {
                stripeCameras.SetBlackLevelAutoMode(deviceID, enabled);
            }
            else
            {
                m_uEyes[deviceID].SetBlackLevelModeAuto(enabled);
            }
        }

        public void SetBlackLevelModeAuto(bool enabled)
        {
            if (VISION)
            {
                stripeCameras.SetBlackLevelAutoMode(enabled);
            }
            else
            {
                if (m_uEyes == null)
                {
                    return;
                }
                foreach (nqEye uEye in m_uEyes)
                {
                    if (uEye != null)
                    {
                        uEye.SetBlackLevelModeAuto(enabled);
                    }
                }
            }
        }

        /// <summary>
        /// VISION reports 0; otherwise the first camera's default, or -1 when no direct cameras
        /// exist, which CheckBlackLevelOffset then keeps.
        /// </summary>
        public int GetBlackLevelDefaultOffset()
        {
            if (VISION)
            {
                return 0;
            }
            else
            {
                if (m_uEyes == null)
                {
                    return -1;
                }
                return m_uEyes[0].GetBlackLevelDefaultOffset();
            }

        }

        /// <summary>
        /// false when no direct cameras exist; otherwise the capability of the camera at the
        /// 0-based deviceID.
        /// </summary>
        public bool GetBlackLevelHasAutoCap(int deviceID)
        {
            if (VISION)
            {
                return stripeCameras.GetBlackLevelAutoModeIsAdjustable(deviceID);
            }
            else
            {
                if (m_uEyes == null)
                {
                    return false;
                }
                return m_uEyes[deviceID].GetBlackLevelHasAutoCap();
            }
        }

        public double SetColorSaturationByMatrixCalculation(double saturation)
        {
            return stripeCameras.SetColorSaturationByMatrixCalculation(saturation);
        }

        /// <summary>
        /// cameraID is 1-based here: both branches use index cameraID - 1.
        /// </summary>
        public void SetColorSaturationUVChannelBased(int cameraID, int ChromU, int ChromV)
        {

            if (VISION)
            {
                ((IWriteableCameraDeviceSettings)stripeCameras.GetCamera(cameraID - 1).Settings).ColorSaturationUVChannelBased = new ColorSaturationUVParameter(ChromU, ChromV);
            }
            else
            {
                if (m_uEyes != null && m_uEyes[cameraID - 1] != null)
                {
                    m_uEyes[cameraID - 1].SetSaturation(ChromU, ChromV);
                }
            }
        }

        /// <summary>
        /// cameraID is 1-based. The VISION branch sets only the master gain and ignores the colour
        /// factors; the direct branch passes them through, with -1 as default as in
        /// InitializeStripeCameras.
        /// </summary>
        public void SetMasterGain(int cameraID, int masterGain, int redGainFactor = -1, int greenGainFactor = -1, int blueGainFactor = -1)
        {
            if (VISION)
            {
                ((IWriteableCameraDeviceSettings)stripeCameras.GetCamera(cameraID - 1).Settings).GainSettings.MasterGain = masterGain;
            }
            else
            {
                if (m_uEyes != null && m_uEyes[cameraID - 1] != null)
                {
                    m_uEyes[cameraID - 1].SetHardwareGain(masterGain, redGainFactor, greenGainFactor, blueGainFactor);
                }
            }
        }

        /// <summary>
        /// null when the stripe control has no master camera; the same holds for the other
        /// definition lists below.
        /// </summary>
        public string[] GetBayerDefinitionsFromVisionMaster()
        {
            if (stripeCameras.Master == null)
            {
                return null;
            }

            return stripeCameras.Master.DeviceDefinitions.BayerDefinitions.DisplayNames;
        }

        public string[] GetColorProcessingModeFromVisionMaster()
        {
            if (stripeCameras.Master == null)
            {
                return null;
            }
            return stripeCameras.Master.DeviceDefinitions.ColorProcessingDefinitions.DisplayNames;
        }

        public string GetCurrentBayerDefinitionFromVisionMaster()
        {
            return stripeCameras.GetDisplayNameOfCurrentBayerDefinition();
        }

        public string GetCurrentColorProcessingModeFromVisionMaster()
        {
            return stripeCameras.GetDisplayNameOfCurrentColorProcessingMode();
        }

        public void SetCurrentBayerDefinition(string displayName)
        {
            stripeCameras.SetCurrentBayerDefinitionFromDisplayName(displayName);
        }

        public void SetCurrentColorProcessingMode(string displayName)
        {
            stripeCameras.SetCurrentColorProcessingModeFromDisplayName(displayName);
        }

        public string[] GetShutterModeDefinitionsFromVisionMaster()
        {
            if (stripeCameras.Master == null)
            {
                return null;
            }

            return stripeCameras.Master.DeviceDefinitions.ShutterModeDefinitions.DisplayNames;
        }

        public string GetCurrentShutterModeFromVisionMaster()
        {
            return stripeCameras.GetDisplayNameOfCurrentShutterMode();
        }

        public string GetCurrentShutterModeFromVisionMaster(int cameraID)
        {
            return stripeCameras.GetDisplayNameOfCurrentShutterMode(cameraID);
        }

        /// <summary>
        /// cameraID goes unchanged to GetCamera (0-based); null when no camera exists at that
        /// index.
        /// </summary>
        public IGainSettings GetGainSettings(int cameraID)
        {
            IAcquisitionDevice camera = stripeCameras.GetCamera(cameraID);
            if (camera == null)
            {
                return null;
            }
            return ((IWriteableCameraDeviceSettings)camera.Settings).GainSettings;
        }

        /// <summary>
        /// the Master camera aoi
        /// </summary>
        /// <returns></returns>
        public Rectangle GetMasterAoi()
        {
            // The direct-driver path is used when VISION is off or has no master. Since m_uEyes is
            // null in VISION mode, VISION without a master yields an empty rectangle.
            Rectangle aoi = new Rectangle();

            if (!VISION || stripeCameras.Master == null)
            {
                if (m_uEyes == null || m_uEyes[0] == null)
                {
                    return new Rectangle();
                }

                int returnCode = m_uEyes[0].GetAoi(out aoi);

                // A non-zero driver code shows a message box on the calling thread but still
                // returns whatever the driver wrote into aoi.
                if (returnCode != 0)
                {
                    MessageBoxWrapper.Show($"Received error {returnCode} from master camera", "Camera error", MessageBoxWrapper.MessageBoxButtons.OK, MessageBoxWrapper.MessageBoxIcon.Error, true);
                }

                return aoi;
            }
            else
            {
                return ((IWriteableCameraDeviceSettings)stripeCameras.Master.Settings).Aoi;
            }
        }

        public void SetCurrentShutterMode(string displayName)
        {
            stripeCameras.SetCurrentShutterModeFromDisplayName(displayName);
        }

        public void SaveCameraSettings(int cameraID)
        {
            // cameraID is 0-based, passed straight to the stripe control.
            stripeCameras.GetCamera(cameraID).Settings.Save();
        }

        /// <summary>
        /// Temperatures are available only from a VISION master. Each value stays null when the
        /// master does not support it, and the result is true when at least one was read.
        /// </summary>
        public bool GetCameraTemperatures(out double? sensorTemperature, out double? boardTemperature)
        {
            sensorTemperature = null;
            boardTemperature = null;

            if (!VISION || stripeCameras.Master == null)
            {
                return false;
            }

            var statistics = stripeCameras.Master.Statistics;
            if (statistics.PropertyIsSupported(nameof(statistics.SensorTemperature)))
            {
                sensorTemperature = statistics.SensorTemperature;
            }

            if (statistics.PropertyIsSupported(nameof(statistics.BoardTemperature)))
            {
                boardTemperature = statistics.BoardTemperature;
            }

            return sensorTemperature != null || boardTemperature != null;
        }

        public bool CameraTemperaturesAvailable()
        {
            if (!VISION || stripeCameras.Master == null)
            {
                return false;
            }

            var statistics = stripeCameras.Master.Statistics;

            return statistics.PropertyIsSupported(nameof(statistics.SensorTemperature)) || statistics.PropertyIsSupported(nameof(statistics.BoardTemperature));
        }

        /// <summary>
        /// false outside VISION or without a master; otherwise whether the master supports
        /// OverloadHandlerActive.
        /// </summary>
        public bool OverloadHandlerAvailable
        {
            get
            {
                if (!VISION || stripeCameras.Master == null)
                {
                    return false;
                }

                var statistics = stripeCameras.Master.Statistics;
                return statistics.PropertyIsSupported(nameof(statistics.OverloadHandlerActive));
            }
        }

        public bool CameraBufferStatusAvailable
        {
            get
            {
                // Requires VISION mode and a stripe thread currently in STARTED.
                return VISION && IsSCRunning;
            }
        }

        /// <summary>
        /// Reads the VISION master without checks, so callers should first make sure
        /// OverloadHandlerAvailable is true.
        /// </summary>
        public bool GetOverloadHandlerStatistics(out double threshold, out double fillState)
        {
            var statistics = stripeCameras.Master.Statistics;
            threshold = statistics.OverloadHandlerThreshold;
            fillState = statistics.OverloadHandlerCameraBufferFillState;
            return statistics.OverloadHandlerActive;
        }

        /// <summary>
        /// Does nothing outside VISION mode; in VISION mode a master is needed.
        /// </summary>
        public void RefreshOverloadHandler()
        {
            if (!VISION)
            {
                return;
            }

            stripeCameras.Master.RefreshOverloadHandler();
        }

        /// <summary>
        /// cameraID is 1-based; direct-driver cameras only.
        /// </summary>
        public void SetGainBoost(int cameraID, bool gainBoost)
        {
            if (m_uEyes != null && m_uEyes[cameraID - 1] != null)
            {
                m_uEyes[cameraID - 1].SetGainBoost(gainBoost);
            }
        }

        public void SetLeftRightMirrorForStripeCameras(bool activate)
        {
            // The stripe control is always updated, then each non-null direct-driver camera as
            // well.
            stripeCameras.ApplyMirrorLeftRight(activate);

            if (m_uEyes != null)
            {
                foreach (nqEye uEye in m_uEyes)
                {
                    if (uEye != null)
                    {
                        uEye.set_LeftRightMirror(activate);
                    }
                }
            }
        }

        public void SetLeftRightMirrorForTraversingCameras(bool activate)
        {
            if (TraversingCamera != null)
            {
                TraversingCamera.set_LeftRightMirror(activate);
            }
        }

        public void SetUpDownMirrorForStripeCameras(bool activate)
        {
            // Same two-step update as the left-right mirror: stripe control first, then each
            // non-null direct-driver camera.
            stripeCameras.ApplyMirrorUpDown(activate);

            if (m_uEyes != null)
            {
                foreach (nqEye uEye in m_uEyes)
                {
                    if (uEye != null)
                    {
                        uEye.set_UpDownMirror(activate);
                    }
                }
            }
        }

        public void SetUpDownMirrorForTraversingCameras(bool activate)
        {
            if (TraversingCamera != null)
            {
                TraversingCamera.set_UpDownMirror(activate);
            }
        }

        /// <summary>
        /// Check if camera is opened.
        /// </summary>
        /// <param name="cameraID"></param>
        /// <returns></returns>
        public bool IsOpen(int cameraID)
        {
            // cameraID is 1-based; false when the camera list or that camera is absent.
            if (m_uEyes != null && m_uEyes[cameraID - 1] != null)
            {
                return m_uEyes[cameraID - 1].IsOpen();
            }
            return false;
        }

        public SENSORINFO GetSensorInfo(int cameraID)
        {
            if (m_uEyes != null && m_uEyes[cameraID - 1] != null)
            {
                // Refreshes the camera's sensorInfo first, then the field is returned.
                m_uEyes[cameraID - 1].GetSensorInfo();
            }
            return m_uEyes[cameraID - 1].sensorInfo;
        }

        public CAMINFO GetCameraInfo(int cameraID)
        {
            // Without that camera a default-initialized CAMINFO is returned.
            CAMINFO cameraInformation = new CAMINFO();
            if (m_uEyes != null && m_uEyes[cameraID - 1] != null)
            {
                m_uEyes[cameraID - 1].GetCameraInfo(ref cameraInformation);
            }
            return cameraInformation;
        }

        /// <summary>
        /// Timeout for reconnect if cameras are lost
        /// </summary>
        public int ReconnectTimeout_ms { get; set; }

        public void UpdateGpioForCP()
        {
            // This code is only needed for the syncronization of LED and Camera timing.
            if (VISION)
            {
                // In VISION mode nothing is reconfigured here.
                return;
            }

            // Needs a non-null MasterCamera; GPIO for I2C is set up again only for a master on
            // port type sptxCP.
            if (this.MasterCamera.PortType == SerialPortType.sptxCP)
            {
                this.MasterCamera.ConfigureGPIOforI2C();
            }
        }

        /// <summary>
        /// condition: sender-case: aEncoderOffset = (int) (triggerOffset_mm / GD.Production.EncoderResolution_mm);
        /// </summary>
        /// <returns></returns>
        public double GetTriggerOffset_mm()
        {
            // Returns the normalized value stored by SetTriggerOffset_mm, which lies in [0,
            // aDistanceBetweenImages_mm).
            return triggerOffset_mm;
        }

        private double triggerOffset_mm = 0;

        /// <summary>
        /// (see GD["...RollSettings_PhysicalRepeatHeight_mm"] - Default = 616 (526)
        /// </summary>
        /// <param name="aTriggerOffset_mm">triggerOffset_mm = (int) GD["SystemSettings/ScanSettings/OffsetSetting"]</param>  
        /// <param name="aDistanceBetweenImages_mm">aDistanceBetweenImages_mm = GD["Settings/RollSettings/PhysicalRepeatHeight/mm""]</param>  
        /// <param name="aEncoderResolution_mm">aEncoderResolution_mm = GD["Production/EncoderResolution/mm""]</param>  
        /// <param name="aCorrectionFactor">aCorrectionFactor = encoderSimApply.Interpolator.GetR()</param>  
        public void SetTriggerOffset_mm(double aTriggerOffset_mm, double aDistanceBetweenImages_mm, double aEncoderResolution_mm, double aCorrectionFactor)
        {
            // Wraps the offset into [0, distance); the distance must be positive or the loops
            // never end. Example with distance 616: -100 becomes 516, and 1300 becomes 684 and
            // then 68.
            double offsetMM = aTriggerOffset_mm;

            while (offsetMM < 0)
            {
                offsetMM += aDistanceBetweenImages_mm;
            }

            while (offsetMM >= aDistanceBetweenImages_mm)
            {
                offsetMM -= aDistanceBetweenImages_mm;
            }

            triggerOffset_mm = offsetMM;
            // Converts to whole encoder pulses, truncating toward zero: 68 mm with resolution 0.5
            // and factor 1 gives 136 pulses.
            int aTriggerOffset_FullEncoderImpulses = (int)(triggerOffset_mm / aEncoderResolution_mm / aCorrectionFactor);
            // Sent to the controller unless the debug path has disabled system offsets.
            SendTriggerOffsetFromSystem(aTriggerOffset_FullEncoderImpulses);
        }

        /// <summary>
        /// no new <see cref="triggerOffset_mm"/> is set, but calles <see cref="SetTriggerOffset_mm(double, double, double, double)"/> ... used at DebugOffsets dialog
        /// </summary>
        /// <param name="aDelta_mm"></param>  
        /// <param name="aDistanceBetweenImages_mm"></param>  
        /// <param name="aEncoderResolution_mm"></param>  
        public void ChangeTriggerOffset_mm(double aDelta_mm, double aDistanceBetweenImages_mm, double aEncoderResolution_mm)
        {
            // Adds the delta to the stored offset and re-normalizes with correction factor 1; e.g.
            // stored 600, delta 30, distance 616 gives 630 and then 14.
            SetTriggerOffset_mm(triggerOffset_mm + aDelta_mm, aDistanceBetweenImages_mm, aEncoderResolution_mm, 1);
        }

        /// <summary>
        /// Write the new trigger offset to the Controller.
        /// The measure deviation if this function is called per stripe- or memory-line.
        /// </summary>
        /// <param name="aTriggerOffset_FullEncoderImpulses"></param>
        private void SendTriggerOffsetFromSystem(int aTriggerOffset_FullEncoderImpulses)
        {
            // Don't send the correction value between 
            // The calls of cameraThread.SetTriggerOffset_mm() with values greater than transverse correction control
            // and the reset of the correction value to 0 when cameraThread.SetTriggerOffset_mm() is called with value equals to 0.
            if (!DisableSendTriggerOffsetFromSystem)
            {
                // The flag is checked once cheaply and again under the lock;
                // SendTriggerOffsetFromDebug sets it before taking the same lock, so a system send
                // either finishes before the debug send or sees the flag.
                lock (lockSendTriggerOffset)
                {
                    // Check again DisableSendTriggerOffsetFromSystem now it is locked.
                    if (!DisableSendTriggerOffsetFromSystem)
                    {
                        // Controller is created in InitAllCameras, so this needs InitCameras to
                        // have run.
                        Controller.SendTriggerOffset_FullEncoderPulses(aTriggerOffset_FullEncoderImpulses);
                    }
                }
            }
        }

        /// <summary>
        /// <para>GUI thread may have to wait if a lock is possible</para>
        /// <para>use <see cref="GetTriggerOffset_mm"/> to receive the equivalent physical offset of <paramref name="aTriggerOffset_FullEncoderPulses"/></para>
        /// </summary>
        /// <param name="aTriggerOffset_FullEncoderPulses">transverseTriggerOffset</param>
        /// <param name="aDisableFromSystem">TubeScan only send alternative when debugging or when experimental</param>
        public void SendTriggerOffsetFromDebug(int aTriggerOffset_FullEncoderPulses, bool aDisableFromSystem)
        {
            // Disable the offsets from the system programs.
            DisableSendTriggerOffsetFromSystem = aDisableFromSystem;

            // lock without 'waiting'
            lock (lockSendTriggerOffset)
            {
                // Only a call that disables system offsets sends a value; a call with false
                // re-enables system offsets and sends nothing.
                if (aDisableFromSystem)
                {
                    Controller.SendTriggerOffset_FullEncoderPulses(aTriggerOffset_FullEncoderPulses);
                }
            }
        }

        /// <summary>
        /// Virtual hooks with empty defaults. The stripe threads call
        /// doSynchroniseStatisticCounters after emergency recovery and resume,
        /// doResetSpeedStatistic on pause and machine stop, and triggerTraversingCamera after each
        /// non-timeout master result in the direct-driver loop; doEventUpdateInfos runs during init
        /// and exit.
        /// </summary>
        public virtual void StartLedSynchronistaionCalibration()
        {
        }

        protected virtual void triggerTraversingCamera()
        {
        }

        public virtual void doSynchroniseStatisticCounters()
        {
        }

        public virtual void doResetSpeedStatistic()
        {
        }

        protected virtual void doEventUpdateInfos()
        {
        }

        /// <summary>
        /// Read by SendTriggerOffsetFromSystem before and after taking its lock; set by
        /// SendTriggerOffsetFromDebug.
        /// </summary>
        public bool DisableSendTriggerOffsetFromSystem;

        /// <summary> new traversing camera image event handling </summary>
        /// <param name="lineInfo"></param>
        protected abstract void doEventCameraFrame(CamLineCounters lineInfo);
        /// <summary>
        /// Called at the start of the traversing thread before the camera is checked, so it runs
        /// even when no traversing camera exists; doEventTraversingCameraThreadFinished runs in
        /// that thread's finally block.
        /// </summary>
        protected abstract void doEventTraversingCameraThreadInitialized();
        protected abstract void doEventTraversingCameraThreadFinished();
        /// <summary>
        /// Called on the traversing thread for each successful image; the buffer is unlocked right
        /// after this returns.
        /// </summary>
        protected abstract void doEventTraversingCameraFrame(IntPtr lastImage);
        /// <summary>
        /// Both speeds are sampled by the stripe threads; the minimum speed is read once at thread
        /// start, the current speed on every loop pass.
        /// </summary>
        protected abstract double GetCurrentSpeed_m_per_sec();
        protected abstract double GetMinSpeedMissedTriggerDetect_m_per_sec();


        /// <summary>
        /// Returns each non-zero stripe buffer to its camera's driver with UnlockSeqBuf(-1, ptr);
        /// zero entries are skipped, and lastStripes needs at least m_uEyes.Length entries.
        /// </summary>
        protected virtual void UnlockAllBuffers(IntPtr[] lastStripes)
        {
            for (int i = 0; i < m_uEyes.Length; i++)
            {
                // Memory 0: Not used because aImageID actual Pointer to the relevant Buffer
                // Line: 0:       Not used because aImageID actual Pointer to the relevant Buffer
                if (lastStripes[i] != IntPtr.Zero)
                {
                    log.Trace("Camera {0}: Unlocking buffer at address: {1}.", i, lastStripes[i]);
                    m_uEyes[i].UnlockSeqBuf(-1, lastStripes[i]);
                }
            }
        }
        /// <summary>
        /// Wraps each buffer pointer with the camera of the same index, zero pointers included, so
        /// the wrapper order matches m_uEyes.
        /// </summary>
        protected ISimpleCameraStripe[] GetIDSStripes(IntPtr[] lastStripes)
        {
            ISimpleCameraStripe[] stripes = new ISimpleCameraStripe[lastStripes.Length];
            for (int i = 0; i < lastStripes.Length; i++)
            {
                stripes[i] = new IDSStripe(lastStripes[i], m_uEyes[i]);
            }
            return stripes;
        }

        public uEyeThreadState GetCurrentStripeCameraState()
        {
            return CurrentStripeCameraState;
        }


        #region Processing and Cyclic Functions

        /// <summary>
        /// The setter acts only on a real change. Enabling rearms the three-frame settling count so
        /// the next three qualifying frames only learn intervals; disabling leaves the count as it
        /// is.
        /// </summary>
        public bool EnableMissingTriggerDetection
        {
            get
            {
                return _enableMissingTriggerDetection;
            }
            set
            {
                if (value != _enableMissingTriggerDetection)
                {
                    if (value == false)
                    {
                        _enableMissingTriggerDetection = false;
                    }
                    else
                    {
                        // Rearm: Next 3 images without check timing to become stable
                        skipIdsTimingMeasure = 3;
                        _enableMissingTriggerDetection = true;
                    }
                }
            }
        }
        /// <summary>
        /// Master timestamp of the previous frame, passed into each CamLineCounters. The VISION
        /// loop stores TimeStamp.Ticks; the direct-driver loop stores the raw device timestamp.
        /// </summary>
        long lastTimeStamp0;


        /// <summary>
        /// Fetched at the start of each stripe thread body and told about this instance; used for
        /// machine-stop, pause and resume events and, in the VISION loop, the current speed.
        /// </summary>
        protected TubeContracts.Hardware.ICameraInfoProvider m_cameraEventService;
        /// <summary>
        /// Armed by any master success, overload or restart error; allows one pause-and-resume
        /// recovery per run of master timeouts in the VISION loop.
        /// </summary>
        private bool m_FirstTimeout;
        /// <summary>
        /// Set after the first successful traversing image and never cleared here.
        /// </summary>
        bool m_alreadySucceeded = false;

        /// <summary>
        /// Restart handshake: the traversing thread sets it together with desired PAUSED after
        /// repeated timeouts, and its pause wait turns it back into a STARTED request.
        /// </summary>
        bool m_restartEVCameraAfterTimeout = false;

        /// <summary>
        /// Consecutive traversing timeouts counted while the machine is running; reset by a
        /// successful image.
        /// </summary>
        int m_consecutiveTimeoutCount = 0;

        /// <summary>
        /// This function is called from the PC104 Win32 StripeCameraThread.
        /// Call the IDS func: "is_WaitForNextImage(...)" to acquire new data from the StripeCameras.
        /// Call the Matrox func: see DefectDetectionWrapper.Run() to acquire the new data.
        /// Needed for <see cref="TubeHardware.IHardwareFacade.uEyeThreadClass_StripeCameraThreadFunction2"/> und <see cref="DefectDetectionWrapper.Run()"/>.
        /// <para>remark: UnlockSeqBuf()</para>
        /// </summary>
        /// <param name="aThreadId">a unique identifyer</param>
        [HandleProcessCorruptedStateExceptions]
        private void StripeCameraThreadFunction(int aThreadId)
        {
            // These lookups run before the try block, so a failure here ends the thread without
            // setting ERROR.
            m_cameraEventService = ServiceRegistry.Services[ServiceType.CameraInfo] as TubeContracts.Hardware.ICameraInfoProvider;

            // Registration is undone with null after the loop, on both normal and error exits.
            m_cameraEventService.SetCameraThread(this);
            var stripeCameraSettings = ServiceRegistry.Settings[SettingsType.StripeCamera] as IStripeCameraSettings;
            var rollSettings = ServiceRegistry.Settings[SettingsType.Roll] as TubeContracts.Configuration.IRollSettings;

            // Failed stripes are unlocked on a thread-pool task so the acquisition loop does not
            // wait for the release; the result is passed on as the unlock reason.
            void LocalUnlock(ICameraStripe str, AcquisitionResult result)
            {
                Task.Run(() =>
                {
                    str.Unlock(string.Format("AcquisitionError {0}", result));
                });
            }

            int threadID = aThreadId;

            log.Info("New stripe camera thread with sequency ID {0} is started.", threadID);

            try
            {
                var signalConfigurator = ServiceRegistry.Services[ServiceType.SignalConfigurator] as ISignalConfigurator;
                // Outputs are reconfigured once per thread start, before any acquisition.
                signalConfigurator?.ReconfigureOutputs();

                // Only handed to PauseStripeCameras, whose VISION path does not touch it.
                int[] lastImageIDs = new int[NumberOfStripeCamerasExpected];
                ICameraStripe[] stripes = new ICameraStripe[NumberOfStripeCamerasExpected];
                int[] numMissedStripes = new int[NumberOfStripeCamerasExpected];
                // Frame-ID sync: entry 0 holds the master FrameID at the last sync, entry i the
                // master minus slave i FrameID offset; a negative entry 0 means nothing has been
                // learned yet.
                long[] frameDiffs = new long[NumberOfStripeCamerasExpected];
                for (int i = 0; i < NumberOfStripeCamerasExpected; i++)
                {
                    frameDiffs[i] = -1;
                }

                // Example: master FrameID 100, slaves 98 and 100 give {100, 2, 0}. Later master
                // 150 with slave 1 at 148 keeps the offset; slave 1 at 147 logs a difference of -1
                // and the offsets are relearned.
                void UpdateFrameDiffs()
                {
                    frameDiffs[0] = stripes[0].FrameID;
                    for (int i = 1; i < stripes.Length; i++)
                    {
                        frameDiffs[i] = stripes[0].FrameID - stripes[i].FrameID;
                    }
                }
                // topLines and SkipStripes are reallocated on every thread start, so skip counts
                // set before the thread started are discarded.
                topLines = new long[NumberOfStripeCamerasExpected];
                SkipStripes = new int[NumberOfStripeCamerasExpected];
                CamLineCounters controlLineInfo = new CamLineCounters(NumberOfStripeCamerasExpected);
                skipIdsTimingMeasure = 3;

                // Min. vehicle-speed for the checking a dropped frame.
                double minSpeedMissedTriggerDetect_m_per_sec = GetMinSpeedMissedTriggerDetect_m_per_sec();

                // The thread begins paused: the first HandleCameraPause pauses the cameras and
                // moves the state out of UNINITIALIZED to PAUSED, which makes
                // ChangeStripeCameraStateSync accept requests from then on.
                desiredStripeCameraState = uEyeThreadState.PAUSED;
                var stripeInfos = new List<TubeContracts.Hardware.StripeInfo>();
                TubeContracts.Hardware.StripeInfo stripeInfo = null;

                // One record reused for the whole thread life; its Type carries over between
                // passes, so an error set during acquisition is handled at the top of the next
                // pass.
                TubeContracts.Hardware.EmergencyError emergencyError = new TubeContracts.Hardware.EmergencyError()
                {
                    Type = TubeContracts.Hardware.EmergencyError.ErrorType.None,
                    Start = 0,
                    Stop = 0,
                    CurrentSpeed_MperS = 0,
                };

                bool[] firstErrorsEvaluated = new bool[NumberOfStripeCamerasExpected];

                // Issue #11110: Handle StripeCameraFailure but still saving all data
                while (desiredStripeCameraState != uEyeThreadState.STOPPED)
                {
                    // Take start time for measure of the processing speed.
                    emergencyError.Start = GetTickCount64();
                    // Sampled on every pass and stored in the record for any error reported in
                    // this pass.
                    emergencyError.CurrentSpeed_MperS = GetCurrentSpeed_m_per_sec();

                    if (emergencyError.Active)
                    {
                        TubeContracts.Hardware.StripeInfo emergencyInfo = new TubeContracts.Hardware.StripeInfo(TubeContracts.Hardware.StripeInfoType.Error, -1);
                        log.Warn("Camera thread with sequency ID {0} starts to handle an emergency error.", threadID);
                        // The VISION path of PauseStripeCameras ignores both arrays, so null is
                        // passed for the stripes.
                        PauseStripeCameras(lastImageIDs, null, true);
                        skipIdsTimingMeasure = 3;

                        for (int i = 0; i < NumberOfStripeCamerasExpected; i++)
                        {
                            // All cameras' top-line counters are realigned to camera 0 and
                            // missed-stripe counts cleared before acquisition resumes.
                            topLines[i] = topLines[0];
                            numMissedStripes[i] = 0;
                        }
                        doSynchroniseStatisticCounters();
                        ResumeStripeCameras(true);
                        // Cleared after the resume so AllStripeBuffersLocked reports false again.
                        allStripeBuffersLocked = false;

                        emergencyError.Type = TubeContracts.Hardware.EmergencyError.ErrorType.CameraResetOrOverload;
                        emergencyError.ErrorMessage = "Camera Reset or Overload";
                        emergencyError.Stop = GetTickCount64();
                        emergencyError.RepeatHeight = rollSettings.PhysicalRepeatHeight_mm;

                        emergencyInfo.Data = emergencyError;
                        stripeInfos.Add(emergencyInfo);
                        log.Warn("Camera thread with sequency ID {0} is finished handling an emergency error after {1}ms", threadID, (int)emergencyError.Duration.TotalMilliseconds);
                    }
                    else
                    {
                        emergencyError.Type = TubeContracts.Hardware.EmergencyError.ErrorType.None;
                        emergencyError.ErrorMessage = String.Empty;
                    }

                    // True whenever a pause was handled, including one that ended in a stop; the
                    // line counters then restart from the previous object.
                    if (HandleCameraPause(lastImageIDs, null, stripeInfos))
                    {
                        controlLineInfo = new CamLineCounters(NumberOfStripeCamerasExpected, controlLineInfo); // Reset counters
                    }

                    for (int i = 0; i < NumberOfStripeCamerasExpected; i++)
                    {
                        firstErrorsEvaluated[i] = true;
                    }



                    // Acquisition runs only for STARTED or PULSE; STOPPED ends the outer loop, and
                    // any other state loops straight back to the pause check.
                    if (desiredStripeCameraState == uEyeThreadState.STARTED || desiredStripeCameraState == uEyeThreadState.PULSE)
                    {
                        bool takeNextPicture = true;

                        // Takt the skip stripes. Substitute all stripes via WaitForNextImage(...)
                        if (UseSimulation && TotalSkipStripes > 0)
                        {
                            // In simulation the pending skip counts become simulated missing
                            // triggers on each camera and are then cleared.
                            for (int i = 0; i < m_uEyes.Length; i++)
                            {
                                m_uEyes[i].mEyeSim.SimulateMissingTriggers(SkipStripes[i]);
                                SkipStripes[i] = 0;
                            }
                            TotalSkipStripes = 0;
                        }

                        bool restart = false;
                        bool repeatAcquisition;
                        bool stopAcquisition = false;

                        // Reads cameras in index order until one asks for a retry or a stop; the
                        // loop repeats on a retry, or while a master timeout left restart set and
                        // the thread is still STARTED.
                        do
                        {
                            repeatAcquisition = false;
                            takeNextPicture = true;

                            // A retry or stop breaks the camera loop early, leaving later cameras
                            // unread for this round.
                            for (int i = 0; i < NumberOfStripeCamerasExpected && !repeatAcquisition && !stopAcquisition; i++)
                            {
                                // Every camera, slaves included, waits with the master timeout
                                // setting.
                                AcquisitionResult result = stripeCameras.GetCamera(i).WaitForImage(TimeSpan.FromMilliseconds(stripeCameraSettings.WaitForNextImageMasterCameraTimeout_ms), out ICameraStripe lastStripe);
                                // True only if every camera read in this round succeeded.
                                takeNextPicture &= result == AcquisitionResult.Success;

                                if (result == AcquisitionResult.Success)
                                {
                                    stripes[i] = lastStripe;
                                    numMissedStripes[i] = lastStripe.MissedFrames;
                                }
                                else
                                {
                                    // A failed wait may still return a stripe; its missed-frame
                                    // count is kept and the buffer released asynchronously.
                                    if (lastStripe is not null)
                                    {
                                        numMissedStripes[i] = lastStripe.MissedFrames;
                                        LocalUnlock(lastStripe, result); //unlock to prevent out of memory exception on next acquisition of the Master camera
                                    }
                                    else
                                    {
                                        numMissedStripes[i] = 0;
                                    }
                                    stripes[i] = null;
                                }


                                switch (result)
                                {
                                    case AcquisitionResult.Success:
                                        // Timestamp plausibility is checked on the master only: a
                                        // frame with missed frames resets the reference, a valid
                                        // reference is compared, and otherwise the interval is
                                        // learned.
                                        if (i == 0)
                                        {
                                            if (lastStripe.MissedFrames != 0)
                                            {
                                                log.Warn("Missed stripes before frame {0}: {1}", lastStripe.FrameID, lastStripe.MissedFrames);
                                                lastTimeStampDelta = -1;
                                            }
                                            else if (lastTimeStampDelta > 0)
                                            {
                                                long timestampDelta = lastStripe.TimeStamp.Ticks - lastTimeStamp0;
                                                // Example: reference 10,000 ticks and new interval
                                                // 25,000 exceed twice the reference and log a
                                                // warning; the new interval becomes the reference
                                                // either way.
                                                if (timestampDelta > 2 * lastTimeStampDelta)
                                                {
                                                    log.Warn("Timestamp delay before {0}: {1} > {2}", lastStripe.TimeStamp.Ticks, timestampDelta, lastTimeStampDelta);
                                                }
                                                lastTimeStampDelta = timestampDelta;
                                            }
                                            else
                                            {
                                                // At the very first frame lastTimeStamp0 is still 0,
                                                // so the learned interval is the whole timestamp and
                                                // the next comparison cannot warn; that comparison
                                                // then stores the real interval.
                                                lastTimeStampDelta = lastStripe.TimeStamp.Ticks - lastTimeStamp0; //done deal just with tha first acquire
                                            }
                                            lastTimeStamp0 = lastStripe.TimeStamp.Ticks;
                                        }

                                        // Any successful camera clears restart and resets the
                                        // error type.
                                        restart = false;
                                        emergencyError.Type = TubeContracts.Hardware.EmergencyError.ErrorType.None;
                                        emergencyError.ErrorMessage = String.Empty;

                                        if (i == 0)
                                        {
                                            // Master success rearms the single pause-and-resume
                                            // recovery for the next timeout.
                                            m_FirstTimeout = true;
                                        }

                                        break;
                                    // An overload is reported per camera in stripeInfos; for the
                                    // master it also rearms recovery and drops the timestamp
                                    // reference.
                                    case AcquisitionResult.ErrorOverload:
                                        emergencyError.Type = TubeContracts.Hardware.EmergencyError.ErrorType.CameraResetOrOverload;
                                        emergencyError.ErrorMessage = "Error Overload";
                                        stripeInfos.Add(new TubeContracts.Hardware.StripeInfo(TubeContracts.Hardware.StripeInfoType.Error, i, emergencyError));

                                        if (i == 0)
                                        {
                                            //the master camera determines the flow of this thread, therefore its status is assumed for the others too
                                            m_FirstTimeout = true;
                                            lastTimeStampDelta = -1;
                                        }

                                        break;
                                    case AcquisitionResult.ErrorNeedsCameraRestart:
                                        emergencyError.Type = TubeContracts.Hardware.EmergencyError.ErrorType.Active;
                                        emergencyError.ErrorMessage = "Error needs camera restart";
                                        stripeInfos.Add(new TubeContracts.Hardware.StripeInfo(TubeContracts.Hardware.StripeInfoType.Error, i, emergencyError));

                                        if (i == 0)
                                        {
                                            //the master camera determines the flow of this thread, therefore its status is assumed for the others too
                                            m_FirstTimeout = true;
                                            lastTimeStampDelta = -1;
                                        }

                                        break;
                                    case AcquisitionResult.TimeOut:
                                        // The service speed times 60 is logged as m/min; a timeout
                                        // above 5 is logged as an immediate machine stop.
                                        double currentSpeed_m_per_sec = m_cameraEventService.CurrentSpeed * 60;

                                        if (currentSpeed_m_per_sec > 5) //just empty webs can be made more than 60 m/min actually
                                        {
                                            log.Error("Machine stopped immediately with speed {0} m/min", currentSpeed_m_per_sec);
                                        }

                                        if (i == 0)
                                        {
                                            lastTimeStampDelta = -1; //timestamp checker is out of function
                                            // First master timeout since the last good frame, in
                                            // VISION while STARTED and with
                                            // PauseResumeCameraAfterTimeout: the cameras are
                                            // paused and resumed once and the round is retried at
                                            // once; m_FirstTimeout false sends the next
                                            // consecutive timeout down the machine-stop path.
                                            if (m_FirstTimeout && VISION && desiredStripeCameraState == uEyeThreadState.STARTED && stripeCameraSettings.PauseResumeCameraAfterTimeout)
                                            {
                                                DisableGlobalTrigger();
                                                stripeCameras.Pause();
                                                allStripeBuffersLocked = false;
                                                allTraversingBuffersLocked = false;
                                                stripeCameras.Resume();
                                                m_FirstTimeout = false;
                                                repeatAcquisition = true;
                                                // Leaves only the switch; repeatAcquisition then
                                                // ends the camera loop and the do-while retries.
                                                break;
                                            }
                                        }

                                        // Machine-stop path for the master: statistics reset, a
                                        // MachineWasStopped info prepared for after the round, the
                                        // event fired, and then a retry while STARTED or an end of
                                        // acquisition for PULSE.
                                        if (i == 0)
                                        {
                                            restart = true;
                                            // The trigger count is reset only above 5, so a count
                                            // of 3 is kept.
                                            if (TriggersSinceLastMachineStopCounter > 5)
                                            {
                                                TriggersSinceLastMachineStopCounter = 0;
                                            }

                                            doResetSpeedStatistic();

                                            // Overwritten on each master timeout in a row; only
                                            // the last one is added after the round, stamped with
                                            // the current time.
                                            stripeInfo = new TubeContracts.Hardware.StripeInfo(TubeContracts.Hardware.StripeInfoType.MachineWasStopped, -1);
                                            m_cameraEventService?.FireMachineStopped();

                                            if (desiredStripeCameraState == uEyeThreadState.STARTED)
                                                repeatAcquisition = true;
                                            else
                                                stopAcquisition = true;
                                            // Leaves the switch; stopAcquisition or
                                            // repeatAcquisition then ends the camera loop.
                                            break;
                                        }

                                        // A slave timeout is only recorded; reading continues with
                                        // the next camera.
                                        stripeInfos.Add(new TubeContracts.Hardware.StripeInfo(TubeContracts.Hardware.StripeInfoType.TimeOut, i));

                                        break;

                                }
                            }
                        } while (repeatAcquisition || (!stopAcquisition && restart && desiredStripeCameraState == uEyeThreadState.STARTED));

                        // A pulse covers exactly one round; both states fall back to PAUSED and
                        // the next pass pauses the cameras again.
                        if (desiredStripeCameraState == uEyeThreadState.PULSE)
                        {
                            desiredStripeCameraState = uEyeThreadState.PAUSED;
                            CurrentStripeCameraState = uEyeThreadState.PAUSED;
                        }

                        for (int i = 0; i < NumberOfStripeCamerasExpected; i++)
                        {
                            firstErrorsEvaluated[i] = false;
                        }

                        if (stripeInfo is not null)
                        {
                            stripeInfo.Data = DateTime.Now;
                            stripeInfos.Add(stripeInfo);
                            stripeInfo = null;
                        }

                        // Frame-ID offsets are compared only when every camera delivered a stripe.
                        if (takeNextPicture)
                        {
                            // The first complete set after thread start only learns the offsets.
                            if (frameDiffs[0] < 0)
                            {
                                UpdateFrameDiffs();
                            }
                            else
                            {
                                bool diffChanged = false;
                                for (int i = 1; i < stripes.Length; i++)
                                {
                                    if (frameDiffs[i] != stripes[0].FrameID - stripes[i].FrameID)
                                    {
                                        diffChanged = true;
                                        log.Warn("Camera {0} frame difference of {1} detected at Frame {2}", i, frameDiffs[i] - (stripes[0].FrameID - stripes[i].FrameID), stripes[0].FrameID);
                                    }
                                }
                                if (diffChanged)
                                {
                                    UpdateFrameDiffs();
                                }
                            }
                        }

                        // Built even when some stripes are null after failures; m_StripeHeight is
                        // read here, so a settings change applies from this frame on.
                        controlLineInfo = new CamLineCounters(controlLineInfo, numMissedStripes, stripes, stripeInfos, m_StripeHeight, lastTimeStamp0);

                        // Runs on this thread, so time spent in the handler delays the next
                        // WaitForImage.
                        doEventCameraFrame(controlLineInfo);

                        // Emptied after the hand-off so each frame carries only the events
                        // gathered since the previous one.
                        stripeInfos.Clear();
                    }
                }

                // Wait to execute MessageToGui.
                Thread.Sleep(1000);
                // STOPPED is set only after the one-second sleep, which is what a waiting
                // ChangeStripeCameraStateSync(STOPPED) sees.
                CurrentStripeCameraState = uEyeThreadState.STOPPED;
            }
            catch (Exception ex)
            {
                // ERROR ends any waiting in the state-change methods, which skip ERROR and return
                // at once on their next call. The exception is posted to the synchronization
                // context installed on this thread at its start, or to the thread pool without one.
                CurrentStripeCameraState = uEyeThreadState.ERROR;
                log.Error(ex, "StripeCameraThreadFunction error");

                // Captured here because the posted callback may run on another thread with a
                // different name.
                string threadName = Thread.CurrentThread.Name;

                (SynchronizationContext.Current ?? new SynchronizationContext()).Post(
                    new SendOrPostCallback(delegate (object state)
                    {
                        nqExceptionHandler.HandleExceptionWithID(threadName, ex, threadID);
                    }),
                    null);
            }

            // Reached after both the normal end and a caught exception, since the catch does not
            // rethrow.
            m_cameraEventService.SetCameraThread(null);
        }

        private bool HandleCameraPause(int[] previousImageIDs, IntPtr[] lastStripes, List<TubeContracts.Hardware.StripeInfo> stripeInfos)
        {
            // Acts only when a pause is requested; otherwise returns false at once.
            if (desiredStripeCameraState == uEyeThreadState.PAUSED)
            {
                // Added to stripeInfos only when acquisition resumes; a stop requested during the
                // pause drops it.
                TubeContracts.Hardware.StripeInfo stripeInfo = new TubeContracts.Hardware.StripeInfo(TubeContracts.Hardware.StripeInfoType.CameraWasPaused, -1);

                m_cameraEventService?.FireCameraPausing();
                PauseStripeCameras(previousImageIDs, lastStripes, true);
                // Set only after the cameras are paused, which releases any
                // ChangeStripeCameraStateSync(PAUSED) waiter.
                CurrentStripeCameraState = uEyeThreadState.PAUSED;
                doResetSpeedStatistic();
                m_cameraEventService?.FireCameraPaused();

                // Polls every 250 ms, so a start or stop request is noticed within about that
                // time.
                while (desiredStripeCameraState == uEyeThreadState.PAUSED)
                    Thread.Sleep(250);

                if (desiredStripeCameraState == uEyeThreadState.STARTED || desiredStripeCameraState == uEyeThreadState.PULSE)
                {
                    ResumeStripeCameras(true);
                    CurrentStripeCameraState = uEyeThreadState.STARTED;

                    // Reset internal LED counters
                    skipIdsTimingMeasure = 3;
                    // Starts at 1 because camera 0's counter is the reference the others are
                    // aligned to.
                    for (int i = 1; i < NumberOfStripeCamerasExpected; i++)
                    {
                        topLines[i] = topLines[0];
                    }
                    doSynchroniseStatisticCounters();

                    stripeInfo.Data = DateTime.Now;
                    stripeInfos.Add(stripeInfo);
                    lastTimeStampDelta = -1; //timestamp checker is out of function
                    m_cameraEventService?.FireCameraResumed();
                }

                // True also when the pause ended with a stop request, so the caller resets its
                // counters in both cases.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Needed for <see cref="TubeHardware.IHardwareFacade.uEyeThreadClass_StripeCameraThreadFunction"/>
        /// <para>remark: UnlockSeqBuf()</para>
        /// </summary>
        /// <param name="aThreadId">a unique identifyer</param>
        [HandleProcessCorruptedStateExceptions]
        private void StripeCameraThreadFunctionOld(int aThreadId)
        {
            
            // Cast to the concrete CameraInfoService here, unlike the VISION loop which uses the
            // interface.
            m_cameraEventService = ServiceRegistry.Services[ServiceType.CameraInfo] as JalbeNix.CameraLogic.CameraInfoService;
            m_cameraEventService.SetCameraThread(this);
            var stripeCameraSettings = ServiceRegistry.Settings[SettingsType.StripeCamera] as IStripeCameraSettings;
            var rollSettings = ServiceRegistry.Settings[SettingsType.Roll] as TubeContracts.Configuration.IRollSettings;

            // Errors go both to the log and to CrashDiagnostic, keyed by camera index.
            void logError(int index, string err)
            {
                log.Error(err);
                CrashDiagnostic.Add($"StripeCameraError {index}:", err);
            }

            int threadID = aThreadId;
            log.Info("New stripe camera thread with sequency ID {0} is started.", threadID);

            try
            {
                var signalConfigurator = ServiceRegistry.Services[ServiceType.SignalConfigurator] as ISignalConfigurator;
                signalConfigurator?.ReconfigureOutputs();

                // Holds each camera's last image ID modulo the buffer count, compared with the
                // next ID; PauseStripeCameras resets the entries to 0.
                int[] lastImageIDs = new int[NumberOfStripeCamerasExpected];
                int[] returnCodes = new int[NumberOfStripeCamerasExpected];

                int[] imageIDs = new int[NumberOfStripeCamerasExpected];
                IntPtr[] lastStripes = new IntPtr[NumberOfStripeCamerasExpected];
                // Capture status per camera, reset to IS_CAP_STATUS_NONE before each wait and set
                // from CaptureStatusAndLogErrors on IS_CAPTURE_STATUS.
                nqEyeStatus.nqEyeStatusFlags[] statusFlags = new nqEyeStatus.nqEyeStatusFlags[NumberOfStripeCamerasExpected];
                // Timestamps and intervals per camera, kept across passes, used to estimate missed
                // triggers from interval ratios.
                long[] lastTimeStamps = new long[NumberOfStripeCamerasExpected];
                long[] timeStamps = new long[NumberOfStripeCamerasExpected];
                long[] timeStampDiff = new long[NumberOfStripeCamerasExpected];
                long[] lastTimeStampDiff = new long[NumberOfStripeCamerasExpected];
                // Estimated missed triggers per camera, reported in each CamLineCounters and
                // cleared after every hand-off.
                int[] detectMissedStripes = new int[NumberOfStripeCamerasExpected];
                topLines = new long[NumberOfStripeCamerasExpected];
                SkipStripes = new int[NumberOfStripeCamerasExpected];

                skipIdsTimingMeasure = 3;

                // Min. vehicle-speed for the checking a dropped frame.
                double minSpeedMissedTriggerDetect_m_per_sec = GetMinSpeedMissedTriggerDetect_m_per_sec();
                // Set when a camera reports no destination memory and unlocking all buffers is
                // disabled; it survives to the next pass's emergency check.
                bool restart = false;

                desiredStripeCameraState = uEyeThreadState.PAUSED;
                var stripeInfos = new List<TubeContracts.Hardware.StripeInfo>();
                TubeContracts.Hardware.StripeInfo stripeInfo = null;

                CamLineCounters controlLineInfo = new CamLineCounters(NumberOfStripeCamerasExpected);

                TubeContracts.Hardware.EmergencyError emergencyError = new TubeContracts.Hardware.EmergencyError()
                {
                    Type = TubeContracts.Hardware.EmergencyError.ErrorType.None,
                    Start = 0,
                    Stop = 0,
                    CurrentSpeed_MperS = 0,
                    ErrorMessage = String.Empty,
                };

                // Sized by m_uEyes.Length, while the other per-camera arrays use
                // NumberOfStripeCamerasExpected.
                bool[] firstErrorsEvaluated = new bool[m_uEyes.Length];

                // Issue #11110: Handle StripeCameraFailure but still saving all data
                while (desiredStripeCameraState != uEyeThreadState.STOPPED)
                {
                    // Take start time for measure of the processing speed.
                    emergencyError.Start = GetTickCount64();
                    emergencyError.CurrentSpeed_MperS = GetCurrentSpeed_m_per_sec();

                    if (emergencyError.Active)
                    {
                        // With a pending restart and unlock-all disabled, the active error is
                        // cleared without pausing the cameras; otherwise the full pause, realign
                        // and resume recovery runs.
                        if (restart && !stripeCameraSettings.UnlockAllBuffersOnAPINoDestMem)
                        {
                            // if the unlocking was not performed by the user settings, there is no emergency error present...
                            emergencyError.Type = TubeContracts.Hardware.EmergencyError.ErrorType.None; // force reset value from emergency_error()
                            emergencyError.ErrorMessage = String.Empty;
                        }
                        else
                        {
                            TubeContracts.Hardware.StripeInfo emergencyInfo = new TubeContracts.Hardware.StripeInfo(TubeContracts.Hardware.StripeInfoType.Error, -1);
                            log.Warn("Camera thread with sequency ID {0} starts to handle an emergency error.", threadID);
                            PauseStripeCameras(lastImageIDs, lastStripes, true);
                            skipIdsTimingMeasure = 3;

                            for (int i = 0; i < NumberOfStripeCamerasExpected; i++)
                            {
                                topLines[i] = topLines[0];
                                detectMissedStripes[i] = 0;
                            }
                            doSynchroniseStatisticCounters();
                            ResumeStripeCameras(true);
                            allStripeBuffersLocked = false;

                            emergencyError.Type = TubeContracts.Hardware.EmergencyError.ErrorType.CameraResetOrOverload;
                            emergencyError.ErrorMessage = "Camera reset or overload";
                            emergencyError.RepeatHeight = rollSettings.PhysicalRepeatHeight_mm;

                            emergencyError.Stop = GetTickCount64();


                            emergencyInfo.Data = emergencyError;
                            log.Warn("Camera thread with sequency ID {0} is finished handling an emergency error after {1}ms", threadID, (int)emergencyError.Duration.TotalMilliseconds);
                            stripeInfos.Add(emergencyInfo);
                        }
                    }
                    else
                    {
                        emergencyError.Type = TubeContracts.Hardware.EmergencyError.ErrorType.None;
                        emergencyError.ErrorMessage = String.Empty;
                    }

                    if (HandleCameraPause(lastImageIDs, lastStripes, stripeInfos))
                    {
                        controlLineInfo = new CamLineCounters(NumberOfStripeCamerasExpected, controlLineInfo); // Reset counters
                    }

                    // Rearmed on every pass so the first timeout per camera in a pass is logged as
                    // unexpected.
                    for (int i = 0; i < m_uEyes.Length; i++)
                    {
                        firstErrorsEvaluated[i] = true;
                    }

                    // ##TubeAccessStripeCameraAll##
                    if (desiredStripeCameraState == uEyeThreadState.STARTED || desiredStripeCameraState == uEyeThreadState.PULSE)
                    {
                        // Process all AOI's of all cameras

                        bool takeNextPicture = true;

                        // Takt the skip stripes. Substitute all stripes via WaitForNextImage(...)
                        if (UseSimulation && TotalSkipStripes > 0)
                        {
                            // In simulation the pending skips become simulated missing triggers
                            // and are cleared.
                            for (int i = 0; i < m_uEyes.Length; i++)
                            {
                                m_uEyes[i].mEyeSim.SimulateMissingTriggers(SkipStripes[i]);
                                SkipStripes[i] = 0;
                            }
                            TotalSkipStripes = 0;
                        }

                        // Set by a master timeout or any slave timeout in this pass; it later
                        // rearms the timing settling count.
                        bool masterIsFaulty = false;
                        do
                        {
                            // The master waits with the configured timeout; slaves are read
                            // afterwards with the short Const timeout.
                            returnCodes[0] = m_uEyes[0].WaitForNextImage((uint)stripeCameraSettings.WaitForNextImageMasterCameraTimeout_ms, ref lastStripes[0], ref imageIDs[0]);
                            statusFlags[0] = nqEyeStatus.nqEyeStatusFlags.IS_CAP_STATUS_NONE;

                            // A master timeout counts as a machine stop: counters and speed
                            // statistics reset, a MachineWasStopped info prepared if the event was
                            // accepted.
                            if (returnCodes[0] == (int)IDSRetVal.IS_TIMED_OUT)
                            {
                                masterIsFaulty = true;
                                CameraErrors.StripeCameras.IS_TIMED_OUT_Errors++;

                                if (TriggersSinceLastMachineStopCounter > 5)
                                {
                                    TriggersSinceLastMachineStopCounter = 0;
                                }

                                doResetSpeedStatistic();

                                if (m_cameraEventService != null && m_cameraEventService.FireMachineStopped())
                                {
                                    stripeInfo = new TubeContracts.Hardware.StripeInfo(TubeContracts.Hardware.StripeInfoType.MachineWasStopped, -1);
                                }

                                // With several cameras, the first master timeout in this pass
                                // restarts all stripe cameras once; with a single camera its
                                // buffer is unlocked and the wait retried.
                                if (m_uEyes.Length > 1)
                                {
                                    // If this got looping, the read cycle re-starts at the first camera index.
                                    if (firstErrorsEvaluated[0])
                                    {
                                        log.Info("Camera 0: WaitForNextImage timed out for the first time since the last stripe arrived.");
                                        RestartStripeCameras(lastImageIDs, lastStripes);
                                        firstErrorsEvaluated[0] = false;
                                    }
                                }
                                else
                                {
                                    if (firstErrorsEvaluated[0])
                                    {
                                        log.Info("Camera 0: WaitForNextImage timed out although a trigger took place.");
                                        firstErrorsEvaluated[0] = false;
                                    }
                                    log.Trace("Camera 0: Unlocking buffer at address: {0}.", lastStripes[0]);
                                    m_uEyes[0].UnlockSeqBuf(-1, lastStripes[0]);
                                }
                            }
                        } while (returnCodes[0] == (int)IDSRetVal.IS_TIMED_OUT && desiredStripeCameraState == uEyeThreadState.STARTED);


                        if (desiredStripeCameraState == uEyeThreadState.PULSE)
                        {
                            desiredStripeCameraState = uEyeThreadState.PAUSED;
                            CurrentStripeCameraState = uEyeThreadState.PAUSED;
                        }

                        // Prevents another first-timeout log for the master in the rest of this
                        // pass.
                        firstErrorsEvaluated[0] = false;


                        // Speed used for the missed-trigger thresholds below.
                        double currentSpeed_m_per_sec = GetCurrentSpeed_m_per_sec();

                        if (returnCodes[0] == (int)IDSRetVal.IS_SUCCESS)
                        {
                            m_uEyes[0].GetImageInfo(imageIDs[0], ref imageInfo, imageInfoSize); // Calling is_GetImageInfo before SetExternal trigger causes a segmentatio fault.
                            long curTimeStamp = (long)imageInfo.u64TimestampDevice; //unit: 0.1 us (10MHz) (See Uei-Doku)
                            long dVal = 0;

                            try
                            {
                                dVal = curTimeStamp - lastTimeStamp0; // see now also checking in if (SkipStripes[0] <= 0)
                            }
                            catch (Exception inner)
                            {
                                throw new ArithmeticException($"Arithmetic problem detected: imageInfo.u64TimestampDevice={imageInfo.u64TimestampDevice}, lastTimeStamp0={lastTimeStamp0}.", inner);
                            }

                            double deltaT_s_enc = dVal / 1e7;     				                                                    // Take the time instance from the IDS-Timestamp instead of m_Stopwatch.ElapsedTicks later: More accurate.
                            double curSpeed_m_per_s = 1.0 / deltaT_s_enc * iCameraStatusCycles * fpga_mm * 0.001f / 1000.0 * 60.0f; // m/min

                            // Updated on every master success and passed into each
                            // CamLineCounters.
                            lastTimeStamp0 = curTimeStamp;

                            if (!UseSimulation)
                            {
                                // With real cameras the master timestamp is taken only when no
                                // skip is pending for it; while skipping, timeStamps[0] keeps its
                                // previous value.
                                if (SkipStripes[0] <= 0) // Can be commented for the Simulation: Makes the line-pattern con
                                {
                                    timeStamps[0] = (long)imageInfo.u64TimestampDevice;
                                }
                            }
                            else
                            {
                                timeStamps[0] = (long)imageInfo.u64TimestampDevice;
                            }
                        }

                        // Success or not, check the rest

                        if (returnCodes[0] != (int)IDSRetVal.IS_TIMED_OUT)
                        {
                            // Counts every master result other than a timeout, error codes
                            // included.
                            TriggersSinceLastMachineStopCounter++;
                            // Hook called after the master result and before the slaves are read.
                            triggerTraversingCamera();

                            // Wait for the slave cameras.
                            for (int i = 1; i < m_uEyes.Length; i++)
                            {
                                // Each slave waits only the short Const timeout.
                                returnCodes[i] = m_uEyes[i].WaitForNextImage(Const.WaitForNextImageSlaveCamerasTimeout, ref lastStripes[i], ref imageIDs[i]);
                                statusFlags[i] = nqEyeStatus.nqEyeStatusFlags.IS_CAP_STATUS_NONE;
                            }

                            // Cleared before evaluation; only no-destination-memory with
                            // unlock-all disabled sets it again.
                            restart = false;

                            // Evaluates every camera's return code in order, master included.
                            for (int i = 0; i < m_uEyes.Length; i++)
                            {
                                if (emergencyError.Active)
                                {
                                    log.Warn("Entering camera result evaluation after EmergencyError after {0}ms", (int)emergencyError.Duration.TotalMilliseconds);
                                }
                                switch (returnCodes[i])
                                {
                                    case (int)IDSRetVal.IS_NO_SUCCESS:
                                        logError(i, string.Format("Camera {0}: WaitForNextImage returned NO_SUCCESS. (General error message.)", i));
                                        CameraErrors.StripeCameras.IS_NO_SUCCESS_Errors++;
                                        break;
                                    case (int)IDSRetVal.IS_SUCCESS:
                                        log.Trace("Camera {0}: WaitForNextImage: imageID = {1}; buffer address: {2}.", i, imageIDs[i], lastStripes[i]);
                                        // The stored ID is modulo the buffer count. Example with 4
                                        // buffers and IDs 1,2,3,4,1: stored 1,2,3,0,1, each
                                        // difference 1; a jump from 2 to 4 gives 2 and a warning.
                                        // After a pause the stored 0 makes ID 1 count as normal.
                                        int idDifference = imageIDs[i] - lastImageIDs[i];
                                        if (idDifference != 1)
                                        {
                                            log.Warn("Camera {0}: WaitForNextImage: imageIDDifference = {1}.", i, idDifference);
                                        }
                                        lastImageIDs[i] = imageIDs[i] % numberOfDriverImageBuggersPerStripeCamera;

                                        if (!UseSimulation)
                                        {
                                            // Slave timestamps follow the same rule as the master:
                                            // taken only when no skip is pending, always in
                                            // simulation.
                                            if (SkipStripes[i] <= 0)
                                            {
                                                m_uEyes[i].GetImageInfo(imageIDs[i], ref imageInfo, imageInfoSize);
                                                timeStamps[i] = (long)imageInfo.u64TimestampDevice;
                                            }
                                        }
                                        else
                                        {
                                            m_uEyes[i].GetImageInfo(imageIDs[i], ref imageInfo, imageInfoSize);
                                            timeStamps[i] = (long)imageInfo.u64TimestampDevice;
                                        }
                                        break;
                                    case (int)IDSRetVal.IS_IO_REQUEST_FAILED:
                                        logError(i, string.Format("Camera {0}: WaitForNextImage returned IO_REQUEST_FAILED. (An IO request from the uEye driver failed.)", i));
                                        CameraErrors.StripeCameras.IS_IO_REQUEST_FAILED_Errors++;
                                        break;
                                    case (int)IDSRetVal.IS_INVALID_PARAMETER:
                                        logError(i, string.Format("Camera {0}: WaitForNextImage returned INVALID_PARAMETER. (One of the submitted parameters is outside the valid range or is not supported for this sensor or is not available in this mode.)", i));
                                        CameraErrors.StripeCameras.IS_INVALID_PARAMETER_Errors++;
                                        break;
                                    case (int)IDSRetVal.IS_INVALID_MEMORY_POINTER: // Invalid memory pointer.
                                        logError(i, string.Format("Camera {0}: WaitForNextImage returned INVALID_MEMORY_POINTER. (Invalid pointer or invalid memory ID.)", i));
                                        CameraErrors.StripeCameras.IS_INVALID_MEMORY_POINTER_Errors++;
                                        break;
                                    case (int)IDSRetVal.IS_CANT_COMMUNICATE_WITH_DRIVER: // Communication with driver failed because no driver is loaded.
                                        logError(i, string.Format("Camera {0}: WaitForNextImage returned CANT_COMMUNICATE_WITH_DRIVER. (Communication with the driver failed because no driver has been loaded.)", i));
                                        CameraErrors.StripeCameras.IS_CANT_COMMUNICATE_WITH_DRIVER_Errors++;
                                        break;
                                    case (int)IDSRetVal.IS_CAPTURE_STATUS:
                                        TubeContracts.Hardware.StripeInfo captureStatusInfo = new TubeContracts.Hardware.StripeInfo(TubeContracts.Hardware.StripeInfoType.Error, i);
                                        // Any capture status marks the emergency record active;
                                        // each reported flag is counted separately below.
                                        emergencyError.Type = TubeContracts.Hardware.EmergencyError.ErrorType.Active;
                                        CameraErrors.StripeCameras.IS_CAP_STATUS_Errors.Total++;
                                        nqEyeStatus.nqEyeStatusFlags status = m_uEyes[i].CaptureStatusAndLogErrors(i, true);
                                        statusFlags[i] = status;
                                        emergencyError.ErrorMessage = status.ToString();
                                        logError(i, string.Format("CAPTURE_STATUS Error {0} in WaitForNextImage (Camera {1}); imageID = {2}; buffer address: 0x{3:x}.", status, i, imageIDs[i], lastStripes[i]));
                                        if (status == nqEyeStatus.nqEyeStatusFlags.IS_CAP_STATUS_NONE)
                                        {
                                            CameraErrors.StripeCameras.IS_CAP_STATUS_Errors.NONE_Errors++;
                                        }
                                        if (status.HasFlag(nqEyeStatus.nqEyeStatusFlags.IS_CAP_STATUS_API_NO_DEST_MEM))
                                        {
                                            CameraErrors.StripeCameras.IS_CAP_STATUS_Errors.IS_CAP_STATUS_API_NO_DEST_MEM_Errors++;
                                            // Unlock-all sets allStripeBuffersLocked, visible
                                            // through AllStripeBuffersLocked, and logs any buffers
                                            // still locked.
                                            if (stripeCameraSettings.UnlockAllBuffersOnAPINoDestMem)
                                            {
                                                allStripeBuffersLocked = true;
                                                log.Info("Camera {0}: Trying to unlock all buffers.", i);

                                                int nNumLockedBuffers = m_uEyes[i].UnlockAllImageBuffers();

                                                if (nNumLockedBuffers == 0)
                                                {
                                                    log.Info("Camera {0}: All buffers were unlocked.", i);
                                                }
                                                else
                                                {
                                                    string message = string.Format("Camera {0}: {1} of {2} buffers are still locked.", i, nNumLockedBuffers, numberOfDriverImageBuggersPerStripeCamera);
                                                    logError(i, message);
                                                }
                                            }
                                            else
                                            {
                                                // Without unlock-all, restart is set and the buffer
                                                // pointer cleared, so UnlockAllBuffers skips it
                                                // while the frame still counts as usable.
                                                restart = true;
                                                lastStripes[i] = IntPtr.Zero;
                                            }
                                        }
                                        if (status.HasFlag(nqEyeStatus.nqEyeStatusFlags.IS_CAP_STATUS_API_IMAGE_LOCKED))
                                        {
                                            CameraErrors.StripeCameras.IS_CAP_STATUS_Errors.IS_CAP_STATUS_API_IMAGE_LOCKED_Errors++;
                                        }
                                        if (status.HasFlag(nqEyeStatus.nqEyeStatusFlags.IS_CAP_STATUS_DRV_OUT_OF_BUFFERS))
                                        {
                                            CameraErrors.StripeCameras.IS_CAP_STATUS_Errors.IS_CAP_STATUS_DRV_OUT_OF_BUFFERS_Errors++;
                                        }
                                        if (status.HasFlag(nqEyeStatus.nqEyeStatusFlags.IS_CAP_STATUS_DRV_DEVICE_NOT_READY) || status.HasFlag(nqEyeStatus.nqEyeStatusFlags.IS_CAP_STATUS_USB_TRANSFER_FAILED))
                                        {
                                            if (status.HasFlag(nqEyeStatus.nqEyeStatusFlags.IS_CAP_STATUS_DRV_DEVICE_NOT_READY))
                                            {
                                                CameraErrors.StripeCameras.IS_CAP_STATUS_Errors.IS_CAP_STATUS_DRV_DEVICE_NOT_READY_Errors++;
                                            }
                                            else
                                            {
                                                CameraErrors.StripeCameras.IS_CAP_STATUS_Errors.IS_CAP_STATUS_USB_TRANSFER_FAILED_Errors++;
                                            }

                                            // With ReconnectTimeout_ms of 0 or less no reconnect
                                            // is tried.
                                            if (ReconnectTimeout_ms > 0)
                                            {
                                                log.Warn("Lost Camera! Waiting up to {0} milliseconds for for camera {1} is available again.", ReconnectTimeout_ms, i);
                                                DateTime now = DateTime.Now;
                                                TimeSpan took = TimeSpan.Zero;
                                                int retryCount = 0;
                                                int retRetry;
                                                bool timeout;
                                                // Retries short waits until success or until
                                                // ReconnectTimeout_ms passes; with 2000 ms and each
                                                // retry timing out after 64 ms, about 32 retries
                                                // run.
                                                do
                                                {
                                                    retryCount++;
                                                    retRetry = m_uEyes[i].WaitForNextImage(Const.WaitForNextImageSlaveCamerasTimeout, ref lastStripes[i], ref imageIDs[i]);
                                                    took = DateTime.Now - now;
                                                    timeout = took.TotalMilliseconds > ReconnectTimeout_ms;

                                                    log.Warn("WaitForNextImage-Retry #{0} returned 0x{4:x} took ovarall {1}ms. Result Buffer 0x{2:x}, image ID {3}", retryCount, (int)took.TotalMilliseconds, lastStripes[i], imageIDs[i], retRetry);
                                                } while (!timeout && retRetry != (int)IDSRetVal.IS_SUCCESS);

                                                // Only reconfgure if we have a CP controller. It may happen, that reconnect takes so long, that I2C vanishes.
                                                if (MasterCamera.PortType == SerialPortType.sptxCP)
                                                {
                                                    // Needs a non-null MasterCamera.
                                                    MasterCamera.ConfigureGPIOforI2C();
                                                }

                                                // On reconnect the retry result replaces the code
                                                // and the same camera is evaluated again, normally
                                                // through IS_SUCCESS; the continue skips this
                                                // attempt's takeNextPicture update.
                                                if (!timeout)
                                                {
                                                    log.Info("Camera {0} seems to be reconnected after {1} milliseconds.", i, took.TotalMilliseconds);
                                                    returnCodes[i] = retRetry;

                                                    emergencyError.Stop = GetTickCount64();
                                                    emergencyError.RepeatHeight = rollSettings.PhysicalRepeatHeight_mm;

                                                    captureStatusInfo.Data = emergencyError;
                                                    stripeInfos.Add(captureStatusInfo);

                                                    // evaluate the result of this camera again
                                                    i--;
                                                    continue;
                                                }
                                                else
                                                {
                                                    log.Info("Camera {0} seems to be still not available after wait time of {1} milliseconds.", i, ReconnectTimeout_ms);
                                                }
                                            }
                                        }
                                        if (status.HasFlag(nqEyeStatus.nqEyeStatusFlags.IS_CAP_STATUS_DEV_TIMEOUT))
                                        {
                                            CameraErrors.StripeCameras.IS_CAP_STATUS_Errors.IS_CAP_STATUS_DEV_TIMEOUT_Errors++;
                                        }
                                        if (status.HasFlag(nqEyeStatus.nqEyeStatusFlags.IS_CAP_STATUS_ETH_BUFFER_OVERRUN))
                                        {
                                            CameraErrors.StripeCameras.IS_CAP_STATUS_Errors.IS_CAP_STATUS_ETH_BUFFER_OVERRUN_Errors++;
                                        }
                                        if (status.HasFlag(nqEyeStatus.nqEyeStatusFlags.IS_CAP_STATUS_ETH_MISSED_IMAGES))
                                        {
                                            CameraErrors.StripeCameras.IS_CAP_STATUS_Errors.IS_CAP_STATUS_ETH_MISSED_IMAGES_Errors++;
                                        }
                                        log.Warn("Camera {0}: CAPTURE_STATUS Error handled without retry.", i, imageIDs[i], lastStripes[i]);
                                        emergencyError.Stop = GetTickCount64();
                                        emergencyError.RepeatHeight = rollSettings.PhysicalRepeatHeight_mm;
                                        captureStatusInfo.Data = emergencyError;
                                        stripeInfos.Add(captureStatusInfo);
                                        break;
                                    // Only slaves reach here, because a master timeout skips this
                                    // whole evaluation block.
                                    case (int)IDSRetVal.IS_TIMED_OUT:
                                        if (firstErrorsEvaluated[i])
                                        {
                                            log.Error("Camera {0}: WaitForNextImage timed out although a trigger took place.", i);
                                            firstErrorsEvaluated[i] = false;
                                        }
                                        CameraErrors.StripeCameras.IS_TIMED_OUT_Errors++;
                                        masterIsFaulty = true;
                                        stripeInfos.Add(new TubeContracts.Hardware.StripeInfo(TubeContracts.Hardware.StripeInfoType.TimeOut, i));
                                        break;
                                    default:
                                        logError(i, string.Format("Camera {0}: WaitForNextImage returned error code: {1}.", i, returnCodes[i]));
                                        CameraErrors.StripeCameras.UNKNOWN_Errors++;
                                        break;
                                }
                                // A camera that did not time out has its first-timeout log
                                // rearmed.
                                firstErrorsEvaluated[i] = returnCodes[i] != (int)IDSRetVal.IS_TIMED_OUT;

                                // A camera counts as usable on success, or on no destination
                                // memory when unlock-all is disabled.
                                takeNextPicture &= (returnCodes[i] == (int)IDSRetVal.IS_SUCCESS)
                                    || ((returnCodes[i] == (int)IDSRetVal.IS_CAPTURE_STATUS)
                                        && (statusFlags[i].HasFlag(nqEyeStatus.nqEyeStatusFlags.IS_CAP_STATUS_API_NO_DEST_MEM))
                                        && !stripeCameraSettings.UnlockAllBuffersOnAPINoDestMem);
                            }

                            if (emergencyError.Active)
                            {
                                log.Warn("Exiting result evaluation with EmergencyError after {0}ms", (int)emergencyError.Duration.TotalMilliseconds);
                            }

                            // Secure transition time for skipIdsTimingMeasure after error in the cylce before.
                            if (masterIsFaulty)
                            {
                                // A faulty master or slave clears the estimates and rearms the
                                // three-frame settling count.
                                for (int i = 0; i < NumberOfStripeCamerasExpected; i++)
                                {
                                    detectMissedStripes[i] = 0;
                                }
                                skipIdsTimingMeasure = 3;
                            }

                            // While skip stripes are pending outside simulation, the frames are
                            // released unread and each pending skip counter is decremented.
                            if (TotalSkipStripes <= 0 || UseSimulation)
                            {
                                // While skips are pending outside simulation, the else branch
                                // below releases frames unread instead.
                                if (takeNextPicture)
                                {
                                    // Missed-trigger checks run only for real cameras and when no
                                    // restart is pending.
                                    if (!restart && !UseSimulation)
                                    {
                                        // The missed triggers are only checked in timestamp mode.
                                        if (skipIdsTimingMeasure <= 0 && currentSpeed_m_per_sec >= minSpeedMissedTriggerDetect_m_per_sec)
                                        {
                                            // Detection needs the settling count at 0 and at least
                                            // the minimum speed.
                                            bool emergencyErrorDetected = false;

                                            for (int i = 0; i < NumberOfStripeCamerasExpected; i++)
                                            {
                                                timeStampDiff[i] = timeStamps[i] - lastTimeStamps[i];

                                                // Missed triggers estimated from the ratio of this
                                                // interval to the previous one minus 1. Example:
                                                // previous 10,000, now 30,000 gives 2; 21,000 gives
                                                // 1.1, rounded to 1; 14,000 gives 0.4, rounded to 0.
                                                double dVal = ((double)timeStampDiff[i]) / (lastTimeStampDiff[i] * 1.0) - 1.0;

                                                // The estimate is used only with a hardware camera
                                                // timer, detection enabled and a non-zero previous
                                                // interval; otherwise it is 0.
                                                if ((AuxiliaryFunctions.nqTubeScanVersion.HasHardwareCameraTimer || UseSimulation) &&
                                                    EnableMissingTriggerDetection && lastTimeStampDiff[i] != 0)
                                                {
                                                    detectMissedStripes[i] = (int)Math.Round(dVal);
                                                }
                                                else
                                                {
                                                    detectMissedStripes[i] = 0;
                                                }

                                                // A shorter interval gives a negative estimate,
                                                // clamped to 0.
                                                if (detectMissedStripes[i] < 0)
                                                {
                                                    detectMissedStripes[i] = 0;
                                                }

                                                CameraErrors.StripeCameras.TIMING_Errors += detectMissedStripes[i];

                                                if (detectMissedStripes[i] > 0)
                                                {
                                                    log.Warn($"Missed trigger detected. Count {detectMissedStripes[i]}, cam. index {i}, curr. timestamp diff. {timeStampDiff[i]}, last. timestamp diff. {lastTimeStampDiff[i]}, curr. timestamp {timeStamps[i]}, last. timestamp {lastTimeStamps[i]}, dVal {dVal}, speed m/min {currentSpeed_m_per_sec * 60}");
                                                    // Reaching the shared threshold marks the record
                                                    // active with stop time and repeat height.
                                                    if (detectMissedStripes[i] >= uEyeThreadClass.Const.MissedTriggerAsEmergencyError)
                                                    {
                                                        emergencyError.Type = TubeContracts.Hardware.EmergencyError.ErrorType.Active;
                                                        emergencyError.ErrorMessage = "Missed Trigger";

                                                        emergencyError.Stop = GetTickCount64();
                                                        emergencyError.RepeatHeight = rollSettings.PhysicalRepeatHeight_mm;

                                                        emergencyErrorDetected = true;
                                                    }
                                                }

                                                // The current interval becomes the reference even
                                                // after a gap: following 30,000, a normal 10,000
                                                // gives about -0.67, rounds to -1 and is clamped to
                                                // 0.
                                                lastTimeStampDiff[i] = timeStampDiff[i];
                                                lastTimeStamps[i] = timeStamps[i];
                                            }

                                            if (emergencyErrorDetected)
                                            {
                                                stripeInfos.Add(new TubeContracts.Hardware.StripeInfo(TubeContracts.Hardware.StripeInfoType.Error, -1, emergencyError));
                                            }
                                        }
                                        else
                                        {
                                            // While settling, real cameras only record intervals
                                            // without estimating.
                                            if (!UseSimulation)
                                            {
                                                for (int i = 0; i < NumberOfStripeCamerasExpected; i++)
                                                {
                                                    timeStampDiff[i] = timeStamps[i] - lastTimeStamps[i];
                                                    lastTimeStampDiff[i] = timeStampDiff[i];
                                                    lastTimeStamps[i] = timeStamps[i];
                                                    detectMissedStripes[i] = 0;
                                                }
                                            }

                                            // At speed the count goes 3, 2, 1, 0 and detection
                                            // starts on the fourth qualifying frame; below speed
                                            // it is reset to 3.
                                            if (currentSpeed_m_per_sec >= minSpeedMissedTriggerDetect_m_per_sec)
                                            {
                                                skipIdsTimingMeasure--;
                                            }
                                            else
                                            {
                                                skipIdsTimingMeasure = 3;
                                            }
                                        }
                                    }

                                    if (stripeInfo is not null)
                                    {
                                        stripeInfo.Data = DateTime.Now;
                                        stripeInfos.Add(stripeInfo);
                                        stripeInfo = null;
                                    }

                                    // The buffers are handed over in IDSStripe wrappers and not
                                    // unlocked on this path, unlike the two UnlockAllBuffers
                                    // paths.
                                    controlLineInfo = new CamLineCounters(controlLineInfo, detectMissedStripes, GetIDSStripes(lastStripes), stripeInfos, m_StripeHeight, lastTimeStamp0);
                                    doEventCameraFrame(controlLineInfo);
                                    stripeInfos.Clear();

                                    for (int i = 0; i < NumberOfStripeCamerasExpected; i++)
                                    {
                                        detectMissedStripes[i] = 0;
                                    }
                                }
                                else
                                {
                                    // An incomplete set is released unread and nothing is passed
                                    // on.
                                    UnlockAllBuffers(lastStripes);
                                }
                            }
                            else
                            {
                                // Skip handling: frames are released and each pending count drops
                                // by one. Example: {2,0,1} with total 3 becomes {1,0,0} with total
                                // 1, then {0,0,0}, after which normal processing resumes.
                                UnlockAllBuffers(lastStripes);

                                if (!UseSimulation)
                                {
                                    for (int i = 0; i < m_uEyes.Length; i++)
                                    {
                                        if (SkipStripes[i] > 0)
                                        {
                                            SkipStripes[i]--;
                                        }
                                    }
                                    TotalSkipStripes = SkipStripes.Sum();
                                }
                            }
                        }

                        if (emergencyError.Active)
                        {
                            log.Warn("Finished Camera Reading with EmergencyError after {0}ms", (int)emergencyError.Duration.TotalMilliseconds);
                        }


                        // ##TubeAccessStripeCameraAll##
                    }
                }

                // Wait to execute MessageToGui.
                Thread.Sleep(1000);

                // Set after the one-second sleep, as in the VISION loop.
                CurrentStripeCameraState = uEyeThreadState.STOPPED;
            }
            catch (Exception ex)
            {
                CurrentStripeCameraState = uEyeThreadState.ERROR;
                log.Error(ex, "StripeCameraThreadFunction error");

                string threadName = Thread.CurrentThread.Name;

                (SynchronizationContext.Current ?? new SynchronizationContext()).Post(
                    new SendOrPostCallback(delegate (object state)
                    {
                        nqExceptionHandler.HandleExceptionWithID(threadName, ex, threadID);
                    }),
                    null);
            }

            m_cameraEventService.SetCameraThread(null);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="aLocateLedsLive">used in <see cref="SetLedsParams"/></param>
        /// <param name="aLocateLedsInCalibrationMode">used in <see cref="SetLedsParams"/> and in <see cref="SynchroniseLeds"/></param>
        public void SetLedsParams(bool aLocateLedsLive, bool aLocateLedsInCalibrationMode)
        {
            Controller.SetLedsParams(aLocateLedsLive, aLocateLedsInCalibrationMode);
        }

        /// <summary>
        /// Control lines
        /// </summary>
        public void InitializeIlluminationOnFpga()
        {
            Controller.InitializeIlluminationOnFpga();
        }

        /// <summary>
        /// Thread for Traversing Camera main purpose live view
        /// </summary>
        /// <param name="aThreadId">a unique identifyer</param>
        [HandleProcessCorruptedStateExceptions]
        private void TraversingCameraThreadMain(int aThreadId)
        {
            // Traversing errors go to the log and to CrashDiagnostic.
            void logError(string err)
            {
                log.Error(err);
                CrashDiagnostic.Add("TraversingCameraError:", err);
            }
            int threadID = aThreadId;
            log.Info("New traversing camera thread with sequency ID {0} is started.", threadID);

            try
            {
                // Issue #10822: Copying the calibration may fail
                doEventTraversingCameraThreadInitialized();
                // Without a traversing camera the loop is skipped: the state goes straight to
                // STOPPED and the finally block still signals.
                if (TraversingCamera != null)
                {
                    // The thread begins in the pause branch.
                    desiredTraversingCameraState = uEyeThreadState.PAUSED;
                    while (desiredTraversingCameraState != uEyeThreadState.STOPPED)
                    {
                        if (desiredTraversingCameraState == uEyeThreadState.PAUSED)
                        {
                            // Each time the pause branch runs, live video is stopped, buffers
                            // unlocked and the queue closed.
                            TraversingCamera.StopLiveVideo(uEyeConstants.IS_FORCE_VIDEO_STOP);
                            TraversingCamera.UnlockAllImageBuffers();
                            TraversingCamera.ExitImageQueue();

                            // On the first pass from UNINITIALIZED the thread asks itself for
                            // STARTED, so capture begins without an external request.
                            if (CurrentTraversingCameraState == uEyeThreadState.UNINITIALIZED)
                            {
                                // re initialize this thread
                                desiredTraversingCameraState = uEyeThreadState.STARTED;
                            }

                            CurrentTraversingCameraState = uEyeThreadState.PAUSED;

                            // Polls every 250 ms; the restart flag turns the pause into a STARTED
                            // request.
                            while (desiredTraversingCameraState == uEyeThreadState.PAUSED)
                            {
                                Thread.Sleep(250);
                                if (m_restartEVCameraAfterTimeout == true)
                                {
                                    m_restartEVCameraAfterTimeout = false;
                                    desiredTraversingCameraState = uEyeThreadState.STARTED;
                                }
                            }

                            if (desiredTraversingCameraState == uEyeThreadState.STARTED)
                            {
                                // Get the image memory information - used when not connected: this case is not uses ...
                                TraversingCamera.InitImageQueue();

                                // Start capturing ... automatically when connected
                                TraversingCamera.CaptureVideo();

                                // STARTED is reported only after the queue and capture are set up
                                // again.
                                CurrentTraversingCameraState = uEyeThreadState.STARTED;
                            }
                        }
                        else if (desiredTraversingCameraState == uEyeThreadState.STARTED)
                        {
                            bool doCapture = true;
                            // In forced-trigger simulation each capture waits for a
                            // TraversingCameraForceTrigger signal and skips the pass when none
                            // arrives in time.
                            if (ForceUseRealTraversingCameraDuringSimulation)
                            {
                                if (!TraversingCameraForceTrigger.WaitOne(m_HardwareSettings.TraversingCameraWaitForNextImageTimeout_ms, false))
                                {
                                    doCapture = false;
                                }
                                else
                                {
                                    TraversingCamera.ForceTrigger();
                                }
                            }

                            if (doCapture)
                            {
                                int imageID = 0;
                                IntPtr lastImage = IntPtr.Zero;
                                int ret = TraversingCamera.WaitForNextImage((uint)m_HardwareSettings.TraversingCameraWaitForNextImageTimeout_ms, ref lastImage, ref imageID);
                                switch (ret)
                                {
                                    case (int)IDSRetVal.IS_NO_SUCCESS:
                                        logError("Traversing Camera: WaitForNextImage returned NO_SUCCESS. (General error message.)");
                                        CameraErrors.TraversingCamera.IS_NO_SUCCESS_Errors++;
                                        break;
                                    case (int)IDSRetVal.IS_SUCCESS:
                                        // The buffer is unlocked right after the switch, so the
                                        // handler must be done with lastImage when it returns.
                                        doEventTraversingCameraFrame(lastImage);
                                        m_alreadySucceeded = true;
                                        m_FirstStart = false;
                                        m_consecutiveTimeoutCount = 0;
                                        break;
                                    case (int)IDSRetVal.IS_CAPTURE_STATUS:
                                        CameraErrors.TraversingCamera.IS_CAP_STATUS_Errors.Total++;
                                        logError(string.Format("uEyeThread.TraversingCameraThreadMain: WaitForNextImage returned CAPTURE_STATUS; imageID = {0}; buffer address: {1}.", imageID, lastImage));
                                        nqEyeStatus.nqEyeStatusFlags status = nqEyeStatus.CaptureStatusAndLogErrors((nqEye)TraversingCamera, -1, true, true);
                                        if (status == nqEyeStatus.nqEyeStatusFlags.IS_CAP_STATUS_NONE)
                                        {
                                            CameraErrors.TraversingCamera.IS_CAP_STATUS_Errors.NONE_Errors++;
                                        }
                                        if (status.HasFlag(nqEyeStatus.nqEyeStatusFlags.IS_CAP_STATUS_API_NO_DEST_MEM))
                                        {
                                            CameraErrors.TraversingCamera.IS_CAP_STATUS_Errors.IS_CAP_STATUS_API_NO_DEST_MEM_Errors++;

                                            // Sets the flag exposed by AllTraversingBuffersLocked;
                                            // pausing the stripe cameras clears it.
                                            allTraversingBuffersLocked = true;
                                            log.Info("Traversing Camera: Trying to unlock all buffers.");

                                            int nNumLockedBuffers = TraversingCamera.UnlockAllImageBuffers();

                                            if (nNumLockedBuffers == 0)
                                            {
                                                log.Info("Traversing Camera: All buffers were unlocked.");
                                            }
                                            else
                                            {
                                                string message = string.Format("Traversing Camera: {0} of {1} buffers are still locked.", nNumLockedBuffers, numberOfDriverImageBuggersForTraversingCamera);
                                                logError(message);
                                            }
                                        }
                                        if (status.HasFlag(nqEyeStatus.nqEyeStatusFlags.IS_CAP_STATUS_API_IMAGE_LOCKED))
                                        {
                                            CameraErrors.TraversingCamera.IS_CAP_STATUS_Errors.IS_CAP_STATUS_API_IMAGE_LOCKED_Errors++;
                                        }
                                        if (status.HasFlag(nqEyeStatus.nqEyeStatusFlags.IS_CAP_STATUS_DRV_OUT_OF_BUFFERS))
                                        {
                                            CameraErrors.TraversingCamera.IS_CAP_STATUS_Errors.IS_CAP_STATUS_DRV_OUT_OF_BUFFERS_Errors++;
                                        }
                                        if (status.HasFlag(nqEyeStatus.nqEyeStatusFlags.IS_CAP_STATUS_DRV_DEVICE_NOT_READY))
                                        {
                                            CameraErrors.TraversingCamera.IS_CAP_STATUS_Errors.IS_CAP_STATUS_DRV_DEVICE_NOT_READY_Errors++;
                                        }
                                        if (status.HasFlag(nqEyeStatus.nqEyeStatusFlags.IS_CAP_STATUS_USB_TRANSFER_FAILED))
                                        {
                                            CameraErrors.TraversingCamera.IS_CAP_STATUS_Errors.IS_CAP_STATUS_USB_TRANSFER_FAILED_Errors++;
                                        }
                                        if (status.HasFlag(nqEyeStatus.nqEyeStatusFlags.IS_CAP_STATUS_DEV_TIMEOUT))
                                        {
                                            CameraErrors.TraversingCamera.IS_CAP_STATUS_Errors.IS_CAP_STATUS_DEV_TIMEOUT_Errors++;
                                        }
                                        if (status.HasFlag(nqEyeStatus.nqEyeStatusFlags.IS_CAP_STATUS_ETH_BUFFER_OVERRUN))
                                        {
                                            CameraErrors.TraversingCamera.IS_CAP_STATUS_Errors.IS_CAP_STATUS_ETH_BUFFER_OVERRUN_Errors++;
                                        }
                                        if (status.HasFlag(nqEyeStatus.nqEyeStatusFlags.IS_CAP_STATUS_ETH_MISSED_IMAGES))
                                        {
                                            CameraErrors.TraversingCamera.IS_CAP_STATUS_Errors.IS_CAP_STATUS_ETH_MISSED_IMAGES_Errors++;
                                        }
                                        break;
                                    case (int)IDSRetVal.IS_IO_REQUEST_FAILED:
                                        logError("Traversing Camera: WaitForNextImage returned IO_REQUEST_FAILED. (An IO request from the uEye driver failed.)");
                                        CameraErrors.TraversingCamera.IS_IO_REQUEST_FAILED_Errors++;
                                        break;
                                    case (int)IDSRetVal.IS_INVALID_PARAMETER:
                                        logError("Traversing Camera: WaitForNextImage returned INVALID_PARAMETER. (One of the submitted parameters is outside the valid range or is not supported for this sensor or is not available in this mode.)");
                                        CameraErrors.TraversingCamera.IS_INVALID_PARAMETER_Errors++;
                                        break;
                                    case (int)IDSRetVal.IS_INVALID_MEMORY_POINTER: // Invalid memory pointer.
                                        logError("Traversing Camera: WaitForNextImage returned INVALID_MEMORY_POINTER. (Invalid pointer or invalid memory ID.)");
                                        CameraErrors.TraversingCamera.IS_INVALID_MEMORY_POINTER_Errors++;
                                        break;
                                    case (int)IDSRetVal.IS_CANT_COMMUNICATE_WITH_DRIVER: // Communication with driver failed because no driver is loaded.
                                        logError("Traversing Camera: WaitForNextImage returned CANT_COMMUNICATE_WITH_DRIVER. (Communication with the driver failed because no driver has been loaded.)");
                                        CameraErrors.TraversingCamera.IS_CANT_COMMUNICATE_WITH_DRIVER_Errors++;
                                        break;
                                    case (int)IDSRetVal.IS_TIMED_OUT: //can happen if machine is not yet ready after start of new roll ... we do not do anything and just try to do next timeout
                                        log.Trace("uEyeThread.TraversingCameraThreadMain: WaitForNextImage timed out although a trigger took place.");
                                        CameraErrors.TraversingCamera.IS_TIMED_OUT_Errors++;
                                        // Timeouts while the machine stands still are not counted.
                                        if (!tsProductionData.Instance.MachineStopped)
                                        {
                                            m_consecutiveTimeoutCount++;
                                        }
                                        // One of the two flags is true with every value they take
                                        // in this class, so a restart happens when the count
                                        // exceeds 10, i.e. on the 11th consecutive counted
                                        // timeout, and again on each later one until a success
                                        // resets the count.
                                        if (!(m_FirstStart || m_alreadySucceeded) || m_consecutiveTimeoutCount > 10)
                                        {
                                            // Pausing stops video and buffers; within about 250 ms
                                            // the flag turns the pause back into STARTED and
                                            // capture restarts.
                                            desiredTraversingCameraState = uEyeThreadState.PAUSED;
                                            m_restartEVCameraAfterTimeout = true;

                                        }
                                        break;
                                    default:
                                        log.Error("uEyeThread.TraversingCameraThreadMain: WaitForNextImage returned error code: {1}.", 0, ret);
                                        CameraErrors.TraversingCamera.UNKNOWN_Errors++;
                                        break;
                                }

                                // Now unlock the buffer again
                                TraversingCamera.UnlockSeqBuf(-1, lastImage);
                            }
                        }
                    }
                }

                // Reached after the loop ends or when no traversing camera exists.
                CurrentTraversingCameraState = uEyeThreadState.STOPPED;
            }
            catch(Exception ex)
            {
                CurrentTraversingCameraState = uEyeThreadState.ERROR;
                log.Error(ex, "TraversingCameraThreadMain error");

                string threadName = Thread.CurrentThread.Name;

                (SynchronizationContext.Current ?? new SynchronizationContext()).Post(
                    new SendOrPostCallback(delegate (object state)
                    {
                        nqExceptionHandler.HandleExceptionWithID(threadName, ex, threadID);
                    }), 
                    null);
            }
            finally
            {
                // Runs on every exit, including errors and the no-camera case, so ExitAllCameras'
                // wait always ends.
                doEventTraversingCameraThreadFinished();
                TraversingCameraMayBeClosed.Set();
            }
        }

        private void InitAllCameras(IHardwareSettings hardwareSettings,
                                    Dictionary<byte, SerialPortType> aPortType,
                                    int aReconnectTimeout_ms,
                                    int aEncoderOffset,
                                    int aEncoderStripeHeightCorrected_pulses,
                                    uint aStripeCameraShutterMode,
                                    nqEyeColorConverter aStripeCameraCcMode,
                                    nqEyeColorConverter aTraversingCameraCcMode,
                                    uint aMaxPixelClock,
                                    int aNoOfStripeBuffers,
                                    bool aStripeCameraLeftRightMirror,
                                    bool aStripeCameraUpDownMirror,
                                    ref int aStripeHeightPerCamera,
                                    int aGlobalStripeOffset,
                                    int[] aStripeOffsets,
                                    int aHiddenCameraAoiExtensionBottom,
                                    int aStripeMaxMemoryHeightPerCamera,
                                    out uint aCameraPixelClock,
                                    bool aForceUseRealTraversingCameraDuringSimulation,
                                    bool aGD_StartParams_TcGuiSimulation,
                                    int[] aCameraMasterGains,
                                    bool[] aCameraGainBoosts,
                                    int aNumberOfCameraDriverImageBuffersForTraversingCamera,
                                    int aStripeCameraColorSaturationU,
                                    int aStripeCameraColorSaturationV,
                                    bool aSoftwareTriggerForTraversingCameraEnabled,
                                    bool aTraversingCameraLeftRightMirror,
                                    bool aTraversingCameraUpDownMirror,
                                    int aTraversingCameraMasterGainFactor,
                                    int aStripeCameraHShift,
                                    int aStripeCameraVShift,
                                    int correctionOffset,
                                    int correctionExpansion)
        {
            // Values come from the hardwareSettings argument, not from the registry field.
            int numberOfStripeCamerasExpected = hardwareSettings.NumberOfStripeCamerasExpected;
            int fullNumberOfCamerasExpected = hardwareSettings.FullNumberOfCamerasExpected;
            bool traversingCameraExpected = hardwareSettings.TraversingCameraExpected;

            // Camera roles are decided by serial number: one traversing serial, an ordered list of
            // stripe serials and a master serial.
            string traversingCameraSerialNumber = hardwareSettings.CameraSerialNumberOfTraversingCamera;
            string[] stripeCameraSerialNumbers = hardwareSettings.CameraSerialNumbers;

            ReconnectTimeout_ms = aReconnectTimeout_ms;
            ForceUseRealTraversingCameraDuringSimulation = aForceUseRealTraversingCameraDuringSimulation;

            // On re-initialization, cameras left open from an earlier run are closed first.
            if (m_uEyes != null)
            {
                foreach (nqEye camera in m_uEyes)
                {
                    if (camera != null && camera.IsOpen())
                    {
                        log.Warn("uEyeThread.CameraInit: A stripe camera is already open.");
                        camera.ExitCamera();
                    }
                }
            }

            if (TraversingCamera != null && TraversingCamera.IsOpen())
            {
                log.Warn("uEyeThread.CameraInit: The Traversing camera is already open.");
                TraversingCamera.ExitCamera();
            }

            // Create a stripe camera array for all non traversing camera objects
            m_uEyes = new nqEye[numberOfStripeCamerasExpected];

            // For all that don't match the stripe camera serial numbers and the traversing camera serial number
            List<nqEye> unexpectedCameras = new List<nqEye>();
            // 1-based stripe IDs not yet matched to a camera; with 3 stripe cameras it starts as
            // [1, 2, 3].
            List<int> openCameraIDs = Enumerable.Range(1, m_uEyes.Length).ToList();

            int numberOfCamerasFound = 0;
            int[] cameraIDs;
            // Real mode queries the camera list twice: first for the count, then with an array of
            // that size. Simulation assumes the full expected count with IDs 1 to N.
            if (!nqEyeSimulation.UseSimulation)
            {
                UEYE_CAMERA_LIST uei = new UEYE_CAMERA_LIST();
                uei.dwCount = 0;
                GetCameraList(ref uei); // Get camera count
                uei.uci = new UEYE_CAMERA_INFO[uei.dwCount];
                GetCameraList(ref uei);
                numberOfCamerasFound = (int)uei.dwCount;
                cameraIDs = uei.uci.Select(x => (int)x.dwDeviceID).ToArray();
            }
            else
            {
                numberOfCamerasFound = fullNumberOfCamerasExpected;
                cameraIDs = Enumerable.Range(1, fullNumberOfCamerasExpected).ToArray();
            }

            // The process name is compared in lower case; in VISION mode inside the calibration
            // process no camera is opened directly.
            if (VISION && Process.GetCurrentProcess().ProcessName.ToLower() == "tubecalibration")
            {
                // The old IDS SDK is not thread safe.
                // The activation of the channles in the calibration application will fail until the program is closed.
                numberOfCamerasFound = 0;
            }

            // Init cameras
            for (int i = 0; i < numberOfCamerasFound; i++)
            {
                int cameraID = cameraIDs[i];
                // A first guess only: the last ID is treated as traversing when one is expected;
                // the serial check below sets the final role.
                nqEye.CameraModes ccd = (traversingCameraExpected && (cameraID == fullNumberOfCamerasExpected)) ? nqEye.CameraModes.Traversing : nqEye.CameraModes.Stripe;

                nqEye camera;
                // With a real traversing camera forced during simulation, the last ID is opened as
                // a real camera with device ID 1.
                if (aForceUseRealTraversingCameraDuringSimulation && nqEyeSimulation.UseSimulation && cameraID == fullNumberOfCamerasExpected)
                {
                    log.Info("uEyeThread.CameraInit: Initializing real traversing camera in TubeScan simulation mode.");
                    camera = nqEye.CreateRealCamera(ccd, 1, aStripeCameraHShift, aStripeCameraVShift, aHiddenCameraAoiExtensionBottom, aPortType);
                }
                else if (cameraID == fullNumberOfCamerasExpected && nqEyeSimulation.UseSimulation && !traversingCameraExpected && aGD_StartParams_TcGuiSimulation)
                {
                    camera = nqEye.CreateSimulatedCamera(ccd, cameraID, aStripeCameraHShift, aStripeCameraVShift, aHiddenCameraAoiExtensionBottom, aNoOfStripeBuffers, aNumberOfCameraDriverImageBuffersForTraversingCamera);
                }
                else if (!nqEyeSimulation.UseSimulation)
                {
                    camera = nqEye.CreateRealCamera(ccd, cameraID, aStripeCameraHShift, aStripeCameraVShift, aHiddenCameraAoiExtensionBottom, aPortType);
                }
                else
                {
                    camera = nqEye.CreateSimulatedCamera(ccd, cameraID, aStripeCameraHShift, aStripeCameraVShift, aHiddenCameraAoiExtensionBottom, aNoOfStripeBuffers, aNumberOfCameraDriverImageBuffersForTraversingCamera);
                }

                string actualCameraSerialNumber = camera.GetSerialNumber();

                // The traversing serial is checked first; otherwise the position in
                // CameraSerialNumbers gives the stripe index, and the master is recognised by its
                // own serial.
                if (traversingCameraExpected && actualCameraSerialNumber == traversingCameraSerialNumber)
                {
                    log.Info("uEyeThread.CameraInit: The current camera is the traversing camera.");
                    camera.CameraMode = nqEye.CameraModes.Traversing;
                    TraversingCamera = camera;
                }
                else
                {
                    // IndexOf returns the first match; index i becomes camera ID i + 1.
                    int cameraIndex = Array.IndexOf(stripeCameraSerialNumbers, actualCameraSerialNumber);

                    if (cameraIndex != -1)
                    {
                        log.Info("uEyeThread.CameraInit: The current camera is the stripe camera with TubeScan's camera ID {0}.", cameraIndex + 1);
                        camera.CameraMode = nqEye.CameraModes.Stripe;
                        m_uEyes[cameraIndex] = camera;

                        openCameraIDs.Remove(cameraIndex + 1);

                        if (actualCameraSerialNumber == hardwareSettings.CameraSerialNumberOfMaster)
                        {
                            // The master may configure GPIO for I2C during initialization; this is
                            // withdrawn at the end of InitAllCameras.
                            m_uEyes[cameraIndex].AllowConfigureGPIOforI2C = true;
                            MasterCamera = camera;
                        }
                    }
                    else
                    {
                        log.Warn("uEyeThread.CameraInit: Camera '{0}' is an unknown camera.", actualCameraSerialNumber);
                        unexpectedCameras.Add(camera);
                    }
                }
            }

            // Associate unknown cameras with the camera IDs of unassigned stripe cameras
            while (unexpectedCameras.Count > 0)
            {
                // Unknown cameras fill free IDs in ascending order, and that slot in the caller's
                // serial, gain, boost and offset arrays is overwritten. Example: serials {A,B,C}
                // with A, C and X found: X becomes camera 2, slot 2 gets serial X, gain 0, boost
                // false and offset 0.
                nqEye camera = unexpectedCameras[0];
                string cameraSerialNumber = camera.GetSerialNumber();

                if (openCameraIDs.Count > 0)
                {
                    log.Warn("uEyeThread.CameraInit: Making the current camera '{1}' a stripe camera with TubeScan's camera ID {0}.", openCameraIDs[0], cameraSerialNumber);
                    camera.CameraMode = nqEye.CameraModes.Stripe;

                    // When the current camera was associated with an unused camera index, 
                    // use it as a camera, which the system expects.
                    int cameraIndex = openCameraIDs[0] - 1;
                    m_uEyes[cameraIndex] = camera;
                    stripeCameraSerialNumbers[cameraIndex] = cameraSerialNumber;
                    aCameraMasterGains[cameraIndex] = 0;
                    aCameraGainBoosts[cameraIndex] = false;
                    aStripeOffsets[cameraIndex] = 0;
                    openCameraIDs.RemoveAt(0);
                }
                else
                {
                    // With no free ID left, an unknown camera throws when a traversing camera was
                    // found and is ignored otherwise.
                    if (TraversingCamera != null)
                    {
                        throw new Exception("Unknown camera with serialnumber " + cameraSerialNumber + " not configured as traversing camera. If you want to use it, please correct HardwareSettings.xml");
                    }
                    log.Warn("uEyeThread.CameraInit: Ignoring camera {0} since all configured cameras where already found.", cameraSerialNumber);
                }

                // Check the next camera
                unexpectedCameras.RemoveAt(0);
            }

            if (VISION)
            {
                // The VISION stripe control loads its cameras from the serial list, including any
                // substitutes assigned above.
                stripeCameras.LoadCameras(stripeCameraSerialNumbers, hardwareSettings.MasterIndex, aStripeOffsets, aGlobalStripeOffset, numberOfStripeCamerasExpected, aNoOfStripeBuffers, aStripeMaxMemoryHeightPerCamera, aStripeHeightPerCamera, aStripeCameraLeftRightMirror, aStripeCameraUpDownMirror);

                var stripeConfig = ServiceRegistry.Settings[SettingsType.StripeCamera] as IStripeCameraSettings;
                // White balance is switched off in the settings when its files are missing.
                if (!stripeCameras.WhiteBalanceFilesAvailable)
                {
                    stripeConfig.UseWhiteBalance = false;
                }

                aCameraPixelClock = 0;
                // m_uEyes is null in VISION mode; every direct-driver member depends on this to
                // skip its work.
                m_uEyes = null;
            }
            else
            {
                // Reads every entry of m_uEyes, so every stripe slot must have been filled by the
                // matching above.
                InitializeStripeCameras(aStripeCameraShutterMode,
                                        aStripeCameraCcMode,
                                        aMaxPixelClock,
                                        aNoOfStripeBuffers,
                                        aStripeCameraLeftRightMirror,
                                        aStripeCameraUpDownMirror,
                                        ref aStripeHeightPerCamera,
                                        aGlobalStripeOffset,
                                        aStripeOffsets,
                                        aStripeMaxMemoryHeightPerCamera,
                                        out aCameraPixelClock,
                                        aStripeCameraLeftRightMirror,
                                        aStripeCameraUpDownMirror,
                                        aStripeCameraColorSaturationU,
                                        aStripeCameraColorSaturationV,
                                        aCameraMasterGains,
                                        aCameraGainBoosts,
                                        correctionOffset,
                                        correctionExpansion);
            }

            // Built once the roles are known; the traversing and master cameras may be null here.
            Controller = new JalbeNix.CameraLogic.ControllerConfigurator(TraversingCamera, MasterCamera, VISION, aEncoderStripeHeightCorrected_pulses);
            InitializeTraversingCamera(aTraversingCameraCcMode,
                                       aNumberOfCameraDriverImageBuffersForTraversingCamera,
                                       aSoftwareTriggerForTraversingCameraEnabled,
                                       aTraversingCameraLeftRightMirror,
                                       aTraversingCameraUpDownMirror,
                                       aTraversingCameraMasterGainFactor);

            var stripeSettings = ServiceRegistry.Settings[SettingsType.StripeCamera] as IStripeCameraSettings;
            // Sends the stripe height to the controller (no resolution given) and sets encoder
            // offsets, after the traversing camera has been configured.
            SetPhysicalStripeHeight(aEncoderOffset,
                                    aEncoderStripeHeightCorrected_pulses,
                                    aStripeCameraLeftRightMirror,
                                    aStripeCameraUpDownMirror,
                                    stripeSettings.StripeCameraSensorHeightPX,
                                    stripeSettings.StripeCameraSensorWidthPX,
                                    aStripeHeightPerCamera,
                                    aGlobalStripeOffset,
                                    aStripeOffsets,
                                    correctionOffset,
                                    correctionExpansion);

            // Illumination is set up on the FPGA only after the stripe height has been sent.
            Controller.InitializeIlluminationOnFpga();

            if (!VISION)
            {
                // from drivermanual:
                // This program activates the overflow compensation which is relevant for the transition from the
                // negative to the positive value range. Activation is automatically performed when the camera
                // is disconnected and reconnected.
                // It is recommended to activate the overflow compensation AFTER having set the pixel clock and
                // trigger.
                foreach (nqEye camera in m_uEyes)
                {
                    // A non-zero result is logged but does not stop initialization.
                    int ret = camera.SetE2VSensorStartOverflowCompensation(true);
                    if (ret != 0)
                    {
                        log.Warn("Camera with handle number 0x{0:X} can activate sensor overflow compensation. Return code is {1}.", camera.Handle, ret);
                    }
                }
            }

            // now just calibrate
            if (traversingCameraExpected && !aGD_StartParams_TcGuiSimulation && TraversingCamera != null && TraversingCameraStepperMotor != null)
            {
                // The message is shown without blocking and closed by the progress callback or
                // after calibration.
                CalibrationMessageForm = TubeSystem.nqTopMostMessageBox.ShowAsync(TubeResources.UserMessages.TRAVERSE_CALIBRATION_IN_PROGRESS, TubeResources.UserMessages.TRAVERSE_CALIBRATION_TITLE);
                StallDetectionResult res = TraversingCameraStepperMotor.WaitForCalibrate(3, new ActualisationToken(ActualiseStepperMotorTargetPosition));
                CloseCalibrationMessageForm();
                if (!res.IsOk)
                {
                    System.Windows.Forms.MessageBox.Show(string.Format(UserMessages.STALL_DETECTION_ERROR, res.stallMaxPositionFound, res.stallMinPositionFound), "Error on Calibrate", MessageBoxButtons.OK);
                }
            }

            // Withdraws the GPIO permission granted during init; HandleSendConfigureGPIOForI2C
            // grants it again only for the duration of its own call.
            if (MasterCamera != null)
            {
                MasterCamera.AllowConfigureGPIOforI2C = false;
            }

            // done with setting up
            doEventUpdateInfos();
        }

        /// <summary>
        /// Only the VISION back end supports a per-camera AOI change; otherwise nothing happens.
        /// </summary>
        public void ChangeAoi(int camID, int stripeHeight, int stripeOffset)
        {
            if (VISION)
            {
                JalbeNix.CameraLogic.CameraControl.StripeCameraControl.Instance.ApplyAoi(camID, stripeHeight, stripeOffset);
            }

        }

        /// <summary>
        /// Closes the calibration message on the first progress report, when currentTryCounter is
        /// at most 1.
        /// </summary>
        private void ActualiseStepperMotorTargetPosition(double aPositionInMm, bool finishedDrive, int currentTryCounter)
        {
            if(currentTryCounter <= 1)
            {
                CloseCalibrationMessageForm();
            }
        }

        /// <summary>
        /// From a foreign thread it re-runs itself on the form's UI thread through Invoke, which
        /// blocks until the form is closed and the field cleared.
        /// </summary>
        private void CloseCalibrationMessageForm()
        {
            if (CalibrationMessageForm != null)
            {
                if (CalibrationMessageForm.InvokeRequired)
                {
                    CalibrationMessageForm.Invoke(new Action(() => 
                    {
                        CloseCalibrationMessageForm();
                    }));
                }
                else
                {
                    CalibrationMessageForm.Close();
                    CalibrationMessageForm = null;
                }
            }
        }


        private void InitializeStripeCameras(uint aShutterMode,
                                             nqEyeColorConverter ccMode,
                                             uint aMaxPixelClock,
                                             int aNumberOfStripeBuffers,
                                             bool aStripeCameraLeftRightMirror,
                                             bool aStripeCameraUpDownMirror,
                                             ref int aStripeHeightPerCamera,
                                             int aGlobalStripeOffset,
                                             int[] aStripeOffsets,
                                             int aStripeMaxMemoryHeightPerCamera,
                                             out uint aCameraPixelClock,
                                             bool aLeftRightMirror,
                                             bool aUpDownMirror,
                                             int aColorSaturationU,
                                             int aColorSaturationV,
                                             int[] aCameraMasterGains,
                                             bool[] aCameraGainBoosts,
                                             int correctionOffset,
                                             int correctionExpansion)
        {
            IlluminationTimings strobeLineIllumination = IlluminationSettings.GetIlluminationTimings(m_StrobeIlluminationSettings);
            var stripeSettings = ServiceRegistry.Settings[SettingsType.StripeCamera] as IStripeCameraSettings;

            aCameraPixelClock = 0;
            int sensorStartingPosition = 0;

            // Each camera is configured fully in turn: ini file, AOI, memory, queue, colour,
            // trigger, illumination, mirrors, saturation, gain and converter.
            for (int i = 0; i < m_uEyes.Length; i++)
            {
                var camera = m_uEyes[i];
                // Each camera overwrites the pixel clock output, so the last camera's value is
                // returned.
                camera.LoadIniFile(aMaxPixelClock, out aCameraPixelClock, UseSimulation);

                // Reset the aoi
                if (aStripeHeightPerCamera == 0)
                {
                    // A height of 0 takes the first camera's sensor height, also for the memory
                    // height when that is 0 too; being ref, later cameras and the caller see it.
                    // Example: 0 and 0 with a 1024-line sensor give 1024 and 1024; 0 with memory
                    // 200 stays 0.
                    nqEye.Resolution sensorResolution = camera.GetResolution();

                    if (aStripeHeightPerCamera == 0 && aStripeMaxMemoryHeightPerCamera == 0)
                    {
                        aStripeHeightPerCamera = sensorResolution.Y;
                        aStripeMaxMemoryHeightPerCamera = aStripeHeightPerCamera;
                    }
                }

                // Return codes checked with a message throw on error and abort init. After the
                // AOI, aNumberOfStripeBuffers buffers are allocated at sensor width by the maximum
                // memory height, and that count is stored for the direct-driver loop's image-ID
                // check.
                CheckUEyeReturnCode(camera.set_stripeAOI(
                    aStripeCameraLeftRightMirror,
                    aStripeCameraUpDownMirror,
                    stripeSettings.StripeCameraSensorHeightPX,
                    stripeSettings.StripeCameraSensorWidthPX,
                    aStripeHeightPerCamera,
                    aGlobalStripeOffset + aStripeOffsets[i],
                    correctionOffset, //offset not possible to implement by colibri
                    correctionExpansion,
                    out sensorStartingPosition), "set_stripeAOI"); // use GD_Settings_StripeCameraAdditionalBottomSize if you get only black lines on image

                // Allocate sequence memory
                camera.InitializeImageMemory(aNumberOfStripeBuffers, stripeSettings.StripeCameraSensorWidthPX, aStripeMaxMemoryHeightPerCamera);
                // This variable is used independet of the eagleView camera.
                numberOfDriverImageBuggersPerStripeCamera = aNumberOfStripeBuffers;

                // Enable the driver's event queue awaiting image arrival
                CheckUEyeReturnCode(camera.InitImageQueue(), "InitImageQueue");

                // The same image-ID buffer count applies to every stripe camera.
                CheckUEyeReturnCode(camera.SetColorMode(0), "SetColorMode");
                doEventUpdateInfos();

                // The same trigger value that SetExternalTriggerEnabledState uses when enabling.
                CheckUEyeReturnCode(camera.SetExternalTrigger(4097), "SetExternalTrigger");
                SetCameraIllumination(camera, strobeLineIllumination);

                CheckUEyeReturnCode(camera.SetTriggerTimeout(429496729), "SetTriggerTimeout");
                CheckUEyeReturnCode(camera.set_LeftRightMirror(aLeftRightMirror), "set_LeftRightMirror");
                CheckUEyeReturnCode(camera.set_UpDownMirror(aUpDownMirror), "set_UpDownMirror");
                CheckUEyeReturnCode(camera.SetSaturation(aColorSaturationU, aColorSaturationV), "SetSaturation");
                // Gain and boost arrays are indexed per camera and need at least m_uEyes.Length
                // entries.
                CheckUEyeReturnCode(camera.SetHardwareGain(aCameraMasterGains[i], -1, -1, -1), "SetHardwareGain");
                CheckUEyeReturnCode(camera.SetGainBoost(aCameraGainBoosts[i]), "SetGainBoost");

                camera.SetShutterMode(aShutterMode);

                CheckUEyeReturnCode(camera.SetCurrentColorConverter(ccMode), "SetCurrentColorConverter");
                doEventUpdateInfos();
            }
        }

        /// <summary>
        /// Null-safe helper, so callers may pass a missing traversing camera.
        /// </summary>
        private void SetCameraIllumination(nqEye camera, IlluminationTimings timings)
        {
            if (camera == null)
            {
                return;
            }
            camera.SetIllumination(timings.ExposureTimeInMicrons, timings.FlashDurationInMicrons, timings.FlashDelayInMicrons);
        }

        /// <summary>
        /// Does nothing without a traversing camera, and then leaves any existing stepper motor
        /// unchanged.
        /// </summary>
        private void InitializeTraversingCamera(nqEyeColorConverter ccMode,
                                                int GD_Settings_NumberOfCameraDriverImageBuffersForTraversingCamera,
                                                bool GD_TCProduction_SoftwareTriggerForTraversingCameraEnabled,
                                                bool GD_Settings_TraversingCameraLeftRightMirror,
                                                bool GD_Settings_TraversingCameraUpDownMirror,
                                                int GD_Settings_TraversingCameraCameraMasterGainFactor)
        {
            if (TraversingCamera != null)
            {
                // Type "system.ini" or eagle_view_config.ini to load the setting.
                uint cameraPixelClock;
                // Loads with an all-ones maximum pixel clock argument; the pixel clock output is
                // discarded.
                TraversingCamera.LoadIniFile(0xFFFFFFFF, out cameraPixelClock, true);

                // Allocate sequence memory for the camera
                TraversingCamera.InitializeImageMemory(GD_Settings_NumberOfCameraDriverImageBuffersForTraversingCamera, m_EagleViewSettings.ImageWidth, m_EagleViewSettings.ImageHeight);
                // Image memory size comes from m_EagleViewSettings width and height; the buffer
                // count is kept for the locked-buffer log message.
                numberOfDriverImageBuggersForTraversingCamera = GD_Settings_NumberOfCameraDriverImageBuffersForTraversingCamera;

                // The software trigger flag selects 4104, otherwise 4097.
                CheckUEyeReturnCode(TraversingCamera.SetExternalTrigger(GD_TCProduction_SoftwareTriggerForTraversingCameraEnabled ? 4104 : 4097));
                SetCameraIllumination((nqEye)TraversingCamera, IlluminationSettings.GetIlluminationTimings(m_EagleViewIlluminationSettings));

                CheckUEyeReturnCode(TraversingCamera.SetTriggerTimeout(429496729));
                CheckUEyeReturnCode(TraversingCamera.set_LeftRightMirror(GD_Settings_TraversingCameraLeftRightMirror));
                CheckUEyeReturnCode(TraversingCamera.set_UpDownMirror(GD_Settings_TraversingCameraUpDownMirror));
                CheckUEyeReturnCode(TraversingCamera.SetSaturation(m_EagleViewSettings.ColorSaturationU, m_EagleViewSettings.ColorSaturationV));
                CheckUEyeReturnCode(TraversingCamera.SetHardwareGain(GD_Settings_TraversingCameraCameraMasterGainFactor, -1, -1, -1));
                CheckUEyeReturnCode(TraversingCamera.SetCurrentColorConverter(ccMode));

                // Initialize the traverse stepper motor
                IStepperMotor stepperMotorConfig = ServiceRegistry.Settings[SettingsType.EagleViewStepperMotor] as IStepperMotor;
                // Replaces any simulated motor with a real one that talks over the traversing
                // camera's I2C.
                TraversingCameraStepperMotor = new nqStepperMotor(stepperMotorSettings)
                {
                    CameraProvidingI2C = (nqEye)TraversingCamera,
                    ResolutionInMM = stepperMotorConfig.TraverseResolution_mm,
                    FullDistanceInSteps = (short)stepperMotorConfig.MaxPositionX,
                };

                // A failed initialization is logged and shown, but the parameter calls below still
                // run.
                try
                {
                    TraversingCameraStepperMotor.Initialize();
                }
                catch (Exception ex)
                {
                    log.Error(ex, "uEyeThreadClass.CameraInit: Initializing the traversing camera stepper motor failed.");
                    TubeLog.nqShowMessage.Show("Initializing the traversing camera stepper motor failed. Please ensure the right camera is selected as the traversing camera in the settings window, tab \"Traversing Camera\".");
                }

                // Start Stall detection
                byte paramByte = (byte)((stepperMotorConfig.StallParameters.Irun_Forward << 4) | stepperMotorConfig.StallParameters.Ihold_Forward);
                // Two 4-bit fields per byte, high nibble shifted by 4 and ORed with the low one;
                // e.g. 9 and 3 give 0x93 = 147. A field above 15 spills into other bits and the
                // byte cast drops bits above 7.
                byte paramByte2 = (byte)((stepperMotorConfig.StallParameters.Vmax_Forward << 4) | stepperMotorConfig.StallParameters.Vmin_Forward);
                byte paramByte3 = (byte)(stepperMotorConfig.StallParameters.Acc_Forward);
                byte paramByte4 = (byte)((stepperMotorConfig.StallParameters.AbsThr_Forward << 4) | stepperMotorConfig.StallParameters.DelThr_Forward);
                // Bit 5 takes FS2StallEN, bit 4 AccShape, and bits 2 and 3 the constant 3; e.g. 1
                // and 0 give 0x2C = 44.
                byte paramByte5 = (byte)((stepperMotorConfig.StallParameters.FS2StallEN_Forward << 5) | (stepperMotorConfig.StallParameters.AccShape_Forward << 4) | (3 << 2));

                // false marks the forward set; the reverse set follows with true.
                TraversingCameraStepperMotor.SetStallDetectionParams(false, paramByte, paramByte2, paramByte3, paramByte4, paramByte5);

                byte paramByte1r = (byte)((stepperMotorConfig.StallParameters.Irun_Reverse << 4) | stepperMotorConfig.StallParameters.Ihold_Reverse);
                byte paramByte2r = (byte)((stepperMotorConfig.StallParameters.Vmax_Reverse << 4) | stepperMotorConfig.StallParameters.Vmin_Reverse);
                // Unlike forward, reverse acceleration also sets 0x10; e.g. 5 gives 0x15 = 21.
                byte paramByte3r = (byte)((1 << 4) | stepperMotorConfig.StallParameters.Acc_Reverse);
                byte paramByte4r = (byte)((stepperMotorConfig.StallParameters.AbsThr_Reverse << 4) | stepperMotorConfig.StallParameters.DelThr_Reverse);
                byte paramByte5r = (byte)((stepperMotorConfig.StallParameters.FS2StallEN_Reverse << 5) | (stepperMotorConfig.StallParameters.AccShape_Reverse << 4) | (3 << 2));

                TraversingCameraStepperMotor.SetStallDetectionParams(true, paramByte1r, paramByte2r, paramByte3r, paramByte4r, paramByte5r);

                // Parameter for right direction
                byte paramByte6 = (byte)((stepperMotorConfig.MotorParameters.Irun_Forward << 4) | stepperMotorConfig.MotorParameters.Ihold_Forward);
                byte paramByte7 = (byte)((stepperMotorConfig.MotorParameters.Vmax_Forward << 4) | stepperMotorConfig.MotorParameters.Vmin_Forward);
                byte paramByte8 = (byte)stepperMotorConfig.MotorParameters.Acc_Forward;
                // AccShape is shifted by 4 and ORed with 0xae; e.g. 0 gives 0xae and 1 gives 0xbe.
                byte paramByte9 = (byte)((stepperMotorConfig.MotorParameters.AccShape_Forward << 4) | 0xae);

                // The shape byte is passed third and the acceleration byte fourth.
                TraversingCameraStepperMotor.SetMotorMovementParams(false, paramByte6, paramByte7, paramByte9, paramByte8);

                // Parameter for left direction
                byte paramByte10 = (byte)((stepperMotorConfig.MotorParameters.Irun_Reverse << 4) | stepperMotorConfig.MotorParameters.Ihold_Reverse);
                byte paramByte11 = (byte)((stepperMotorConfig.MotorParameters.Vmax_Reverse << 4) | stepperMotorConfig.MotorParameters.Vmin_Reverse);
                byte paramByte12 = (byte)((1 << 4) | stepperMotorConfig.MotorParameters.Acc_Reverse);
                byte paramByte13 = (byte)((stepperMotorConfig.MotorParameters.AccShape_Reverse << 4) | 0xae);

                // Reverse movement parameters, with the same argument order as the forward call.
                TraversingCameraStepperMotor.SetMotorMovementParams(true, paramByte10, paramByte11, paramByte13, paramByte12);
            }
        }

        public bool SpecialCaseDisableCheckI2CReturnCode
        {
            get
            {
                return specialCaseDisableCheckI2CReturnCode;
            }
            set
            {
                specialCaseDisableCheckI2CReturnCode = value;
            }
        }

        /// <summary>
        /// Order matters: the trigger goes off first so no triggers arrive while each camera is
        /// stopped.
        /// </summary>
        protected void PauseStripeCameras(int[] previousImageIDs, IntPtr[] lastStripes, bool prohibitConfigureGPIOForI2C = false)
        {
            DisableGlobalTrigger(prohibitConfigureGPIOForI2C);

            log.Info("Pause stripe cameras.");
            if (VISION)
            {
                stripeCameras.Pause();
            }
            else
            {
                for (int i = 0; i < m_uEyes.Length; i++)
                {
                    // Calling is_FreezeVideo(m_EyeHandle, IS_WAIT) yields to a crash in the drivers. Unauthorized memory access.
                    CheckUEyeReturnCode(m_uEyes[i].StopLiveVideo(uEyeConstants.IS_FORCE_VIDEO_STOP), "nqEye.StopLiveVideo");
                    // IDs reset to 0 let the first image after resume (ID 1) pass the ID check
                    // without a warning.
                    CheckUEyeReturnCode(m_uEyes[i].ExitImageQueue(), "nqEye.ExitImageQueue");
                    previousImageIDs[i] = 0;

                    if (lastStripes != null) //with stripecamera simulation it is null!
                    {
                        lastStripes[i] = IntPtr.Zero;
                    }
                }
            }

            // Both locked flags are cleared by every pause.
            allStripeBuffersLocked = false;
            allTraversingBuffersLocked = false;
        }

        /// <summary>
        /// VISION always reconfigures GPIO on the master comms and turns the trigger off only when
        /// the controller is not kept alive; direct mode may reconfigure GPIO and always turns the
        /// trigger off.
        /// </summary>
        protected virtual void DisableGlobalTrigger(bool prohibitConfigureGPIOForI2C = false)
        {
            log.Info("Disabling camera trigger.");

            if (VISION)
            {
                stripeCameras.MasterComms.ConfigureGPIOForI2C();    //needed because of trigger?

                if (!tsProductionData.Instance.KeepControllerAlive)
                {
                    // With KeepControllerAlive the trigger is left as it is.
                    m_IOControlService.SetGlobalTrigger(false);
                }
            }
            else
            {
                // All except the traversing camera need a new "ConfigureGPIOforI2C", because the software-simulation
                // of the user LED 2,3 needs it for each stop command.
                HandleSendConfigureGPIOForI2C(prohibitConfigureGPIOForI2C);

                // Disable the master camera triggering
                m_IOControlService.SetGlobalTrigger(false);
            }
        }

        /// <summary>
        /// used to check the camera return codes
        /// the values are automatically normalized by the driver
        /// the values are set to "0"
        /// </summary>
        public bool AllStripeBuffersLocked
        {
            get
            {
                return allStripeBuffersLocked;
            }
        }

        /// <summary>
        /// used to check the camera return codes
        /// the values are automatically normalized by the driver
        /// the values are set to "0"
        /// </summary>
        public bool AllTraversingBuffersLocked
        {
            get
            {
                return allTraversingBuffersLocked;
            }
        }

        /// <summary>
        /// null outside VISION mode.
        /// </summary>
        public List<AoiCalculator> AoiCalculators
        {
            get
            {
                if (!VISION)
                {
                    return null;
                }
                return stripeCameras.AoiCalculators;
            }
        }

        public bool CameraThreadReady
        {
            get
            {
                // True once the stripe thread has left UNINITIALIZED, including after STOPPED or
                // ERROR.
                return CurrentStripeCameraState != uEyeThreadState.UNINITIALIZED;
            }
        }

        /// <summary>
        /// if the camera is in monochrome mode
        /// </summary>
        public bool IsGrayScaleMode
        {
            get
            {
                // In VISION mode this needs a master camera.
                if (!VISION)
                    return false;

                return stripeCameras.Master.IsGrayScale;
            }
        }

        public void SetExternalTriggerEnabledState(bool isEnabled)
        {
            if (VISION)
            {
                stripeCameras.SetExternalTriggerState(isEnabled);
            }
            else
            {
                // Enabled maps to 4097, disabled to 4104.
                SetTriggerForStripeCameras(isEnabled ? 4097 : 4104);
            }
        }

        /// <summary>
        /// Mirrors the pause: each camera's queue and capture restart first, then GPIO, and the
        /// trigger comes last so the cameras already capture when triggers resume.
        /// </summary>
        private void ResumeStripeCameras(bool prohibitConfigureGPIOForI2C = false)
        {
            log.Info("Resume stripe cameras.");

            if (VISION)
            {
                stripeCameras.Resume();
            }
            else
            {
                foreach (nqEye camera in m_uEyes)
                {
                    CheckUEyeReturnCode(camera.InitImageQueue());
                    CheckUEyeReturnCode(camera.CaptureVideo());
                }

                HandleSendConfigureGPIOForI2C(prohibitConfigureGPIOForI2C);

                // Enable the master camera triggering
                m_IOControlService.SetGlobalTrigger(true);
            }
        }

        /// <summary>
        /// All except the traversing camera need a new "ConfigureGPIOforI2C",
        /// because the software-simulation of the user LED 2,3 needs it for each stop command.
        /// </summary>
        /// <param name="prohibitConfigureGPIOForI2C"></param>
        private void HandleSendConfigureGPIOForI2C(bool prohibitConfigureGPIOForI2C)
        {
			// Skipped when prohibited or when the master is not on sptxCP; needs a non-null
			// MasterCamera otherwise.
			if(prohibitConfigureGPIOForI2C)
			{
				return;
			}
			if (this.MasterCamera.PortType != SerialPortType.sptxCP)
			{
				return;
			}

			// The permission is granted only for this call and then restored to its earlier value.
			bool oldValue = MasterCamera.AllowConfigureGPIOforI2C;
			MasterCamera.AllowConfigureGPIOforI2C = true;
			MasterCamera.ConfigureGPIOforI2C();
			MasterCamera.AllowConfigureGPIOforI2C = oldValue;
        }

        /// <summary>
        /// Pause and resume without GPIO reconfiguration; IDs and buffer pointers are zeroed on the
        /// way.
        /// </summary>
        private void RestartStripeCameras(int[] previousImageIDs, IntPtr[] lastStripes)
        {
            PauseStripeCameras(previousImageIDs, lastStripes, true);
            ResumeStripeCameras(true);
        }

        private void ExitAllCameras()
        {
            // Cleared first, so CameraInitializedOK is false for the rest of the teardown.
            cameraInitializedOK = false;

            if (VISION)
            {
                stripeCameras.UnloadCameras();
            }

            // done with setting up
            doEventUpdateInfos();

            if (m_uEyes != null)
            {
                foreach (nqEye camera in m_uEyes)
                {
                    if (camera != null)
                    {
                        // Each direct-driver camera is stopped, its queue closed, its sequence
                        // cleared, memory freed and the camera closed, in that order.
                        camera.StopLiveVideo(16385);
                        camera.ExitImageQueue();
                        camera.ClearSequence();
                        camera.FreeImageMem();
                        camera.ExitCamera();
                    }
                }

                // The controller reference is cleared only when direct-driver cameras existed.
                var ioControlService = ServiceRegistry.Services[ServiceType.IOControl] as JalbeNix.CameraLogic.I2c.IOControlService;
                if(ioControlService != null)
                {
                    ioControlService.SetController(null);
                }
            }

            // The stepper motor is released before the traversing camera that carries its I2C link
            // is closed.
            if (TraversingCameraStepperMotor != null)
            {
                TraversingCameraStepperMotor.Uninitialize();
            }

            if (TraversingCamera != null)
            {
                // If Traversing Camera live updates/stop forced first
                if (CurrentTraversingCameraState != uEyeThreadState.UNINITIALIZED)
                {
                    // Blocks until the traversing thread's finally block has run; with the state
                    // still UNINITIALIZED no wait happens.
                    TraversingCameraMayBeClosed.WaitOne();
                }

                TraversingCamera.StopLiveVideo(16385);
                TraversingCamera.ExitImageQueue();
                TraversingCamera.ClearSequence();
                TraversingCamera.FreeImageMem();
                TraversingCamera.ExitCamera();
            }
        }


        #endregion Thread Functions


        #region Qualifiers

        /// <summary>
        /// Per-camera top-line counters, allocated at thread start and realigned to camera 0 on
        /// resume and emergency recovery.
        /// </summary>
        private long[] topLines;

        /// <summary>
        /// Sum of pending skip counts; SetSkipStripes adds to it, the direct-driver loop recomputes
        /// it after each decrement.
        /// </summary>
        protected int TotalSkipStripes = 0;

        /// <summary>
        /// Pending skip counts per camera, allocated at thread start.
        /// </summary>
        protected int[] SkipStripes;

        /// <summary>
        ///  number of emergency image stripes from camera simulation
        /// </summary>
        protected int SimulationSkipStripes;

        /// <summary>
        ///  number of emergency image stripes from camera simulation
        /// </summary>
        protected int mEmergencyGenerateDefects;

        #endregion


        #region private Data

        protected int lastTraversingCameraImageIndex;
        public ExclusiveNativeSnapshotBuffer stripedBitmapRingBufferSnapshot;
        /// <summary>
        /// Set by InitializeStripeCameras; the direct-driver loop takes image IDs modulo this
        /// count.
        /// </summary>
        private int numberOfDriverImageBuggersPerStripeCamera;
        private int numberOfDriverImageBuggersForTraversingCamera;
        /// <summary>
        /// Exposed through CameraInitializedOK; set at the end of InitCameras, cleared by
        /// ExitAllCameras.
        /// </summary>
        private bool cameraInitializedOK = false;

        /// <summary>
        /// message window shown while the traversing camera is calibrated
        /// </summary>
        private Form CalibrationMessageForm;

        private bool specialCaseDisableCheckI2CReturnCode;

        /// <summary>
        /// Set after an unlock-all in the direct-driver loop; cleared by pause, emergency recovery
        /// and timeout recovery.
        /// </summary>
        private bool allStripeBuffersLocked;

        /// <summary>
        /// Set after a traversing unlock-all; cleared when stripe cameras are paused or recovered
        /// after a timeout.
        /// </summary>
        private bool allTraversingBuffersLocked;

        /// <summary>
        /// number of triggers since the last machine stop
        /// </summary>
        public long TriggersSinceLastMachineStopCounter;
        #endregion

        private const string traversingCameraSyncLedOutOfFieldOfViewMessageFormat =
            "uEyeThread.ReadTraversingCameraSyncLedsState: At least one traversing camera sync LED is out of field of view. syncLed3YAbsolute = {0}; syncLed2YAbsolute = {1}; syncLed1YAbsolute = {2}; syncLed0YAbsolute = {3}; cameraStripeHeight = {4}.";

        /// <summary>
        /// Native call used only on Windows through GetTickCount64 below.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetTickCount64")]
        private static extern ulong GetTickCount64Native();

        /// <summary>
        /// Milliseconds since start; without kernel32 the Stopwatch counter stands in.
        /// </summary>
        private static ulong GetTickCount64()
        {
            // Elsewhere the Stopwatch counter is converted to milliseconds, multiplying before
            // dividing to keep precision; e.g. frequency 10,000,000 and timestamp 50,000,000 give
            // 5000 ms.
            return Environment.OSVersion.Platform == PlatformID.Win32NT ? GetTickCount64Native() : (ulong)(Stopwatch.GetTimestamp() * 1000 / Stopwatch.Frequency);
        }


        #region TubeScan data

        /// <summary>
        /// the event with which new traversing camera images are transferred to TubeScan
        /// </summary>
        /// 
        public event NewTraversingCameraImageEventHandler TraversingCameraNewImageEvent
        {
            // Synchronized accessors lock the instance, so adding and removing handlers from
            // several threads cannot lose an update.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _TraversingCameraNewImageEvent += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _TraversingCameraNewImageEvent -= value; }
        }

        /// <summary>
        /// Backing delegate that derived classes raise; null while no handler is attached.
        /// </summary>
        protected NewTraversingCameraImageEventHandler _TraversingCameraNewImageEvent;

        #endregion


        #region PC104 Controller access/Properties

        /// <summary>
        /// Controller Access: has setter
        /// </summary>
        public ControllerConfigurator Controller { get; private set; }

        /// <summary>
        /// adaptain, but for camera.WriteToCsv(...)
        /// </summary>
        public InqEye MasterCamera { get; private set; }

        /// <summary>
        /// Particularely used in
        /// 1) <code>TriggerAndIDSTimestampTest()</code> 
        /// 2) m_uEyes[aCameraID].DoSetTriggerOffset(command, aMicroseconds); // Just for debugging/skipIdsTimingMeasure-Handling
        /// However, these function calls are not activated.
        /// </summary>
        public nqEye[] StripeCameras
        {
            // null in VISION mode, where the direct-driver list is dropped after init.
            get
            {
                return m_uEyes;
            }
        }

        public bool HasWhiteBalanceConfiguration
        {
            get
            {
                if (VISION)
                {
                    return JalbeNix.CameraLogic.CameraControl.StripeCameraControl.Instance.HasWhiteBalanceConfiguration(AuxiliaryFunctions.IO.Directories.PathConfig);
                }
                return false;
            }
        }

        /// <summary>
        /// VISION is always true; otherwise every direct-driver camera must have the configuration,
        /// and no camera list gives false.
        /// </summary>
        public bool HasReflectiveBrightConfiguration
        {
            get
            {
                if (VISION)
                    return true;

                if (StripeCameras == null)
                {
                    return false;
                }
                return StripeCameras.All(p => p.HasBackingBarAngledConfiguration());
            }
        }

        public InqEye TraversingCamera { get; private set; }

        public nqIStepperMotor TraversingCameraStepperMotor { get; private set; }

        public bool IsSimuCam
        {
			get 
            {
                if (VISION)
                {
                    // Needs a VISION master; compares its model name with a fixed string.
                    return this.stripeCameras.Master.Model == "Brilato.SimuCam";
                }
                return false;
            }
		}

        /// <summary>
        /// Check if stripe camera thread is running.
        /// Calling function must use client side locking or other mechanism, since the watchdog does not lock.
        /// </summary>
        public bool IsSCRunning
        {
            get
            {
                // True only in STARTED, which includes the one round of a pulse.
                return CurrentStripeCameraState == uEyeThreadState.STARTED;
            }
        }

        /// <summary>
        /// Check if traversing camera thread is running.
        /// Calling function must use client side locking or other mechanism, since the watchdog does not lock.
        /// </summary>
        public bool IsTCRunning
        {
            get
            {
                return CurrentTraversingCameraState == uEyeThreadState.STARTED;
            }
        }

        public bool CameraInitializedOK
        {
            get
            {
                return cameraInitializedOK;
            }
        }

        public uEyeThreadState DesiredStripeCameraState
        {
            get
            {
                return this.desiredStripeCameraState;
            }
        }

        /// <summary>
        /// either uEye or SmartImage (simulated or real) camera library is used
        /// </summary>
        public bool VISION => m_CameraSettings.UseVision;

        /// <summary>
        /// Forwarded from the stripe control, whichever back end is active.
        /// </summary>
        public bool RequiresReload => stripeCameras.RequiresReload;

        /// <summary>
        /// Reads the shared static threshold, which SetMissedTriggerAsEmergencyError may have
        /// changed.
        /// </summary>
        public int NumberOfMissingTriggerAsEmergencyError => uEyeThreadClass.Const.MissedTriggerAsEmergencyError;

        #endregion

    }
}
