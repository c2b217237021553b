/*
 * Reloads the current job for the TubeScan main form. LoadJob disables the control panel,
 * remembers whether stripe live view was running, disposes the settings window and shows a
 * top-most progress message, then calls ResetSystem and OnLoadNewJob. OnLoadNewJob archives and
 * updates settings, reinitializes the core from disk, sets up hardware-dependent services, loads
 * or discards the reference image, restarts live view, raises JobLoadFinished and reopens any
 * requested settings window. Remote template requests reach LoadJob through OnLoadTemplateRequest
 * on the form's thread. Initialize and TubeScanMainForm must both be set before any load.
 */
using AuxiliaryFunctions;
using AuxiliaryFunctions.Configuration;
using AuxiliaryFunctions.IO;
using NLog;
using Brilato.Core;
using JalbeNix.CameraLogic.I2c;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using JalbeNix.Vision.Contracts;
using System;
using System.IO;
using System.Runtime;
using System.Threading;
using System.Windows.Forms;
using TubeContracts;
using TubeContracts.Infrastructure;
using TubeContracts.IO;
using TubeHardware;
using TubeResources;
using TubeSystem;
using TubeUpdate;

namespace TubeScan
{
    /// <summary>
    /// This service provides JobService service
    /// It is the model for the TubeScan main form which is responsible for the UI layout, all control inputs
    /// and setting control visibility states.
    /// Everything that cannot be done on the UI thread should be implemented here
    /// </summary>

    public class JobService : IJobService, IInitializableService
    {
        /// <summary>
        /// The cast runs on every access and throws InvalidCastException if the core vision
        /// instance is not a uEyeThreadClass.
        /// </summary>
        private static uEyeThreadClass MyVision => (uEyeThreadClass)Brilato.Core.Vision.Instance;
        /// <summary>
        /// Captured in LoadJob before ResetSystem runs, so OnLoadNewJob restarts live view only if
        /// it was running before the reset.
        /// </summary>
        private bool m_stripeCameraWasRunning;
        /// <summary>
        /// Null means no window opens after the load, true opens inspection settings and false
        /// opens the ordinary settings. OnLoadNewJob consumes the value and clears it.
        /// </summary>
        private bool? m_showInspectionSettings = null;

        /// <summary>
        /// Starts with an empty handler, so raising it never needs a null check. The argument is
        /// whether stripe live view was running before the load, and it fires only when the camera
        /// initialized.
        /// </summary>
        public event Action<bool> JobLoadFinished = (a) => { };
        /// <summary>
        /// Set by LoadJob and closed and cleared by CloseJobLoadMessageForm on both the success and
        /// failure paths.
        /// </summary>
        private Form m_jobLoadMessageForm;

        public JobService()
        {
            // The QLinkConnect service must already be registered and implement
            // IQLinkConnectNotificationService. Otherwise the as-cast yields null and subscribing
            // throws NullReferenceException.
            this.Register();
            (ServiceExtensions.Services[ServiceType.QLinkConnect] as IQLinkConnectNotificationService).LoadTemplateRequest += OnLoadTemplateRequest;
        }

        internal TubeScanMain TubeScanMainForm { get; set; }

        #region IJobService
        /// <summary>
        /// The as-casts in Initialize give null for a missing service or one of another type. This
        /// property therefore reports false until all six resolved with the expected types.
        /// </summary>
        public bool Initialized => m_StorageService != null && m_UserControlScaleService != null && m_ReferenceImageService != null 
            && m_CameraStatusService != null && m_InspectionService != null && m_IOControlService != null;

        public ServiceType ServiceType => ServiceType.Job;

        public bool JobLoadInProgress { get; private set; }

        /// <summary>
        /// Must run before LoadJob, because OnLoadNewJob dereferences these fields without null
        /// checks.
        /// </summary>
        public void Initialize()
        {
            m_StorageService = ServiceExtensions.Services[ServiceType.Storage] as IStorageService;
            m_UserControlScaleService = ServiceExtensions.Services[ServiceType.UserControlScale] as UserControlScaleService;
            m_ReferenceImageService = ServiceExtensions.Services[ServiceType.ReferenceImage] as IReferenceImageProvider;
            m_CameraStatusService = ServiceExtensions.Services[ServiceType.CameraStatus] as ICameraStatusService;
            m_InspectionService = ServiceExtensions.Services[ServiceType.Inspection] as InspectionService;
            m_IOControlService = ServiceExtensions.Services[ServiceType.IOControl] as IOControlService;
        }

