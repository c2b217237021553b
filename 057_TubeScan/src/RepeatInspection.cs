/*
 * Runs the per-repeat inspection and decides which defects become output signals and waste.
 * InspectRepeat is the entry point. It checks that the repeat can be inspected, then takes one of
 * three paths: the inspection registry, the direct coarse path (RunCoarseInspection), or the fine
 * path (RunFineInspection) with auto-waste skipping. Every path ends in OutputInspectionResults,
 * which feeds the roll counter and enqueues signals. Across repeats the class keeps a defect
 * accumulation counter, waste control state, the repeat at which web waste started, and several
 * scratch arrays; all of these are cleared before each new inspection. Roll, hardware, storage,
 * pharma and counter events reset the accumulated and waste state.
 */
using AuxiliaryFunctions.IO;
using Native;
using Brilato.Core;
using JalbeNix.AuxiliaryInspection;
using JalbeNix.Lanes;
using JalbeNix.ServiceRegistry;
using JalbeNix.Signaling.Interface;
using PerformanceMonitoring;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.ExceptionServices;
using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.Configuration.Inspection;
using TubeContracts.Enums;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Buffers;
using TubeContracts.Inspection.Features;
using TubeContracts.Inspection.Features.Measurement;
using TubeContracts.IO;
using TubeRecorder;
using TubeRecorder.DefectFile;
using TubeScan.Inspection;
using TubeSpeedAlgorithms;
using TubeSystem;
using TubeSystem.Objects.Orders;
using TubeSystem.Workflow;
using NLog;
using CoarseInspection;
using ILane = TubeContracts.Inspection.ILane;
using Brilato.Licensing;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace TubeScan
{
    /// <summary>
    /// Holds per-repeat inspection state between calls. InspectRepeat reuses the shared scratch
    /// arrays and counters, so repeats are expected to be processed one after another on a single
    /// instance.
    /// </summary>
    internal class RepeatInspection
    {
        /// <summary>
        /// Runs registered inspections as an alternative to the direct coarse path; it is used only
        /// when InspectionRegistryTest is set.
        /// </summary>
        private InspectionRegistry m_InspectionRegistry = new InspectionRegistry();
        /// <summary>
        /// Per-repeat summary of defective lanes and whether the repeat has a defect. The waste
        /// logic reads it, and each inspection resets or refills it.
        /// </summary>
        private RecurringDefectsInfo m_RecurringDefectsInfo = new RecurringDefectsInfo();

        /// <summary>
        /// Zone, lane and recurring-defect data used by both algorithms. It is dereferenced without
        /// a null check in RunCoarseInspection's emergency save and inside RunFineInspection.
        /// </summary>
        public InspectionZonesInfo ZoneInfo;
        /// <summary>
        /// One-shot request: the next coarse inspection saves the live average image as a bitmap
        /// and then clears this flag.
        /// </summary>
        public bool CatchNextLiveAverageImage { get; set; }
        /// <summary>
        /// Number of defective repeats still to be saved to disk; each save decrements it until it
        /// reaches zero.
        /// </summary>
        public int EmergencySaveImages { get; set; }
        public event ShowLiveAverageHandler ShowLiveAverage = delegate { };
        /// <summary>
        /// Selects the registry-based coarse inspection instead of RunCoarseInspection when coarse
        /// inspection is enabled.
        /// </summary>
        public bool InspectionRegistryTest;
        public TubeAlgorithms.nqFineInspection FineInspection { get; private set; } = new TubeAlgorithms.nqFineInspection();
        public CoarseInspection.CoarseInspection m_CoarseInspection;

        /// <summary>
        /// Scratch result table indexed [image number, lane index]. The algorithms fill it, and the
        /// roll counter and the coarse size classification read it. It is cleared at the start of
        /// each inspection.
        /// </summary>
        private int[,] m_InspectionResults;
        /// <summary>
        /// Cached array sized to the current lane count. It is reallocated only when the number of
        /// lanes changes.
        /// </summary>
        private TubeContracts.Enums.WasteState[] m_NoWasteStates;
        /// <summary>
        /// Count of consecutive defective inspections, compared against the placement
        /// DefectRepeatAccumulation. It is reset to zero by a defect-free active inspection, by a
        /// job load, or by a repeat height or camera resolution change.
        /// </summary>
        private int m_DefectRepeatAccumulated;
        /// <summary>
        /// Repeat index at which auto-waste last reported Start. It is the origin of the skip cycle
        /// in fast web-waste mode and is reset to 0 with the waste state.
        /// </summary>
        private int m_WebWasteStartRepeat;
        /// <summary>
        /// Set true by every inspected repeat. It is cleared once inspection signals were enqueued,
        /// which stops OutputMeasurementResult from adding a second signal for an inspection
        /// defect.
        /// </summary>
        private bool m_CanEnqueueDistanceMonitoringSignal = true;
        /// <summary>
        /// Per-image-line defect flags filled by the roll counter. OutputInspectionResults reads
        /// them to enqueue one signal per defective image line.
        /// </summary>
        private bool[] m_ImageLineDefectDetected;
        private TubeScan.Inspection.FeatureControl m_FeatureControl;
        private Brilato.Core.TextInspection.TextInspectionControl m_TextInspectionControl;
        private Brilato.Core.TextureInspection.TextureInspectionControl m_TextureInspectionControl;
        private AveragingMinMaxCreator m_AveragingMinMaxCreator;
        private RepeatRegistration m_RepeatRegistration;
        /// <summary>
        /// Whether fine inspection compares live to reference min/max. This is switched off when
        /// averaged references replace the reference image without text or texture inspection, and
        /// switched back on when averaging is inactive.
        /// </summary>
        private bool m_CompareMinMaxLiveToRef = true;
        private bool m_CompareMinMaxRefToLive = true;
        private bool m_CombinedAnalyze = true;
        /// <summary>
        /// Evaluated once at construction, so a later licence change is not seen by this instance.
        /// </summary>
        private bool m_RunWorkflow = LicenseService.IsRunningWorkflow();
        private WasteOperationControl m_WasteOperationControl = new WasteOperationControl();
        private TimeProfileCreateMinMax m_ProfileMM = new TimeProfileCreateMinMax();
        private TimeProfileDefectDetect m_ProfileDD = new TimeProfileDefectDetect();
        /// <summary>
        /// Services and settings are looked up once through 'as' casts. A missing or differently
        /// typed entry leaves the field null, and the constructor's event subscriptions then fail.
        /// </summary>
        private IRollCounterWriteService m_RollCounter = ServiceExtensions.Services[ServiceType.RollCounter] as IRollCounterWriteService;
        private IStatisticsService m_StatisticsService = ServiceExtensions.Services[ServiceType.Statistics] as IStatisticsService;
        private IPharmaService m_PharmaStateMachine = ServiceExtensions.Services[ServiceType.Pharma] as IPharmaService;
        private InspectionService m_InspectionService = ServiceExtensions.Services[ServiceType.Inspection] as InspectionService;
        private IQLinkProductionService m_ProductionStateService = ServiceExtensions.Services[ServiceType.QLinkProduction] as IQLinkProductionService;
        private IOrderService m_OrderManagementService = ServiceExtensions.Services[ServiceType.Order] as IOrderService;
        private IStorageService m_StorageService = ServiceExtensions.Services[ServiceType.Storage] as IStorageService;
        private ISignalQueue m_SignalQueue = ServiceExtensions.Services[ServiceType.SignalQueue] as ISignalQueue;
        private static ILicenseService LicenseService => ServiceExtensions.Services[ServiceType.License] as ILicenseService;
        private IRollSettings m_RollSettings = ServiceExtensions.Settings[SettingsType.Roll] as IRollSettings;
        private IHardwareSettings m_HardwareSettings = ServiceExtensions.Settings[SettingsType.Hardware] as IHardwareSettings;
        private static NLog.Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Timers wrapped around the main processing stages. Each StartMeasure is paired with a
        /// StopMeasure on the same path.
        /// </summary>
        private IMeasure m_FineCoarseProcessing = PerfMonService.GetMeasure(MeasureType.AverageTimer, "Fine/Coarse Processing", "µs", 1E6, null, "Inspection Overall Processing");
        private IMeasure m_AutoWasteProcessing = PerfMonService.GetMeasure(MeasureType.AverageTimer, "AutoWaste Processing", "µs", 1E6, null, "Inspection Overall Processing");
        private IMeasure m_BlobInfoExtraction = PerfMonService.GetMeasure(MeasureType.AverageTimer, "BlobInfo Extraction", "µs", 1E6, null, "Inspection Overall Processing");
        private IMeasure m_InspectedProcessing = PerfMonService.GetMeasure(MeasureType.AverageTimer, "Inspected Processing", "µs", 1E6, null, "Inspection Overall Processing");
        private IMeasure m_InspectionResultProcessing = PerfMonService.GetMeasure(MeasureType.AverageTimer, "Result Processing", "µs", 1E6, null, "Inspection Overall Processing");
        private static PerformanceMonitoring.IPerformanceMonitoringService PerfMonService => ServiceExtensions.Services[ServiceType.PerformanceMonitoring] as PerformanceMonitoring.IPerformanceMonitoringService;

        /// <summary>
        /// Subscribes to the settings and service events that invalidate accumulated or waste
        /// state. It then builds the coarse inspection on buffers that point back to this instance
        /// and registers it before initializing the registry.
        /// </summary>
        public RepeatInspection(RepeatRegistration reg, FeatureControl fc, AveragingMinMaxCreator avg, Brilato.Core.TextInspection.TextInspectionControl textInspectionControl, Brilato.Core.TextureInspection.TextureInspectionControl textureInspectionControl)
        {
            m_RepeatRegistration = reg;
            m_FeatureControl = fc;
            m_AveragingMinMaxCreator = avg;
            m_TextInspectionControl = textInspectionControl;
            m_TextureInspectionControl = textureInspectionControl;
            m_InspectionResults = new int[8, 64];
            m_ImageLineDefectDetected = new bool[4];
            // Roll and hardware changes only reset the defect accumulation; job, counter and
            // roll-map events below also reset waste.
            m_RollSettings.PropertyChanged += OnRollSettingsChanged;
            m_HardwareSettings.PropertyChanged += OnHardwareSettingsChanged;
            m_StorageService.JobLoad += OnJobLoad;
            m_PharmaStateMachine.RollMapReset += OnPharmaRollMapReset;
            m_RollCounter.BeforeReset += OnBeforeCounterReset;
            // The coarse inspection must be registered before Initialize, because the registry is
            // initialized only here.
            m_CoarseInspection = new CoarseInspection.CoarseInspection(new CoarseInspectionBuffers(this), ServiceExtensions.Services[ServiceType.Storage] as IStorageService);
            m_InspectionRegistry.Register(m_CoarseInspection);
            m_InspectionRegistry.Initialize();
        }

        /// <summary>
        /// A roll counter reset starts a fresh waste sequence, so both the waste control and the
        /// web-waste start repeat are cleared.
        /// </summary>
        private void OnBeforeCounterReset()
        {
            ResetWaste();
        }

        private void OnPharmaRollMapReset(int obj)
        {
            ResetWaste();
        }

        /// <summary>
        /// A new job invalidates both the defect accumulation and the waste state.
        /// </summary>
        private void OnJobLoad(IStorage obj)
        {
            ResetAccumulatedValues();
            ResetWaste();
        }

        /// <summary>
        /// Clearing m_WebWasteStartRepeat restarts the fast-waste skip cycle from repeat 0.
        /// </summary>
        private void ResetWaste()
        {
            m_WasteOperationControl.Reset();
            m_WebWasteStartRepeat = 0;
        }

        private void OnRollSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // A null property name means all properties changed, so it is handled the same way
                // as a change to the repeat height.
                case null:
                case nameof(m_RollSettings.PhysicalRepeatHeight_mm):
                    ResetAccumulatedValues();
                    break;
            }
        }

        /// <summary>
        /// Same pattern as roll settings: all-properties or a change in camera stripe resolution
        /// resets the defect accumulation.
        /// </summary>
        private void OnHardwareSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case null:
                case nameof(m_HardwareSettings.StripeCameraResolutionMM):
                    ResetAccumulatedValues();
                    break;
            }
        }

        ///<summary>perform the inspection algorithm for the actual image selected in the image manager</summary>
        /// <returns>Infos about the inspection result like defect distances, lane defect bit mask and so on</returns>
        // ReSharper disable once CognitiveComplexity
        public IInspectionResult InspectRepeat(IRegisteredRepeat registeredRepeat, nqBlobFilter blobFilters)
        {

            var repeatSettings = registeredRepeat.RepeatSettings;
            var autoWasteSettings = repeatSettings[SettingsType.AutoWaste] as IAutoWasteSettings;
            var inspectionSettings = repeatSettings[SettingsType.Inspection] as IInspectionSettings;
            var rollSettings = repeatSettings[SettingsType.Roll] as IRollSettings;
            var distanceMonitoring = repeatSettings[SettingsType.DistanceMonitoring] as IDistanceMonitoringSettings;
            var inspectionLanes = repeatSettings.Lanes;

            TubeContracts.Enums.WasteState[] noWasteStates;
            // Reuses the cached waste-state array while the lane count stays the same, avoiding an
            // allocation for each repeat.
            if (m_NoWasteStates == null || m_NoWasteStates.Length != inspectionLanes.Length)
            {
                noWasteStates = m_NoWasteStates = new TubeContracts.Enums.WasteState[inspectionLanes.Length];
            }
            else
            {
                noWasteStates = m_NoWasteStates;
            }

            // Default result for the repeat. The registry path replaces it with the registry's own
            // result object.
            Brilato.Core.InspectionResult inspectionResult = new Brilato.Core.InspectionResult(registeredRepeat, noWasteStates);
            bool activeInspection = true;
            bool lastRepeatMustBeWasted;

            // All five conditions are required for inspection. If the pharma machine waits for
            // resync, nothing is recorded for the repeat. Otherwise a non-inspectable repeat is
            // booked as not inspected in the else branch below.
            if (!m_PharmaStateMachine.WaitingForReSync && registeredRepeat.IsProcessible && registeredRepeat.RepeatSettings.InspectionEnabled
                && m_PharmaStateMachine.CanInspect(registeredRepeat.RepeatIndex) && !registeredRepeat.FlashOff)
            {
                inspectionResult.Inspected = true;
                m_CanEnqueueDistanceMonitoringSignal = true;

                // Coarse takes precedence over fine when both are enabled. The debug switch
                // disables both.
                if (inspectionSettings.UseCoarseInspection && !distanceMonitoring.DebugDisableInspection)
                {
                    if (InspectionRegistryTest)
                    {
                        m_FineCoarseProcessing.StartMeasure();

                        // The registry result replaces inspectionResult, so Inspected is set again
                        // on the new object.
                        inspectionResult = (Brilato.Core.InspectionResult)m_InspectionRegistry.Inspect(registeredRepeat);
                        inspectionResult.Inspected = true;
                        // The coarse step's defect lanes and areas drive the recurring-defect info
                        // used by auto-waste and the output signals.
                        var coarseInspectionStep = inspectionResult.InspectionSteps[TubeContracts.Enums.InspectionDefectType.InspectionDefect];

                        if (coarseInspectionStep.IsDefective)
                        {
                            inspectionResult.AddInspectionDefectType(coarseInspectionStep.DefectType);
                            m_RecurringDefectsInfo.DefectiveLanes = coarseInspectionStep.GetDefectLanes();
                            m_RecurringDefectsInfo.RepeatHasDefect = coarseInspectionStep.IsDefective;
                            // Merges all typed defect areas into one rectangle, which is unioned
                            // into any existing bounding box. No areas leaves the box unchanged.
                            var union = coarseInspectionStep.GetTypedDefectAreas().Union();
                            if (union.HasValue)
                            {
                                if (inspectionResult.DefectBoundingBox.HasValue)
                                {
                                    inspectionResult.DefectBoundingBox = Rectangle.Union(inspectionResult.DefectBoundingBox.Value, union.Value.Rect);
                                }
                                else
                                {
                                    inspectionResult.DefectBoundingBox = union.Value.Rect;
                                }
                            }
                        }
                        else
                        {
                            // A clean coarse result clears recurring-defect info so that waste
                            // processing sees no defect for this repeat.
                            m_RecurringDefectsInfo.Reset();
                        }

                        OutputInspectionResults(inspectionResult, coarseInspectionStep.IsDefective, registeredRepeat.RepeatIndex);
                        m_FineCoarseProcessing.StopMeasure();
                    }
                    else
                    {
                        m_FineCoarseProcessing.StartMeasure();
                        // Registration offsets are integer-divided by the subsampling factors to
                        // match the subsampled mask; for example, RegX 101 with horizontal
                        // subsampling 2 becomes 50.
                        if (RunCoarseInspection(inspectionResult, registeredRepeat.RepeatIndex, registeredRepeat.Line, registeredRepeat.RepeatSettings.ReferenceImageInfo.CurrentSelection, (ExclusiveNativeSnapshotBuffer)registeredRepeat.Snapshot, (ExclusiveNativeBuffer)inspectionResult.SubSampledResultMask, registeredRepeat.RegistrationInfo.RegX / inspectionSettings.SubsamplingHorizontal, registeredRepeat.RegistrationInfo.RegY / inspectionSettings.SubsamplingVertical))
                        {
                            // Eine oder mehrere Abweichungen wurden detekiert. Diese falls vorhanden anfordern
                            inspectionResult.AddInspectionDefectType(TubeContracts.Enums.InspectionDefectType.InspectionDefect);
                        }
                        m_FineCoarseProcessing.StopMeasure();
                    }
                }

                else if (inspectionSettings.UseFineInspection && !distanceMonitoring.DebugDisableInspection)
                {
                    // In fast web or all-lanes waste mode above the minimum speed, inspection is
                    // skipped in a cycle counted from the waste start. With a start at 100 and
                    // SkipInspectionCount 2, repeats 101 and 102 give remainders 0 and 1 and are
                    // skipped, while 103 gives 2 and is inspected. A count of 0 never skips, since
                    // x % 1 is 0.
                    if (((autoWasteSettings.AutoWasteMode == AutoWasteMode.SkippingAllLanesWaste &&
                          (m_WasteOperationControl.AllLanesWasteState & WasteState.Waste) == WasteState.Waste) ||
                          (autoWasteSettings.AutoWasteMode == AutoWasteMode.SkippingWebWaste &&
                          (m_WasteOperationControl.WebWasteState & WasteState.Waste) == WasteState.Waste)) &&
                         m_StatisticsService.AverageMachineSpeed_m_per_sec * 60 > autoWasteSettings.MinFastWebModeSpeed_m_per_min &&
                         (registeredRepeat.RepeatIndex - m_WebWasteStartRepeat - 1) % (autoWasteSettings.SkipInspectionCount + 1) < autoWasteSettings.SkipInspectionCount)
                    {
                        // A skipped repeat is reported as defective with the skipped-inspection
                        // type. No blob data is produced, and HandleAutoWaste is not called.
                        m_WasteOperationControl.SkippedRepeat();
                        inspectionResult.AddInspectionDefectType(TubeContracts.Enums.InspectionDefectType.FastAutoWasteSkippedInspection);
                        OutputInspectionResults(inspectionResult, true, registeredRepeat.RepeatIndex, null, true);
                        inspectionResult.m_BlobData = DefectStreamInfo.Empty;
                    }
                    else
                    {
                        // In shortcut web-waste mode, a repeat that falls between the sampled
                        // inspections has its last result duplicated instead of being counted as a
                        // fresh inspected repeat.
                        lastRepeatMustBeWasted = autoWasteSettings.AutoWasteMode == AutoWasteMode.ShortcutWebWaste &&
                                                 (m_WasteOperationControl.WebWasteState & WasteState.Waste) == WasteState.Waste &&
                                                 !CheckInspectionFrequency(registeredRepeat, rollSettings, autoWasteSettings);

                        m_FineCoarseProcessing.StartMeasure();
                        // A false return means the fine algorithm threw. The repeat is then booked
                        // as not inspected, and the auto-waste, blob and feature steps are
                        // skipped.
                        if (RunFineInspection(inspectionResult, inspectionResult.SubSampledResultMask, blobFilters, m_ProfileMM, m_ProfileDD, lastRepeatMustBeWasted, out var defectDetected))
                        {
                            if (defectDetected)
                            {
                                //Eine oder mehrere Abweichungen wurden detektiert. Diese fcalls vorhanden anfordern
                                inspectionResult.AddInspectionDefectType(TubeContracts.Enums.InspectionDefectType.InspectionDefect);

                                // With fastAutoWaste set, RunFineInspection did not output results
                                // itself, so the output happens here with the
                                // duplicate-last-repeat flag. A defect-free repeat in this mode
                                // produces no output call.
                                if (lastRepeatMustBeWasted)
                                {
                                    inspectionResult.AddInspectionDefectType(TubeContracts.Enums.InspectionDefectType.SlowTriggeredWebAutoWastePseudoDefectRepeat);
                                    OutputInspectionResults(inspectionResult, true, registeredRepeat.RepeatIndex, null, true);
                                }
                            }
                        }
                        else
                        {
                            ResetNotInspectedRepeat(inspectionResult);
                            activeInspection = false;
                        }
                        m_FineCoarseProcessing.StopMeasure();

                        if (activeInspection)
                        {
                            // Waste states are processed after output, so they use the
                            // recurring-defect info that OutputInspectionResults just filled.
                            HandleAutoWaste(registeredRepeat, inspectionResult);

                            if ((inspectionResult.DefectType & TubeContracts.Enums.InspectionDefectType.InspectionDefect) != 0)
                            {
                                m_BlobInfoExtraction.StartMeasure();

                                // Lanes already in waste are masked out of every blob's lane mask
                                // below. With auto-waste disabled, the mask is 0 and nothing is
                                // removed.
                                inspectionResult.WasteMask = autoWasteSettings.AutoWasteEnabled ? m_WasteOperationControl.WasteMask : 0;
                                var blobInfos = new List<BlobInfo>(blobFilters.GetBlobCount());
                                var blobCount = blobFilters.GetBlobCount();
                                // Blob numbers are 1-based, up to the count reported by the
                                // filter.
                                for (var blobNumber = 1; blobNumber <= blobCount; blobNumber++)
                                {
                                    BlobInfo info = new BlobInfo { BlobNumber = blobNumber, LaneMask = 0 };
                                    blobInfos.Add(info);

                                    info.Valid = blobFilters.GetBlobInfo(blobNumber, ref info.Rect, ref info.DefectPixels, ref info.DefectFlags);
                                    if (inspectionResult.DefectBoundingBox.HasValue)
                                    {
                                        inspectionResult.DefectBoundingBox = Rectangle.Union(inspectionResult.DefectBoundingBox.Value, info.Rect);
                                    }
                                    else
                                    {
                                        inspectionResult.DefectBoundingBox = info.Rect;
                                    }

                                    // Sets one bit per lane the blob overlaps horizontally. For a
                                    // blob spanning x 100 to 150 with lanes 0–120, 120–240 and
                                    // 240–360, lanes 0 and 1 are set, and the loop stops at the
                                    // third lane because 150 <= 240.
                                    for (int laneIdx = 0; laneIdx < inspectionLanes.Length; laneIdx++)
                                    {
                                        ILane lane = inspectionLanes[laneIdx];

                                        int rightEdgeOfBlob = info.Rect.Right;
                                        int leftLaneBorder = lane.LeftCam;
                                        int rightLaneBorder = lane.RightCam;

                                        // Breaking here relies on the lanes being ordered by
                                        // ascending left border; any later lane is assumed to lie
                                        // further right.
                                        if (rightEdgeOfBlob <= leftLaneBorder)
                                            break;     // we left the lane area

                                        int leftEdgeOfBlob = info.Rect.Left;
                                        if (leftEdgeOfBlob < rightLaneBorder)
                                        {
                                            if (leftEdgeOfBlob < rightLaneBorder && rightEdgeOfBlob > leftLaneBorder)
                                            {
                                                info.LaneMask |= (1u << lane.Index);
                                            }
                                        }
                                    }
                                    // Removes lanes already in waste. A blob left with no lanes is
                                    // not checked for being recurring.
                                    info.LaneMask &= ~inspectionResult.WasteMask;
                                    if (info.LaneMask != 0)
                                    {
                                        // The recurring check uses the blob centre (for Left 100
                                        // and Right 150, x = 125) and passes only the structure
                                        // flag from the blob's defect flags.
                                        if (ZoneInfo?.RecurringDefects != null && ZoneInfo.RecurringDefects.IsRecurringDefect((info.Rect.Left + info.Rect.Right) >> 1, (info.Rect.Top + info.Rect.Bottom) >> 1, info.DefectFlags & (int)nqDefectBlobFlags.dbfStructure))
                                        {
                                            info.DefectFlags |= (int)nqDefectBlobFlags.dbfRepeat;
                                        }
                                    }
                                }

                                m_BlobInfoExtraction.StopMeasure();

                                FlagedMasks<nqDefectBlobFlags> blobDefectFlags;
                                // Serializes the collected blobs into the shared blob results
                                // buffer. It also returns the combined per-blob defect flags.
                                inspectionResult.m_BlobData = blobFilters.WriteDefectsToMemoryStream(blobInfos, registeredRepeat.RegistrationInfo.RegX, registeredRepeat.Snapshot, registeredRepeat.FeatureMap,
                                                                                    m_InspectionService.BlobResultsBuffer, m_WasteOperationControl,
                                                                                    inspectionLanes, autoWasteSettings.AutoWasteEnabled, registeredRepeat.RepeatIndex,
                                                                                    out blobDefectFlags);
                                // The writer sets the flags to null when it wrote none.
                                if (blobDefectFlags != null)
                                {
                                    inspectionResult.BlobDefectFlags = blobDefectFlags;
                                }
                                // Derives the defective image and pixel counts for the stream from
                                // the scratch result table filled during this repeat.
                                MaskExtensions.FromInspectionResults(m_InspectionResults, out inspectionResult.m_BlobData.m_DefectiveImages, out inspectionResult.m_BlobData.m_DefectivePixelsPerImage);
                            }
                            else
                            {
                                // An active inspection without an inspection defect still gets an
                                // empty, non-null blob stream.
                                inspectionResult.m_BlobData = DefectStreamInfo.Empty;
                            }
                        }
                    }
                }

                // Feature inspection runs for coarse and fine repeats, but not when fine
                // inspection failed. Only a result with no defect at all clears the accumulation
                // counter.
                if (activeInspection)
                {
                    var reg = m_RepeatRegistration.Registration;
                    m_FeatureControl.Inspect(registeredRepeat.Snapshot, registeredRepeat.RepeatIndex, reg.RegX, repeatSettings, inspectionResult);
                    if (inspectionResult.DefectType == TubeContracts.Enums.InspectionDefectType.NoDefect)
                    {
                        m_DefectRepeatAccumulated = 0;
                    }
                }
            }
            else if (!m_PharmaStateMachine.WaitingForReSync)
            {
                // Books the repeat as not inspected and lets auto-waste handle the gap. It is
                // reached only when not waiting for resync.
                ResetNotInspectedRepeat(inspectionResult);
            }

            // This tail runs for every repeat, inspected or not, so recurring and lane defect
            // trackers advance once per repeat and listeners always receive the result.
            m_InspectedProcessing.StartMeasure();
            inspectionResult.DefectsInRow = m_DefectRepeatAccumulated;
            // Lane defect tracking advances only while texture inspection is active, matching
            // where it is read in OutputInspectionResults.
            ZoneInfo?.RecurringDefects?.NextRepeat();
            if (m_TextureInspectionControl.IsActive)
            {
                ZoneInfo?.LaneDefects.NextRepeat();
            }
            m_InspectionService.FireRepeatInspected(registeredRepeat, inspectionResult);
            m_InspectedProcessing.StopMeasure();
            return inspectionResult;
        }

        /// <summary>
        /// Runs only with auto-waste enabled. It updates the waste state from this repeat's
        /// recurring-defect info, records the waste start, and copies the lane, web and all-lanes
        /// waste states into the result.
        /// </summary>
        private void HandleAutoWaste(IRegisteredRepeat registeredRepeat, InspectionResult inspectionResult)
        {
            var repeatSettings = registeredRepeat.RepeatSettings;
            var autoWasteSettings = repeatSettings[SettingsType.AutoWaste] as IAutoWasteSettings;
            if (autoWasteSettings.AutoWasteEnabled)
            {
                m_AutoWasteProcessing.StartMeasure();
                // A Start flag records this repeat as the origin of the skip cycle used in
                // InspectRepeat.
                var wasteState = inspectionResult.WasteState = m_WasteOperationControl.ProcessStates(m_RecurringDefectsInfo, repeatSettings.Lanes);
                if ((wasteState & WasteState.Start) != 0)
                {
                    m_WebWasteStartRepeat = registeredRepeat.RepeatIndex;
                }
                // Either a lane warning or a waste start raises a notification; in both cases the
                // type is AutoWasteStart.
                if ((wasteState & (WasteState.AutoWasteWarningLane | WasteState.Start)) != 0)
                {
                    var ntype = ConnectNotificationType.AutoWasteStart;
                    if ((wasteState & WasteState.AutoWasteWarningLane) != 0)
                    {
                        ntype = ConnectNotificationType.AutoWasteStart;
                    }
                    // Notifications are sent only when workflow is licensed and production is
                    // running. They are queued asynchronously so that inspection does not wait on
                    // the connection.
                    if (m_RunWorkflow && m_ProductionStateService.IsInProduction)
                    {
                        var notification = new ConnectNotification(ntype, (TubeSystem.Objects.Orders.RollTicket)registeredRepeat.RepeatSettings.RollTicket, m_OrderManagementService.Current);
                        // An info line is logged when the async queue is missing or refuses the
                        // item.
                        if (!(ServiceExtensions.Services[ServiceType.AsyncEventQueue] is IAsyncEventQueueService ae) || !ae.Enqueue(() => (ServiceExtensions.Services[ServiceType.QLinkConnect] as IQLinkConnectNotificationService)?.RaiseInspectionEvent(notification)))
                        {
                            log.Info("Couldn't enqueue AutoWaste Event.");
                        }
                    }
                }
                // Wasted lanes without their own defect are added to the bounding box over their
                // full height, so the marked area covers all waste.
                inspectionResult.WasteStates = m_WasteOperationControl.GetWasteStateSnapshot(repeatSettings.Lanes);
                foreach (var lane in repeatSettings.Lanes)
                {
                    var status = inspectionResult.WasteStates[lane.Index];
                    if (status.HasFlag(WasteState.Waste) && !status.HasFlag(WasteState.DefectInLane))
                    {
                        var rect = lane.GetRect(0, registeredRepeat.Snapshot.RowsInUse);
                        if (inspectionResult.DefectBoundingBox.HasValue)
                        {
                            inspectionResult.DefectBoundingBox = Rectangle.Union(inspectionResult.DefectBoundingBox.Value, rect);
                        }
                        else
                        {
                            inspectionResult.DefectBoundingBox = rect;
                        }
                    }
                }
                inspectionResult.WebWasteState = m_WasteOperationControl.WebWasteState;
                inspectionResult.AllLanesWasteState = m_WasteOperationControl.AllLanesWasteState;
                m_AutoWasteProcessing.StopMeasure();
            }
        }

        /// <summary>
        /// Process measurement results.
        /// </summary>
        public void OutputMeasurementResult(IRepeatSettings repeatSettings, IMeasurementResult[] results, bool isInspectionDefect, int repeatID)
        {
            // Measurements are added to the roll counter only when present and tied to a valid
            // repeat index; -1 or less skips this step.
            if (results != null && repeatID > -1)
            {
                m_RollCounter.AddMeasurementResults(results, repeatID);
            }
            m_FeatureControl.DistanceMonitoring.ResultsWindow.MeasurementDefectCount = m_RollCounter.MeasurementDefectCount;

            var rollSettings = repeatSettings[SettingsType.Roll] as IRollSettings;
            var ioSettings = repeatSettings[SettingsType.IOControl] as IIOControlSettings;
            // Returns early when distance monitoring output is off, or when an inspection defect
            // was already signalled for this repeat.
            if ((isInspectionDefect && !m_CanEnqueueDistanceMonitoringSignal) || !ioSettings.DistanceMonitoring)
            {
                return;
            }

            // Always counts as a defect, so with accumulation enabled every call that reaches here
            // increments the shared defect counter.
            if (CheckAccumulatedDefect(repeatSettings, true))

            {
                var signal = m_SignalQueue.CreateSignal(repeatID, rollSettings.ImagesPerLane, TubeContracts.Enums.SignalTypes.Inspection);
                LaneImageMask laneMask = default(LaneImageMask);
                // A null results array contributes no lanes to the mask.
                foreach (var res in results ?? Array.Empty<IMeasurementResult>())
                {
                    // The signal mask is the OR of the lane masks of all results.
                    laneMask |= res.LaneMask;
                }
                signal.EventMask = (uint)laneMask.LaneMask;
                m_SignalQueue.Add(signal);
            }
        }

        /// <summary>
        /// der eigentliche Coarse-Algo</summary>
        /// <param name="repeatCounterTotal">Aktuelle Repeatnummer</param>
        /// <param name="aRegX">aktuelle Registerhoehe hindownsampling der Images?</param>
        /// <param name="aRegY">aktuelle Registerlage hinsichtlich der Referenzposition 0</param>
        /// <param name="aBuffer">aktuelles Live-Image</param>
        private bool RunCoarseInspection(
            InspectionResult inspectionResult,
            int repeatCounterTotal,
            long aPosIndex,
            IExclusiveNativeBuffer refImage,
            ExclusiveNativeSnapshotBuffer aBuffer,
            ExclusiveNativeBuffer resultMask,
            int aRegX,
            int aRegY)
        {
            // Runs the grid-based coarse comparison on the live repeat. It averages the live image
            // per grid cell and compares it to the reference min/max per channel, filling
            // m_InspectionResults and the result mask. It then outputs results and returns whether
            // any defect was found.
            var defectSizes = inspectionResult.DefectSizes;
            const sbyte defect_onsize = 1;
            // The shared scratch arrays and recurring info are cleared, so the roll counter sees
            // only this repeat's findings.
            Array.Clear(m_InspectionResults, 0, m_InspectionResults.Length);

            Array.Clear(m_ImageLineDefectDetected, 0, m_ImageLineDefectDetected.Length);
            m_RecurringDefectsInfo.Reset();

            var repeatSettings = inspectionResult.RegisteredRepeat.RepeatSettings;
            var defectInspectionSetting = repeatSettings[SettingsType.HRDefectInspection] as IDefectInspectionSetting;
            var defectView = repeatSettings[SettingsType.DefectView] as IDefectViewSettings;
            var inspectionSettings = repeatSettings[SettingsType.Inspection] as IInspectionSettings;
            int subsamplingHorizontal = inspectionSettings.SubsamplingHorizontal;
            int subsamplingVertical = inspectionSettings.SubsamplingVertical;

            ExclusiveNativeSnapshotBuffer buffer = aBuffer;
            // With subsampling, the live image is copied downsampled into a shared buffer, and a
            // snapshot of that buffer is inspected instead.
            if (inspectionSettings.SubsamplingIsEnabled)
            {
                ExclusiveNativeBuffer subsampledCurrentLive = tsMemory.Instance.mCurrentLiveImageDownsampled;
                ExclusiveNativeBuffer.CloneData(aBuffer, subsampledCurrentLive, subsamplingHorizontal, subsamplingVertical);
                buffer = subsampledCurrentLive.CreateSnapShot(0, subsampledCurrentLive.Height);
                buffer.ColumnsInUse = subsampledCurrentLive.ColumnsInUse = tsMemory.Instance.mCurrentLiveImageDownsampled.ColumnsInUse;
                buffer.RowsInUse = subsampledCurrentLive.RowsInUse = tsMemory.Instance.mCurrentLiveImageDownsampled.RowsInUse;
            }
            // Live channel minima are computed per grid cell at the registration offset, then
            // averaged into the live average buffer used for comparison.
            MinMaxCalculation.CalculateLiveAverageChannels(aRegX, aRegY, buffer, tsMemory.Instance.mMinLiveGrRGB, defectInspectionSetting.GridX, defectInspectionSetting.GridY);

            nqMorph.AverageRawChannel(tsMemory.Instance.mMinLiveGrRGB, tsMemory.Instance.mAvgLiveGrRGB);

            if (CatchNextLiveAverageImage)
            {
                // Cleared before saving, so only one image is written per request.
                CatchNextLiveAverageImage = false;
                string pFilename = "live_{0}_" + inspectionResult.RegisteredRepeat.RepeatIndex + "_SX" + aRegX + "_SY" + aRegY + "_NX" + tsMemory.Instance.mAvgLiveGrRGB.ColumnsInUse + "_NY" + tsMemory.Instance.mAvgLiveGrRGB.RowsInUse + "_" + DateTime.UtcNow.ToString("HHmmss") + ".bmp";
                nqUtilities.SaveMultichannelColorBuffers(tsMemory.Instance.mAvgLiveGrRGB, Directories.PathDebug, pFilename);
            }

            // The live average is shown only when the live view shows a single repeat.
            if (defectView.ShowLiveAverageImage && defectView.NumberOfRepeatsToShowInLiveView == 1)
            {
                ShowLiveAverage(tsMemory.Instance.mAvgLiveGrRGB.R, tsMemory.Instance.mAvgLiveGrRGB.R.ColumnsInUse, tsMemory.Instance.mAvgLiveGrRGB.R.RowsInUse);
            }

            ExclusiveNativeBufferGrRGBTuple minRefGrRGB = tsMemory.Instance.MinRefGrRGB;
            ExclusiveNativeBufferGrRGBTuple maxRefGrRGB = tsMemory.Instance.MaxRefGrRGB;

            // A defect exists when the detection reports more than zero defective cells.
            bool aDefectDetected = JalbeNix.AuxiliaryInspection.DefectDetection.CalculateDefectImageChannels(m_InspectionResults, resultMask, tsMemory.Instance.mAvgLiveGrRGB, ZoneInfo, minRefGrRGB, maxRefGrRGB, defectInspectionSetting.SearchRadius, defectInspectionSetting.DefectsInRadius, defect_onsize, defectInspectionSetting.GridX, defectInspectionSetting.GridY) > 0;

            if (aDefectDetected)
            {
                int imagesPerLane = (repeatSettings[SettingsType.Roll] as IRollSettings).ImagesPerLane;
                // Maps image numbers to reference rows. With 1200 rows and 4 images per lane the
                // scale is 300, so image 1 covers rows 300 to 600 of each flagged lane.
                double scale = refImage.RowsInUse / (double)imagesPerLane;
                foreach (var lane in repeatSettings.Lanes)
                {
                    int laneIndex = lane.Index;
                    for (int imgno = 0; imgno < imagesPerLane; imgno++)
                    {
                        if (m_InspectionResults[imgno, (int)laneIndex] != 0)
                        {
                            int top = (int)Math.Round(scale * imgno);
                            int bottom = (int)Math.Round(scale * (imgno + 1));
                            Rectangle rect = lane.GetRect(top, bottom);
                            if (inspectionResult.DefectBoundingBox.HasValue)
                            {
                                inspectionResult.DefectBoundingBox = Rectangle.Union(rect, inspectionResult.DefectBoundingBox.Value);
                            }
                            else
                            {
                                inspectionResult.DefectBoundingBox = rect;
                            }
                        }
                    }
                }
            }

            // Each defective repeat saved uses up one unit of the emergency save budget. The saved
            // set is then backed up under the current job name.
            if (aDefectDetected && EmergencySaveImages > 0)
            {
                EmergencySaveImages--;
                var backupPath = nqUtilities.EmergencySaveImages(repeatCounterTotal, aPosIndex, false, aRegX, aRegY, defectInspectionSetting.GridX * defectInspectionSetting.GridY, refImage, resultMask,
                    buffer, tsMemory.Instance.mAvgLiveGrRGB, minRefGrRGB, maxRefGrRGB, ZoneInfo.InspectionZones, null, inspectionSettings.UseCoarseInspection, inspectionSettings.UseFineInspection);
                m_StorageService.Backup(backupPath, m_StorageService.CurrentJobName);
            }
            // The coarse path always outputs results itself, so the caller only adds the defect
            // type.
            OutputInspectionResults(inspectionResult, aDefectDetected, repeatCounterTotal);
            return aDefectDetected;
        }

        /// <summary>
        /// The attribute lets the catch below also catch corrupted-state exceptions from the native
        /// algorithms on .NET Framework, instead of the process ending.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private bool RunFineInspection(InspectionResult inspectionResult, IExclusiveNativeBuffer resultMask,
            nqBlobFilter aBlobFilters, TimeProfileCreateMinMax aTimeProfileMinMax, TimeProfileDefectDetect aTimeProfileDefectDetect, bool fastAutoWaste, out bool defectDetected)
        {
            var aResultMask = (ExclusiveNativeBuffer)resultMask;
            defectDetected = false;
            var registeredRepeat = inspectionResult.RegisteredRepeat;
            var repeatSettings = registeredRepeat.RepeatSettings;
            var inspectionSettings = repeatSettings[SettingsType.Inspection] as IInspectionSettings;
            var averagingSettings = repeatSettings[SettingsType.Averaging] as IAveragingSettings;
            var repeatCounterTotal = registeredRepeat.RepeatIndex;

            try
            {
                long line = registeredRepeat.Line;
                var snapshot = (ExclusiveNativeSnapshotBuffer)registeredRepeat.Snapshot;

                // Integer division brings the registration offsets to the subsampled scale.
                var regX = registeredRepeat.RegistrationInfo.RegX / inspectionSettings.SubsamplingHorizontal;
                var regY = registeredRepeat.RegistrationInfo.RegY / inspectionSettings.SubsamplingVertical;

                Array.Clear(m_InspectionResults, 0, m_InspectionResults.Length);
                Array.Clear(m_ImageLineDefectDetected, 0, m_ImageLineDefectDetected.Length);
                m_RecurringDefectsInfo.Reset();

                ExclusiveNativeBuffer primaryInspectionZonesByte = tsMemory.Instance.PrimaryInspectionZonesByte;
                ExclusiveNativeBuffer featureMapDWordPixelDownsampled = tsMemory.Instance.FeatureMapByteDownsampled;
                ExclusiveNativeBuffer featureMapDWordPixel = tsMemory.Instance.FeatureMapDWord;

                ExclusiveNativeBufferGrRGBTuple minRefGrRGB = tsMemory.Instance.MinRefGrRGB;
                ExclusiveNativeBufferGrRGBTuple maxRefGrRGB = tsMemory.Instance.MaxRefGrRGB;
                ExclusiveNativeBufferGrRGBTuple refGrRGB = tsMemory.Instance.AvgRefGrRGB;
                // Averaging replaces the reference min/max and feature maps with the averaged
                // versions. The average reference is replaced only when no text or texture
                // inspection is active, and in that case live-to-ref comparison is turned off.
                if (averagingSettings.Active)
                {
                    minRefGrRGB = m_AveragingMinMaxCreator.MinGrRGB;
                    maxRefGrRGB = m_AveragingMinMaxCreator.MaxGrRGB;

                    featureMapDWordPixel = m_AveragingMinMaxCreator.FeatureMapDWord;
                    featureMapDWordPixelDownsampled = m_AveragingMinMaxCreator.FeatureMapByte;

                    // With averaging active and text or texture inspection on,
                    // m_CompareMinMaxLiveToRef keeps the value it had after the previous repeat.
                    if (!m_TextInspectionControl.IsActive && !m_TextureInspectionControl.IsActive)
                    {
                        refGrRGB = m_AveragingMinMaxCreator.AvgGrRGB;
                        m_CompareMinMaxLiveToRef = false;
                    }
                }
                else
                {
                    m_CompareMinMaxLiveToRef = true;
                }

                // The blob filter thresholds must be set before the fine algorithm runs, because
                // it filters blobs with them.
                FillBlobFilter(repeatSettings, aBlobFilters);

                // Returns whether defects remain. It fills m_InspectionResults, the result mask
                // and the blob filter, which the caller later reads for blob extraction.
                defectDetected = FineInspection.Signed_FineInspection(
                        repeatSettings, ZoneInfo.Lanes, ZoneInfo.Images, ZoneInfo, primaryInspectionZonesByte, featureMapDWordPixelDownsampled,
                        featureMapDWordPixel, minRefGrRGB, maxRefGrRGB, refGrRGB, snapshot, aResultMask, regX,
                        aBlobFilters, m_CombinedAnalyze, m_CompareMinMaxLiveToRef, m_CompareMinMaxRefToLive, m_InspectionResults, aTimeProfileMinMax, aTimeProfileDefectDetect,
                        fastAutoWaste);

                if (defectDetected && EmergencySaveImages > 0)
                {
                    EmergencySaveImages--;
                    var backupPath = nqUtilities.EmergencySaveImages(repeatCounterTotal, line, true, regX, regY, 1, registeredRepeat.RepeatSettings.ReferenceImageInfo.CurrentSelection, aResultMask,
                         snapshot, tsMemory.Instance.mAvgLiveGrRGB, minRefGrRGB, maxRefGrRGB, ZoneInfo.InspectionZones, featureMapDWordPixelDownsampled, inspectionSettings.UseCoarseInspection, inspectionSettings.UseFineInspection);
                    m_StorageService.Backup(backupPath, m_StorageService.CurrentJobName);
                }

            }
            catch (Exception ex)
            {
                // Any failure, including a null ZoneInfo, is logged and makes the caller book the
                // repeat as not inspected.
                log.Error(ex, "Exception during inspection, skipped inspection for {0} repeat.", repeatCounterTotal);
                return false;
            }

            // With fastAutoWaste, output is left to the caller, which only does it for defective
            // repeats.
            if (!fastAutoWaste)
            {
                OutputInspectionResults(inspectionResult, defectDetected, repeatCounterTotal, aBlobFilters);
            }
            
            return true;
        }

        /// <summary>
        /// Copies inspection and recipe thresholds into the blob filter, one filter slot per
        /// HRDefectInspectionMode value. Sizes are scaled to the subsampled image.
        /// </summary>
        private void FillBlobFilter(IRepeatSettings settings, nqBlobFilter blobFilter)
        {
            var inspectionSettings = settings[SettingsType.Inspection] as IInspectionSettings;
            var clInspSettings = settings[SettingsType.ClearLabelInspection] as IClearLabelInspectionSettings;

            // extra blobfilter settings that depend on globals
            blobFilter.NumberOfParallelThreads = inspectionSettings.NumberOfBlobFilterThreads;
            // Without subsampling the minimum exclusion size is 2 pixels, and with subsampling it
            // is 1.
            blobFilter.MinBlobExclusionWidth = inspectionSettings.SubsamplingHorizontal == 1 ? 2 : 1;
            blobFilter.MinBlobExclusionHeight = inspectionSettings.SubsamplingVertical == 1 ? 2 : 1;
            blobFilter.AreaSubFilterEnabled = true;
            var typesLength = System.Enum.GetValues(typeof(HRDefectInspectionMode)).GetLength(0);
            for (int i = 0; i < typesLength; i++)
            {
                IHRDefectInspectionRecipe recipe;
                // Slots 0 and 3 use the primary recipe (or its clear-label variant when that
                // inspection is enabled), slots 1 and 4 use the secondary recipe, and all other
                // slots use the matrix recipe.
                switch (i)
                {
                    case 0:
                    case 3:
                        recipe = clInspSettings.IsEnabled ?
                            settings[SettingsType.HRDefectInspectionClearLabel] as IHRDefectInspectionRecipe :
                            settings[SettingsType.HRDefectInspection] as IHRDefectInspectionRecipe;
                        break;
                    case 1:
                    case 4:
                        recipe = settings[SettingsType.HRDefectInspectionSecondary] as IHRDefectInspectionRecipe;
                        break;
                    default:
                        recipe = settings[SettingsType.HRDefectInspectionMatrix] as IHRDefectInspectionRecipe;
                        break;
                }

                // Rounds to the nearest subsampled pixel; for example, MinWidth 5 with subsampling
                // 2 gives 5/2 + 0.5 = 3.
                blobFilter.set_MinAreaWidth(i, (int)(((float)recipe.MinWidth / inspectionSettings.SubsamplingHorizontal) + 0.5));
                blobFilter.set_MinAreaHeight(i, (int)(((float)recipe.MinHeight / inspectionSettings.SubsamplingVertical) + 0.5));
                blobFilter.set_MinAreaDensityInPercent(i, recipe.MinDensityInPercent);
                // int.MaxValue is passed through unscaled, since a round trip through float cannot
                // represent it exactly.
                blobFilter.set_MinBlobStreakWidth(i, recipe.SplashLengthX == int.MaxValue ? int.MaxValue : (int)(((float)recipe.SplashLengthX / inspectionSettings.SubsamplingHorizontal) + 0.5));
                blobFilter.set_MinBlobStreakHeight(i, (int)(((float)recipe.SplashLength / inspectionSettings.SubsamplingVertical) + 0.5));
            }
        }

        /// <summary>
        /// Classifies defect sizes, feeds the roll counter and enqueues inspection signals.
        /// Text-free texture inspection uses lane defect areas, and otherwise signals are per
        /// defective image line once accumulation and the debounce size allow it.
        /// lastRepeatMustBeWasted duplicates the previous repeat in the roll counter instead of
        /// adding a new one.
        /// </summary>
        private void OutputInspectionResults(IInspectionResult result, bool aDefectDetected, int repeatID, nqBlobFilter blobFilters = null, bool lastRepeatMustBeWasted = false)
        {
            var defectSizes = (LaneDefectSizeClassification)result.DefectSizes;
            m_InspectionResultProcessing.StartMeasure();

            var repeatSettings = result.RegisteredRepeat.RepeatSettings;
            var ioSettings = repeatSettings[SettingsType.IOControl] as IIOControlSettings;
            var rollSettings = repeatSettings[SettingsType.Roll] as IRollSettings;
            // Called for every output, so the defect counter advances once per output of a
            // defective repeat.
            bool defectReset = CheckAccumulatedDefect(repeatSettings, aDefectDetected);
            var debounceLaneDefectSize = ioSettings.InspectionDefectSize;
            var lanes = repeatSettings.Lanes;
            int imagesPerLane = rollSettings.ImagesPerLane;

            if (aDefectDetected)
            {
                // Fine results are classified from blobs, duplicated repeats copy the previous
                // sizes, and coarse results are classified from the image/lane table.
                if (blobFilters != null)
                {
                    defectSizes.Classificate(blobFilters, lanes);
                }
                else if (lastRepeatMustBeWasted)
                {
                    // duplicate the repeat params
                    m_RecurringDefectsInfo.RepeatHasDefect = m_RollCounter.DuplicateLastRepeat(ref m_RecurringDefectsInfo.DefectiveLanes, m_ImageLineDefectDetected, defectSizes);
                }
                else
                {
                    defectSizes.ClassificateCoarse(m_InspectionResults, repeatSettings.Lanes, rollSettings.ImagesPerLane);
                }

                var anySizeApplied = false;
                // Only the first lane with a nonzero size decides. If it reaches the debounce
                // size, signalling stays allowed. If it is smaller, defectReset becomes false and
                // the remaining lanes cannot change it.
                for (int laneIndex = 0; laneIndex < lanes.Length; laneIndex++)
                {
                    var laneDefectSize = defectSizes.Lanes[laneIndex];

                    if (defectReset && laneDefectSize != 0 && !anySizeApplied)
                    {
                        if (laneDefectSize >= debounceLaneDefectSize)
                        {
                            defectReset = true;
                            anySizeApplied = true; // take only the biggest size
                        }
                        else if (laneDefectSize < debounceLaneDefectSize)
                        {
                            defectReset = false;
                        }
                    }
                }
            }

            // A duplicated repeat has already updated the roll counter, so adding it again is
            // skipped.
            if (!lastRepeatMustBeWasted)
            {
                m_RecurringDefectsInfo.RepeatHasDefect = m_RollCounter.AddInspectedRepeat(m_InspectionResults, repeatSettings.Lanes, ref m_RecurringDefectsInfo.DefectiveLanes,
                                                                                           m_ImageLineDefectDetected, defectSizes.Lanes);
            }

            if (m_TextureInspectionControl.IsActive)
            {
                // Each lane in a defect area gets a signal starting at the first repeat of that
                // area. At repeat 50 with a 5-repeat area, the signal starts at repeat 46 and
                // covers one image.
                if ((repeatSettings[SettingsType.Inspection] as IInspectionSettings).AssertLaneDefectAreaSignalForStartingRepeat)
                {
                    for (int lane = 0; lane < ZoneInfo.LaneDefects.m_maxNumberLanes; lane++)
                    {
                        uint laneMask = 0;
                        if (ZoneInfo.LaneDefects.m_lanes[lane].IsLaneDefect())
                        {
                            laneMask |= (uint)(1 << lane);
                            var signal = m_SignalQueue.CreateSignal(repeatID - ZoneInfo.LaneDefects.m_lanes[lane].defectAreaNumberOfRepeats + 1, 1, TubeContracts.Enums.SignalTypes.Inspection);
                            signal.LaneMask = (LaneType)laneMask;
                            m_SignalQueue.Add(signal);
                            // Lane sizes are overwritten from the lane defect state, replacing the
                            // earlier classification.
                            defectSizes.Lanes[lane] = LaneDefectSize.Large;
                        }
                        else
                        {
                            defectSizes.Lanes[lane] = LaneDefectSize.None;
                        }
                    }
                }
                else
                {
                    // Reads the lane defect mask and resets it, then signals all flagged lanes
                    // together for the current repeat.
                    var laneMask = ZoneInfo.LaneDefects.GetLaneDefectMaskAndReset(false);
                    if (laneMask > 0)
                    {
                        var signal = m_SignalQueue.CreateSignal(repeatID, 1, TubeContracts.Enums.SignalTypes.Inspection);
                        signal.LaneMask = (LaneType)laneMask;
                        m_SignalQueue.Add(signal);
                        for (int lane = 0; lane < ZoneInfo.LaneDefects.m_maxNumberLanes; lane++)
                        {
                            defectSizes.Lanes[lane] = (laneMask & (1 << lane)) != 0 ? LaneDefectSize.Large : LaneDefectSize.None;
                        }
                    }
                }
            }
            else if (m_RecurringDefectsInfo.RepeatHasDefect && defectReset && debounceLaneDefectSize != 0)
            {
                // Blocks the distance-monitoring signal for inspection defects until the next
                // inspected repeat sets the flag again.
                m_CanEnqueueDistanceMonitoringSignal = false;
                for (int imgIdx = 0; imgIdx < imagesPerLane; imgIdx++)
                {
                    if (m_ImageLineDefectDetected[imgIdx])
                    {
                        // Image numbers in signals are 1-based, and every signal carries the same
                        // defective lane mask.
                        var signal = m_SignalQueue.CreateSignal(repeatID, imgIdx + 1, TubeContracts.Enums.SignalTypes.Inspection);
                        signal.LaneMask = m_RecurringDefectsInfo.DefectiveLanes;
                        m_SignalQueue.Add(signal);
                    }
                }
            }

            m_InspectionResultProcessing.StopMeasure();
        }
        /// <param name="repeatSettings">Input params repeat settings with ioSettings, rollSettings, current image number</param>
        /// <param name="isDefectDetected">Input Flag wether defect was detected or not in current repeat</param>
        /// <returns>true if filters matched and end of accumulated calculation is reached to reset the accumulation</returns>
        private bool CheckAccumulatedDefect(IRepeatSettings repeatSettings, bool isDefectDetected)
        {
            // Returns true when accumulation is disabled (0 or less), or when the consecutive
            // defect count has reached the setting. With a setting of 3, the first two defective
            // calls return false and the third returns true.
            bool result;

            var placementSettings = repeatSettings[SettingsType.Placement] as IPlacementSettings;
            int aDefectAccumulation = placementSettings.DefectRepeatAccumulation;
            if (aDefectAccumulation > 0)
            {
                if (isDefectDetected)
                {
                    // The counter is only increased here; it is reset elsewhere when an active
                    // inspection finds no defect.
                    m_DefectRepeatAccumulated++;
                }
                result = m_DefectRepeatAccumulated < aDefectAccumulation ? false : true;
            }
            else
            {
                result = true; // accumulation disabled, handle single defects which has detect flag also for no defect
            }

            return result;
        }

        /// <summary>
        /// reset algorithm internal measures that has to be reset if conditions changes
        /// </summary>
        public void ResetAccumulatedValues()
        {
            // Only the defect accumulation is reset; the waste state is untouched.
            m_DefectRepeatAccumulated = 0;
        }

        /// <summary>
        /// If we are not inspecting a repeat we need to check, whether it should be wasted in auto waste web mode
        /// </summary>
        private bool CheckInspectionFrequency(IRegisteredRepeat registeredRepeat, IRollSettings rollSettings, IAutoWasteSettings a)
        {
            // Derives a repeat time from the repeat height and the average machine speed. A
            // machine speed of zero gives infinity here and a spacing of 0 below.
            var repeatLength = rollSettings.PhysicalRepeatHeight_mm / m_StatisticsService.AverageMachineSpeed_m_per_sec;
            var distBetweenRegPulses = (int)(40.0 / repeatLength);
            // Spacing of 1 or less inspects every repeat, and otherwise only indices divisible by
            // the spacing. A ratio of 10 gives 40/10 = 4, so repeats 0, 4, 8 and so on are
            // inspected.
            var result = distBetweenRegPulses <= 1 || (registeredRepeat.RepeatIndex % distBetweenRegPulses == 0); // every 40mm/line speed repeat will be inspected in autoWasteWebMode
            return result;
        }


        /// <summary>
        /// Books a repeat that was not inspected. The roll counter records it, auto-waste processes
        /// the gap when enabled, and recurring-defect info is cleared so the next repeat starts
        /// empty.
        /// </summary>
        private void ResetNotInspectedRepeat(InspectionResult inspectionResult)
        {
            var autoWasteSettings = inspectionResult.RegisteredRepeat.RepeatSettings[SettingsType.AutoWaste] as IAutoWasteSettings;
            m_RollCounter.AddNotInspectedRepeat(inspectionResult.RegisteredRepeat.RepeatSettings.Lanes);

            if (autoWasteSettings.AutoWasteEnabled)
            {
                inspectionResult.WasteState = m_WasteOperationControl.ProcessNotInspected(m_RecurringDefectsInfo);
            }
            // Cleared after waste processing, so ProcessNotInspected still sees the previous
            // repeat's info.
            m_RecurringDefectsInfo.Reset();
        }
    }
}
