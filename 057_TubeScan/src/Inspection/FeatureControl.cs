/*
 * Runs the optional feature inspections (distance monitoring, DeltaE, barcode and number
 * recognition) on each live repeat image and passes lifecycle events on to them. FeatureControl
 * sends every broadcast to the three feature services in one fixed list, and sends it to the
 * distance monitoring handler separately. Inspect runs each active inspector in turn against the
 * same snapshot buffer, times it, and collects its output in one FeatureInspectionResults. It then
 * queues a machine signal for barcode, OCR or DeltaE defects. FeatureInspectionResults routes each
 * feature's zone results by the name of its enum type and gathers the defective image areas for
 * the defect file.
 */
using JalbeNix.Barcode;
using JalbeNix.DeltaE;
using JalbeNix.InspectionFeatureLogic;
using JalbeNix.NumberRecognition;
using JalbeNix.ServiceRegistry;
using JalbeNix.Signaling;
using JalbeNix.Signaling.Interface;
using PerformanceMonitoring;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Buffers;
using TubeContracts.Inspection.Features;
using TubeContracts.Inspection.Features.Barcode;
using TubeContracts.Inspection.Features.DeltaE;
using TubeContracts.Inspection.Features.Measurement;
using TubeContracts.Inspection.Features.OCR;
using TubeContracts.Inspection.VariableData;
using TubeContracts.IO;
using TubeContracts.QLink;
using TubeSystem.Workflow;

namespace TubeScan.Inspection
{
    internal class FeatureControl
    {
        /// <summary>
        /// These registry lookups run when a FeatureControl is constructed, so the services must
        /// already be registered by then; `as` yields null if an entry has another type.
        /// </summary>
        private readonly IGlobalInspectionFeatureSettings m_GlobalSettings = ServiceExtensions.Settings[SettingsType.GlobalInspectionFeature] as IGlobalInspectionFeatureSettings;
        private readonly IStorageService m_StorageService = ServiceExtensions.Services[ServiceType.Storage] as IStorageService;
        private readonly ISignalQueue m_SignalQueue = ServiceExtensions.Services[ServiceType.SignalQueue] as ISignalQueue;
        private readonly IOrderService m_OrderService = ServiceExtensions.Services[ServiceType.Order] as IOrderService;
        private readonly IQLinkProductionService m_QLinkProduction = ServiceExtensions.Services[ServiceType.QLinkProduction] as IQLinkProductionService;

        /// <summary>
        /// There is one average timer per feature, filled in Inspect around that feature's call
        /// only.
        /// </summary>
        private readonly IMeasure m_distanceProcessing;
        private readonly IMeasure m_deltaEProcessing;
        private readonly IMeasure m_barcodeProcessing;
        private readonly IMeasure m_numberingProcessing;

        private readonly DeltaEService m_deltaEService;
        private readonly BarcodeService m_barcodeService;
        private readonly NumberRecognitionService m_numberRecognitionEService;

        /// <summary>
        /// The list is filled as DeltaE, barcode, number recognition, and every broadcast below
        /// calls the services in that order; DistanceMonitoring is not in this list.
        /// </summary>
        private readonly List<InspectionFeatureService> m_services;

        /// <summary>
        /// This is looked up again on every access rather than cached.
        /// </summary>
        private static IPerformanceMonitoringService PerfMonService => ServiceExtensions.Services[ServiceType.PerformanceMonitoring]
            as IPerformanceMonitoringService;

        /// <summary>
        /// returns whether active flaws will be written as .csv results file
        /// </summary>
        public bool DoWriteCsvResults
        {
            get
            {
                // CSV results are kept if any one of these holds. For example, with the
                // default-job setting off, no QLink production and no job loaded, this is false
                // and OnActivateInspection deletes the CSV files.
                return
                m_GlobalSettings.StoreCsvResultsForDefaultJob
                || m_QLinkProduction.IsInProduction
                || m_StorageService.JobIsLoaded;
            }
        }

        /// <summary>
        /// monitor distances between consecutive flaws
        /// </summary>
        public DistanceMonitoringHandler DistanceMonitoring
        {
            get;
            private set;
        }
        /// <summary>
        /// This is resolved on each access, as with PerfMonService.
        /// </summary>
        private static JalbeNix.ServiceRegistry.ServiceContracts.IJobService JobService => ServiceExtensions.Services[ServiceType.Job] as JalbeNix.ServiceRegistry.ServiceContracts.IJobService;
        