        /// <summary>
        /// Starts a new job, which calls all the necessary services to setup a good initial state
        /// </summary>
        /// <param name="showInspectionSettings">Indicates whether we should show "Sample Image Settings", or "Inspection Settings", or leave opening up the window to later on (after initialization)</param>
        public void LoadJob(bool? showInspectionSettings)
        {
            // Cleared in the finally block whether the load succeeds or throws.
            JobLoadInProgress = true;
            m_showInspectionSettings = showInspectionSettings;
            TubeScanMainForm._inv_SetControlPanelEnabledState(false);
            // Read before ResetSystem, which the following log line describes as terminating all
            // threads.
            m_stripeCameraWasRunning = MyVision.IsSCRunning;

            log.Info("All threads will be terminated before new job is loaded.");
            // The settings window is disposed before the reset; the check later in
            // OnLoadNewJob then only reloads a window that still exists.
            TubeScanMainForm.settingsWindow?.Dispose();

            // A pending settings request makes the message say the camera is initializing, not
            // that a job is loading.
            var message = showInspectionSettings.HasValue
                ? UserMessages.INITIALIZING_CAMERA
                : UserMessages.JOB_LOAD_IN_PROGRESS;

            m_jobLoadMessageForm = nqTopMostMessageBox.ShowAsync(message, UserMessages.JOB_LOAD_TITLE);

            try
            {
                TubeScanMainForm.ResetSystem();

                OnLoadNewJob();
            }
            catch
            {
                // On failure the message form is closed and the panel re-enabled here before
                // rethrowing. On success, the end of OnLoadNewJob does both.
                CloseJobLoadMessageForm();
                TubeScanMainForm._inv_SetControlPanelEnabledState(true);
                throw;
            }
            finally
            {
                // Reset whether or not the load succeeded.
                JobLoadInProgress = false;
            }
        }

        /// <summary>
        /// Does nothing when no QLinkProduction service is registered or production is running.
        /// Otherwise it names the job, loads it on the UI thread with no settings window, and
        /// reports failure as an InvalidOperationException.
        /// </summary>
        public void OnLoadTemplateRequest(string templateName)
        {
            if (ServiceExtensions.Services[ServiceType.QLinkProduction] is IQLinkProductionService qLinkProductionService && !qLinkProductionService.IsInProduction)
            {
                m_showInspectionSettings = null;
                bool success = false;
                // Invoke blocks until the delegate finishes, so success is final when it is
                // checked below. The original exception is only logged.
                TubeScanMainForm.Invoke(new Action(
                    () =>
                    {
                        try
                        {
                            m_StorageService.CurrentJobName = templateName;
                            LoadJob(null);
                            success = true;
                        }
                        catch (Exception exc)
                        {
                            log.Warn(exc, "Couldn't load job {0}.", templateName);
                        }
                    }));

                if (!success)
                {
                    throw new InvalidOperationException($"Couldn't load job {templateName}");
                }
            }
        }

        #endregion IJobService

        #region invokable methods

