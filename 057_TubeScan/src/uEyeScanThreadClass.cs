#region

// when re-factoring this class, remember: this class is designed with multi threading in mind, don't add statements
// using non-const class members which can be used in StripeCameraMain directly or indirectly. Only threading save
// algorithms shall be used in here.
using AuxiliaryFunctions;
using AuxiliaryFunctions.IO;
using Brilato.Core;
using static Brilato.Core.SequentialTasks;
using Brilato.Core.ImageProcessing;
using Brilato.Core.ImageTransfer;
using Brilato.Core.SystemSettings;
using JalbeNix.AuxiliaryInspection;
using JalbeNix.CameraLogic;
using JalbeNix.CameraLogic.CameraControl;
using JalbeNix.ServiceRegistry;
using JalbeNix.Vision;
using PerformanceMonitoring;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using TubeContracts.Configuration;
using TubeContracts.Configuration.EagleView;
using TubeContracts.Enums;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeHardware;
using TubeSystem;
using TubeSystem.CameraLiveStream;
using TubeTraverse;
using ServiceRegistry = JalbeNix.ServiceRegistry.ServiceExtensions;
using CommandLineParser = AuxiliaryFunctions.CommandLineParser;
using nqEdgeDetect;

#endregion

namespace TubeScan
{
    /// <summary>
    ///     StripeCameraThreadClass.
    /// </summary>
    internal class uEyeScanThreadClass : uEyeThreadClass
    {
        /// <summary>
        /// Logger shared by all instances of this class; it carries the Info, Warn, Error and Trace
        /// messages written by the camera and traversing-camera handlers below.
        /// </summary>
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Resolved once, when the type is first used, from the settings registry. The `as` cast
        /// gives null if the registered object does not implement the interface. It supplies image
        /// size, buffer count and all stabilization parameters for the traversing camera.
        /// </summary>
        private static readonly IEagleViewCameraImage m_EagleViewSettings =
            ServiceRegistry.Settings[SettingsType.EagleViewCameraImage] as IEagleViewCameraImage;

        /// <summary>
        /// Sync LED settings. They are read once at type initialization; the averaging window size
        /// can change later through the event subscribed in the constructor.
        /// </summary>
        private static readonly ISyncLeds m_EagleViewSyncLedsSettings =
            ServiceRegistry.Settings[SettingsType.EagleViewSyncLeds] as ISyncLeds;

        /// <summary>
        /// Created during construction, so it captures the synchronization context of the
        /// constructing thread. doEventUpdateInfos posts through it, so the update event is raised
        /// on that context and not on the camera thread.
        /// </summary>
        private readonly AsyncOperation asyncOp = AsyncOperationManager.CreateOperation(null);
        /// <summary>
        /// The three volatile flags are set by traversing-camera event handlers and read by
        /// doEventTraversingCameraFrame on the camera thread. Volatile makes each read see the
        /// latest write without a lock.
        /// </summary>
        private volatile bool stepperMotorStarted;
        private volatile bool stepperMotorStopped;
        private volatile bool traversingCameraForceTakeNewReferenceImage;

        /// <summary>
        /// InitializeAveragingTask sets up the grid, and doEventTraversingCameraFrame uses it when
        /// the X position is computed by averaging.
        /// </summary>
        private readonly AreaDetectAveraging averagingTask = new AreaDetectAveraging();
        /// <summary>
        /// Counts registration results judged too bad in a row. It is reset by a new reference
        /// image or a good result. When it reaches the configured limit, a new reference image is
        /// requested.
        /// </summary>
        private int numberOfRegistrationQualityFails;
        /// <summary>
        /// Sync LED code and its plausibility error flag, both written by
        /// ProcessSingleStripeOnEagleView. doEventCameraFrame records them before calling
        /// ProcessCameraStripes, so a recording holds the values computed for the previous frame.
        /// </summary>
        private int syncLedsState;
        private bool syncLedsStateError;
        /// <summary>
        /// Running average of sync LED stripe positions in lines. Its window size is taken from the
        /// settings and updated by OnSyncLedOffsetAveragingElementCountChanged.
        /// </summary>
        private readonly AverageBuilder m_syncLedOffset;
        /// <summary>
        /// Time of the last logged wrong-LED-code message. MinValue makes the first such event log
        /// at once.
        /// </summary>
        private DateTime lastLog = DateTime.MinValue;
        /// <summary>
        /// Wrong LED codes seen since the last logged message, and a one-shot flag so the
        /// calibration popup appears at most once per instance.
        /// </summary>
        private int m_WrongLEDCodeCounter;
        private bool m_WarningLEDCalibShown;

        /// <summary>
        ///     The inspection task that we are building up in the current camera thread cycle.
        /// </summary>
        private NormalInspectionTask nextInspectionTask;

        /// <summary>
        ///     Queue to process stripe copy and post processing actions in its threads.
        /// </summary>
        private readonly LineCounterQueue m_LineCounterQueue;

        /// <summary>
        /// The performance measures are assigned only in the public constructor and only when a
        /// performance monitoring service is registered.
        /// </summary>
        private readonly IMeasure m_StoreStripeTimeMeasure;
        private readonly IMeasure m_StoreEVStripeTimeMeasure;
        private readonly IMeasure m_PostProcessStripeTimeMeasure;
        private readonly IMeasure m_ProcessCameraFrameTimeMeasure;
        private readonly IMeasure m_CameraStripeCount;
        /// <summary>
        /// Source of the MachineStopped event that flushes the pending inspection task.
        /// </summary>
        private readonly ICameraInfoService m_inspectionService = ServiceRegistry.Services[ServiceType.CameraInfo] as ICameraInfoService;

        private readonly HardwareSettings m_HardwareSettings =
            ServiceRegistry.Settings[SettingsType.Hardware] as HardwareSettings;

        private readonly StripeCameraSettings m_StripeCameraSettings =
            ServiceRegistry.Settings[SettingsType.StripeCamera] as StripeCameraSettings;

        private readonly IImageAcquisitionSettings m_ImageAcquisitionSettings =
            ServiceRegistry.Settings[SettingsType.ImageAcquisition] as IImageAcquisitionSettings;

        private readonly IScanModeInspectionSetting m_ScanModeInspectionSettings =
            ServiceRegistry.Settings[SettingsType.ScanModeInspection] as IScanModeInspectionSetting;

        /// <summary>
        ///     The copy stripe context which keeps track of which strategy to use when copying stripes.
        /// </summary>
        private readonly CopyStripeContext m_copyStripeContext =
            new CopyStripeContext(() => StripeCameraControl.Instance.MasterSaturation);

        private readonly IInspectionSettings m_InspectionSettings =
            ServiceRegistry.Settings[SettingsType.Inspection] as IInspectionSettings;

        private readonly IStatisticsInputService m_StatisticsService =
            ServiceRegistry.Services[ServiceType.Statistics] as IStatisticsInputService;