        public FeatureControl(TubeScanMain tubeScan)
        {
            // All four timers share the parent "Inspection Overall Processing", and their 1e6
            // scaling goes with the µs unit label.
            m_distanceProcessing = PerfMonService.GetMeasure(MeasureType.AverageTimer, "Distance Processing", "µs", scaling: 1e6, parent: "Inspection Overall Processing");
            m_deltaEProcessing = PerfMonService.GetMeasure(MeasureType.AverageTimer, "DeltaE Processing", "µs", scaling: 1e6, parent: "Inspection Overall Processing");
            m_barcodeProcessing = PerfMonService.GetMeasure(MeasureType.AverageTimer, "Barcode Processing", "µs",  scaling: 1e6, parent: "Inspection Overall Processing");
            m_numberingProcessing = PerfMonService.GetMeasure(MeasureType.AverageTimer, "Numbering Processing", "µs", scaling: 1e6, parent: "Inspection Overall Processing");

            m_deltaEService = ServiceAccess.DeltaEService as DeltaEService;
            m_barcodeService = ServiceAccess.BarcodeService as BarcodeService;
            m_numberRecognitionEService = ServiceAccess.NumberRecognitionService as NumberRecognitionService;

            m_services = new List<InspectionFeatureService>()
            {
                m_deltaEService,
                m_barcodeService,
                m_numberRecognitionEService,
            };

            // Only the distance handler receives the TubeScanMain instance.
            DistanceMonitoring = new DistanceMonitoringHandler(tubeScan);
        }

        public void OnActivateInspection(Form owner, Action refreshMeasurementDataAction, bool keepWindowState)
        {
            // The result windows always pass through the Icon state first and are made Visible
            // only when keepWindowState is set.
            SetResultWindowState(ResultWindowState.Icon);
            if (keepWindowState)
            {
                SetResultWindowState(ResultWindowState.Visible);
            }

            // Distance monitoring is activated before the services, and CSV removal below runs
            // only after both have been activated.
            DistanceMonitoring.OnActivateInspection(owner, refreshMeasurementDataAction, keepWindowState);
            m_services.ForEach(s => s.OnActivateInspection());

            if (!DoWriteCsvResults)
            {
                m_services.ForEach(s => s.RemoveCsvFile());
                DistanceMonitoring.RemoveCsvFile();
            }
        }

        public void OnDeactivateInspection()
        {
            // The windows are hidden before distance monitoring is deactivated and all offline
            // processing is stopped.
            SetResultWindowState(ResultWindowState.Hidden);
            DistanceMonitoring.OnDeactivateInspection();
            StopOffline();
        }

        public void SetResultWindowState(ResultWindowState state)
        {
            m_services.ForEach(s => s.SetResultWindowState(state));
        }

        public void OnMachineStopped()
        {
            // Only the feature services hear of the discontinued repeat sequence; distance
            // monitoring is not told.
            m_services.ForEach(s => s.OnRepeatSequenceDiscontinued());
        }


        public void OnAfterMainWindowShown()
        {
            // Each service's OnJobLoadFinished is subscribed to the job service before its UI
            // starts, so job-load events reach it from then on.
            m_services.ForEach(s =>
            {
                JobService.JobLoadFinished += s.OnJobLoadFinished;
                s.StartUI();
            });
        }

        public void OnNewRoll()
        {
            m_services.ForEach(s => s.OnNewRoll());
            // The services are notified first, then distance monitoring.
            DistanceMonitoring.OnNewRoll();
        }

        public void OnRefreshVDPDebugImageSaver()
        {
            m_services.ForEach(s => s.RefreshDebugImageSaver());
        }

        public void OnNewReferenceImage(Bitmap reference)
        {
            m_services.ForEach(s => s.OnNewReferenceImage(reference));
        }

        public void CleanUpCsvResults()
        {
            m_services.ForEach(s => s.CleanUpCsvDirectory());
            DistanceMonitoring.CleanUpCsvDirectory();
        }

