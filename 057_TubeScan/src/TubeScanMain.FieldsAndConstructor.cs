/*
 * Holds the main form's service and settings references, the constructor that builds the
 * inspection pipeline, and a helper that derives display overlays from a reference image. Every
 * field initializer runs before the constructor body, so the service registry must already be
 * filled when the form is created. Most lookups use `as`, which yields null for a missing or
 * mismatched entry, while the few written as `(ISettingsService)...[...]` throw instead. The
 * constructor then ensures a WPF application object exists, sets up a CPU usage counter, builds
 * the designer controls and lane buttons, and wires repeat registration, repeat inspection and
 * reference handling together through their events.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

using JalbeNix.Barcode;
using Brilato.Core;
using JalbeNix.DeltaE;
using JalbeNix.Lanes;
using ImagingCore;
using ImagingCore.Contracts;
using Brilato.Core.DistanceMonitoring;
using JalbeNix.NumberRecognition;
using JalbeNix.ServiceRegistry;
using JalbeNix.Signaling.Interface;
using TubeStorage;
using DeltaEService = JalbeNix.DeltaE.DeltaEService;
using AuxiliaryFunctions;
using CoarseInspection;
using TubeContracts;
using JalbeNix.WaitScreen.Resources;
using TubeContracts.Configuration;
using TubeContracts.Configuration.EagleView;
using TubeContracts.Configuration.Inspection;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection.Buffers;
using TubeContracts.IO;
using System.Windows.Threading;
using PerformanceMonitoring;
using ImageUI;
using JalbeNix.Vision.Contracts;
using TubeForms;
using TubeResources;
using TubeScan.RollMapWriting;
using NLog;
using System.Windows;
using TubeScan.Inspection;
using TubeScan.Services;
using Button = System.Windows.Controls.Button;
using Cursors = System.Windows.Input.Cursors;
using DataFormats = System.Windows.Forms.DataFormats;
using DragEventArgs = System.Windows.DragEventArgs;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using Panel = System.Windows.Controls.Panel;

using Brilato.Core.InspectionConfig;
using Brilato.Core.TextInspection;
using Brilato.Core.TextureInspection;
using TubeSystem.Workflow;
using System.Collections.Concurrent;
using TubeSystem;
using JalbeNix.WaitScreen;
using System.Windows.Forms;
using JalbeNix.PdfReport.UI;
using Brilato.Core.SystemSettings;
using Cursor = System.Windows.Input.Cursor;
using JalbeNix.Serialization;
using static Brilato.Core.SystemSettings.IOControlSettings;
using System.Reflection;
using System.Runtime.CompilerServices;
using AuxiliaryFunctions.Thread;
using ServiceRegistry = JalbeNix.ServiceRegistry.ServiceExtensions;

namespace TubeScan
{
    public partial class TubeScanMain : Form, ITSDebug
    {
        /// <summary>
        /// Both lane states start at UInt32.MaxValue, with every bit set, so they hold the same
        /// value until one of them is assigned.
        /// </summary>
        private uint lastActiveLanesState = UInt32.MaxValue;
        private uint currentActiveLanesState = UInt32.MaxValue;

        /// <summary>
        /// Each entry is a new Bitmap built from a resource icon. The list order (gray info, info,
        /// warning, error) is the index order, 0 to 3, that any lookup into this list must use.
        /// </summary>
        List<Bitmap> m_cameraStatusIcons = new List<Bitmap>()
            {
                new Bitmap(Properties.Resources.iconInfo_16x16_gray),
                new Bitmap(Properties.Resources.iconInfo_16x16),
                new Bitmap(Properties.Resources.iconWarning_16x16),
                new Bitmap(Properties.Resources.iconError_16x16)
            };

        /// <summary>
        /// The net-counter button starts in the state that shows the net counter.
        /// </summary>
        WorkflowNetCounterButtonViewState currentWorkflowNetCounterButtonViewState = WorkflowNetCounterButtonViewState.ShowNetCounter;

        /// <summary>
        /// The `as` cast leaves this field null if the Factory entry is absent or does not
        /// implement IFactoryService; nothing here checks for that.
        /// </summary>
        private IFactoryService m_FactoryService = ServiceRegistry.Services[ServiceType.Factory] as IFactoryService;

        /// <summary>
        /// One 64x64 normalized cross-correlation object is created for the form and reused by
        /// every caller that holds this field.
        /// </summary>
        private nqFastNcc64x64 fastNcc64x64 = new nqFastNcc64x64();
        /// <summary>
        /// The SSD and SAD objects are both typed as IRegistration, so code written against the
        /// interface can use either one.
        /// </summary>
        private IRegistration nqRegistrationSSD = new SumOfSquaredDifferencesAvx2();
        private IRegistration nqRegistrationSAD = new SumOfAbsoluteDifferencesAvx2();
        /// <summary>
        /// Filled once during construction from FillOffsets(4, 4); the array is not rebuilt
        /// afterwards in this file.
        /// </summary>
        private int[,] mNCCoffsetsXY = FillOffsets(4, 4);

        /// <summary>
        /// A 2-pixel lime pen held for the life of the form; Pen is disposable, and this file does
        /// not dispose it.
        /// </summary>
        Pen penMeasurementZone = new Pen(Brushes.Lime, 2);

        /// <summary>
        /// These three values start at the smallest values their types can hold, so the first real
        /// repeat length or line count will differ from the stored one.
        /// </summary>
        double m_OldRepeatLength_mm = double.MinValue;
        int m_OldCameraStripeHeight_lines = Int32.MinValue;
        int m_OldCameraRepeatHeightCorrected_lines = Int32.MinValue;

        /// <summary>
        /// The controls count as enabled from the start.
        /// </summary>
        private bool m_CurrentControlEnabledState = true;
        /// <summary>
        /// Some settings come from the ServiceRegistry.Settings indexer and some through the
        /// ISettingsService. The direct casts at 105, 106 and 108 throw InvalidCastException if the
        /// Settings service has another type, and indexing a null service throws
        /// NullReferenceException, so construction fails in either case.
        /// </summary>
        private IDistanceMonitoringSettings m_IDistanceMonitoringConfiguration = ServiceRegistry.Settings[SettingsType.DistanceMonitoring] as IDistanceMonitoringSettings;
        private IDefectViewEnhancementSettings m_DefectViewEnhancementSettings = ServiceRegistry.Settings[SettingsType.DefectViewEnhancement] as IDefectViewEnhancementSettings;
        private DefectViewSettings m_DefectViewSettings = ServiceRegistry.Settings[SettingsType.DefectView] as DefectViewSettings;
        private IIOControlSettings m_IOControlSettings = ((ISettingsService)ServiceRegistry.Services[ServiceType.Settings])[SettingsType.IOControl] as IIOControlSettings;
        private IPdfReportSettings m_PdfReportSettings = ((ISettingsService)ServiceRegistry.Services[ServiceType.Settings])[SettingsType.PdfReport] as IPdfReportSettings;
        private IRollCounterSettings m_RollCounterSettings = ServiceRegistry.Settings[SettingsType.RollCounter] as IRollCounterSettings;
        private IRollMapSettings m_RollMapSettings = ((ISettingsService)ServiceRegistry.Services[ServiceType.Settings])[SettingsType.RollMap] as IRollMapSettings;
        private IStatusMessageService m_statusMessageService = ServiceRegistry.Services[ServiceType.StatusMessage] as IStatusMessageService;

        private IQLinkRewinderSettings m_QLinkRewinderSettings = ServiceRegistry.Settings[SettingsType.QLinkRewinder] as IQLinkRewinderSettings;

        private IGlowManagerService m_GlowManager = ServiceRegistry.Services[ServiceType.GlowManager] as IGlowManagerService;
        /// <summary>
        /// Internal and typed as the concrete InspectionService. The constructor subscribes to its
        /// InspectionChanged event at its last step, so a null here surfaces there as a
        /// NullReferenceException.
        /// </summary>
        internal InspectionService m_InspectionService = ServiceRegistry.Services[ServiceType.Inspection] as InspectionService;
        private ISignalQueue m_SignalQueue = ServiceRegistry.Services[ServiceType.SignalQueue] as ISignalQueue;
        private ISignalOutput m_SignalOutput = ServiceRegistry.Services[ServiceType.SignalOutput] as ISignalOutput;
        private IPharmaService m_PharmaStateMachine = ServiceRegistry.Services[ServiceType.Pharma] as IPharmaService;
        private IRollSettings m_RollSettings = ServiceRegistry.Settings[SettingsType.Roll] as IRollSettings;
        private RegistrationSettings m_RegistrationSettings = ServiceRegistry.Settings[SettingsType.Registration] as RegistrationSettings;
        private IAutoWasteSettings m_AutoWasteSettings = ServiceRegistry.Settings[SettingsType.AutoWaste] as IAutoWasteSettings;
        private LRColorInspectionSettings m_LRColorSettings = ServiceRegistry.Settings[SettingsType.LRColorInspection] as LRColorInspectionSettings;
        private LRDefectInspectionSettings m_LRDefectSettings = ServiceRegistry.Settings[SettingsType.LRDefectInspection] as LRDefectInspectionSettings;
        private LRLightInspectionSettings m_LRLightSettings = ServiceRegistry.Settings[SettingsType.LRLightInspection] as LRLightInspectionSettings;
        private HRColorInspectionSettings m_HRColorSettings = ServiceRegistry.Settings[SettingsType.HRColorInspection] as HRColorInspectionSettings;
        private HRDefectInspectionSettings m_HRDefectSettings = ServiceRegistry.Settings[SettingsType.HRDefectInspection] as HRDefectInspectionSettings;
        private HRLightInspectionSettings m_HRLightSettings = ServiceRegistry.Settings[SettingsType.HRLightInspection] as HRLightInspectionSettings;
        private MeasurementSettings m_MeasurementSettings = ServiceRegistry.Settings[SettingsType.Measurement] as MeasurementSettings;
        private IDefectQueueService m_DefectQueueService = ServiceRegistry.Services[ServiceType.DefectQueue] as IDefectQueueService;
        /// <summary>
        /// The data-overrun message starts enabled.
        /// </summary>
        private bool showDataOverrunMessage = true;

        /// <summary>
        /// The current and last sync LED both start green, so the two values match until one of
        /// them changes.
        /// </summary>
        private SyncLed m_SyncLed = SyncLed.Green;
        private SyncLed m_LastSyncLed = SyncLed.Green;

        /// <summary>
        /// Starts as an empty string rather than null, so string operations on it need no null
        /// check.
        /// </summary>
        private string SpeedStobeString = string.Empty;

        /// <summary>
        /// Another direct-cast lookup through ISettingsService, which fails the same way as the
        /// others if the Settings service is missing or has another type.
        /// </summary>
        private PdfComparisonSettings PdfComparisonSettings = ((ISettingsService)ServiceRegistry.Services[ServiceType.Settings])[SettingsType.PdfComparison] as PdfComparisonSettings;

        private IIOControlService m_IOControlService = ServiceRegistry.Services[ServiceType.IOControl] as IIOControlService;

        /// <summary>
        /// Both windows are constructed by field initializers, which run before the constructor
        /// body checks for a WPF Application.
        /// </summary>
        private ExitWindow exitWindow = new ExitWindow();

        private LiveAverageWindowWPF liveAverageWindowWPF = new LiveAverageWindowWPF();

        /// <summary>
        /// Background color as RGB 172, 177, 181, a mid gray.
        /// </summary>
        private Color frmBackColor = Color.FromArgb(172, 177, 181);

        private Color lanePenColor = Color.Red;

        /// <summary>
        /// A private object used only as a lock target; because it is never exposed, no outside
        /// code can lock on it.
        /// </summary>
        private object lockBlobFilter = new object();

        /// <summary>
        /// The defect image is updated by default.
        /// </summary>
        private bool mUpdateDefectImage = true;

        private IWasteRemovalDetection wasteRemovalService = ServiceRegistry.Services[ServiceType.WasteRemovalDetection] as IWasteRemovalDetection;
        /// <summary>
        /// The live-view button starts in its start role.
        /// </summary>
        private bool butLiveViewIsStartButton = true;
        /// <summary>
        /// Ticks in 15 seconds, measured on the Stopwatch clock. With a Stopwatch.Frequency of
        /// 10,000,000 ticks per second, this gives 150,000,000 ticks.
        /// </summary>
        private readonly long longSpeedMesurementIntervalInTicks = Stopwatch.Frequency * 15;
        /// <summary>
        /// -1 is not a valid index, so until one is assigned the last selection matches no defect
        /// or event storage entry.
        /// </summary>
        private int lastDefectSelectedDefectStorageIndex = -1;
        private int lastDefectSelectedEventStorageIndex = -1;
        /// <summary>
        /// Dispatcher.CurrentDispatcher returns the dispatcher of the thread running the field
        /// initializers, creating one if needed. This is the thread constructing the form.
        /// </summary>
        private Dispatcher m_Dispatcher = Dispatcher.CurrentDispatcher;
        private StrobeWindowUpdater m_StrobeWindowUpdater = new StrobeWindowUpdater();
        private PdfReportCreationViewModel m_PdfReportCreationViewModel = new PdfReportCreationViewModel();

        AveragingSettings m_AveragingSettings = ServiceRegistry.Settings[SettingsType.Averaging] as AveragingSettings;
        private IQLinkRewinderSettings m_RewinderSettings = ServiceRegistry.Settings[SettingsType.QLinkRewinder] as IQLinkRewinderSettings;
        private IQLinkSignalService m_QLinkSignalService = ServiceRegistry.Services[ServiceType.QLinkSignals] as IQLinkSignalService;
        private IRollCounterWriteService m_RollCounter = ServiceRegistry.Services[ServiceType.RollCounter] as IRollCounterWriteService;
        private IDefectQueueSettings m_DefectQueueSettings = ServiceRegistry.Settings[SettingsType.DefectQueue] as IDefectQueueSettings;
        private IPlacementSettings m_PlacementSettings = ServiceRegistry.Settings[SettingsType.Placement] as IPlacementSettings;

        private IPdfReportService m_PdfReportService = ServiceRegistry.Services[ServiceType.PdfReport] as IPdfReportService;
        private IDistortionService m_distortion = ServiceRegistry.Services[ServiceType.Distortion] as IDistortionService;
        private QLinkConfiguration m_QLinkConfig = ServiceRegistry.Settings[SettingsType.QLink] as QLinkConfiguration;

        /// <summary>
        /// Typed as the concrete DefectFileService; a registry entry of any other type leaves this
        /// field null.
        /// </summary>
        private TubeRecorder.DefectFileService m_DefectFileService = ServiceRegistry.Services[ServiceType.DefectFile] as TubeRecorder.DefectFileService;
        private IStorageService m_StorageService = ServiceRegistry.Services[ServiceType.Storage] as IStorageService;
        private IInspectionSettings m_InspectionSettings = ServiceRegistry.Settings[SettingsType.Inspection] as IInspectionSettings;
        private CylindersSettings m_CylindersSettings = ServiceRegistry.Settings[SettingsType.Cylinders] as CylindersSettings;
        private IOrderService m_OrderService = ServiceRegistry.Services[ServiceType.Order] as IOrderService;
        private IClearLabelInspectionSettings m_ClearLabelInspectionSettings = ServiceRegistry.Settings[SettingsType.ClearLabelInspection] as IClearLabelInspectionSettings;
        private StripeCameraSettings m_StripeCameraSettings = ServiceRegistry.Settings[SettingsType.StripeCamera] as StripeCameraSettings;
        private HardwareSettings m_HardwareSettings = ServiceRegistry.Settings[SettingsType.Hardware] as HardwareSettings;
        private ICameraInfoService m_cameraInfoService = ServiceRegistry.Services[ServiceType.CameraInfo] as ICameraInfoService;

        private ZoneProcessingSettings m_ZoneProcessingSettings = ServiceRegistry.Settings[SettingsType.ZoneProcessing] as ZoneProcessingSettings;
        private AutoMatrixDetectionSettings m_AutoMatrixDetectionSettings = ServiceRegistry.Settings[SettingsType.AutoMatrixDetection] as AutoMatrixDetectionSettings;
        private AutoMatrixMagicWandToolSettings m_AutoMatrixMagicWandToolSettings = ServiceRegistry.Settings[SettingsType.AutoMatrixMagicWandTool] as AutoMatrixMagicWandToolSettings;
        private IWebViewingSettings m_WebViewingSetting = ServiceRegistry.Settings[SettingsType.WebViewing] as IWebViewingSettings;

        /// <summary>
        /// Also a concrete type, LaneService, so the `as` cast gives null if the Lane entry has a
        /// different implementation.
        /// </summary>
        private LaneService m_LaneService = ServiceRegistry.Services[ServiceType.Lane] as LaneService;
        private IMVVMService m_MVVMService = ServiceRegistry.Services[ServiceType.MVVM] as IMVVMService;

        private IScanModeInspectionSetting m_ScanModeInspectionSettings = ServiceRegistry.Settings[SettingsType.ScanModeInspection] as IScanModeInspectionSetting;
        private IImageAcquisitionSettings m_ImageAcquisitionSettings = ServiceRegistry.Settings[SettingsType.ImageAcquisition] as IImageAcquisitionSettings;

        private IUserIOSettings m_UserIOSettings = ServiceRegistry.Settings[SettingsType.UserIO] as IUserIOSettings;
        private IUserIOConversionService m_UserIOConversionService = ServiceRegistry.Services[ServiceType.UserIOConversion] as IUserIOConversionService;


        private DeltaEService m_DeltaEService = ServiceRegistry.Services[ServiceType.DeltaE] as DeltaEService;
        private NumberRecognitionService m_NumberRecognitionService = ServiceRegistry.Services[ServiceType.NumberRecognition] as NumberRecognitionService;
        private BarcodeService m_BarcodeService = ServiceRegistry.Services[ServiceType.Barcode] as BarcodeService;

        private TubeContracts.Hardware.ICameraSettings m_CameraSettings = ServiceRegistry.Settings[SettingsType.Camera] as TubeContracts.Hardware.ICameraSettings;
        private IEagleViewCameraImage m_EagleViewCameraImageSettings = ServiceRegistry.Settings[SettingsType.EagleViewCameraImage] as IEagleViewCameraImage;
        private SnapshotRecordingSettings m_SnapshotRecordingSettings = ServiceRegistry.Settings[SettingsType.SnapshotRecording] as SnapshotRecordingSettings;
        /// <summary>
        /// The field is declared as nqIlluminationSetting but is looked up as
        /// EagleViewIlluminationSettings, so it is null unless the registry entry is that type.
        /// </summary>
        private Brilato.Core.InspectionConfig.nqIlluminationSetting m_EagleViewIlluminationSettings = ServiceRegistry.Settings[SettingsType.EagleViewIllumination] as EagleViewIlluminationSettings;
        private StrobeIlluminationSettings m_StrobeIlluminationSettings = ServiceRegistry.Settings[SettingsType.StrobeIllumination] as StrobeIlluminationSettings;
        private UserControlScaleService m_UserControlScaleService = ServiceRegistry.Services[ServiceType.UserControlScale] as UserControlScaleService;
        private IUISettings m_UISettings = ServiceRegistry.Settings[SettingsType.UI] as IUISettings;

        private IQLinkProductionService m_QLinkProductionService = ServiceRegistry.Services[ServiceType.QLinkProduction] as IQLinkProductionService;
        private ZoneSettings m_ZoneSettings = ServiceRegistry.Settings[SettingsType.Zone] as ZoneSettings;
        private IReferenceImageProvider m_ReferenceImageService = ServiceRegistry.Services[ServiceType.ReferenceImage] as IReferenceImageProvider;
        private IReferenceValidationService m_ReferenceValidationService = ServiceRegistry.Services[ServiceType.ReferenceValidation] as IReferenceValidationService;

        private IStatusMessageService m_StatusMessageService = ServiceRegistry.Services[ServiceType.StatusMessage] as IStatusMessageService;

        private IStatisticsService m_StatisticsService = ServiceRegistry.Services[ServiceType.Statistics] as IStatisticsService;

        private SnapshotLaneService m_SnapshotLaneService = ServiceRegistry.Services[ServiceType.SnapshotLane] as SnapshotLaneService;
        private SettingsLogger m_SettingsLoggerService = ServiceRegistry.Services[ServiceType.SettingsLogger] as SettingsLogger;
        private JalbeNix.ServiceRegistry.ILaneDividerSettings m_LaneDividerSettings = ServiceRegistry.Settings[SettingsType.LaneDivider] as JalbeNix.ServiceRegistry.ILaneDividerSettings;
        private IQLinkSettings m_QLinkSettings = ServiceRegistry.Settings[SettingsType.QLink] as IQLinkSettings;
        private ITicketArchiver m_TicketArchiver = ServiceRegistry.Services[ServiceType.TicketArchiver] as ITicketArchiver;

        /// <summary>
        /// The parent strings link the measures by name. Repeat Processing sits under the
        /// stripes-arrived inspection task, Strobe and Inspection Overall Processing sit under
        /// Repeat Processing, and the remaining four sit under Inspection Overall Processing. A
        /// parent name must match another measure's name exactly.
        /// </summary>
        private IMeasure m_RepeatProcessing = PerfMonService.GetMeasure(MeasureType.AverageTimer, "Repeat Processing", "µs", 1e6, parent: "NormalInspectionTask (Stripes Arrived)");
        private IMeasure m_StrobeProcessing = PerfMonService.GetMeasure(MeasureType.AverageTimer, "Strobe Processing", "µs", 1e6, parent: "Repeat Processing");
        private IMeasure m_OverallInspectionProcessing = PerfMonService.GetMeasure(MeasureType.AverageTimer, "Inspection Overall Processing", "µs", 1e6, parent: "Repeat Processing");
        private IMeasure m_FineCoarseProcessing = PerfMonService.GetMeasure(MeasureType.AverageTimer, "Fine/Coarse Processing", "µs", 1e6, parent: "Inspection Overall Processing");
        private IMeasure m_AutoWasteProcessing = PerfMonService.GetMeasure(MeasureType.AverageTimer, "AutoWaste Processing", "µs", 1e6, parent: "Inspection Overall Processing");
        private IMeasure m_BlobInfoExtraction = PerfMonService.GetMeasure(MeasureType.AverageTimer, "BlobInfo Extraction", "µs", 1e6, parent: "Inspection Overall Processing");
        private IMeasure m_InspectedProcessing = PerfMonService.GetMeasure(MeasureType.AverageTimer, "Inspected Processing", "µs", 1e6, parent: "Inspection Overall Processing");

        /// <summary>
        /// The reverse warner and the roll map writer are created once per form instance.
        /// </summary>
        private PharmaReverseWarner m_ReverseWarner = new PharmaReverseWarner();

        private RollMapWriter m_RollmapWriter = new RollMapWriter();

        /// <summary>
        /// appLoader receives a progress message before each construction phase: GUI, lanes, then
        /// internal inspection settings.
        /// </summary>
        public TubeScanMain(IWaitScreen appLoader)
        {
            // Only one WPF Application may exist per AppDomain, and creating a second one throws,
            // so an Application is created only when Application.Current is null.
            if (System.Windows.Application.Current == null)
            {
                new System.Windows.Application
                {
                    // OnExplicitShutdown keeps the WPF application running when its windows close,
                    // so it stops only when Shutdown is called.
                    ShutdownMode = ShutdownMode.OnExplicitShutdown
                };
            }

            // The form is published through Instance before the rest of construction, so code
            // reached through the calls below already sees this form.
            Instance = this;

            try
            {
                // The PerformanceCounter constructor throws when the Processor counters cannot be
                // opened. The catch block repairs them, then builds the counter again.
                performanceCounterCpuUsage = new PerformanceCounter("Processor", "% Processor Time", "_Total");
            }
            catch (Exception e)
            {
                log.Warn(e, "Need to fix performance counters. Elevating to admin mode.");
                nqMessageBox.Show("Please allow TubeScan to reset Performance counters in Admin mode.", nqMessageBox.nqMessageBoxButton.OK, true);
                // Runs the application's own entry executable with /FixPerformanceCounters and
                // waits for it to finish.
                var exitcode = Processes.RunAndWait(System.Reflection.Assembly.GetEntryAssembly().Location, new[] { "/FixPerformanceCounters" }, true);
                // A nonzero exit code is only logged. The retry below runs anyway, and because it
                // sits outside any try, a second failure leaves the constructor with that
                // exception.
                if (exitcode != 0)
                {
                    log.Warn("Resetting of performance counters returned error code {0}", exitcode);
                }
                performanceCounterCpuUsage = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                // Logged only after the second construction has succeeded.
                log.Info("Successfully reset performance counters.");
            }

            ((IStorageService)ServiceRegistry.Services[ServiceType.Storage]).SystemLoad += OnSystemLoad;

            appLoader.ReportProgress(Translations.LOADING_GUI);

            // Creates the designer controls; the steps after this use them, such as
            // lblDefectsInQueue.
            InitializeComponent();

            // Registers this form with both services before the lanes and the inspection objects
            // are built.
            JobService.TubeScanMainForm = this;
            ApplicationService.TubeScanMainForm = this;

            // Stores the label's right edge, its Left plus Width, as laid out by
            // InitializeComponent.
            this.m_QueueCounterRight = this.lblDefectsInQueue.Right;

            appLoader.ReportProgress(Translations.LOADING_LANES);

            // The lane-size and defect-count buttons are generated before the repeat-zone and
            // extended lane-button panels are added to the form.
            this.GenerateLaneSizeButtons();
            this.GenerateDefectCountButtons();
            this.Controls.Add(this.panel_RepeatZone);
            this.Controls.Add(this.panel_LaneButtonsExtended);

            // choose camera directory at program start
            appLoader.ReportProgress(Translations.LOADING_INERNALINSPECTIONSETTINGS);

            // Assigned before FeatureControl and the repeat objects are created, so they see the
            // configured directory.
            CameraService.SettingsDirectory = AuxiliaryFunctions.IO.Directories.PathConfig;
            // The construction order follows the dependencies. Registration comes first,
            // inspection takes registration, the feature control, the averaging creator and the
            // text and texture singletons, and reference handling takes registration and
            // inspection.
            m_featureControl = new TubeScan.Inspection.FeatureControl(this);
            mAveragingMinMaxCreator = AveragingMinMaxCreator.Instance;
            m_RepeatRegistration = new RepeatRegistration();
            m_RepeatInspection = new RepeatInspection(m_RepeatRegistration, m_featureControl, mAveragingMinMaxCreator, TextInspectionControl.Instance, TextureInspectionControl.Instance);
            // Both the repeat inspection and its coarse inspection raise ShowLiveAverage into the
            // same handler.
            m_RepeatInspection.ShowLiveAverage += _inv_WPFShowAverageImage;
            m_RepeatInspection.m_CoarseInspection.ShowLiveAverage += _inv_WPFShowAverageImage;
            m_RepeatReferenceHandling = new RepeatReferenceHandling(m_RepeatRegistration, m_RepeatInspection, mAveragingMinMaxCreator, this.m_featureControl);

            // Controls are disabled while min/max generation runs and enabled again when it
            // finishes. This relies on the handler pair firing in that order.
            m_RepeatReferenceHandling.MinMaxGenerationStarted += this.DisableControls;
            m_RepeatReferenceHandling.MinMaxGenerationFinished += this.EnableControls;
            // Shadow changes are forwarded only to the debug output.
            m_RepeatReferenceHandling.ShadowChanged += (x) => { DebugOutput.DebugShadowEvent(x); };

            // Subscribed last, once all inspection objects exist, so the handler never runs
            // against a half-built pipeline.
            m_InspectionService.InspectionChanged += OnInspectionChanged;
        }

        /// <summary>
        /// Builds two overlays from the same reference, one from each overlay setting of the defect
        /// view.
        /// </summary>
        internal (IExclusiveNativeBuffer toRight, IExclusiveNativeBuffer toLeft) GetOverlays(IExclusiveNativeBuffer reference)
        {
            // The background overlay becomes toLeft and the foreground overlay becomes toRight.
            // The background overlay is built first.
            var toLeft = GetOverlay(reference, m_DefectViewSettings.BackgroundOverlay);
            var toRight = GetOverlay(reference, m_DefectViewSettings.ForegroundOverlay);
            // The tuple order is (toRight, toLeft), the reverse of how the values are built, so
            // positional deconstruction must follow it. In `var (a, b) = GetOverlays(buf)`, a
            // comes from ForegroundOverlay.
            return (toRight, toLeft);
        }
    }
}