        /// <summary>
        /// Builds the same inspection task and line counter queue as the public constructor. It
        /// does not call the stepper-motor base constructor, and it does not create measures or
        /// subscribe to events.
        /// </summary>
        private uEyeScanThreadClass()
        {
            // A fresh task with one counter slot per expected stripe camera. SendInspectionTask
            // replaces it after sending.
            nextInspectionTask = CreateInspectionTask();
            // Wires the queue: copy threads at the configured priority call StoreStripes, and each
            // store reads the current stripedBitmapRingBufferSnapshot field at call time. Finished
            // items go to ConcurrentTasks, and PostProcessStripes runs for each line info
            // afterwards.
            m_LineCounterQueue = new LineCounterQueue(m_CameraSettings.StripeCopyThreadPriority,
                CopyThreadCount,
                NumberOfStripeCamerasExpected,
                (l, p) => StoreStripes(stripedBitmapRingBufferSnapshot, l, p),
                x => ConcurrentTasks.Add(x),
                PostProcessStripes);
        }

        /// <summary>Constructor.</summary>
        public uEyeScanThreadClass(IStepperMotorConfiguration stepperMotorSettings) : base(stepperMotorSettings)
        {
            // Same task and queue wiring as the private constructor. The store lambda reads the
            // snapshot field each time, not a value captured now.
            nextInspectionTask = CreateInspectionTask();
            m_LineCounterQueue = new LineCounterQueue(m_CameraSettings.StripeCopyThreadPriority,
                CopyThreadCount,
                NumberOfStripeCamerasExpected,
                (l, p) => StoreStripes(stripedBitmapRingBufferSnapshot, l, p),
                x => ConcurrentTasks.Add(x),
                PostProcessStripes);

            // Performance monitoring is optional. Without it the measure fields stay null.
            var performanceMonitoringService = ServiceRegistry.Services[ServiceType.PerformanceMonitoring] as IPerformanceMonitoringService;
            if (performanceMonitoringService != null)
            {
                // Timers scale to microseconds with factor 1000000. The parent strings must match
                // the names of measures created here: stripe store and stripe count nest under
                // frame time and store time.
                m_ProcessCameraFrameTimeMeasure = performanceMonitoringService.GetMeasure(MeasureType.AverageTimer, "Process Camera Frame Time", "µs", 1000000);
                m_StoreStripeTimeMeasure = performanceMonitoringService.GetMeasure(MeasureType.AverageTimer, "Store Stripe Time", "µs", 1000000, parent: "Process Camera Frame Time");
                m_CameraStripeCount = performanceMonitoringService.GetMeasure(MeasureType.RateOfCountsPerSecond, "Camera Stripe Count", "Stripes/s", 1, parent: "Store Stripe Time");
                m_StoreEVStripeTimeMeasure = performanceMonitoringService.GetMeasure(MeasureType.AverageTimer, "Store EagleView Stripe Time", "µs", 1000000, parent: "Process Camera Frame Time");
                m_PostProcessStripeTimeMeasure = performanceMonitoringService.GetMeasure(MeasureType.AverageTimer, "Post Process Stripe Time", "µs", 1000000, parent: "Process Camera Frame Time");
            }

            // A weak subscription, so the settings object does not keep this thread object alive.
            // OnWebViewChanged keeps the mirror fields current.
            WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.AddHandler(WebViewingSetting, "PropertyChanged", OnWebViewChanged);

            // Initial copy of the orientation flags. The EagleView code reads these fields instead
            // of the settings object.
            m_MirrorUpDown = WebViewingSetting.MirrorUpDown;
            m_MirrorLeftRight = WebViewingSetting.MirrorLeftRight;
            m_TraversingCameraOppositeYOrientations = WebViewingSetting.TraversingCameraOppositeYOrientations;
            m_TraversingCameraMirrorUpDown = WebViewingSetting.TraversingCameraMirrorUpDown;

            // Read once from the command line. When set, ProcessCameraStripes runs the EagleView
            // step even without a traversing camera.
            m_IsTCGuiSimulation = CommandLineParser.Arguments.Instance["TcGuiSimulation"].IsSet;

            // This is a strong subscription, unlike the weak ones, and StopCameraThread removes
            // it.
            m_syncLedOffset = new AverageBuilder(m_EagleViewSyncLedsSettings.SyncLedOffsetAveragingElementCount);
            m_EagleViewSyncLedsSettings.SyncLedOffsetAveragingElementCountChanged += OnSyncLedOffsetAveragingElementCountChanged;
            // Lets a thread priority change reach the copy threads of the queue.
            WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.AddHandler(m_CameraSettings, "PropertyChanged", OnStripeCameraSettingsChanged);


            log.Info("Stripe camera thread object created");
        }

        private void OnStripeCameraSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a CameraThreadPriority change reacts, and it then applies
            // StripeCopyThreadPriority to the queue threads. Other property names are ignored.
            if (e.PropertyName == nameof(m_CameraSettings.CameraThreadPriority)) {
                m_LineCounterQueue.SetPriority(m_CameraSettings.StripeCopyThreadPriority);
            }
        }

        /// <summary>
        ///     OnSyncLedOffsetAveragingElementCountChanged method.
        /// </summary>
        private void OnSyncLedOffsetAveragingElementCountChanged()
        {
            // Resizes the running average when the configured element count changes.
            m_syncLedOffset.MaxCount = m_EagleViewSyncLedsSettings.SyncLedOffsetAveragingElementCount;
        }

        /// <summary>
        ///     Disables the global trigger and waits until all processing tasks are completed.
        /// </summary>
        /// <param name="prohibitConfigureGPIOForI2C">if set to <c>true</c> [prohibit configure gpio for i2c].</param>
        protected override void DisableGlobalTrigger(bool prohibitConfigureGPIOForI2C = false)
        {
            // The base call runs first so that no new stripes are added while waiting; the wait
            // then drains what the queue already holds before this method returns.
            base.DisableGlobalTrigger(prohibitConfigureGPIOForI2C);
            // makes sure that all queued stripes are processed completely in all threads.
            m_LineCounterQueue.WaitForStripesBeeingProcessed();
        }

        /// <summary>
        ///     OnWebViewChanged method.
        /// </summary>
        private void OnWebViewChanged(object sender, PropertyChangedEventArgs e)
        {
            // Each case refreshes only the flag whose property changed. Unknown property names
            // leave all fields unchanged.
            switch (e.PropertyName)
            {
                case "MirrorUpDown":
                    m_MirrorUpDown = (sender as IWebViewingSettings).MirrorUpDown;
                    break;
                case "MirrorLeftRight":
                    m_MirrorLeftRight = (sender as IWebViewingSettings).MirrorLeftRight;
                    break;
                case "TraversingCameraOppositeYOrientations":
                    m_TraversingCameraOppositeYOrientations = (sender as IWebViewingSettings).TraversingCameraOppositeYOrientations;
                    break;
                case "TraversingCameraMirrorUpDown":
                    m_TraversingCameraMirrorUpDown = (sender as IWebViewingSettings).TraversingCameraMirrorUpDown;
                    break;
            }
        }

        public override void StartCameraThread()
        {
            // The base thread is started before subscribing, so a machine stop can only flush a
            // task once acquisition runs.
            base.StartCameraThread();
            m_inspectionService.MachineStopped += OnMachineStopped;
        }