        public void ClearAllZones()
        {
            m_services.ForEach(s => s.ClearAllZones());
        }

        public void StopOffline()
        {
            // This stops distance monitoring before the services, which is the reverse of the
            // broadcast order used in activation.
            DistanceMonitoring.StopOffline();
            m_services.ForEach(s => s.StopOffline());
        }

        public bool HasActiveZones()
        {
            // The IsActive values are ORed together with no short-circuit, so every service's
            // IsActive is read and the result is true if any one inspector is active.
            bool active = DistanceMonitoring.IsActive;
            m_services.ForEach(s => active |= s.IsActive);
            return active;
        }

        public void Inspect(IExclusiveNativeSnapshotBuffer liveImage, int repeatIndex, int registrationX, IRepeatSettings settings, Brilato.Core.InspectionResult inspectionResult)
        {
            // When nothing is active, the method returns before the settings lookup and the
            // signal, and inspectionResult.Features keeps its previous value.
            if (!DistanceMonitoring.IsActive
               && !m_deltaEService.IsActive
               && !m_barcodeService.IsActive
               && !m_numberRecognitionEService.IsActive) return;

            var webViewingUserSettings = settings[SettingsType.WebViewing] as IWebViewingSettings;
            var scanModeSettings = settings[SettingsType.ScanModeInspection] as IScanModeInspectionSetting;

            FeatureInspectionResults results = new FeatureInspectionResults();
            // The count of unused stripe pixels is passed unchanged to each image-based service.
            int totalNumberOfInvisiblePixelsOffScreen = scanModeSettings.StripeWidthTotalNumberOfUnusedPixels;
            // A Keyed defect type sets doMarkTypeOfFlawAsSad for every inspector and also
            // suppresses the signal below.
            bool doMarkTypeOfFlawAsSad = inspectionResult.DefectType.HasFlag(InspectionDefectType.Keyed);

            // Each inspector runs only if it is active, and all of them add to the same results
            // object.
            if (DistanceMonitoring.IsActive)
            {
                m_distanceProcessing.StartMeasure();
                DistanceMonitoring.Inspect(settings, liveImage, repeatIndex, registrationX, doMarkTypeOfFlawAsSad, results);
                m_distanceProcessing.StopMeasure();
            }

            if (m_deltaEService.IsActive)
            {
                m_deltaEProcessing.StartMeasure();
                // The services read the circular snapshot buffer directly through its raw pointer,
                // using the used columns and rows as the size plus the top line and row mask.
                m_deltaEService.Inspect(liveImage.MemoryPtr, repeatIndex, registrationX, webViewingUserSettings.RotateLiveImage, totalNumberOfInvisiblePixelsOffScreen, new Size(liveImage.ColumnsInUse, liveImage.RowsInUse), liveImage.TopLine, liveImage.CircularRowsMask, results, doMarkTypeOfFlawAsSad);
                m_deltaEProcessing.StopMeasure();
            }

            if (m_barcodeService.IsActive)
            {
                m_barcodeProcessing.StartMeasure();
                // Barcode and number recognition also receive the order service's current roll
                // ticket.
                m_barcodeService.Inspect(liveImage.MemoryPtr, repeatIndex, m_OrderService.CurrentRollTicket, registrationX, webViewingUserSettings.RotateLiveImage, totalNumberOfInvisiblePixelsOffScreen, new Size(liveImage.ColumnsInUse, liveImage.RowsInUse), liveImage.TopLine, liveImage.CircularRowsMask, results, doMarkTypeOfFlawAsSad);
                m_barcodeProcessing.StopMeasure();
            }

            if (m_numberRecognitionEService.IsActive)
            {
                m_numberingProcessing.StartMeasure();
                m_numberRecognitionEService.Inspect(liveImage.MemoryPtr, repeatIndex, m_OrderService.CurrentRollTicket, registrationX, webViewingUserSettings.RotateLiveImage, totalNumberOfInvisiblePixelsOffScreen, new Size(liveImage.ColumnsInUse, liveImage.RowsInUse), liveImage.TopLine, liveImage.CircularRowsMask, results, doMarkTypeOfFlawAsSad);
                m_numberingProcessing.StopMeasure();
            }

            // Features is replaced on every inspection that reaches this point, even if no zone
            // found a defect.
            inspectionResult.Features = results;
            // The signal type comes from inspectionResult.DefectType, not from
            // results.DefectTypes; for example, BarcodeDefect|OCRDefect gives Barcode|Numbering
            // and a signal is queued.
            if (!doMarkTypeOfFlawAsSad && InspectionDefectTypeToSignalTypeBytes(inspectionResult.DefectType, out SignalTypes signalTypeId))
            {
                // The signal carries the repeat index, the roll's images per lane and the combined
                // type, and its lane mask comes from the ANYFEATURE-filtered defect matrix.
                var signal = m_SignalQueue.CreateSignal(repeatIndex, ((IRollSettings)settings[SettingsType.Roll]).ImagesPerLane, signalTypeId);
                signal.LaneMask = inspectionResult.DefectMatrix.GetDefectMask(ImageDefectMatrixFilter.ANYFEATURE).LaneMask;
                m_SignalQueue.Add(signal);
            }
        }

