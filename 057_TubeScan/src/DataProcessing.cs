/*
 * Runs one foreground worker thread that takes tasks from SequentialTasks.ConcurrentTasks and
 * dispatches each by task type to TubeScanMain: stripe inspection with the shared blob filters,
 * defect queue images, roll map defect images and offline stops. The static methods hold one
 * instance in s_dataProcessingClassObject, and starting always stops the previous thread first.
 * Stopping sets a volatile flag, queues a task so the waiting consumer wakes, and joins in
 * five-second rounds, ending the process if the thread does not exit. A pause flag in
 * tsProductionData holds processing, and the defect queue window is shown or hidden as the
 * inspection task type switches.
 */
using System;
using System.Threading;
using System.Runtime.ExceptionServices;
using System.ComponentModel;

using Brilato.Core;
using NLog;
using JalbeNix.ServiceRegistry;
using PerformanceMonitoring;
using TubeContracts.Configuration;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;

namespace TubeScan;

/// <summary>
/// Data Processing Thread methods
/// </summary>
public class DataProcessing
{
    /// <summary>
    /// Resolved once, at type initialization, and shared by every instance.
    /// </summary>
    private static IInspectionSettings m_InspectionSettings = ServiceExtensions.Settings[SettingsType.Inspection] as IInspectionSettings;
    /// <summary>
    /// Static, so it survives thread restarts. It is created on the first DescaleReadyToProcess
    /// task, and stripe processing reads its Filters, so such a task must arrive before the first
    /// NormalInspectionFinished task.
    /// </summary>
    private static BlobFilters s_blobFilters = null;

    private static readonly Logger log = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Volatile because StopDataProcessing writes it from the stopping thread while the worker loop
    /// reads it.
    /// </summary>
    private volatile bool m_finishDataProcessing;
    private readonly TubeScanMain m_tubeScanMain;
    private readonly IRollCounterReadService m_RollCounter = ServiceExtensions.Services[ServiceType.RollCounter] as IRollCounterReadService;
    private readonly IStatusMessageService m_messageService = ServiceExtensions.Services[ServiceType.StatusMessage] as IStatusMessageService;
    private readonly StripeCameraSettings m_StripeCameraSettings = ServiceExtensions.Settings[SettingsType.StripeCamera] as StripeCameraSettings;
    private readonly IScanModeInspectionSetting m_ScanModeInspectionSettings = ServiceExtensions.Settings[SettingsType.ScanModeInspection] as IScanModeInspectionSetting;
    private readonly IRollSettings m_RollSettings = ServiceExtensions.Settings[SettingsType.Roll] as IRollSettings;
    private ICameraSettings m_CameraSettings = ServiceExtensions.Settings[SettingsType.Camera] as ICameraSettings;
    private readonly IMeasure m_NormalInspectionTaskMeasure = PerfMonService.GetMeasure(MeasureType.AverageTimer, "NormalInspectionTask (Stripes Arrived)", "µs", 1e6);
    private readonly IDefectQueueService m_DefectQueueService = ServiceExtensions.Services[ServiceType.DefectQueue] as IDefectQueueService;
	/// <summary>
	/// Tracks the window state so the UI is invoked only when the visibility must change.
	/// </summary>
	private bool m_defectQueueWindowIsShown;
    private static DataProcessing s_dataProcessingClassObject;
    private readonly Thread m_dataProcessingThread;

    #region Construction

    /// <summary>
    /// Create and start data processing thread, if not created already.
    /// </summary>
    public static void CreateAndStartDataProcessingThread(TubeScanMain tubeScan)
    {
        // Stopping first leaves s_dataProcessingClassObject null, so each call replaces any
        // running thread with a new one.
        StopDataProcessingThread();

        if (s_dataProcessingClassObject == null)
        {
            s_dataProcessingClassObject = new DataProcessing(tubeScan);
            s_dataProcessingClassObject.StartDataProcessing();
        }
    }

    /// <summary>
    /// Stop data processing thread, if created.
    /// </summary>
    public static void StopDataProcessingThread()
    {
        if (s_dataProcessingClassObject != null)
        {
            s_dataProcessingClassObject.StopDataProcessing();
            s_dataProcessingClassObject = null;
        }
    }

    /// <summary>
    /// True if the data processing thread exists and is running.
    /// </summary>
    public static bool IsAlive => (s_dataProcessingClassObject == null || s_dataProcessingClassObject.m_dataProcessingThread == null)
        ? false : s_dataProcessingClassObject.m_dataProcessingThread.IsAlive;

    private DataProcessing(TubeScanMain aTubeScanMain)
    {
        this.m_tubeScanMain = aTubeScanMain;
        // A foreground thread, so the process does not exit while it runs. Its priority follows
        // the camera settings through OnCameraSettingsPropertyChanged.
        this.m_dataProcessingThread = new Thread(this.DataProcessingThread)
        {
            Name = "Data Processing Thread",
            Priority = this.m_CameraSettings.DataProcessingThreadPriority,
            IsBackground = false
        };

        ((INotifyPropertyChanged)this.m_CameraSettings).PropertyChanged += this.OnCameraSettingsPropertyChanged;
    }

