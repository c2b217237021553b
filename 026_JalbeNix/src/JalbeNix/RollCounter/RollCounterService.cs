using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using JalbeNix.ServiceRegistry;
using JalbeNix.Utils;
using RollCounter.Interfaces;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Extensions;
using TubeContracts.Inspection;
using TubeContracts.Inspection.RollCounter;
using TubeContracts.Infrastructure;
using TubeContracts.IO;
using ResultsEnum = TubeContracts.Enums.InspectionDefectType;
namespace JalbeNix.RollCounter
{
    public class RollCounterService : IRollCounterWriteService, IInitializableService
    {
        public event Action BeforeReset = () => { };
        public event Action<int> AfterReset = (e) => { };

        private readonly object m_CalcLock = new object();

        private int[] m_ImageCountPerLane;
        private int[] m_DefectiveImageCountPerLane;
        private int[] m_NotInspectedImageCountPerLane;

        private IRepeats m_RepeatsProxy;
        private Repeats m_Repeats;

        private Repeats m_RepeatsShadow;
        private bool m_ShadowInUse;

        private bool m_NotInspectedAsDefect;
        private bool m_MeasurementAsDefect;
        private bool m_NumberingAsDefect;
        private bool m_DeltaEAsDefect;
        private bool m_BarcodeAsDefect;

        private int m_NumberOfLanes = 1;
        private int m_ImagesPerLane = 1;
        private LaneDefectSize m_Filter = LaneDefectSize.Large;

        private IRollSettings m_RollSettings;
        private IRollCounterSettings m_RollCounterSettings;
        private ILaneDividerSettings m_LaneSettings;
        private ILaneService m_LaneService;

        public RollCounterService()
        {
            this.Register();
        }

        public ServiceType ServiceType => ServiceType.RollCounter;

        public bool Initialized { get; private set; }

        public int RepeatCount => m_RepeatsProxy.Count;
        /// <summary>
        /// Returns 0 both for an empty roll and for a roll with one repeat.
        /// </summary>
        public int RepeatIndex => m_RepeatsProxy.Count > 0 ? m_RepeatsProxy.Count - 1 : 0;
        public int MeasurementDefectCount => m_RepeatsProxy.MeasurementDefectCount;
        public int ImageCount { get; private set; }
        public int DefectiveImageCount { get; private set; }
        public int NotInspectedImageCount { get; private set; }
        public int NotInspectedRepeats { get; private set; }

        public int DefectiveRepeatCount { get; private set; }

        public bool LastRepeatInspected => m_RepeatsProxy.LastRepeatInspected;

        public int RollNumber
        {
            get => m_RepeatsProxy.RollNumber;
            set => m_RepeatsProxy.RollNumber = value;
        }