        /// <summary>
        /// On a machine stop, a partly built inspection task is sent now instead of waiting for
        /// more stripes.
        /// </summary>
        private void OnMachineStopped(object sender, CameraStripeEventArgs args) => SendInspectionTask();

        public override void StopCameraThread(out bool isTraversingCameraStopped, out bool isStripeCameraStopped, bool aResetAllActiveSingnals)
        {
            // Handlers are removed before the base stops the threads, so no flush or resize races
            // with shutdown.
            m_inspectionService.MachineStopped -= OnMachineStopped;
            m_EagleViewSyncLedsSettings.SyncLedOffsetAveragingElementCountChanged -= OnSyncLedOffsetAveragingElementCountChanged;
            base.StopCameraThread(out isTraversingCameraStopped, out isStripeCameraStopped, aResetAllActiveSingnals);
        }

        protected override void doEventUpdateInfos()
        {
            // Raises the update event on the captured context without waiting for it. The 2 ms
            // sleep then gives up the camera thread briefly.
            asyncOp.Post(_ => SystemProvider.Instance.RaiseUpdateInfosEvent(), null);
            Thread.Sleep(2);
        }

        /// <summary>
        /// Orientation flags copied from the web viewing settings. The two mirror flags steer sync
        /// LED reading; the two traversing-camera flags set the sign of the trigger correction.
        /// </summary>
        private bool m_MirrorUpDown;
        private bool m_MirrorLeftRight;
        private bool m_TraversingCameraOppositeYOrientations;
        private bool m_TraversingCameraMirrorUpDown;
        private readonly bool m_IsTCGuiSimulation;

        /// <summary>
        /// The cast makes the division floating point. For example, a corrected repeat height of
        /// 3000 lines and a stripe height of 1000 lines give 3.0 stripes per traversing-camera
        /// buffer.
        /// </summary>
        public double CameraRepeatHeightCorrectedVsCameraStripeHeightRatio =>
            (double) m_ImageAcquisitionSettings.CameraRepeatHeightCorrected_lines / m_ScanModeInspectionSettings.CameraStripeHeight_lines;

        /// <summary>
        ///     triggers the traversing camera. In case of a simulation it can choose to do this only if needed
        ///     in order to increase performance.
        ///     Calls triggerTraversingCamera of its base class.<br />
        ///     In order to force the traversing camera thread to store an image in the image buffer queue, we have to set
        ///     the TraversingCameraForceTrigger event.
        /// </summary>
        /// <remarks>
        ///     This should not be called from the GUI thread (it would create a dead lock)
        /// </remarks>
        protected override void triggerTraversingCamera()
        {
            // Number of traversing-camera buffers covered so far. With ratio 3.0, counters 9, 10
            // and 11 give 3.0, 3.33 and 3.67. The fractional parts 0, about 0.33 and 0.67 are
            // compared with 1/3, so 9 triggers and 11 does not; roughly one trigger per buffer
            // start.
            var traversingCameraBuffers = TriggersSinceLastMachineStopCounter / CameraRepeatHeightCorrectedVsCameraStripeHeightRatio;
            // this calculation may look cumbersome, but it calculates when a new traversing camera image is expected based
            // on the simulation speed setting, e.g. the real camera would have already taken, let's say, two buffers, and
            // the stripe buffer is at 3.35 then we need to advance the traversing camera at least to the start of buffer 4.
            if (ForceUseRealTraversingCameraDuringSimulation && traversingCameraBuffers - Math.Floor(traversingCameraBuffers) < 1 / CameraRepeatHeightCorrectedVsCameraStripeHeightRatio)
                TraversingCameraForceTrigger.Set(); // this will cause the traversing camera thread to take a new image
        }

        /// <summary>
        ///     InitializeAveragingTask method.
        /// </summary>
        public void InitializeAveragingTask()
        {
            // Without a traversing camera the averaging task is left as it was.
            if (!TraversingCameraExpected) return;

            var settings = m_EagleViewSettings;
            var stable = settings.Stabilization;
            var imageWidth = settings.ImageWidth;

            // Half the image width, used as the midpoint x coordinate. A width of 1280 gives 640.
            var marginHeight = imageWidth >> 1;

            // Grid cell size used both for validating the search area and by the averaging task.
            var gridElementSize = new System.Drawing.Size(stable.AveragingGridElementWidth, stable.AveragingGridElementHeight);

            // Turns midpoint distances into absolute x coordinates, then into margins. Width 1280,
            // left 200 and right 200 give x 440 and 840, so both margins are 440.
            CoordinatesToMarginsX(LeftMidDistToCoordinate(stable.SearchAreaParameters.LeftFromMidpointPx, marginHeight),
                RightMidDistToCoordinate(stable.SearchAreaParameters.RightFromMidpointPx, marginHeight), gridElementSize,
                imageWidth, out var marginLeft, out var marginRight);

            // Top and bottom margins come from the skip margin. Left and right come from the
            // search area computed above.
            var skipMargin = stable.SkipMargin;

            // Initializes the averaging task with the margins, grid size and full image size.
            averagingTask.Initialize(marginLeft, skipMargin.Top, marginRight, skipMargin.Bottom, gridElementSize, settings.ImageWidth,
                settings.ImageHeight, false);
        }

        /// <summary>
        ///     Updates the stripe copy strats.
        /// </summary>
        public void UpdateCopyStripeStrategy()
        {
            // Re-applies the current master saturation so later stripe copies use the matching
            // strategy.
            m_copyStripeContext?.UpdateStrategy(StripeCameraControl.Instance.MasterSaturation);
        }

        /// <summary>
        /// Turns left and right x coordinates into margins from each image edge. An invalid area
        /// falls back to a window one grid cell wide, centred in the image.
        /// </summary>
        private static void CoordinatesToMarginsX(int left, int right, System.Drawing.Size gridElementSize,
            int imageWidth, out int marginLeft, out int marginRight)
        {
            // Half the cell width, rounded up: a width of 33 gives 17, and 64 gives 32.
            var gridElementWidthHalf = (gridElementSize.Width + 1) >> 1;

            var imageWidthHalf = imageWidth >> 1;
            var distance = right - left;

            // Rejects negative left, right below 20, coordinates too close to the right edge, and
            // areas narrower than one cell or wider than the image minus one cell.
            if (
                left < 0 ||
                right < 20 ||
                left >= imageWidth - gridElementSize.Width ||
                right >= imageWidth ||
                distance < gridElementSize.Width ||
                distance > imageWidth - gridElementSize.Width)
            {
                // Fallback example: width 1280 and cell 64 give 640 - 32 = 608 on both sides,
                // leaving 64 px in the middle.
                marginLeft = marginRight = imageWidthHalf - gridElementWidthHalf;
            }
            else
            {
                // Valid case: the left margin is the coordinate itself, the right margin is the
                // distance from the right edge.
                marginLeft = left;
                marginRight = imageWidth - right;
            }
        }

        /// <summary>
        /// For example, midpoint 640 and 200 px left give x 440.
        /// </summary>
        private static int LeftMidDistToCoordinate(int midLeftPx, int imageWidthHalf) =>
            imageWidthHalf - midLeftPx;