    private void OnCameraSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Applies a priority change from the settings to the running thread without restarting it.
        if (e.PropertyName == nameof(ICameraSettings.DataProcessingThreadPriority))
        {
            this.m_dataProcessingThread.Priority = this.m_CameraSettings.DataProcessingThreadPriority;
        }
    }

    private void StartDataProcessing()
    {
        log.Info("{0} ({1}) will be started.", this.m_dataProcessingThread.Name, this.m_dataProcessingThread.ManagedThreadId);

        this.m_dataProcessingThread.Start();
    }

    private void StopDataProcessing()
    {
        ((INotifyPropertyChanged)this.m_CameraSettings).PropertyChanged -= this.OnCameraSettingsPropertyChanged;
        this.m_tubeScanMain.DeactivateInspection("Data processing stopped", true);

        if (this.m_dataProcessingThread.IsAlive)
        {
            log.Info("Trying to stop {0} ({1}).", this.m_dataProcessingThread.Name, this.m_dataProcessingThread.ManagedThreadId);
            // The flag alone cannot end the thread while it waits for the next task, so a
            // BreakTask is queued. The loop takes that task, sees the flag and breaks out.
            this.m_finishDataProcessing = true;
            SequentialTasks.ConcurrentTasks.Add(new BreakTask());
            var tries = 0;

            // Each join waits five seconds. After the fourth failed join, about twenty seconds in,
            // tries exceeds 3 and the process is terminated through CrashDiagnostic.
            while (!this.m_dataProcessingThread.Join(5000))
            {
                // Data processing thread did not exit after 5 seconds, thus waiting again...
                string warning = string.Format("{0} ({1}) is not reacting.", this.m_dataProcessingThread.Name, this.m_dataProcessingThread.ManagedThreadId);
                log.Warn(warning);
                tries++;

                if (tries > 3)
                {
                    try
                    {
                        // Throwing and catching hands NotifyAndTerminate an exception that has
                        // actually been thrown.
                        throw new TimeoutException(warning);
                    }
                    catch (Exception e)
                    {
                        CrashDiagnostic.NotifyAndTerminate(e, warning); 
                    }
                }
            }
        }
        else
        {
            // Reached when the thread is not alive at the stop request, so nothing is joined.
            log.Warn("{0} ({1}) is aborted after {2} milliseconds because not reacting fast enough.", this.m_dataProcessingThread.Name, this.m_dataProcessingThread.ManagedThreadId, 5000);
        }
    }

    /// <summary>
    /// Looked up on each access; the field initializer for the stripe timing measure uses it.
    /// </summary>
    private static IPerformanceMonitoringService PerfMonService => ServiceExtensions.Services[ServiceType.PerformanceMonitoring] as IPerformanceMonitoringService;

    /// <summary>
    /// Data processing thread.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    private void DataProcessingThread()
    {
        // The HandleProcessCorruptedStateExceptions attribute lets the catch-all below receive
        // corrupted-state exceptions on .NET Framework, so those also end in CrashDiagnostic.
        log.Info("New {0} ({1}) was started.", Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId);
        // i counts the tasks taken and m holds the latest one; both only feed the abort and crash
        // messages.
        long i = 0;
        SequentialTask m = null;

        try
        {
            while (!this.m_finishDataProcessing)
            {
                // Copying the request into NormalDataProcessingPaused publishes that the loop has
                // taken up the pause request.
                tsProductionData.Instance.NormalDataProcessingPaused = tsProductionData.Instance.PauseNormalDataProcessing;

                // Normal inspection process is paused - just wait for some milliseconds ...
                if (tsProductionData.Instance.NormalDataProcessingPaused)
                {
                    Thread.Sleep(250);
                    continue;
                }

                // The pause and finish checks above run again only after this enumeration is left,
                // which the breaks below do.
                foreach (var mt in SequentialTasks.ConcurrentTasks.GetConsumingEnumerable())
                {
                    i++;
                    m = mt;

                    if (this.m_finishDataProcessing)
                    {
                        break;
                    }

                    if (mt == null)
                    {
                        continue;
                    }

                    // A DefectsReported task only leaves the inner loop, returning control to the
                    // pause and finish checks.
                    if (mt.TaskType == SequentialTaskType.DefectsReported)
                    {
                        break;
                    }

                    if (mt.TaskType == SequentialTaskType.DescaleReadyToProcess)
                    {
                        // Created once and then updated; UpdateBlobFilters rebuilds only when the
                        // stripe width or repeat height changed.
                        if (s_blobFilters == null)
                        {
                            s_blobFilters = new BlobFilters(
                                this.m_ScanModeInspectionSettings.AlignedStripeWidthTotalNumberOfUsedPixels,
                                this.m_RollSettings.MaxCameraRepeatHeight_lines,
                                m_InspectionSettings.NumberOfBlobFilterThreads,
                                m_InspectionSettings.SubsamplingHorizontal,
                                m_InspectionSettings.SubsamplingVertical);
                        }
                        else
                        {
                            s_blobFilters.UpdateBlobFilters(
                                this.m_ScanModeInspectionSettings.AlignedStripeWidthTotalNumberOfUsedPixels,
                                this.m_RollSettings.MaxCameraRepeatHeight_lines,
                                m_InspectionSettings.NumberOfBlobFilterThreads,
                                m_InspectionSettings.SubsamplingHorizontal,
                                m_InspectionSettings.SubsamplingVertical);
                        }
                    }
                    else if (mt.TaskType == SequentialTaskType.CameraStopped)
                    {
                        this.m_tubeScanMain.StopOffline();
                    }
                    else if (mt.TaskType == SequentialTaskType.NormalInspectionFinished || mt.TaskType == SequentialTaskType.NormalInspection)
                    {
                        // ShowDefectQueueWindow returns true for NormalInspection tasks, which
                        // only show the window and leave the inner loop. Only
                        // NormalInspectionFinished tasks reach the stripe processing below, after
                        // the window is hidden.
                        if (this.ShowDefectQueueWindow(mt))
                        {
                            break;
                        }

                        this.m_NormalInspectionTaskMeasure.StartMeasure();

                        // The stripe info comes from the task viewed as NormalInspectionTask, and
                        // the timing measure spans only this lookup and processNewStripes.
                        var cli = (mt as NormalInspectionTask).StripeInfo;
                        this.m_tubeScanMain.processNewStripes(cli, s_blobFilters.Filters);

                        this.m_NormalInspectionTaskMeasure.StopMeasure();
                    }
                    else if (mt.TaskType == SequentialTaskType.SpecialInspection)
                    {
                        // Skips only this task; the thread keeps running.
                        if (!this.m_DefectQueueService.CanSelectDefect)
                        {
                            continue;
                        }

                        // The finally block restores CanSelectDefect even when
                        // HandleDefectQueueImage throws, so the defect queue does not stay
                        // blocked.
                        try
                        {
                            // Disable any other new SpecialFromDefectQueueTask from DefectQueue - no multitasking allowed
                            this.m_DefectQueueService.CanSelectDefect = false;
                            this.m_tubeScanMain.HandleDefectQueueImage(mt as SpecialFromDefectQueueTask);
                        }
                        finally
                        {
                            // Enable any other new SpecialFromDefectQueueTask from DefectQueue because work is finished ...
                            this.m_DefectQueueService.CanSelectDefect = true;
                        }
                    }
                    else if (mt.TaskType == SequentialTaskType.ShowDefectImageTask)
                    {
                        // A task with this type but a different class is skipped.
                        if (mt is ShowDefectImageTask ssd)
                        {
                            this.m_tubeScanMain.ShowRollmapDefectImage(ssd);
                        }
                    }
                    else if (mt.TaskType == SequentialTaskType.MachineStopped)
                    {
                        // CameraStopped and MachineStopped both lead to StopOffline.
                        this.m_tubeScanMain.StopOffline();
                    }
                }
            }
        }
        catch (ThreadAbortException tae)
        {
            // An abort is logged, and the thread then falls through to its finished message.
            log.Warn(tae, "{3} ({4}) was aborted at message {0} and task type {1} within repeat {2}", i, m, this.m_RollCounter.RepeatIndex, Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId);
        }
        catch (Exception e)
        {
            // Any other exception ends the process; the message records the task count, the last
            // task and the current repeat index.
            var message = string.Format("Terminating TubeScan because of crash in {2} ({4}) during processing message {0} and task type {1} within repeat {3}", i, m, Thread.CurrentThread.Name, this.m_RollCounter.RepeatIndex, Thread.CurrentThread.ManagedThreadId);
            CrashDiagnostic.NotifyAndTerminate(e, message);
        }

        log.Info("{0} ({1}) is finished.", Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId);
    }

    /// <summary>
    /// Shows the window for a NormalInspection task and hides it for any other task passed in,
    /// invoking only when the tracked state changes. A failed invoke is logged and the flag stays
    /// unchanged, so the next task tries again. The result depends only on the task type, not on
    /// whether the change succeeded.
    /// </summary>
    private bool ShowDefectQueueWindow(SequentialTask mt)
    {
        try
        {
            if (mt.TaskType == SequentialTaskType.NormalInspection)
            {
                if (!this.m_defectQueueWindowIsShown)
                {
                    // Show the DefectQueue
                    this.m_tubeScanMain.Invoke(() => this.m_tubeScanMain.ShowDefectQueue(this.m_tubeScanMain.m_InspectionService.InspectionEnabled));
                    this.m_defectQueueWindowIsShown = true;
                }
            }
            else
            {
                if (this.m_defectQueueWindowIsShown)
                {
                    // Hide the DefectQueue
                    this.m_tubeScanMain.Invoke(() => this.m_tubeScanMain.HideDefectQueue());
                    this.m_defectQueueWindowIsShown = false;
                }
            }
        }
        catch (Exception ex)
        {
            log.Warn(ex, "Couldn't change visibility of DefectQueue.");
        }

        return mt.TaskType == SequentialTaskType.NormalInspection;
    }

    #endregion Construction
}