        /// <summary>
        /// translate all inspection types to signal types
        /// </summary>
        /// <param name="types"></param>
        /// <param name="signalTypes"></param>
        /// <returns>true if there is at least one signal type</returns>
        static internal bool InspectionDefectTypeToSignalTypeBytes(InspectionDefectType types, out SignalTypes signalTypes)
        {
            // Any MeasurementDefect flag returns false with signalTypes 0, even when other defect
            // flags are present; MeasurementDefect|BarcodeDefect produces no signal.
            signalTypes = 0;
            if (types.HasFlag(InspectionDefectType.MeasurementDefect))
                return false;

            if (types.HasFlag(InspectionDefectType.BarcodeDefect))
            {
                signalTypes |= SignalTypes.Barcode;
            }
            if (types.HasFlag(InspectionDefectType.OCRDefect))
            {
                signalTypes |= SignalTypes.Numbering;
            }
            if (types.HasFlag(InspectionDefectType.DeltaEDefect))
            {
                signalTypes |= SignalTypes.DeltaE;
            }
            // This is true when at least one of the three mappings set a bit.
            return (int)signalTypes > 0;
        }
    }

    public class FeatureInspectionResults : IFeatureInspectionResults
    {
        /// <summary>
        /// Areas build up over every SetZoneResults call and are removed only by ClearDefectAreas.
        /// </summary>
        private List<TubeRecorder.DefectFile.DefectAreaHeaderV3> m_DefectAreas = new List<TubeRecorder.DefectFile.DefectAreaHeaderV3>();

        public InspectionDefectType DefectTypes { get; set; }
        /// <summary>
        /// This returns the internal list itself, so callers see later additions.
        /// </summary>
        public System.Collections.IEnumerable DefectAreas
        {
            get { return m_DefectAreas; }
        }