        /// <summary>
        /// For example, midpoint 640 and 200 px right give x 840.
        /// </summary>
        private static int RightMidDistToCoordinate(int midRightPx, int imageWidthHalf) =>
            imageWidthHalf + midRightPx;

        /// <summary>
        /// Runs once per stripe frame on the camera thread: optional test defects, optional
        /// recording, then stripe processing, all inside one timing measure.
        /// </summary>
        protected override void doEventCameraFrame(CamLineCounters lineInfo)
        {
            m_ProcessCameraFrameTimeMeasure.StartMeasure();

            // While test defects are pending, each camera's stripe is filled. The counter drops by
            // one per camera stripe, so one frame can use up several.
            if (mEmergencyGenerateDefects > 0)
            {
                foreach (var data in lineInfo.Counters.Select(c => c.Stripe.Data))
                {
                    // Fills StripeLines + 1 lines across the full sensor width before anything
                    // else reads the stripe.
                    nqImaging.FillStripe(data, m_StripeCameraSettings.StripeCameraSensorWidthPX, 1, lineInfo.StripeLines + 1);
                    
                    --mEmergencyGenerateDefects;
                }
            }
            // Recording uses the raw stripe pointers, the first camera's copy start, and the sync
            // LED state as it was before this frame is processed.
            if (CameraStreamWriter.Instance.IsRecordingOn)
            {
                CameraStreamWriter.Instance.Record(lineInfo.Counters.Select(c => c.Stripe.Data).ToArray(), lineInfo.StripeLines, tsProductionData.Instance.NumberOfLinesToSkipFromTopDuringCopyStripe[0], lineInfo.Counters[0].CopyStart, syncLedsState, syncLedsStateError);
            }
            // Hands the frame to EagleView processing and the copy queue. The measure then covers
            // only the synchronous part.
            ProcessCameraStripes(lineInfo);
            m_ProcessCameraFrameTimeMeasure.StopMeasure();

        }

        /// <summary>
        ///     DoSynchroniseStatisticCounters method.
        /// </summary>
        public override void doSynchroniseStatisticCounters()
        {
            // Passes the expected camera count so the statistics service can align its per-camera
            // counters.
            m_StatisticsService.SynchroniseStatisticCounters(NumberOfStripeCamerasExpected);
        }

        /// <summary>
        ///     DoResetSpeedStatistic method.
        /// </summary>
        public override void doResetSpeedStatistic()
        {
            m_StatisticsService.ResetAverageMachineSpeedStatistic();
        }

        /// <summary>
        /// Speed comes from the statistics service average, not from a measurement here.
        /// </summary>
        protected override double GetCurrentSpeed_m_per_sec() => m_StatisticsService.AverageMachineSpeed_m_per_sec;

        /// <summary>
        /// Returns 0 under simulation, otherwise a fixed threshold.
        /// </summary>
        protected override double GetMinSpeedMissedTriggerDetect_m_per_sec() =>
            // otherwise after web simulation stop, triggers in camera thread (simulation off)..
            CommandLineParser.UseSimArg.UseSimulation ? 0 :
            0.8333333333333334;

        /// <summary>
        ///     Traversing Camera Thread Initialized.
        /// </summary>
        protected override void doEventTraversingCameraThreadInitialized()
        {
            // Handlers only set flags. The next traversing-camera frame consumes them, so no image
            // work runs on the event thread.
            SystemProvider.Instance.TraversingCamera.StepperMotorStarted +=
                TraversingCamera_StepperMotorStarted;
            SystemProvider.Instance.TraversingCamera.StepperMotorStopped +=
                TraversingCamera_StepperMotorStopped;
            SystemProvider.Instance.TraversingCamera.ForceTakeNewReferenceImage +=
                TraversingCamera_ForceTakeNewReferenceImage;
        }

        /// <summary>Traversing Camera Thread Finished.</summary>
        protected override void doEventTraversingCameraThreadFinished()
        {
            // Mirrors the subscriptions made when the traversing camera thread was initialized.
            SystemProvider.Instance.TraversingCamera.StepperMotorStarted -=
                TraversingCamera_StepperMotorStarted;
            SystemProvider.Instance.TraversingCamera.StepperMotorStopped -=
                TraversingCamera_StepperMotorStopped;
            SystemProvider.Instance.TraversingCamera.ForceTakeNewReferenceImage -=
                TraversingCamera_ForceTakeNewReferenceImage;
        }

        private void TraversingCamera_StepperMotorStopped(double currentPositionInMm)
        {
            // Marks the end of a motor move. Together with the started flag it requests a
            // reference image on the next frame.
            stepperMotorStopped = true;
        }

        private void TraversingCamera_StepperMotorStarted(double targetPositionInMm)
        {
            // Marks a motor move in progress. Until it stops, frames are treated as moving and are
            // not used for reference or stabilization.
            stepperMotorStarted = true;
        }

        /// <summary>
        ///     tell the Stabilization to take a new reference image with the next camera image
        /// </summary>
        private void TraversingCamera_ForceTakeNewReferenceImage()
        {
            // Consumed on the next frame, and honoured only if no motor move has started.
            traversingCameraForceTakeNewReferenceImage = true;
        }

