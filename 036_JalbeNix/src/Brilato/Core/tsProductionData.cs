namespace Brilato.Core
{
    using System;
    using JalbeNix.ServiceRegistry;
    using TubeContracts.Configuration;
    using TubeContracts.Infrastructure;

    /// <summary>
    /// Run-time state of the production shared between the threads.
    /// </summary>
    public class tsProductionData
    {
        public static tsProductionData Instance { get; } = new tsProductionData();

        /// <summary>
        /// The zone pixel map and auto matrix, and the feature map edge detection.
        /// </summary>
        public nqZoneProcessing ZoneProcessing { get; } = new nqZoneProcessing();

        public CannyFeatureDetector CannyFeatureDetector { get; } = new CannyFeatureDetector();

        /// <summary>
        /// True once the program's camera thread opened its cameras without error.
        /// </summary>
        public static bool CameraInitializedOK => Vision.Instance != null && Vision.Instance.CameraInitializedOK;

        /// <summary>
        /// Requests to the camera thread: skip stripes per camera, shift the simulated image, and
        /// the number of missed triggers that counts as an emergency error.
        /// </summary>
        public static event Action<int[]> EvtSetSkipStripe = delegate { };

        public static event Action<int> EvtSetSimulationXOffset = delegate { };

        public static event Action<int> EvtSetMissedTriggerAsEmergencyError = delegate { };

        /// <summary>
        /// Whether the last repeat was inspected changed (with the repeat number).
        /// </summary>
        public static event Action<bool, ulong> InspectionHasRunOnLastRepeatChanged = delegate { };

        /// <summary>
        /// The machine stopped (true) or runs again (false).
        /// </summary>
        public static event Action<bool> MachineStoppedStateChanged = delegate { };

        private volatile bool m_MachineStopped;

        /// <summary>
        /// Set while the machine stands; the grab threads read it when a camera times out.
        /// </summary>
        public bool MachineStopped
        {
            get { return m_MachineStopped; }
            set
            {
                if (m_MachineStopped != value)
                {
                    m_MachineStopped = value;
                    MachineStoppedStateChanged(value);
                }
            }
        }

        /// <summary>
        /// When set, stopping the cameras leaves the controller and its trigger running.
        /// </summary>
        public volatile bool KeepControllerAlive;

        /// <summary>
        /// Per stripe camera: true while the main white balance buffer is the one to fill next,
        /// false for the shadow buffer.
        /// </summary>
        public bool[] UseWhiteBalanceShadowBuffer;

        /// <summary>
        /// The repeat processing is asked to pause, and confirms it paused.
        /// </summary>
        public volatile bool PauseNormalDataProcessing;
        public volatile bool NormalDataProcessingPaused;

        public volatile bool CameraAcquisitionEnabled;

        private volatile bool m_InspectionHasRunOnLastRepeat;

        /// <summary>
        /// Whether the last repeat was inspected; a change is passed on with the repeat count of
        /// the roll counter.
        /// </summary>
        public bool InspectionHasRunOnLastRepeat
        {
            get { return m_InspectionHasRunOnLastRepeat; }
            set
            {
                if (m_InspectionHasRunOnLastRepeat != value)
                {
                    m_InspectionHasRunOnLastRepeat = value;
                    var rollCounter = ServiceExtensions.Services[ServiceType.RollCounter] as IRollCounterReadService;
                    InspectionHasRunOnLastRepeatChanged(value, (ulong)(rollCounter?.RepeatCount ?? 0));
                }
            }
        }

        public volatile bool RunDynamicRollMap;
        public volatile bool RunSnapshotRecording;
        public volatile bool MakeFilm;
        public volatile bool ShowLiveImages = true;
        public bool ShowDebugButtons;
        public bool ShowCameraTemperature;
        public bool UpdateJobBeforeLoad;
        public bool RaiseNewTraversingCameraImageEvent;

        /// <summary>
        /// Shut the PC down when the program exits, unless going to the operating system only.
        /// </summary>
        public bool PCShutdownAllowed;
        public bool GotoOSOnExit;

        /// <summary>
        /// Defect file the roll map writes to.
        /// </summary>
        public string DefectFilm;

        private int m_SimulationXOffset;

        /// <summary>
        /// Horizontal shift of the simulated camera image; a change is passed to the camera thread.
        /// </summary>
        public int SimulationXOffset
        {
            get { return m_SimulationXOffset; }
            set
            {
                m_SimulationXOffset = value;
                EvtSetSimulationXOffset(value);
            }
        }

        private int[] m_SkipStripes;

        /// <summary>
        /// Stripes the camera thread is to skip, per stripe camera; a change is passed to the
        /// camera thread.
        /// </summary>
        public int[] SkipStripes
        {
            get { return m_SkipStripes; }
            set
            {
                m_SkipStripes = value;
                EvtSetSkipStripe(value);
            }
        }

        private int m_MissedTriggerAsEmergencyError;

        /// <summary>
        /// Number of missed triggers that counts as an emergency error; a change is passed to the
        /// camera thread.
        /// </summary>
        public int MissedTriggerAsEmergencyError
        {
            get { return m_MissedTriggerAsEmergencyError; }
            set
            {
                m_MissedTriggerAsEmergencyError = value;
                EvtSetMissedTriggerAsEmergencyError(value);
            }
        }

        /// <summary>
        /// Per stripe camera, the lines read above the stripe (the AOI expansion) that copying the
        /// stripe skips.
        /// </summary>
        public int[] NumberOfLinesToSkipFromTopDuringCopyStripe = new int[1];

        public void UpdateNumberOfLinesToSkipFromTopDuringCopyStripe()
        {
            var stripeCamera = (IStripeCameraSettings)ServiceExtensions.Settings[SettingsType.StripeCamera];
            var lines = new int[Math.Max(1, stripeCamera.StripeOffsets?.Length ?? 0)];
            for (var i = 0; i < lines.Length; i++)
            {
                lines[i] = stripeCamera.AoiExpansionSize;
            }
            NumberOfLinesToSkipFromTopDuringCopyStripe = lines;
        }

        /// <summary>
        /// A stripe of the master camera arrived (pointer to its first line), for the traversing
        /// camera's sync LED reading.
        /// </summary>
        public event Action<IntPtr> NewMasterCameraStripeOnEagleView = delegate { };

        public void RaiseNewMasterCameraStripeOnEagleViewEvent(IntPtr stripe)
        {
            NewMasterCameraStripeOnEagleView(stripe);
        }
    }
}
