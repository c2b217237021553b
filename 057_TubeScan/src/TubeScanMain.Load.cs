/*
 * Start-up of the main window. The Load handler first subscribes to system, service, QLinkConnect
 * and settings-window events. It then starts background storage-space checks and brings the
 * cameras up in a fixed sequence, ending with the live view and the settings logger. Services are
 * looked up in the ServiceExtensions registry.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Brilato.Core;
using JalbeNix.ServiceRegistry;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;

namespace TubeScan
{
    public partial class TubeScanMain
    {
        /// <summary>
        /// Start-up once the window exists: events are attached, the PDF comparison folder is
        /// linked, the cameras are set up (simulation first) and started, and the live view runs.
        /// </summary>
        private void TubeScanMain_Load(object sender, EventArgs e)
        {
            AttachToEvents();
            AttachServiceUIHandler();
            SystemProvider.Instance.DialogShownEvent += SystemProvider_BeforeDialogShownEvent;
            SystemProvider.Instance.DialogClosedEvent += SystemProvider_AfterDialogClosedEvent;
            SystemProvider.Instance.MeasurementZoneSettingsChangedEvent += SystemProvider_MeasurementZoneSettingsChangedEvent;
            m_InspectionService.ReadyForInspection += HandleInspectionReadyOutputPin;
            m_DefectQueueService.DefectSelected += OnDefectSelected;
            m_DefectQueueService.ClearDefectAndRewinderControlQueuesRequested += OnClearDefectAndRewinderControlQueuesEvent;
            m_StorageService.JobSave += OnJobSave;
            // The type pattern skips these subscriptions when the registry has no such entry or
            // the entry is of another type; the glow manager and QLinkConnect lookups below behave
            // the same way.
            if (ServiceExtensions.Services[ServiceType.CameraInfo] is ICameraInfoService cameraInfo)
            {
                cameraInfo.CameraPaused += OnCameraPaused;
                cameraInfo.CameraResumed += OnCameraResumed;
            }
            if (ServiceExtensions.Services[ServiceType.GlowManager] is IGlowManagerService glowManager)
                glowManager.ManualDefectConfirmationRequested += OnManualDefectConfirmationRequested;
            if (ServiceExtensions.Services[ServiceType.QLinkConnect] is IQLinkConnectNotificationService qLinkConnect)
            {
                qLinkConnect.RepeatConfigurationChangeRequest += OnRepeatConfigurationChangeRequest;
                qLinkConnect.SpliceRequest += OnSpliceRequested;
                qLinkConnect.SystemStateRequest += OnSystemStateChangeRequested;
                qLinkConnect.ResetRoll += OnRepeatCountReset;
            }
            // The settings window is created once and kept in a field, with its handlers attached
            // before it is ever shown.
            settingsWindow = new TubeForms.nqSettingsWindow();
            settingsWindow.FormClosed += OnSettingsWindowClosed;
            settingsWindow.VisibleChanged += OnSettingsVisibilityChanged;
            settingsWindow.EventLiveAverageImage += settingsWindow_EventLiveAverageImage;
            settingsWindow.EventCatchLiveAverageImage += settingsWindow_EventCatchLiveAverageImage;
            RegisterGenericMouseDownHandler(Controls);
            CreatePdfComparisonJunction();
            // Both checks run on the thread pool, so Load does not wait for them; the archive
            // check starts only after the NAS check's task has ended, whether that task completed
            // or failed.
            Task.Run(OnCheckNASSpace).ContinueWith(OnCheckTicketArchiveSpace);

            // Camera setup begins only after every subscription above is made. Simulation metadata
            // is applied before the camera thread object is created and again after it has been
            // started.
            ApplySimulationMetaDataBeforeCameraInit();
            mEyeThreadClassObject = CreateCameraThreadClassObject();
            InitializeCameras(mEyeThreadClassObject);
            StartCameraThreadClassObject(mEyeThreadClassObject);
            ApplySimulationMetaData();
            // Runs with the cameras already started.
            InitializeAfterGDLoad();
            StartLiveView();
            extensionManager = new Brilato.Core.Extensions.ExtensionManager();
            m_SettingsLoggerService.Start();
        }

        /// <summary>
        /// Sets up what depends on the hardware and licence settings of the loaded job: the
        /// licensed controls and the camera error displays.
        /// </summary>
        internal void InitializeAfterGDLoad()
        {
            LicenseConfigurations();
            HandleCameraErrorStatusVisibility();
        }

        private void button_Jobs_MouseClick(object sender, MouseEventArgs e)
        {
            // Only the left button opens the jobs window.
            if (e.Button == MouseButtons.Left)
                showJobsManagementWindow();
        }
    }
}