        /// <summary>
        ///     Handle a new image from the traversing camera.
        /// </summary>
        /// <param name="lastImage">A Pointer to the image.</param>
        /// <remarks>
        ///     This Method is called in the TraversingCamera thread. The uEyeThreadClass.Artificial1DSan is posting and
        ///     event to the GUI thread, and the GUI updates the Explorer bar in the TraversingCameraWindowWPF. The translation of
        ///     the img_Picture.Source is happening in the GUI Thread.
        /// </remarks>
        protected override void doEventTraversingCameraFrame(IntPtr lastImage)
        {
            // Outputs of the dynamic column search, the image computation (h1) and the
            // registration (misreg), all filled by reference.
            var resultOnPosHalf = 0;
            var resultPlusHalf = 0.0;

            var h1 = 0;
            var res_w = 0;
            var misreg = 0;

            // Local copies give one consistent view of the motor state for the whole frame, even
            // if events fire meanwhile.
            var stepperMotorStopped = this.stepperMotorStopped;
            var stepperMotorStarted = this.stepperMotorStarted;

            // Counted before the buffer search, so frames dropped for lack of a free buffer are
            // counted too.
            tsTCProductionData.Instance.IncrementNumberOfImages();

            var thisTryCount = 0;
            var success = false;
            // Searches the ring of image buffers starting after the last one used. With 4 buffers
            // and last index 3 it tries 0, 1, 2, 3 in that order.
            var currentTraversingCameraImageIndex = (lastTraversingCameraImageIndex + 1) %
                                                    m_EagleViewSettings.NumberOfTubeScanImageBuffers;
            while (!success && thisTryCount < m_EagleViewSettings.NumberOfTubeScanImageBuffers)
            {
                // Zero timeout: a buffer a reader still holds is skipped instead of blocking the
                // camera thread.
                success = tsMemory.Instance.TraversingCameraImageReaderWriterLockSlims[
                    currentTraversingCameraImageIndex].TryEnterWriteLock(0);
                if (success)
                    try
                    {
                        // Copies the camera image into the buffer while holding the write lock,
                        // which is released in the finally block even if the copy throws.
                        tsMemory.Instance.TraversingCameraImages[currentTraversingCameraImageIndex].FromIntPtr(
                            lastImage);
                    }
                    finally
                    {
                        tsMemory.Instance.TraversingCameraImageReaderWriterLockSlims[
                            currentTraversingCameraImageIndex].ExitWriteLock();
                    }
                else
                {
                    // Each locked buffer counts as one try. After trying every buffer the loop
                    // ends without success.
                    ++thisTryCount;
                    currentTraversingCameraImageIndex = (currentTraversingCameraImageIndex + 1) %
                                                        m_EagleViewSettings.NumberOfTubeScanImageBuffers;
                }
            }

            // All buffers busy: the frame is dropped, the last index stays unchanged and no
            // new-image event is raised.
            if (thisTryCount == m_EagleViewSettings.NumberOfTubeScanImageBuffers)
                log.Warn(
                    "uEyeThread.TraversingCameraThreadMain: Could not find a free buffer in tsMemory.Instance.TraversingCameraImages.");
            else
            {
                var width = m_EagleViewSettings.ImageWidth;
                var height = m_EagleViewSettings.ImageHeight;
                // A reference image is wanted when one is forced while no move has started, or
                // when a move has both started and stopped.
                var takeReferenceImage = (
                                             traversingCameraForceTakeNewReferenceImage &&
                                             !stepperMotorStarted
                                         ) ||
                                         (
                                             stepperMotorStarted &&
                                             stepperMotorStopped
                                         );

                // Motor still moving. Such frames neither take a reference nor run stabilization.
                var fakeStart = stepperMotorStarted && !stepperMotorStopped;

                // The force request is consumed here, whether or not a reference is actually
                // taken.
                this.traversingCameraForceTakeNewReferenceImage = false;

                // A pending request from production data also triggers a reference, except while
                // moving.
                var doTakeReferenceImage = (tsTCProductionData.Instance.TakeReferenceImage ||
                                            takeReferenceImage) && !fakeStart;
                var doImageStabilization = tsTCProductionData.Instance.ImageStabilizationEnabled && !fakeStart;

                var sl = tsMemory.Instance.TraversingCameraImageReaderWriterLockSlims[
                    currentTraversingCameraImageIndex];
                var buf = tsMemory.Instance.TraversingCameraImages[currentTraversingCameraImageIndex];

                // Stabilization mode switches read once for this frame.
                var allowDynamicYCalculation = m_EagleViewSettings.Stabilization.AllowDynamicCalculationOfYRegistrationZone;
                var dynamicCalculationInXDirectionUsingAveraging = m_EagleViewSettings.Stabilization.DynamicXOffsetCalculationMethodAveragingEnabled;
                var minRegistrationQuality = m_EagleViewSettings.Stabilization.MinRegistrationQuality;

                // The registration zone is recomputed only on a reference frame and only if
                // dynamic Y calculation is enabled.
                if (allowDynamicYCalculation)
                {
                    if (doTakeReferenceImage)
                    {
                        if (!dynamicCalculationInXDirectionUsingAveraging)
                        {
                            // Without averaging, the skip margins come from the midpoint
                            // distances. Both sides use centre minus distance; a negative result
                            // is clamped to 0 and the distance is set to the centre. For example,
                            // centre 640 and distance 700 give -60, so 0 and 640.
                            var coordinateCentre = m_EagleViewSettings.ImageWidth >> 1;
                            m_EagleViewSettings.Stabilization.SkipMargin.Left =
                                coordinateCentre - m_EagleViewSettings.Stabilization.SearchAreaParameters.LeftFromMidpointPx;
                            m_EagleViewSettings.Stabilization.SkipMargin.Right =
                                coordinateCentre - m_EagleViewSettings.Stabilization.SearchAreaParameters.RightFromMidpointPx;

                            if (m_EagleViewSettings.Stabilization.SkipMargin.Left < 0)
                            {
                                m_EagleViewSettings.Stabilization.SkipMargin.Left = 0;
                                m_EagleViewSettings.Stabilization.SearchAreaParameters.LeftFromMidpointPx =
                                    coordinateCentre;
                            }

                            if (m_EagleViewSettings.Stabilization.SkipMargin.Right < 0)
                            {
                                m_EagleViewSettings.Stabilization.SkipMargin.Right = 0;
                                m_EagleViewSettings.Stabilization.SearchAreaParameters.RightFromMidpointPx =
                                    coordinateCentre;
                            }
                        }
                        // Non-blocking. If a writer holds the buffer, the zone is not recomputed
                        // for this frame.
                        if (sl.TryEnterReadLock(0))
                        {
                            try
                            {
                                var snapshot = buf;
                                // The whole image is marked in use for the column search.
                                snapshot.ColumnsInUse = snapshot.Width;
                                snapshot.RowsInUse = snapshot.Height;

                                if (dynamicCalculationInXDirectionUsingAveraging)
                                {
                                    // Averaging path: the best area's centre X minus half the
                                    // column count, clamped at 0. Centre 500 and 200 columns give
                                    // first column 400.
                                    averagingTask.DoOptimizeXPosition = m_EagleViewSettings.Stabilization.AveragingOptimizeXPosition;
                                    averagingTask.AllowedQualityLossPercentage = m_EagleViewSettings.Stabilization.AveragingOptimizeXPositionMaximumAllowedQualityLossPercentage;
                                    averagingTask.Run(snapshot.MemoryPtr, snapshot.Stride, snapshot.Width, snapshot.Height);
                                    resultOnPosHalf = Math.Max(0, ImageUI.WpfControls.GraphicExtensions.GetCenter(averagingTask.Result.BestMatchingArea).X - m_EagleViewSettings.Stabilization.NumberOfColumns/2);
                                }
                                else
                                {
                                    var marginLeft = m_EagleViewSettings.Stabilization.SkipMargin.Left;
                                    var marginRight = m_EagleViewSettings.Stabilization.SkipMargin.Right;
                                    var marginTop = m_EagleViewSettings.Stabilization.SkipMargin.Top;
                                    var marginBottom = m_EagleViewSettings.Stabilization.SkipMargin.Bottom;

                                    // Edge path: the template is configured with the skip margins,
                                    // and resultOnPosHalf is written back through the ref
                                    // argument.
                                    nqEdgeMathTemplate.Instance.SetParams(width, height, 256, marginLeft, marginTop,
                                        marginRight, marginBottom, 0.25, 0.75);

                                    EdgeMath.MakeLogFromGrayscale2SSE2_DiffOfLogOfShrink_double(snapshot,
                                        nqEdgeMathTemplate.Instance.MorphBuffers,
                                        nqEdgeMathTemplate.Instance.ChannelBuffers, nqEdgeMathTemplate.Instance.TempBuffer,
                                        256, marginLeft, marginRight, marginTop, marginBottom,
                                        ref resultPlusHalf, nqEdgeMathTemplate.Instance.Ysums,
                                        nqEdgeMathTemplate.Instance.Xsums, nqEdgeMathTemplate.Lookup,
                                        nqEdgeMathTemplate.Instance.Weight_x, nqEdgeMathTemplate.Instance.Weight_y,
                                        ref resultOnPosHalf, ref res_w);
                                }
                                // The new first column is stored in the settings and announced
                                // through the registration area event.
                                m_EagleViewSettings.Stabilization.FirstDynamicColumn = resultOnPosHalf;
                                SystemProvider.Instance.TraversingCamera.RaiseRegistrationAreaChangedEvent(
                                    m_EagleViewSettings.Stabilization.RegistrationArea);
                            }
                            finally
                            {
                                sl.ExitReadLock();
                            }
                        }
                    }
                }

                // int.MinValue means no registration was applied this frame. That value is what
                // the new-image event receives.
                var imageStabilizationRegistrationY = int.MinValue;

                // Builds the reference or live partial line averages from the locked buffer. h1 is
                // needed later to locate the matched part of the live average.
                if (
                    TubeTraverse.nqTraversingCameraCode.Instance.ComputeTraversingCameraImages(sl,
                        buf,
                        width, m_EagleViewSettings.Stabilization.SearchWindowHeight,
                        m_EagleViewSettings.Stabilization.ReferencePatternHeight,
                        ref tsTCProductionData.Instance.ReferenceImagePartialLineAverage_Length,
                        m_EagleViewSettings.Stabilization.FirstColumn,
                        m_EagleViewSettings.Stabilization.NumberOfColumns,
                        m_EagleViewSettings.Stabilization.PartialLineAverageThreshold,
                        ref tsTCProductionData.Instance.LiveImagePartialLineAverage, doImageStabilization,
                        doTakeReferenceImage, ref tsTCProductionData.Instance.ReferenceImagePartialLineAverage,
                        ref tsTCProductionData.Instance.LiveImagePartialLineAverage_Length, out h1))
                {
                    // The motor flags are cleared only after a successful computation in which the
                    // stop was seen, so one start/stop pair gives one reference image.
                    if (stepperMotorStopped)
                    {
                        this.stepperMotorStopped = false;
                        this.stepperMotorStarted = false;
                    }

                    // Reference frame handling: optional debug dumps, then the image copy,
                    // statistics reset and clearing of the request.
                    if (doTakeReferenceImage)
                    {
                        if (m_InspectionSettings.GenerateDebugImages)
                        {
                            // save image for debugging purpose
                            var filename = Files.TraverseCameraReferenceImageFileName;

                            // Debug dump of the reference image and its partial line averages into
                            // the debug directory.
                            nqUtilities.SaveBufferCR(buf, Directories.PathDebug, filename, buf.Width, buf.Height);


                            filename = Files.TraverseCameraReferenceComputationFileName;

                            nqUtilities.SaveInt32Array(
                                tsTCProductionData.Instance.ReferenceImagePartialLineAverage,
                                Directories.PathDebug, filename, h1,
                                m_EagleViewSettings.Stabilization.ReferencePatternHeight);
                        }

                        // The copy is locked so readers of the reference image never see it half
                        // written.
                        lock (tsMemory.Instance.TraversingCameraReferenceImageLock)
                        {
                            tsMemory.Instance.TraversingCameraReferenceImage.CopyContent(buf);
                        }

                        // A new reference starts fresh statistics and clears the fail count and
                        // the pending request.
                        tsTCProductionData.Instance.ResetImageStatistic();

                        numberOfRegistrationQualityFails = 0;
                        tsTCProductionData.Instance.TakeReferenceImage = false;
                        ++tsTCProductionData.Instance.NumberOfReferenceImagesTakenSinceLastProgramReset;
                    }

                    // Stabilization runs only when enabled and not while the motor moves; this
                    // applies to reference frames too.
                    if (tsTCProductionData.Instance.ImageStabilizationEnabled && !fakeStart)
                    {
                        // Starts as bad. If the similarity check below does not run, or cannot get
                        // the lock, the flag stays true and the frame is not marked skipped.
                        var imageQualityTooBad = true;
                        var imageISkipped = false;
                        if (!doTakeReferenceImage && allowDynamicYCalculation && dynamicCalculationInXDirectionUsingAveraging)
                        {
                            if (sl.TryEnterReadLock(0))
                            {
                                try
                                {
                                    var snapshot = buf;
                                    // NaN means no similarity could be computed. Such a frame
                                    // counts as bad but not as a fail.
                                    var similarity = averagingTask.CheckSimilarity(snapshot.MemoryPtr, snapshot.Stride, snapshot.Width, m_EagleViewSettings.Stabilization.ReferencePatternHeight);
                                    if (double.IsNaN(similarity))
                                    {
                                        imageQualityTooBad = true;
                                        imageISkipped = true;
                                    }
                                    else
                                    {
                                        imageQualityTooBad =
                                            similarity < m_EagleViewSettings.Stabilization.AveragingSimilarityThreshold;
                                    }
                                }
                                finally
                                {
                                    sl.ExitReadLock();
                                }
                            }
                        }

                        // Compares reference and live averages within the search window. It
                        // returns a quality value and gives the Y misregistration in misreg.
                        var registration = TubeTraverse.nqTraversingCameraCode.Instance
                            .ComputeTraversingCameraRegistration(
                                tsTCProductionData.Instance.ReferenceImagePartialLineAverage,
                                tsTCProductionData.Instance.LiveImagePartialLineAverage,
                                m_EagleViewSettings.Stabilization.ReferencePatternHeight,
                                m_EagleViewSettings.Stabilization.SearchWindowHeight,
                                out misreg);
                        // Outside averaging mode, quality is judged by the registration value and
                        // not by similarity.
                        if (!(allowDynamicYCalculation && dynamicCalculationInXDirectionUsingAveraging))
                        {
                            imageQualityTooBad = registration < minRegistrationQuality;
                        }

                        // When both sensor and hardware signal are used, the result is not
                        // applied: misreg is zeroed, the frame counts as good, and the trigger is
                        // not changed.
                        var finishSearch = !(m_EagleViewSettings.Stabilization.UseSensor &&
                                             m_EagleViewSettings.Stabilization.UseHardwareSignal);


                        if (!finishSearch)
                        {
                            misreg = 0;
                            imageQualityTooBad = false;
                        }

                        // Published for display and logging before the quality decision.
                        tsTCProductionData.Instance.ImageStabilizationRegistrationY = misreg;
                        tsTCProductionData.Instance.ImageStabilizationRegistrationQuality = registration;
                        log.Trace("TraversingCamera: registration Y = {0}", misreg);
                        log.Trace("TraversingCamera: registration quality = {0}", registration);

                        // Change the trigger of the stripe camera if the image quality is OK
                        // and if the stripe camera is working in the external trigger mode.
                        if (!imageQualityTooBad)
                        {
                            if (finishSearch)
                            {
                                // Sign of the correction: +1 when exactly one of the two
                                // orientation flags is set, otherwise -1.
                                var registrationFactor = m_TraversingCameraOppositeYOrientations ^ m_TraversingCameraMirrorUpDown
                                    ? 1
                                    : -1;
                                // Offset in mm = sign × misreg × resolution × proportional part.
                                // For example, -1 × 3 × 0.1 × 0.5 = -0.15 mm.
                                ChangeTriggerOffset_mm(registrationFactor *
                                                       misreg *
                                                       m_EagleViewSettings.Resolution_mm *
                                                       m_EagleViewSettings.Stabilization.VerticalRegistrationOffsetProportionalPart,
                                    m_ImageAcquisitionSettings.TraversingCamera_DistanceBetweenImages_mm,
                                    m_HardwareSettings.TraversingCamera_EncoderResolution_mm);
                                imageStabilizationRegistrationY = misreg;

                                // Moves the reference profile to the matched part of the live
                                // profile: 4 bytes per Int32 element, starting at element h1 +
                                // misreg, copying ReferencePatternHeight elements.
                                ImagingCore.Memory.memcpy(tsTCProductionData.Instance.ReferenceImagePartialLineAverage,
                                    tsTCProductionData.Instance.LiveImagePartialLineAverage +
                                    4 * (h1 + misreg), (ulong) m_EagleViewSettings.Stabilization.ReferencePatternHeight * 4);
                            }

                            // Any good frame clears the run of fails.
                            numberOfRegistrationQualityFails = 0;
                        }
                        else
                        {
                            if (!imageISkipped)
                            {
                                // Fails count only in a row. Once they reach the limit, the next
                                // frame takes a new reference image.
                                ++numberOfRegistrationQualityFails;
                                if (numberOfRegistrationQualityFails >=
                                    m_EagleViewSettings.Stabilization
                                        .NumberOfRegistrationQualityFailsBeforeTakingANewReferenceImage)
                                    tsTCProductionData.Instance.TakeReferenceImage = true;
                            }
                        }
                    }
                }
                else
                    log.Warn(
                        "Traversing camera image with index {0} can't belocked and processed inside TraversingCameraWindowWPF.RegisterTraversingCameraImage",
                        currentTraversingCameraImageIndex);


                // Updated after a successful buffer write even if the computation failed, so the
                // next search starts after this buffer.
                lastTraversingCameraImageIndex = currentTraversingCameraImageIndex;

                // Raised only if production data asks for it and a handler is attached. The second
                // argument carries the applied registration or int.MinValue.
                if (tsProductionData.Instance.RaiseNewTraversingCameraImageEvent)
                    if (_TraversingCameraNewImageEvent != null)
                        _TraversingCameraNewImageEvent.Invoke(currentTraversingCameraImageIndex,
                            imageStabilizationRegistrationY);
            }
        }