        public void SetZoneResults<T>(object result, int zoneCount, FlagedMasks<T> defectMask)
            where T : Enum
        {
            // need 2 steps due to type inference on T for all types
            var tn = typeof(T).Name;
            // Dispatch compares only the simple name of T, so any enum with one of these names
            // matches. Other names throw NotImplementedException, and a result array of the wrong
            // type becomes null through `as` and then fails in the foreach.
            switch (tn)
            {
                case "BarcodeDetectionErrorId":
                    Barcode.Results = result as IBarcodeInspectionResult[];
                    Barcode.ActiveZones = zoneCount;
                    Barcode.DefectMask = defectMask as FlagedMasks<BarcodeDetectionErrorId>;
                    // The feature's defect flag is set as soon as its results are stored, whether
                    // or not any zone is defective.
                    DefectTypes |= InspectionDefectType.BarcodeDefect;
                    // Only results that are viewable variable-data results with IsDefect set add
                    // an area, and each such result adds its single InspectedRect.
                    foreach (var r in Barcode.Results)
                    {
                        if (r is IViewableVariableDataInspectionResult vdr && vdr.IsDefect)
                        {
                            m_DefectAreas.Add(new TubeRecorder.DefectFile.DefectAreaHeaderV3(r.InspectedRect, vdr));
                        }
                    }
                    break;
                case "DeltaEDefectType":
                    DefectTypes |= InspectionDefectType.DeltaEDefect;
                    DeltaE.Results = result as IDeltaEInspectionResult[];
                    DeltaE.DefectMask = defectMask as FlagedMasks<DeltaEDefectType>;
                    DeltaE.ActiveZones = zoneCount;
                    foreach (var r in DeltaE.Results)
                    {
                        if (r is IViewableVariableDataInspectionResult vdr && vdr.IsDefect)
                        {
                            m_DefectAreas.Add(new TubeRecorder.DefectFile.DefectAreaHeaderV3(r.InspectedRect, vdr));
                        }
                    }
                    break;
                case "NumberRecognitionErrorId":
                    OCR.Results = result as INumberRecognitionResult[];
                    OCR.ActiveZones = zoneCount;
                    OCR.DefectMask = defectMask as FlagedMasks<NumberRecognitionErrorId>;
                    DefectTypes |= InspectionDefectType.OCRDefect;
                    foreach (var r in OCR.Results)
                    {
                        if (r is IViewableVariableDataInspectionResult vdr && vdr.IsDefect)
                        {
                            m_DefectAreas.Add(new TubeRecorder.DefectFile.DefectAreaHeaderV3(r.InspectedRect, vdr));
                        }
                    }
                    break;
                case "MeasurementFailure":
                    Measurement.Results = result as IMeasurementResult[];
                    Measurement.ActiveZones = zoneCount;
                    Measurement.DefectMask = defectMask as FlagedMasks<MeasurementFailure>;
                    DefectTypes |= InspectionDefectType.MeasurementDefect;
                    // A failed measurement adds one area per inspected rect; for example, one
                    // failed result with three rects adds three areas.
                    foreach (var r in Measurement.Results)
                    {
                        if (r.Failed)
                        {
                            foreach (var area in r.InspectedRects)
                            {
                                m_DefectAreas.Add(new TubeRecorder.DefectFile.DefectAreaHeaderV3(area, r));
                            }
                        }
                    }

                    break;
                default:
                    throw new NotImplementedException($"Result type '{typeof(T).Name}' is not supported.");
            }

        }

        /// <summary>
        /// Each FeatureInspectionResults owns its four holders, and Inspect creates a new
        /// FeatureInspectionResults per call, so the holders are not shared between repeats.
        /// </summary>
        public IMeasurementResults Measurement { get; } = new MeasurementResults();
        public IOCRInspectionResults OCR { get; } = new OCRInspectionResults();
        public IBarcodeInspectionResults Barcode { get; } = new BarcodeInspectionResults();
        public IDeltaEInspectionResults DeltaE { get; } = new DeltaEInspectionResults();

        /// <summary>
        /// This clears only the areas; DefectTypes and the per-feature results stay as they are.
        /// </summary>
        public void ClearDefectAreas()
        {
            m_DefectAreas.Clear();
        }
    }
    /// <summary>
    /// Each concrete holder adds a typed Results array to the shared zone count and mask; Results
    /// stays null until SetZoneResults assigns it.
    /// </summary>
    public class DeltaEInspectionResults : FeatureInspectionResultBase<DeltaEDefectType>, IDeltaEInspectionResults
    {
        public IDeltaEInspectionResult[] Results { get; set; }
    }
    public class BarcodeInspectionResults : FeatureInspectionResultBase<BarcodeDetectionErrorId>, IBarcodeInspectionResults
    {
        public IBarcodeInspectionResult[] Results { get; set; }
    }
    public class OCRInspectionResults : FeatureInspectionResultBase<NumberRecognitionErrorId>, IOCRInspectionResults
    {
        public INumberRecognitionResult[] Results { get; set; }
    }
    public class MeasurementResults : FeatureInspectionResultBase<MeasurementFailure>, IMeasurementResults
    {
        public IMeasurementResult[] Results { get; set; }
    }
    public abstract class FeatureInspectionResultBase<T> : IFeatureInspectionResultBase<T>
        where T : Enum
    {
        public int ActiveZones { get; set; }
        /// <summary>
        /// DefectMask starts as Empty, so a feature that never reported still exposes a non-null
        /// mask.
        /// </summary>
        public FlagedMasks<T> DefectMask { get; set; } = FlagedMasks<T>.Empty;
    }
}