        public void Initialize()
        {
            if (Initialized) return;

            // Initialize returns quietly, leaving Initialized false, if any required service or
            // settings object is missing, so a later call can try again. Once initialization
            // succeeds, further calls do nothing.
            if (!(this.GetRegistry()[ServiceType.Settings] is ISettingsService settings))
                return;
            if (!(settings[SettingsType.Roll] is IRollSettings rollSettings))
                return;
            if (!(settings[SettingsType.LaneDivider] is ILaneDividerSettings laneSettings))
                return;
            if (!(settings[SettingsType.RollCounter] is IRollCounterSettings counterSettings))
                return;
            if (!(this.GetRegistry()[ServiceType.Lane] is ILaneService laneService))
                return;
            if (!(this.GetRegistry()[ServiceType.Inspection] is IInspectionService inspectionService))
                return;
            if (!(this.GetRegistry()[ServiceType.Storage] is IStorageService storageService))
                return;

            m_RollSettings = rollSettings;
            m_RollCounterSettings = counterSettings;
            m_LaneSettings = laneSettings;
            m_LaneService = laneService;


            // Per-lane arrays have a fixed size of 64. A LaneCount above 64 would go out of range
            // in the lane loops.
            m_ImageCountPerLane = new int[64];
            m_DefectiveImageCountPerLane = new int[64];
            m_NotInspectedImageCountPerLane = new int[64];


            // Both buffers share the same repeat limit, so swapping rolls never needs to
            // reallocate. The proxy starts on m_Repeats with m_ShadowInUse false.
            m_Repeats = new Repeats(m_RollSettings.MaxRepeatsPerRoll);
            m_RepeatsShadow = new Repeats(m_RollSettings.MaxRepeatsPerRoll);
            m_RepeatsProxy = m_Repeats;
            // The cached settings must be loaded before the handlers are attached, because every
            // add uses m_Filter and the lane counts.
            ResetSettings();
            m_RollSettings.PropertyChanged += ((Invoker<object, PropertyChangedEventArgs>)new Action<object, PropertyChangedEventArgs>(OnRollSettingsChanged)).As<PropertyChangedEventHandler>();
            m_RollCounterSettings.PropertyChanged += ((Invoker<object, PropertyChangedEventArgs>)new Action<object, PropertyChangedEventArgs>(OnRollCounterSettingsChanged)).As<PropertyChangedEventHandler>();
            m_LaneService.LanesChanged += OnLanesChanged;
            inspectionService.RepeatInspected += OnInspectionServiceRepeatInspected;
            storageService.JobLoad += OnJobLoad;
            storageService.JobSave += OnJobSave;

            Initialized = true;

        }