        private void ProcessCameraStripes(CamLineCounters lineInfo)
        {
            // Stripe infos may be absent. When present, they are handed to the camera event
            // service with the frame range.
            if (lineInfo.StripeInfos != null) // depends on ui
            {
                m_cameraEventService.AddStripeInfos(lineInfo.Start, lineInfo.Length, lineInfo.StripeInfos);
            }

            // EagleView processing runs synchronously on the camera thread, before the frame
            // enters the copy queue.
            if (TraversingCameraExpected || m_IsTCGuiSimulation)
            {
                var stripes = lineInfo.Counters.Select(c => c.Stripe.Data).ToArray();
                // The mask maps each absolute copy start into the ring buffer rows. Mask 4095 and
                // start 5000 give row 904.
                var topLines = lineInfo.Counters.Select(c =>
                    c.CopyStart & stripedBitmapRingBufferSnapshot.CircularRowsMask).ToArray();
                ProcessSingleStripeOnEagleView(stripes, topLines);
            }

            // From here copy threads store the stripes and then call PostProcessStripes.
            // DisableGlobalTrigger waits for this work to finish.
            m_LineCounterQueue.Add(lineInfo);
        }

        private void PostProcessStripes(CamLineCounters lineInfo)
        {
            m_PostProcessStripeTimeMeasure.StartMeasure();
            // Reports missed triggers, the timestamp and the stripe infos after the stripes are
            // stored.
            m_cameraEventService.FireAcquiredLine(lineInfo.MissedTriggers, lineInfo.TimeStamp, lineInfo.StripeInfos);
            m_PostProcessStripeTimeMeasure.StopMeasure();
        }