        private void OnLoadNewJob()
        {
            // The name is read before the archive and update steps and written back after them.
            string jobName = m_StorageService.CurrentJobName;
            log.Info("All threads are successfully terminated. Start loading job {0}", jobName);

            Version storedVersion = SettingsChecker.VersionFromSettingsFiles(CompatibilityUpdate.UpdatePath);
            // Settings files written by a different program version are archived under the job
            // name before any update is applied.
            if (!nqTubeScanVersion.TubeScanVersion.Equals(storedVersion))
            {
                SettingsArchiver.ArchiveBeforeSettingsUpdate(storedVersion, jobName);
            }

            if (tsProductionData.Instance.UpdateJobBeforeLoad)
            {
                CompatibilityUpdate.ApplyUpdates();
            }
            m_StorageService.CurrentJobName = jobName;

            // The picture box width is handed to the scale service before the core reloads the job
            // data.
            m_UserControlScaleService.UserControlWindowWidth = TubeScanMainForm.pictureBox_ReferenceImage.Width;

            Brilato.Core.Core.ReInitFromDirectory(false, false);

            //cannot start a repeat immediately after load job
            //it results in a crash. this is a stop gap solution to prevent
            //this crash. if a repeat is actually running when you load job it
            //will do one repeat and then stop
            m_ReferenceImageService.ResetReferenceRepeat();
            tsTCProductionData.Instance.NumberOfReferenceImagesTakenSinceLastProgramReset = 0;

            TubeScanMainForm.StopOffline();

            // Closes an open dynamic roll map window when the newly loaded production data turns
            // that feature off.
            if (!tsProductionData.Instance.RunDynamicRollMap && TubeScanMainForm.IsDynamicRollMap)
            {
                TubeScanMainForm.DestroyDynamicRollMapWindow();
            }

            // This initializes several services based on hardware setup and must come after loading data (CAMERA/Lighting)
            TubeScanMainForm.InitializeAfterGDLoad();

            // If the camera failed to initialize, reference handling, the live view restart and
            // JobLoadFinished are skipped. The settings reload, message close and panel re-enable
            // below still run.
            if (tsProductionData.CameraInitializedOK)
            {
                if (m_StorageService.JobIsLoaded)
                {
                    string referenceFileName;
                    // The path is assigned inside the condition, so the log calls below report the
                    // directory and not the file.
                    if (File.Exists(referenceFileName = Path.Combine(m_StorageService.CurrentJobDirectory, Files.ReferenceFileName)))
                    {
                        // A successful load flags the repeat registration to update and
                        // invalidates the min/max images before the new reference is shown. A
                        // failed load discards the reference as in the no-file cases.
                        if (((IReferenceImageService)m_ReferenceImageService).LoadReferenceImage(referenceFileName))
                        {
                            TubeScanMainForm.m_RepeatRegistration.UpdateRegistrationPosition = true;
                            m_InspectionService.InvalidateMinMaxImages();
                            TubeScanMainForm.ShowNewReference();
                        }
                        else
                        {
                            TubeScanMainForm.DiscardReferenceImage(false);
                        }
                    }
                    else
                    {
                        log.Info("No reference image available in {0}", m_StorageService.CurrentJobDirectory);
                        TubeScanMainForm.DiscardReferenceImage(false);
                    }
                }
                else
                {
                    log.Info("No reference image available in {0}", m_StorageService.CurrentJobDirectory);
                    TubeScanMainForm.DiscardReferenceImage(false);
                }

                if (m_stripeCameraWasRunning)
                {
                    // Waits 500 ms before restarting live view.
                    Thread.Sleep(500);
                    TubeScanMainForm.StartLiveView(false);
                }

                JobLoadFinished?.Invoke(m_stripeCameraWasRunning);
                log.Info("Job successfully loaded {0}", m_StorageService.CurrentJobDirectory);
            }

            // LoadJob disposed the window before the reset, so this reloads only a window that
            // exists and is not disposed at this point.
            if (TubeScanMainForm.settingsWindow != null && !TubeScanMainForm.settingsWindow.IsDisposed)
            {
                TubeScanMainForm.settingsWindow.ReloadData(true, true);
            }
            CloseJobLoadMessageForm();
            // Requests a one-time large object heap compaction and forces a full collection, so
            // memory released by the reset and reload is reclaimed before work resumes.
            GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce; GC.Collect(); GC.WaitForPendingFinalizers();

            // now we opened up the job, we will show inspection settings if the user actually requested them before the job load
            if (m_showInspectionSettings != null)
            {
                if (m_showInspectionSettings.Value)
                {
                    TubeScanMainForm.ShowInspectionSettings();
                }
                else
                {
                    TubeScanMainForm.ShowSettings();
                }
            }
            // Cleared so a later load does not reopen a window requested for this one.
            m_showInspectionSettings = null;
            TubeScanMainForm._inv_SetControlPanelEnabledState(true);
            m_CameraStatusService.ResetErrors();
            ServiceExtensions.Settings.Validate(StoreIn.Job);
        }

        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        private IStorageService m_StorageService;
        private UserControlScaleService m_UserControlScaleService;
        private IReferenceImageProvider m_ReferenceImageService;
        private ICameraStatusService m_CameraStatusService;
        private InspectionService m_InspectionService;
        private IOControlService m_IOControlService;

        /// <summary>
        /// If called from a thread other than the form's, it re-enters itself through Invoke and
        /// returns. The inner call closes the form and clears the field, and later calls find it
        /// null and do nothing.
        /// </summary>
        private void CloseJobLoadMessageForm()
        {
            if (m_jobLoadMessageForm != null)
            {
                if (m_jobLoadMessageForm.InvokeRequired)
                {
                    m_jobLoadMessageForm.Invoke((Action)(() => CloseJobLoadMessageForm()));
                    return;
                }
                m_jobLoadMessageForm.Close();
                m_jobLoadMessageForm = null;
            }
        }
        #endregion Logic
    }
}