        private void OnJobSave(IStorage obj)
        {
            // Roll numbering is cleared only when production is not running. A save during
            // production leaves the numbering as it is.
            if(!m_QLinkProductionService.IsInProduction)
            {
                s_RollCount = 0;
                m_RepeatsProxy.RollNumber = 0;
            }
        }
        private void OnJobLoad(IStorage obj)
        {
            if (!m_QLinkProductionService.IsInProduction)
            {
                // A job load that happens outside production starts a fresh roll numbered 1. The
                // roll that was current is kept as the previous roll.
                Swap(true);
            }
        }
        private void OnInspectionServiceRepeatInspected(IRegisteredRepeat r, IInspectionResult result)
        {
            EvaluateVariableDataProcessing(result);
        }
        private void EvaluateVariableDataProcessing(IInspectionResult result)
        {

            var defects = result.DefectType;

            // Results that were not inspected, or that carry NoResults, are never counted here.
            if (!result.Inspected || defects.HasFlag(ResultsEnum.NoResults))
            {
                return;
            }

            // A repeat is counted once if any enabled feature kind flags it. This is on top of any
            // count made in AddRepeat.
            if ((m_MeasurementAsDefect && defects.HasFlag(ResultsEnum.MeasurementDefect)) ||
                (m_BarcodeAsDefect && defects.HasFlag(ResultsEnum.BarcodeDefect)) ||
                (m_DeltaEAsDefect && defects.HasFlag(ResultsEnum.DeltaEDefect)) ||
                (m_NumberingAsDefect && defects.HasFlag(ResultsEnum.OCRDefect)))
            {
                DefectiveRepeatCount += 1;
            }
        }
        private void OnRollCounterSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Every setting that changes what counts as defective triggers a full rebuild of
                // the running totals from the stored repeats.
                case nameof(IRollCounterSettings.CountNotInspectedAsDefect):
                case nameof(IRollCounterSettings.TubeScanCounterFilter):
                case nameof(IRollCounterSettings.CountBarcodeAsDefect):
                case nameof(IRollCounterSettings.CountDeltaEAsDefect):
                case nameof(IRollCounterSettings.CountMeasurementAsDefect):
                case nameof(IRollCounterSettings.CountNumberingAsDefect):
                    RecalculateCounter();
                    break;
            }
        }

        private void OnLanesChanged(object sender, bool allChanged)
        {
            // Lane changes only reload the cached settings. Existing totals keep the lane layout
            // they were built with.
            if (allChanged) ResetSettings();
        }

        private void OnRollSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only ImagesPerLane changes the cached values here. Other roll settings are read
            // directly where they are used.
            if (e.PropertyName == nameof(IRollSettings.ImagesPerLane))
                ResetSettings();
        }


        public IRollCounterRead GetCounter(bool currentRoll)
        {
            // With currentRoll false this returns whichever buffer the proxy is not pointing at,
            // meaning the roll closed by the last Swap.
            return currentRoll ? m_RepeatsProxy : m_ShadowInUse ? m_Repeats : m_RepeatsShadow;
        }
        public int GetRollNumber(bool currentRoll = true)
        {
            var counter = currentRoll ? m_RepeatsProxy : m_ShadowInUse ? m_Repeats : m_RepeatsShadow;
            return counter.RollNumber;
        }
        public int GetRepeatCount()
        {
            return m_RepeatsProxy.GetRepeatCount();
        }

        public int GetLabelCount(int repeatCount)
        {
            return m_RepeatsProxy.GetLabelCount(repeatCount);
        }

        public int GetImageCount(int repeatCount)
        {
            return m_RepeatsProxy.GetImageCount(repeatCount);
        }

        public int GetImageCountOfLane(int repeatCount)
        {
            return repeatCount >= 0
                ? m_RepeatsProxy.GetImageCountOfLane(repeatCount) :
                m_ImageCountPerLane[0];
        }

        public int GetLabelCountOfLane(int lane, int repeatCount)
        {
            return m_RepeatsProxy.GetLabelCountOfLane(lane, repeatCount);
        }

        public int GetDefectiveLabelCount(bool notInspectedAsDefect, LaneDefectSize filter, int repeatCount)
        {
            return m_RepeatsProxy.GetDefectiveLabelCount(notInspectedAsDefect, filter, repeatCount);
        }


        public int GetDefectiveImageCountOfLane(int lane, bool inspectionOffAsDefect, LaneDefectSize filter,
            int repeatCount)
        {
            // The cached per-lane totals only reflect the current filter and not-inspected
            // setting. Any other combination is recomputed from the stored repeats. The same rule
            // applies to the Get*Count overloads below.
            return m_NotInspectedAsDefect == inspectionOffAsDefect && filter == m_Filter
                ? m_DefectiveImageCountPerLane[lane]
                : m_RepeatsProxy.GetDefectiveImageCountOfLane(lane, inspectionOffAsDefect, filter, repeatCount);
        }

        public int GetGoodImageCountOfLane(int lane, bool inspectionOffAsDefect, LaneDefectSize filter, int repeatCount)
        {
            var defective = m_NotInspectedAsDefect == inspectionOffAsDefect && filter == m_Filter
                ? m_DefectiveImageCountPerLane[lane]
                : m_RepeatsProxy.GetDefectiveImageCountOfLane(lane, inspectionOffAsDefect, filter, repeatCount);

            // The total comes from the cached per-lane count even when the defective value was
            // recomputed for a different filter. Example: 120 images on the lane and 7 defective
            // under that filter gives 113.
            var total = m_ImageCountPerLane[lane];
            return total - defective;

        }

        public int GetDefectiveImageCountOfSize(LaneDefectSize size, int repeatCount)
        {
            return m_RepeatsProxy.GetDefectiveImageCountOfSize(size, repeatCount);
        }

        public int GetDefectiveImageCountOfLaneOfSize(int lane, LaneDefectSize size, int repeatCount)
        {
            return m_RepeatsProxy.GetDefectiveImageCountOfLaneOfSize(lane, size, repeatCount);
        }

        public int GetGoodImageCount(bool inspectionOffAsDefect, LaneDefectSize filter, int repeatCount)
        {
            return m_NotInspectedAsDefect == inspectionOffAsDefect && filter == m_Filter
                ? ImageCount - DefectiveImageCount
                : ImageCount - m_RepeatsProxy.GetDefectiveImageCount(inspectionOffAsDefect, filter, repeatCount);
        }

        public int GetGoodRepeatCount(bool inspectionOffAsDefect, LaneDefectSize filter, int repeatCount)
        {
            return m_NotInspectedAsDefect == inspectionOffAsDefect && filter == m_Filter
                ? RepeatCount - DefectiveRepeatCount
                : RepeatCount - m_RepeatsProxy.GetDefectiveRepeatCount(inspectionOffAsDefect, filter, repeatCount);
        }



        public int GetDefectiveRepeatCount(bool inspectionOffAsDefect, LaneDefectSize filter, int repeatCount)
        {
            return m_NotInspectedAsDefect == inspectionOffAsDefect && filter == m_Filter
                ? DefectiveRepeatCount
                : m_RepeatsProxy.GetDefectiveRepeatCount(inspectionOffAsDefect, filter, repeatCount);
        }

        public int GetDefectiveImageCount(bool inspectionOffAsDefect, LaneDefectSize filter, int repeatCount)
        {
            return m_NotInspectedAsDefect == inspectionOffAsDefect && filter == m_Filter
                ? DefectiveImageCount
                : m_RepeatsProxy.GetDefectiveImageCount(inspectionOffAsDefect, filter, repeatCount);
        }

        public int GetNotInspectedRepeatCount(int repeatCount)
        {
            return m_RepeatsProxy.GetNotInspectedRepeatCount(repeatCount);
        }


        public int GetNotInspectedLabelCount(int repeatCount)
        {
            return m_RepeatsProxy.GetNotInspectedLabelCount(repeatCount);
        }

        public int GetNotInspectedImageCount(int repeatCount)
        {
            return m_RepeatsProxy.GetNotInspectedImageCount(repeatCount);
        }

        public int GetNotInspectedImageCountOfLane(int lane, int repeatCount)
        {
            return m_RepeatsProxy.GetNotInspectedImageCountOfLane(lane, repeatCount);
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool AddRepeat(IRepeat repeat)
        {
            if (repeat == null)
                return false;

            bool isDefective;

            lock (m_CalcLock)
            {
                if (repeat.Inspected)
                {
                    isDefective = repeat.IsDefective(m_Filter, m_NotInspectedAsDefect);

                    // Totals stop growing once the count passes MaxRepeatsPerRoll, but the defect
                    // result is still returned to the caller.
                    if (m_RepeatsProxy.Count <= m_RollSettings.MaxRepeatsPerRoll)
                    {
                        ImageCount += repeat.ImageCount;
                        DefectiveRepeatCount += isDefective ? 1 : 0;
                        // This adds nothing, because this branch only runs for inspected repeats.
                        NotInspectedRepeats += repeat.Inspected ? 0 : 1;

                        DefectiveImageCount += repeat.GetDefectiveImageCount(m_Filter, m_NotInspectedAsDefect);
                        NotInspectedImageCount += repeat.GetNotInspectedImageCount();

                        for (var i = 0; i < m_NumberOfLanes; ++i)
                        {
                            // Each lane gets the repeat's per-lane image count. Lane-specific
                            // values come only from the defective count.
                            m_ImageCountPerLane[i] += repeat.ImageCountPerLane;
                            m_DefectiveImageCountPerLane[i] += repeat.GetDefectiveImageCountPerLane(i, m_NotInspectedAsDefect, m_Filter);
                            m_NotInspectedImageCountPerLane[i] += repeat.GetNotInspectedImageCount();

                        }
                    }

                    return isDefective;
                }
                //repeat not inspected
                var lc = repeat.ImageCount;

                ImageCount += lc;
                DefectiveRepeatCount += m_NotInspectedAsDefect ? 1 : 0;
                NotInspectedRepeats++;

                DefectiveImageCount += m_NotInspectedAsDefect ? lc : 0;
                NotInspectedImageCount += lc;

                for (var i = 0; i < m_NumberOfLanes; ++i)
                {
                    // Uninspected repeats add m_ImagesPerLane to every lane. Example: 4 lanes with
                    // 3 images per lane adds 3 to each of the four entries.
                    m_ImageCountPerLane[i] += m_ImagesPerLane;
                    m_DefectiveImageCountPerLane[i] += m_NotInspectedAsDefect ? m_ImagesPerLane : 0;
                    m_NotInspectedImageCountPerLane[i] += m_ImagesPerLane;
                }


                // An uninspected repeat counts as defective exactly when not-inspected repeats are
                // counted as defects.
                return m_NotInspectedAsDefect;

            }
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool RestoreRepeat()
        {
            lock (m_CalcLock)
            {
                // Taking the lock again here is allowed because C# lock is reentrant on the same
                // thread. AddRepeat also takes m_CalcLock.
                var repeat = m_RepeatsProxy.RestoreRepeat();
                return AddRepeat(repeat);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool AddInspectedRepeat(int[,] inspectionResults, ILane[] laneStates, ref LaneType laneDefectMask,
            bool[] imageLineDefectDetected, LaneDefectSize[] defectSizes)
        {
            lock (m_CalcLock)
            {
                var repeat = m_RepeatsProxy.AddInspectedRepeat(defectSizes, m_ImagesPerLane, ref laneDefectMask, inspectionResults, laneStates, imageLineDefectDetected);
                return AddRepeat(repeat);
            }
        }



        public bool DuplicateLastRepeat(ref LaneType laneDefectMask, bool[] imageLineDefectDetected, ILaneDefectSizeClassification sizes)
        {
            lock (m_CalcLock)
            {
                var repeat = m_RepeatsProxy.DuplicateLast(ref laneDefectMask, imageLineDefectDetected, sizes);
                return AddRepeat(repeat);
            }
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool AddNotInspectedRepeat(ILane[] laneStates)
        {
            lock (m_CalcLock)
            {
                var states = 0u;

                // Only the first m_NumberOfLanes entries are examined. Each disabled lane sets the
                // bit at its own Index in the mask passed on as LaneType.
                for (int i = 0, ln = Math.Min(m_NumberOfLanes, laneStates.Length); i < ln; ++i)
                {
                    var state = laneStates[i];
                    if (!state.Enabled)
                        states |= 1U << state.Index;
                }

                var repeat = m_RepeatsProxy.AddNotInspectedRepeat(m_ImagesPerLane, m_NumberOfLanes,(LaneType)states);
                return AddRepeat(repeat);
            }
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IRepeat RemoveRepeat()
        {
            lock (m_CalcLock)
            {
                // If there is no repeat to remove, nothing is changed and null is returned.
                var repeat = m_RepeatsProxy.RemoveRepeat();

                if (repeat == null)
                    return null;

                // Defectiveness is judged with the current filter. If settings changed since the
                // repeat was added, the amounts subtracted can differ from the amounts once added.
                var isDefective = repeat.IsDefective(m_Filter, m_NotInspectedAsDefect);
                {
                    if (isDefective)
                    {
                        ImageCount -= repeat.ImageCount;
                        DefectiveRepeatCount -= isDefective ? 1 : 0;
                        NotInspectedRepeats -= repeat.Inspected ? 0 : 1;

                        DefectiveImageCount -= repeat.GetDefectiveImageCount(m_Filter, m_NotInspectedAsDefect);
                        NotInspectedImageCount -= repeat.GetNotInspectedImageCount();

                        for (var i = 0; i < m_NumberOfLanes; ++i)
                        {
                            m_ImageCountPerLane[i] -= repeat.ImageCountPerLane;
                            m_DefectiveImageCountPerLane[i] -=
                                repeat.GetDefectiveImageCountPerLane(i, m_NotInspectedAsDefect, m_Filter);
                            m_NotInspectedImageCountPerLane[i] -= repeat.GetNotInspectedImageCount();
                        }
                    }
                    else if (repeat.Inspected)
                    {
                        ImageCount -= repeat.ImageCount;

                        for (var i = 0; i < m_NumberOfLanes; ++i)
                            m_ImageCountPerLane[i] -= m_ImagesPerLane;
                    }
                    else
                    {
                        ImageCount -= repeat.ImageCount;
                        NotInspectedRepeats -= 1;
                        NotInspectedImageCount -= repeat.ImageCount;

                        for (var i = 0; i < m_NumberOfLanes; ++i)
                        {
                            m_ImageCountPerLane[i] -= m_ImagesPerLane;
                            m_NotInspectedImageCountPerLane[i] -= m_ImagesPerLane;
                        }
                    }
                }
                return repeat;
            }

        }



        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void RecalculateCounter()
        {
            lock (m_CalcLock)
            {
                // Settings are reloaded first, so the totals below are rebuilt under the new
                // filter and flags rather than the old ones.
                ResetSettings();

                ImageCount = m_RepeatsProxy.GetImageCount();
                DefectiveRepeatCount = m_RepeatsProxy.GetDefectiveRepeatCount(m_NotInspectedAsDefect, m_Filter);
                NotInspectedRepeats = m_RepeatsProxy.GetNotInspectedRepeatCount();

                DefectiveImageCount = m_RepeatsProxy.GetDefectiveImageCount(m_NotInspectedAsDefect, m_Filter);
                NotInspectedImageCount = m_RepeatsProxy.GetNotInspectedImageCount();

                var imagesInLine = m_RepeatsProxy.GetImageCountOfLane();

                for (var i = 0; i < m_NumberOfLanes; ++i)
                {
                    // All lanes get the same image count from the stored repeats. Only the
                    // defective count is computed per lane.
                    m_ImageCountPerLane[i] = imagesInLine;
                    m_DefectiveImageCountPerLane[i] = m_RepeatsProxy.GetDefectiveImageCountOfLane(i, m_NotInspectedAsDefect, m_Filter);
                    m_NotInspectedImageCountPerLane[i] = m_RepeatsProxy.GetNotInspectedImageCount();
                }
            }
        }




        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ResetSettings()
        {
            lock (m_CalcLock)
            {
                // These cached copies are what AddRepeat and RemoveRepeat use. They only change
                // through this method, which runs under m_CalcLock.
                m_Filter = m_RollCounterSettings.TubeScanCounterFilter;
                m_NotInspectedAsDefect = m_RollCounterSettings.CountNotInspectedAsDefect;

                m_MeasurementAsDefect = m_RollCounterSettings.CountMeasurementAsDefect;
                m_BarcodeAsDefect = m_RollCounterSettings.CountBarcodeAsDefect;
                m_DeltaEAsDefect = m_RollCounterSettings.CountDeltaEAsDefect;
                m_NumberingAsDefect = m_RollCounterSettings.CountNumberingAsDefect;

                m_NumberOfLanes = m_LaneService.LaneCount;
                m_ImagesPerLane = m_RollSettings.ImagesPerLane;
            }



        }


        public void Swap(bool resetRollNumber = false)
        {
            // BeforeReset runs outside the lock and before any state changes, so handlers still
            // see the closing roll as current. AfterReset also runs outside the lock, once the new
            // roll is in place.
            BeforeReset();
            int oldCount;

            lock (m_CalcLock)
            {
                // oldCount is captured before the proxy moves, so AfterReset reports the repeat
                // count of the roll that was just closed.
                oldCount = m_RepeatsProxy.Count;

                // The proxy always points at the current roll. m_ShadowInUse is true while the
                // proxy is m_RepeatsShadow, so the other buffer is the previous roll. Both fields
                // must change together under the lock.
                m_RepeatsProxy = m_ShadowInUse ? m_Repeats : m_RepeatsShadow;
                m_ShadowInUse = !m_ShadowInUse;

                // Reset runs after the proxy has moved, so it clears the roll that becomes
                // current, which is the older of the two buffers. The roll that was just current
                // is left intact and becomes the previous roll.
                Reset(oldCount);

                if (resetRollNumber)
                {
                    // A roll number reset restarts numbering at 1 for the new roll. Otherwise
                    // s_RollCount advances by one. Because s_RollCount is static, every instance
                    // of this service shares the same numbering.
                    s_RollCount = 1;
                    m_RepeatsProxy.RollNumber = 1;
                }
                else
                {
                    s_RollCount += 1;

                    m_RepeatsProxy.RollNumber = s_RollCount;
                }

            }
            AfterReset(oldCount);
        }

        public IInterval[] GetNotInspectedLaneIntervals(int lane, int repeatCount)
        {
            return m_RepeatsProxy.GetNotInspectedLaneIntervals(lane, repeatCount);
        }

        public IInterval[] GetNotInspectedIntervals(int repeatCount)
        {
            return m_RepeatsProxy.GetNotInspectedIntervals(repeatCount);
        }

        public (int, int, LaneDefectSize)[] GetDefects(LaneDefectSize? filter, int repeatCount)
        {
            return m_RepeatsProxy.GetDefects(filter, repeatCount);
        }

        public (double, int)[] GetMeasurementDefects(int repeat)
        {
            return m_RepeatsProxy.GetMeasurementDefects(repeat);
        }

        public (double, int)[] GetDeltaEDefects(int repeat)
        {
            return m_RepeatsProxy.GetDeltaEDefects(repeat);
        }

        public (string, string, int)[] GetBarcodeDefects(int repeat)
        {
            return m_RepeatsProxy.GetBarcodeDefects(repeat);
        }

        public (string, int)[] GetNumberRecognitionDefects(int repeat)
        {
            return m_RepeatsProxy.GetNumberRecognitionDefects(repeat);
        }

        public IRepeat AddMeasurementResults(TubeContracts.Inspection.Features.Measurement.IMeasurementResult[] results, int repeatID)
        {
            lock (m_CalcLock)
            {
                return m_RepeatsProxy.AddMeasurementResults(results, repeatID);
            }
        }

        public IRepeat AddDeltaEResults(TubeContracts.Inspection.Features.DeltaE.IDeltaEInspectionResult[] results, int repeatID)
        {
            lock (m_CalcLock)
            {
                return m_RepeatsProxy.AddDeltaEResults(results, repeatID);
            }
        }

        public IRepeat AddBarcodeResults(
            TubeContracts.Inspection.Features.Barcode.IBarcodeInspectionResult[] results, int repeatID)
        {
            lock (m_CalcLock)
            {
                return m_RepeatsProxy.AddBarcodeResults(results, repeatID);
            }
        }

        public IRepeat AddNumberRecognitionResults(
            TubeContracts.Inspection.Features.OCR.INumberRecognitionResult[] results, int repeatID)
        {
            lock (m_CalcLock)
            {
                return m_RepeatsProxy.AddNumberRecognitionResults(results, repeatID);
            }
        }

        public override string ToString()
        {
            return $"RepeatCount: {RepeatCount}, RepeatIndex: {RepeatIndex}";
        }

        private static int s_RollCount;
        private IQLinkProductionService m_QLinkProductionService => this.GetRegistry()[ServiceType.QLinkProduction] as IQLinkProductionService;

        private void Reset(int oldCount)
        {
            ImageCount = 0;

            DefectiveRepeatCount = 0;
            NotInspectedRepeats = 0;

            DefectiveImageCount = 0;
            NotInspectedImageCount = 0;

            // All 64 entries are cleared, not just the active lanes, so lanes enabled later start
            // from zero.
            Array.Clear(m_ImageCountPerLane, 0, m_ImageCountPerLane.Length);
            Array.Clear(m_DefectiveImageCountPerLane, 0, m_DefectiveImageCountPerLane.Length);
            Array.Clear(m_NotInspectedImageCountPerLane, 0, m_NotInspectedImageCountPerLane.Length);

            // This clears the buffer that has just become current, so the next roll starts empty.
            m_RepeatsProxy.Clear();
        }
    }
}