        private void SendInspectionTask()
        {
            // An empty task is never sent. After sending, a fresh task takes its place for further
            // stripes.
            if (nextInspectionTask.StripeInfo.Length != 0)
            {
                ConcurrentTasks.Add(nextInspectionTask);
                nextInspectionTask = CreateInspectionTask();
            }
        }

        /// <summary>
        ///     processes the given stripe for the eagle view camera.
        /// </summary>
        private void ProcessSingleStripeOnEagleView(IntPtr[] lastStripes, long[] topLines)
        {
            m_StoreEVStripeTimeMeasure.StartMeasure();
            // Line length in bytes at 4 bytes per pixel. Width 2048 gives 8192 bytes; skipping 2
            // lines gives an offset of 16384.
            var lineLength = m_StripeCameraSettings.StripeCameraSensorWidthPX * 4;
            var lineOffset = tsProductionData.Instance.NumberOfLinesToSkipFromTopDuringCopyStripe[0] *
                             lineLength;

            // Only the master camera's stripe, past the skipped top lines, feeds the EagleView
            // ring buffer and the LED reading.
            var dataPtr = lastStripes[m_HardwareSettings.MasterIndex] + lineOffset;

            // put master stripe to ring buffer
            tsProductionData.Instance.RaiseNewMasterCameraStripeOnEagleViewEvent(dataPtr);

            // read sync-leds-code from image
            syncLedsState = 0;
            syncLedsStateError = false;
            // Both values are reset to 0 and false first, so with LED location off they stay at
            // that for this frame.
            if (Controller.LocateLedsLive)
            {
                // Decodes the sync LED code from the master stripe, taking mirroring, LED offsets
                // and the brightness threshold into account.
                syncLedsState = nqTraversingCameraCode.Instance.ReadTraversingCameraSyncLedsState(
                    m_StripeCameraSettings.StripeCameraSensorWidthPX,
                    m_MirrorLeftRight, m_MirrorUpDown, dataPtr,
                    m_ScanModeInspectionSettings.TraversingCameraSyncLedOffsetX,
                    m_ScanModeInspectionSettings.TraversingCameraSyncLedOffsetY,
                    m_EagleViewSyncLedsSettings.BrightnessThreshold,
                    m_ScanModeInspectionSettings.CameraStripeHeight_lines);
                tsTCProductionData.Instance.CameraSyncLedsState = syncLedsState;

                // Upper bound for a plausible code: pulses per stripe shifted right by 3, plus 1.
                // For example, 100 pulses give 12 + 1 = 13.
                var maxLineCounterDiffMinimumUsedForSyncLedOffsetCorrection_stripes =
                    m_ScanModeInspectionSettings.StripeCamera_EncoderStripeHeightWithOffset_pulses;
                maxLineCounterDiffMinimumUsedForSyncLedOffsetCorrection_stripes >>= 3;
                maxLineCounterDiffMinimumUsedForSyncLedOffsetCorrection_stripes++;

                // Plausibility is checked only outside simulation. Under simulation any code is
                // used as read.
                if (!UseSimulation)
                {
                    // plausibility check
                    if (syncLedsState > maxLineCounterDiffMinimumUsedForSyncLedOffsetCorrection_stripes ||
                        syncLedsState < 0)
                    {
                        // Negative codes always log. Codes above max + 1 log with rate limiting. A
                        // code of exactly max + 1 sets the error flag but logs nothing.
                        string message = null;
                        syncLedsStateError = true;
                        if (syncLedsState < 0)
                        {
                            message = string.Format("LED code = {0}. Something is wrong", syncLedsState);
                        }
                        else if (syncLedsState > maxLineCounterDiffMinimumUsedForSyncLedOffsetCorrection_stripes + 1
                        ) // one additional stripe accepted
                        {
                            // Both values are converted to mm so the message shows the detected
                            // code against the largest possible stripe height.
                            var actual_mm = (syncLedsState - 1) *
                                            m_HardwareSettings.TraversingCameraSyncLedsResolution_mm;
                            var possible_mm = m_ScanModeInspectionSettings
                                .StripeCamera_EncoderStripeHeightWithOffset_mm_per_stripe;
                            m_WrongLEDCodeCounter++;
                            message =
                                string.Format(
                                    "LED code is wrong! Detected value is {0} [{1} mm], max possible value is {2} [{3} mm]! (occurred {4} times within last 20 seconds)",
                                    syncLedsState, actual_mm, maxLineCounterDiffMinimumUsedForSyncLedOffsetCorrection_stripes,
                                    possible_mm, m_WrongLEDCodeCounter);
                            var now = DateTime.Now;
                            // At most one message per 60 s. The counter collects the wrong codes
                            // in between and is reset when a message goes out.
                            if ((now.Subtract(lastLog)).TotalSeconds >= 60)
                            {
                                lastLog = now;
                                // The popup appears once per instance, and only after more than 10
                                // wrong codes in one logging interval, if a status message service
                                // exists.
                                if (!m_WarningLEDCalibShown && m_WrongLEDCodeCounter > 10)
                                {
                                    var msgSrv = ServiceRegistry.Services[ServiceType.StatusMessage] as IStatusMessageService;
                                    if (msgSrv != null)
                                    {
                                        m_WarningLEDCalibShown = true;
                                        msgSrv.PopupMessage("Please check Eagle View Sync LED calibration. There seems something to be wrong with the calibration.", null, null, null, MessageButtons.Ok, 
                                            InteractionWindowStatus.Info, null, false);
                                    }
                                }
                                m_WrongLEDCodeCounter = 0;
                            }
                            else
                            {
                                // just throw away to log traffic, above warning is indicator for this
                                message = null;
                            }
                        }
                        if (message != null)
                        {
                            log.Error(message);
                        }
                    }
                    else
                    {
                        log.Trace("uEyeThread.ReadTraversingCameraSyncLedsState: syncLedsState = {0}.",
                            syncLedsState);
                    }
                }

                // A code of 0 means no LED position, so nothing is queued for this stripe.
                if (syncLedsState != 0)
                {
                    var accumulatedMasterLines = m_StatisticsService.AccumulatedMasterLines;
                    // Code 1 is position 0. Code 5 at 2 mm resolution is 8 mm; at 0.1 mm per line
                    // and factor 1.0 that is 80 lines.
                    var syncLedCodeAsLinePosition_mm = (syncLedsState - 1) *
                                                       m_HardwareSettings
                                                           .TraversingCameraSyncLedsResolution_mm;
                    var syncLedCodeAsStripeLinePosition = syncLedCodeAsLinePosition_mm /
                                                          m_HardwareSettings
                                                              .StripeCameraResolutionMM *
                                                          m_ScanModeInspectionSettings
                                                              .StripeCamera_StaticStripeCorrectionFactor;

                    var syncLedStripePositionLines =
                        (int) Math.Round(syncLedCodeAsStripeLinePosition);

                    // The orientation multiplies the lines, and inversion measures them from the
                    // other stripe edge: height 1000 and 80 lines give 920.
                    syncLedStripePositionLines *= m_EagleViewSyncLedsSettings.SyncLedOrientation;
                    if (m_EagleViewSyncLedsSettings.SyncLedStripeInvert)
                        syncLedStripePositionLines =
                            m_ScanModeInspectionSettings.CameraStripeHeight_lines - syncLedStripePositionLines;
                    // Later steps use the average over recent codes, which damps single misreads.
                    m_syncLedOffset.Add(syncLedStripePositionLines);

                    // Reverses the earlier scaling on the averaged value, then adds the
                    // accumulated master lines and rounds to an absolute position.
                    syncLedCodeAsStripeLinePosition = m_syncLedOffset.Current *
                                                      m_HardwareSettings.StripeCameraResolutionMM /
                                                      m_ScanModeInspectionSettings
                                                          .StripeCamera_StaticStripeCorrectionFactor;
                    var syncLedAbsPosition =
                        (long) Math.Round(accumulatedMasterLines + syncLedCodeAsStripeLinePosition);
                    // Top line in the ring buffer: the first camera's top line moved by the
                    // rounded average offset.
                    var syncLedTopLine =
                        (int) stripedBitmapRingBufferSnapshot.ApplyOffset(topLines[0],
                            (long) Math.Round(m_syncLedOffset.Current));

                    // Each decoded LED code adds one absolute/top line pair to the trigger
                    // positions queue.
                    tsTCProductionData.Instance.TriggerAbsolutePositions_lines.Enqueue(
                        new AbsLine_TopLine
                        {
                            AbsLine = syncLedAbsPosition,
                            TopLine = syncLedTopLine
                        });
                }
            }

            m_StoreEVStripeTimeMeasure.StopMeasure();
        }

        private void StoreStripes(Native.ExclusiveNativeSnapshotBuffer aBuffer, long[] aTopLines, IntPtr[] aInputDatas)
        {
            m_StoreStripeTimeMeasure.StartMeasure();
            // Runs on a copy thread. The strategy chosen by the copy context decides how the used
            // pixel width is copied into the snapshot buffer.
            m_copyStripeContext.CopyStripe(aBuffer, aTopLines, aInputDatas, m_ScanModeInspectionSettings.StripeWidthNumberOfUsedPixels);
            m_StoreStripeTimeMeasure.StopMeasure();

            // Counts one stored stripe for the stripes-per-second rate.
            m_CameraStripeCount.AddMeasure();
        }

        private NormalInspectionTask CreateInspectionTask()
        {
            // The counter capacity equals the number of expected stripe cameras.
            var task = new NormalInspectionTask {StripeInfo = new CamLineCounters(NumberOfStripeCamerasExpected)};
            return task;
        }

        /// <summary>
        /// Looked up in the registry on each access, not cached.
        /// </summary>
        private static IWebViewingSettings WebViewingSetting =>
            ServiceRegistry.Settings[SettingsType.WebViewing] as IWebViewingSettings;
    }
}
