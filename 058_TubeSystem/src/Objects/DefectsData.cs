/*
 * Keeps the inspection record of one roll and tells the registered presenters when it changes.
 * Live position calls move Position one repeat at a time. Defects, feature events, web and lane
 * waste intervals and lane inspection off/on intervals are recorded at the current Position, and
 * most changes end in NotifyAllPresentersToUpdate. An interval is open while its Stop is
 * Double.MaxValue, and the matching stop call closes it. A background task, started by the first
 * live position update and cancelled by Clear, turns throttled signals into presenter updates.
 * Waste, lane off/on and bookmark data go through the binary read/write pair, and workflow data
 * goes through a separate rollmap.wbp file in the roll's directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using NLog;
using AuxiliaryFunctions;
using AuxiliaryFunctions.Extensions;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Enums.QLink;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.IO;
using TubeContracts.QLink;
using TubeContracts.Rollmap;
using TubeInterop;
using TubeStorage;
using TubeStorage.Binary;
using TubeSystem.Objects.Bookmarks;
using TubeSystem.Objects.RollMap;
using TubeSystem.Workflow;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace TubeSystem.Objects
{
    /// <summary>
    /// Implements the binary storage interfaces, so BinaryRead and BinaryWrite below must handle
    /// the same fields in the same order.
    /// </summary>
    [DataContract]
    public class DefectsData : IBinaryAccess, IBinaryBase, IDefectsData, IDefectsInfo
    {
        //Constructor
        public DefectsData(DefectPresentersRegistrar aDefectPresentersRegistrar) : this()
        {
            // Runs after the parameterless constructor, so Bookmarks, Workflow, RepeatErrors and
            // the defect stores already exist when the registrar is set.
            this.DefectPresentersRegistrar = aDefectPresentersRegistrar;
        }

        /// <summary>
        /// Signature that GetAllMachineCounters uses to pull the machine's production counters and
        /// per-lane states from whoever subscribes to ReadAllMachineCounters.
        /// </summary>
        public delegate void ReadAllMachineCountersDelegate(out bool machineStopped,
            out ProductionStateID aCurrentProductionState, out int aRepeatCounterTotal,
            out int aLabelCounterTotal, out int aGoodLabelCounterTotal,
            out int aDefectiveLabelCounterTotal, out int aGoodRepeatCounterTotal,
            out int aDefectiveRepeatCounterTotal, out LaneProcessingState[] laneStates);

        /// <summary>
        /// If several handlers are attached, the out values GetAllMachineCounters returns are those
        /// written by the last handler to run.
        /// </summary>
        public event ReadAllMachineCountersDelegate ReadAllMachineCounters;
        private static Logger log = LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Set together with liveUpdateTask by CheckLiveUpdateTaskRunning and cancelled by Clear.
        /// </summary>
        private System.Threading.CancellationTokenSource liveUpdateCancelation = null;
        /// <summary>
        /// LiveUpdate sets this back to null when it exits, so the next CheckLiveUpdateTaskRunning
        /// call starts a fresh task.
        /// </summary>
        protected System.Threading.Tasks.Task liveUpdateTask = null;

        /// <summary>
        /// Last-used defect and event bookkeeping. A value of -1 (or null for the entry) means
        /// nothing is recorded; ResetLastUsedIndicies sets that state, and the Store methods and
        /// SetLastUsedIndicies fill it in.
        /// </summary>
        public int _lastLaneNumber;
        public double _lastErrorPosition;
        public int _lastDefectStorageIndex;
        public int _lastEventStorageIndex;
        public LaneError _lastDefectEntry;

        private DefectPresentersRegistrar DefectPresentersRegistrar;
        
        public virtual CustomizableBookmarkList CustomBookmarks { get; set; } = new CustomizableBookmarkList();

        
        /// <summary>
        /// Lock objects that other code can take. In this class only the waste and lane off/on
        /// lists are guarded, by WasteOffOnBookmarksLock and LaneDisabledOffOnBookmarksLock.
        /// </summary>
        public object defectBookmarksLock = new object();
        public object referenceBookmarksLock = new object();
        public object WasteOffOnBookmarksLock = new object();
        public object LaneDisabledOffOnBookmarksLock = new object();

        public const int InitialLaneOnOffCapacity = 50;
        /// <summary>
        /// Static, so it is shared by every instance. With 0, every CheckForceNewUpdate call
        /// signals the live update worker.
        /// </summary>
        public static int MinimumLiveUpdateIntervalInMilliseconds = 0;
        protected const int InitialLaneCapacity = 10000;
        protected const int InitialTrackCapacity = 10000;
        protected const int InitialLaneWasteCapacity = 200;
        protected InspectionDefects m_Defects;
        protected FeatureDefects m_FeatureDefects;

        /// <summary>
        /// Holds one event list per track. The array size comes from TubeConstants.MaxNoOfTracks,
        /// and C# only compiles this if that constant equals the four initializers listed.
        /// </summary>
        protected ListLaneError[] _trackEvents = new ListLaneError[TubeConstants.MaxNoOfTracks]
        {
            new ListLaneError(InitialTrackCapacity, eTrack.Track_0),
            new ListLaneError(InitialTrackCapacity, eTrack.Track_1),
            new ListLaneError(InitialTrackCapacity, eTrack.Track_2),
            new ListLaneError(InitialTrackCapacity, eTrack.Track_3)
        };

        /// <summary>
        /// Holds one waste interval list per lane, 64 lanes, and each list is built with its lane
        /// index.
        /// </summary>
        protected ListLaneWaste[] m_LaneWaste = Enumerable.Range(0, 64)
            .Select(x => new ListLaneWaste(InitialLaneWasteCapacity, x)).ToArray();

        protected ListLaneDisabled[] m_LaneOffOn = Enumerable.Range(0, 64)
            .Select(x => new ListLaneDisabled(InitialLaneOnOffCapacity, x)).ToArray();

        protected Stopwatch measureUpdateTime = new Stopwatch();
        /// <summary>
        /// Auto-reset event, so several Set calls made before the worker wakes produce only one
        /// presenter update.
        /// </summary>
        private AutoResetEvent liveUpdateAutoResetEvent = new AutoResetEvent(false);
        /// <summary>
        /// Written by CheckLiveUpdateTaskRunning and read by the worker each time it wakes, so the
        /// latest caller's notification type wins.
        /// </summary>
        protected NotifyAction liveUpdateNotificationType = NotifyAction.UpdateMaximum;
        /// <summary>
        /// Returned as -1 from BinaryRead and BinaryWrite and reported as StorageSize, which,
        /// together with IsFixedSize false, marks this object as having variable size.
        /// </summary>
        private readonly int _fixedStorageSize = -1;
        /// <summary>
        /// Step by which Position and Maximum move for each repeat.
        /// </summary>
        private readonly double Add = 1d;
        protected internal ListLaneWaste m_WebWaste = new ListLaneWaste(InitialLaneWasteCapacity, 0);
        /// <summary>
        /// Incremented through Interlocked by Clear and ResetTo and handed out by
        /// GetAllMachineCounters, so a reader can see that data was discarded since its last poll.
        /// </summary>
        private int m_ClearCounter = 0;
        /// <summary>
        /// These lookups run as field initializers, before any constructor body, and because they
        /// use "as", an entry of another type leaves the field null.
        /// </summary>
        private IIOControlSettings m_IOControlSettings = Settings[SettingsType.IOControl] as IIOControlSettings;
        private IWasteRemovalDetection m_WasteRemovalDetection = Services[ServiceType.WasteRemovalDetection] as IWasteRemovalDetection;
        private IPharmaService m_PharmaService = Services[ServiceType.Pharma] as IPharmaService;
        private IInspectionSettings m_inspectionSettings = Settings[SettingsType.Inspection] as IInspectionSettings;
        private IRollMapSettings m_RollMapSettings = Settings[SettingsType.RollMap] as IRollMapSettings;
        private Dispatcher m_Dispatcher = Dispatcher.CurrentDispatcher;
        
        
        //Constructor
        public DefectsData()
        {
            // Each helper gets a back-reference to this instance while the defect stores below are
            // still unset, because field initializers for m_Defects do not exist.
            Bookmarks = new DefectBookmarksData(this);
            Workflow = new DefectWorkflowData(this);
            RepeatErrors = new RepeatErrorList(this);
            ResetLastUsedIndicies();
            m_Defects = new InspectionDefects();
            m_FeatureDefects = new FeatureDefects();
        }

        public double Position { get; set; }

        public double Maximum { get; set; }

        public DefectBookmarksData Bookmarks { get; set; }

        public DefectWorkflowData Workflow { get; set; }


        public RepeatErrorList RepeatErrors { get; }

        public void SetPresenters(DefectPresentersRegistrar aDefectPresentersRegistrar)
        {
            this.DefectPresentersRegistrar = aDefectPresentersRegistrar;
        }

        /// <summary>
        /// Returns a bit mask with bit i set when lane i has an inspection-disabled interval
        /// containing the given repeat.
        /// </summary>
        public uint GetDisabledLanesMask(int repeat, int laneCount)
        {
            uint resultMask = 0;
            lock (LaneDisabledOffOnBookmarksLock)
            {
                var index = 0;
                // Lanes beyond the 32 bits of the mask, or beyond laneCount, are never marked.
                var count = Math.Min(Math.Min(m_LaneOffOn.Length, laneCount), sizeof(uint) * 8);
                while (index < count)
                {
                    // Interval bounds are inclusive, and an open interval (Stop = Double.MaxValue)
                    // covers every later repeat. For example, if lane 3 has [100, MaxValue],
                    // repeat 150 gives 1 << 3, which is 0x8.
                    if (m_LaneOffOn[index].Exists(x => x.Start <= repeat && repeat <= x.Stop))
                    {
                        resultMask |= (uint) (1 << index);
                    }

                    index++;
                }
            }

            return resultMask;
        }

        public double Minimum { get; set; }

        /// <summary>
        /// Writes the BinaryTypeIO header and then the same field sequence that BinaryRead expects.
        /// The caller keeps ownership of writeStream.
        /// </summary>
        public void SaveData(Stream writeStream)
        {
            BinaryTypeIO io = new BinaryTypeIO(RegisterKnownBinaryTubeScanTypes.Instance);
            BinaryWriter writer = new BinaryWriter(writeStream);
            io.WriteStart(writer);
            (this as IBinaryAccess).BinaryWrite(io, writer);
        }

        /// <summary>
        /// Public entry for outside callers; it does the same as NotifyAllPresentersToUpdate.
        /// </summary>
        public  void ExternalUpdateAllPresenters(NotifyAction action = NotifyAction.UpdateMaximum)
        {
            NotifyAllPresentersToUpdate(action);
        }

        public void NotifyAllPresentersToUpdate(NotifyAction aNotifyAction = NotifyAction.UpdateMaximum)
        {
            // Without a registrar, for example after the parameterless constructor only,
            // notifications are dropped silently.
            this.DefectPresentersRegistrar?.NotifyUpdate(this, aNotifyAction);
        }

        /// <summary>
        /// Processes filters from most to least severe and shares one lane set between them, so
        /// each lane gets one defect sized by the most severe filter that marks it. For example,
        /// lane 4 in both the critical and minor masks yields a single Large defect. These
        /// inspection defects do not notify presenters themselves; only the feature defect call
        /// below may.
        /// </summary>
        public void AddDefects(ILaneImageDefectMatrix defectMatrix, ulong entryNumber)
        {
            var laneDefectAlreadyAdded = new HashSet<int>(64);
            AddInspectionDefects(defectMatrix, ImageDefectMatrixFilter.INSPECTION_CRITICAL, entryNumber, LaneDefectSize.Large, laneDefectAlreadyAdded);
            AddInspectionDefects(defectMatrix, ImageDefectMatrixFilter.INSPECTION_MAJOR, entryNumber, LaneDefectSize.Medium, laneDefectAlreadyAdded);
            AddInspectionDefects(defectMatrix, ImageDefectMatrixFilter.INSPECTION_MINOR, entryNumber, LaneDefectSize.Small, laneDefectAlreadyAdded);

            var allDefectsForm = defectMatrix.GetDefectTypes();
            // Here entryNumber serves as both the event storage index and the defect storage
            // index.
            AddFeatureDefects(allDefectsForm, defectMatrix, (int) entryNumber, (int) entryNumber);
        }

        private void AddInspectionDefects(ILaneImageDefectMatrix defectMatrix, ImageDefectMatrixFilter filter, ulong entryNumber, LaneDefectSize errorSize, HashSet<int> laneDefectAlreadyAdded)
        {
            var defectMask = defectMatrix.GetDefectMask(filter);
            var validLaneMask = defectMask.LaneMask;
            for (int laneNumber = 0, countLanes = 64;
                laneNumber < countLanes;
                laneNumber++)
            {
                // Ends this filter's pass as soon as the number of lanes handled so far equals the
                // number of lanes set in this filter's mask.
                if (laneDefectAlreadyAdded.Count == validLaneMask.SetLanes.Count())
                {
                    return; //we've added all lanes in major or minor image, no more needed
                }

                var laneHasDefectInImage = validLaneMask.IsSet(laneNumber);
                if (laneDefectAlreadyAdded.Contains(laneNumber) || !laneHasDefectInImage)
                {
                    continue;
                }

                // Passes suppressNotifyUpdate = true so that a whole defect matrix does not raise
                // one presenter update per lane.
                AddInspectionDefectOnCurrentPosition(InspectionDefectType.InspectionDefect, laneNumber, (int) entryNumber,
                    WasteState.None, errorSize, defectMatrix, 0, true);

                laneDefectAlreadyAdded.Add(laneNumber);
            }
        }

        /// <summary>
        /// Depending on laneWasteState, either records a lane defect at the current Position or
        /// opens or closes a waste interval for the lane.
        /// </summary>
        public void AddInspectionDefectOnCurrentPosition(InspectionDefectType type, int lane,
            int defectStorageIndex, WasteState laneWasteState, LaneDefectSize laneDefectSize,
            ILaneImageDefectMatrix defectMatrix, int eventStorageIndex = 0, bool suppressNotifyUpdate = false)
        {
            // A plain defect (no waste flags) or a sample is stored as a defect, while Start or
            // Stop flags only change the lane's waste intervals.
            if (laneWasteState == WasteState.None ||
                laneWasteState.HasFlag(WasteState.Sample))
            {
                //Error has its own deficated state
                var defect = new LaneError(lane, -1, Position, defectMatrix,
                    defectStorageIndex, eventStorageIndex)
                {
                    DefectSize = laneDefectSize,
                    DefectType = type
                };

                m_Defects.Add(defect);

                if (!suppressNotifyUpdate)
                {
                    NotifyAllPresentersToUpdate(NotifyAction.Invalidate);
                }
            }
            else
            {
                // When both Start and Stop are set, Start wins.
                if (laneWasteState.HasFlag(WasteState.Start))
                {
                    AddLaneWasteStartPosition(lane, Position);
                }
                else if (laneWasteState.HasFlag(WasteState.Stop))
                {
                    // The stop is placed one repeat before Position, so the current repeat is not
                    // part of the closed waste interval.
                    AddLaneWasteStopPosition(lane, Position - 1);
                }

                // The lane waste methods above already notify, so this is a second notification,
                // and suppressNotifyUpdate only removes this one.
                if (!suppressNotifyUpdate)
                {
                    NotifyAllPresentersToUpdate(NotifyAction.Invalidate);
                }
            }
        }

        public void RefreshRepeatErrors()
        {
            RepeatErrors.FlushWasteLaneErrorCache();
        }

        /// <summary>
        /// Web waste starts at Position and stops at Position - 1. A state with neither Start nor
        /// Stop changes nothing.
        /// </summary>
        public void AddWebWaste(WasteState webWaste)
        {
            if (webWaste.HasFlag(WasteState.Start))
            {
                AddWebWasteStartPosition(Position);
            }
            else if (webWaste.HasFlag(WasteState.Stop))
            {
                AddWebWasteStopPosition(Position - 1);
            }
        }

        /// <summary>
        /// Returns 0 unless web waste covers pos, since lane waste only counts inside web waste.
        /// Otherwise bit i is set when m_LaneWaste[i] reports waste at pos.
        /// </summary>
        public uint GetWasteMask(double pos)
        {
            uint wasteMask = 0;

            //if we do not have web waste, we have no waste at all
            if (m_WebWaste.IsWaste(pos) != null)
            {
                uint laneMask = 0x1;
                for (int index = 0, count = m_LaneWaste.Length; index < count; index++)
                {
                    var lane = m_LaneWaste[index];

                    if (lane.IsWaste(pos) != null)
                    {
                        wasteMask |= laneMask;
                    }

                    // The single-bit mask moves up one place for each lane, keeping bit position
                    // and lane index aligned.
                    laneMask <<= 1;
                }
            }

            return wasteMask;
        }

        /// <summary>
        /// Clips an earlier web waste interval that reaches the new start and then opens a new one.
        /// For example, last [10, MaxValue] with start 25 becomes [10, 24], and [25, MaxValue] is
        /// added.
        /// </summary>
        public void AddWebWasteStartPosition(double startPosition)
        {
            lock (WasteOffOnBookmarksLock)
            {
                if (this.m_WebWaste.Count > 0)
                {
                    var wop = this.m_WebWaste[this.m_WebWaste.Count - 1];
                    if (startPosition <= wop.Stop)
                    {
                        wop.Stop = (startPosition - 1);
                    }
                }

                this.m_WebWaste.Add(new WasteStartStop
                    {Start = startPosition, Stop = Double.MaxValue});
            }

            NotifyAllPresentersToUpdate(NotifyAction.Invalidate);
        }

        /// <summary>
        /// Closes the last web waste interval at stopPosition whether or not it was open. An empty
        /// list is left unchanged, but presenters are still notified.
        /// </summary>
        public void AddWebWasteStopPosition(double stopPosition)
        {
            lock (WasteOffOnBookmarksLock)
            {
                if (m_WebWaste.Count > 0)
                {
                    m_WebWaste[m_WebWaste.Count - 1].Stop = stopPosition;
                }
            }

            NotifyAllPresentersToUpdate(NotifyAction.Invalidate);
        }


        /// <summary>
        /// Three cases. With an empty list, or a start after the last closed interval, an open
        /// interval is added. If the last interval is closed but reaches the start, it is clipped
        /// to start - 1 and nothing is added; for example, [10, 30] with start 20 becomes [10, 19].
        /// If the last interval is still open, it is left unchanged.
        /// </summary>
        private void AddLaneWasteStartPosition(int lane, double startPosition)
        {
            lock (WasteOffOnBookmarksLock)
            {
                var laneWaste = m_LaneWaste[lane];
                if (laneWaste.Count > 0)
                {
                    var sss = laneWaste[laneWaste.Count - 1];
                    if (startPosition > sss.Stop)
                    {
                        laneWaste.Add(new WasteStartStop {Start = startPosition, Stop = Double.MaxValue});
                    }
                    else if (sss.Stop != Double.MaxValue)
                    {
                        sss.Stop = startPosition - 1;
                    }
                }
                else
                {
                    laneWaste.Add(new WasteStartStop {Start = startPosition, Stop = Double.MaxValue});
                }

                // Counts a local change even when the list did not change, so the lane shows up in
                // the next GetUpdateMasks.
                laneWaste.IncrementLocalChanges();
            }

            NotifyAllPresentersToUpdate(NotifyAction.Invalidate);
        }

        /// <summary>
        /// Closes the lane's last interval only if it is open. Otherwise the list is left as is,
        /// and no change is counted.
        /// </summary>
        private void AddLaneWasteStopPosition(int lane, double stopPosition)
        {
            lock (WasteOffOnBookmarksLock)
            {
                var laneWaste = m_LaneWaste[lane];
                if (laneWaste.Count > 0)
                {
                    var sss = laneWaste[laneWaste.Count - 1];
                    if (sss.Stop == Double.MaxValue)
                    {
                        sss.Stop = stopPosition;
                        // An interval with no known start, Double.MinValue, is anchored at 0 once
                        // it is closed.
                        if (sss.Start == Double.MinValue)
                        {
                            sss.Start = 0;
                        }

                        laneWaste.IncrementLocalChanges();
                    }
                }
            }

            NotifyAllPresentersToUpdate(NotifyAction.Invalidate);
        }

        /// <summary>
        /// Each lane takes the lock and notifies on its own, so one call produces one presenter
        /// update per lane.
        /// </summary>
        public void StopAllLaneWaste(double stopPosition)
        {
            for (var i = 0; i < m_LaneWaste.Length; i++)
            {
                AddLaneWasteStopPosition(i, stopPosition);
            }
        }

        /// <summary>
        /// Marks a lane as inspection-disabled from the given position, following the same three
        /// cases as AddLaneWasteStartPosition.
        /// </summary>
        public void AddLaneInspectionOffPosition(int lane, double inspectionOffPosition)
        {
            lock (LaneDisabledOffOnBookmarksLock)
            {
                var laneInspectionOffOn = m_LaneOffOn[lane];
                if (laneInspectionOffOn.Count > 0)
                {
                    var sss = laneInspectionOffOn[laneInspectionOffOn.Count - 1];
                    if (inspectionOffPosition > sss.Stop)
                    {
                        laneInspectionOffOn.Add(new LaneDisabledStartStop
                            {Start = inspectionOffPosition, Stop = Double.MaxValue});
                    }
                    else if (sss.Stop != Double.MaxValue)
                    {
                        sss.Stop = inspectionOffPosition - 1;
                    }
                }
                else
                {
                    laneInspectionOffOn.Add(new LaneDisabledStartStop
                        {Start = inspectionOffPosition, Stop = Double.MaxValue});
                }

                laneInspectionOffOn.IncrementLocalChanges();
            }

            NotifyAllPresentersToUpdate(NotifyAction.Invalidate);
        }

        /// <summary>
        /// Re-enables inspection by closing the lane's open off interval at the given position.
        /// Closed or empty lists are left unchanged.
        /// </summary>
        public void AddLaneInspectionOnPosition(int lane, double inspectionOnPosition)
        {
            lock (LaneDisabledOffOnBookmarksLock)
            {
                var laneInspectionOffOn = m_LaneOffOn[lane];
                if (laneInspectionOffOn.Count > 0)
                {
                    var sss = laneInspectionOffOn[laneInspectionOffOn.Count - 1];
                    if (sss.Stop == Double.MaxValue)
                    {
                        sss.Stop = inspectionOnPosition;
                        if (sss.Start == Double.MinValue)
                        {
                            sss.Start = 0;
                        }

                        laneInspectionOffOn.IncrementLocalChanges();
                    }
                }
            }

            NotifyAllPresentersToUpdate(NotifyAction.Invalidate);
        }

        /// <summary>
        /// Puts every last-used field back into its "none" state.
        /// </summary>
        private void ResetLastUsedIndicies()
        {
            _lastLaneNumber = -1;
            _lastErrorPosition = -1;
            _lastDefectStorageIndex = -1;
            _lastEventStorageIndex = -1;
            _lastDefectEntry = null;
        }

        /// <summary>
        /// Recomputes the last-used fields from the stored data after ResetTo truncates it.
        /// </summary>
        private void SetLastUsedIndicies()
        {
            var lastDefect = m_Defects.GetLastDefect();
            LaneError lastEvent = null;

            foreach (var trackEvent in _trackEvents)
            {
                var le = trackEvent.LastOrDefault();
                // Across tracks, keeps the last entry of each list and picks the one with the
                // largest DefectPosition.
                if (lastEvent == null || (le != null && le.DefectPosition > lastEvent.DefectPosition))
                {
                    lastEvent = le;
                }
            }

            // When data exists for only one kind, the fields of the other kind keep their previous
            // values. For example, with events only, _lastLaneNumber is not changed.
            if (lastEvent == null && lastDefect == null)
            {
                ResetLastUsedIndicies();
            }

            if (lastEvent != null)
            {
                _lastEventStorageIndex = lastEvent.EventStorageIndex;
                _lastDefectEntry = lastEvent;
                _lastErrorPosition = lastEvent.DefectPosition;
            }

            if (lastDefect != null)
            {
                _lastLaneNumber = lastDefect.Lane;
                _lastDefectStorageIndex = lastDefect.DefectStorageIndex;

                // On equal positions the inspection defect is preferred over the event.
                if (lastEvent == null || lastDefect.DefectPosition >= lastEvent.DefectPosition)
                {
                    _lastDefectEntry = lastDefect;
                    _lastErrorPosition = lastDefect.DefectPosition;
                }
            }
        }

        /// <summary>
        /// A null defect is ignored. This does not touch _lastEventStorageIndex.
        /// </summary>
        public void StoreLastDefectPosition(LaneError defect, double defectPosition, int laneNumber,
            int defectStorageIndex)
        {
            if (defect == null)
            {
                return;
            }

            _lastDefectEntry = defect;
            _lastErrorPosition = defectPosition;
            _lastLaneNumber = laneNumber;
            _lastDefectStorageIndex = defectStorageIndex;
        }

        /// <summary>
        /// A null defect is ignored. This does not touch _lastLaneNumber or
        /// _lastDefectStorageIndex.
        /// </summary>
        public void StoreLastEventPosition(LaneError defect, double eventPosition, int eventStorageIndex)
        {
            if (defect == null)
            {
                return;
            }

            _lastDefectEntry = defect;
            _lastErrorPosition = eventPosition;
            _lastEventStorageIndex = eventStorageIndex;
        }

        /// <summary>
        /// Worker loop run by the task that CheckLiveUpdateTaskRunning starts. It sleeps until
        /// cancellation or a signal from CheckForceNewUpdate, then notifies presenters with the
        /// current liveUpdateNotificationType.
        /// </summary>
        protected void LiveUpdate()
        {
            var token = this.liveUpdateCancelation.Token;

            var resArr = new System.Threading.WaitHandle[] {token.WaitHandle, this.liveUpdateAutoResetEvent};
            while (true)
            {
                // Blocks until either handle is signalled. The cancellation check below is needed
                // because both handles wake this call.
                System.Threading.WaitHandle.WaitAny(resArr);

                if (token.IsCancellationRequested)
                {
                    break;
                }

                this.NotifyAllPresentersToUpdate(liveUpdateNotificationType);
            }

            // Clears both fields so that the next live position call starts a new task.
            this.liveUpdateCancelation = null;
            this.liveUpdateTask = null;
        }

        /// <summary>
        /// Steps the live position once. In rewind mode, while the pharma service reports
        /// rewinding, Position moves back; otherwise it moves forward.
        /// </summary>
        public void LivePositionIncrementToMaximum()
        {
            var isRewindMode = m_IOControlSettings.RewindHandling != 0;
            if (isRewindMode && m_PharmaService.Rewinding)
            {
                DecrementPosition();
            }
            else
            {
                IncrementCurrentPositionAndMaximum(false);
            }

            // Rewind mode asks for a full invalidate, because positions can move backwards and a
            // maximum-only update would not cover that.
            var actRollMapNotifyAction =
                isRewindMode ? NotifyAction.Invalidate : NotifyAction.UpdateMaximum;
            CheckLiveUpdateTaskRunning(actRollMapNotifyAction);
            CheckForceNewUpdate();
        }

        /// <summary>
        /// Moves back only while Position is above 0.
        /// </summary>
        private void DecrementPosition()
        {
            if (Position > 0)
            {
                Position -= Add;
            }
        }

        /// <summary>
        /// Maximum follows Position only when the two are equal. For example, Position 5 with
        /// Maximum 5 gives 6 and 6, but after a rewind, Position 3 with Maximum 5 gives 4 and 5.
        /// </summary>
        public void IncrementCurrentPositionAndMaximum(bool invalidateVisual)
        {
            if (Maximum == Position)
                Maximum += Add;

            Position += Add;
            
            if(invalidateVisual)
                this.NotifyAllPresentersToUpdate(NotifyAction.UpdateMaximum);
        }

        /// <summary>
        /// Sets Position directly; Maximum is left unchanged.
        /// </summary>
        public void LivePositionSetToMaximum(double position)
        {
            CheckLiveUpdateTaskRunning();
            this.Position = position;
            CheckForceNewUpdate();
        }

        /// <summary>
        /// Signals the worker only once MinimumLiveUpdateIntervalInMilliseconds has passed since
        /// the last signal. For example, with 100 ms, a call at 40 ms returns without signalling,
        /// and a call at 120 ms signals and restarts the timer.
        /// </summary>
        protected void CheckForceNewUpdate()
        {
            if (!measureUpdateTime.IsRunning)
            {
               measureUpdateTime.Start();
            }

            if (measureUpdateTime.Elapsed.TotalMilliseconds < MinimumLiveUpdateIntervalInMilliseconds)
            {
                return;
            }
            
            this.liveUpdateAutoResetEvent.Set();

            measureUpdateTime.Restart();
        }

        /// <summary>
        /// The notification type is updated even when the task is already running, so the worker
        /// uses it on its next wake.
        /// </summary>
        protected void CheckLiveUpdateTaskRunning(NotifyAction notifyAction = NotifyAction.UpdateMaximum)
        {
            this.liveUpdateNotificationType = notifyAction;
            if (this.liveUpdateTask == null)
            {
                this.liveUpdateCancelation = new System.Threading.CancellationTokenSource();
                this.liveUpdateTask = System.Threading.Tasks.Task.Factory.StartNew(
                    () => { this.LiveUpdate(); });
            }
        }

        public void UpdateAllToMaximum()
        {
            this.NotifyAllPresentersToUpdate(NotifyAction.UpdateMaximum);
        }

        /// <summary>
        /// Disables inspection for the lane starting at the current repeat.
        /// </summary>
        public  void rmwAddLaneInspectionDisabledBookmarkOnCurrentPosition(int laneNumber)
        {
            this.AddLaneInspectionOffPosition(laneNumber, this.Position);
        }

        /// <summary>
        /// Closes the lane's disabled interval one repeat before Position, matching the Position -
        /// 1 used for waste stops.
        /// </summary>
        public  void rmwAddLaneInspectionEnabledBookmarkOnCurrentPosition(int laneNumber)
        {
            this.AddLaneInspectionOnPosition(laneNumber, this.Position - 1);
        }

        /// <summary>
        /// A null result from the feature store means nothing was added, so the last event and
        /// presenters stay unchanged.
        /// </summary>
        public void AddFeatureDefects(InspectionDefectType defectTypes, ILaneImageDefectMatrix defectMatrix,
            int eventStorageIndex = 0, int defectStorageIndex = 0)
        {
            var eventDef = m_FeatureDefects.Add(Position, defectMatrix, defectStorageIndex, eventStorageIndex, defectTypes);
            if (eventDef != null)
            {
                StoreLastEventPosition(eventDef, Position, eventStorageIndex);
                NotifyAllPresentersToUpdate(NotifyAction.Invalidate);
            }
        }

        /// <summary>
        /// Replaces this object's content with a filtered copy of source. Clear runs first, which
        /// also cancels the live update task and raises the clear counter.
        /// </summary>
        public void AssignFrom(ILanesFilter lanesFilter, DefectsData source)
        {
            Clear();

            Maximum = source.Maximum;
            Minimum = source.Minimum;
            Position = 0;
            Bookmarks.AssignFrom(source.Bookmarks);
            CustomBookmarks.AssignFrom(source.CustomBookmarks);
            Defects.AssignFrom(source.Defects, lanesFilter);
            FeatureDefects.AssignFrom(source.FeatureDefects, lanesFilter);

            foreach (var lanePair in lanesFilter.LanesToLoad)
            {
                var sourceLaneIndex = lanePair.Item1;
                var index = sourceLaneIndex;
                // Uses the source lane index on both sides, and copies a lane only when both
                // arrays are long enough for it.
                if (LaneOffOn.Length > index && source.LaneOffOn.Length > sourceLaneIndex)
                    LaneOffOn[index].AddRange(source.LaneOffOn[sourceLaneIndex]);
                if (LaneWaste.Length > index && source.LaneWaste.Length > sourceLaneIndex)
                    LaneWaste[index].AddRange(source.LaneWaste[sourceLaneIndex]);
            }

            WebWaste.AddRange(source.WebWaste);
            Workflow.AssignFrom(source.Workflow, lanesFilter);
            // The repeat error list is rebuilt for the target roll's lane count after the workflow
            // data is in place.
            RepeatErrors.InitializeErrors(lanesFilter.Roll.RepeatConfig.LaneCount);
        }

        /// <summary>
        /// Notifies presenters before and after emptying the stores, so views drop their state
        /// first and then redraw from the empty data.
        /// </summary>
        public virtual void Clear()
        {
            liveUpdateCancelation?.Cancel();
            Interlocked.Increment(ref m_ClearCounter);
            NotifyAllPresentersToUpdate(NotifyAction.Invalidate);
            m_Defects.Clear();
            foreach (var te in _trackEvents)
            {
                te.Clear();
                te.ResetLocalChanges();
            }

            foreach (var laneWaste in m_LaneWaste)
            {
                laneWaste.Clear();
                laneWaste.ResetLocalChanges();
            }

            foreach (var laneInspectionOnOff in m_LaneOffOn)
            {
                // A lane whose last off interval is still open is still inspection-disabled. That
                // state survives the clear as a new [0, MaxValue] interval; lanes with no
                // intervals or a closed last interval end up empty.
                bool infiniteLaneStopDisabled = true;
                if (laneInspectionOnOff.Count == 0)
                {
                    infiniteLaneStopDisabled = false;
                }
                else
                {
                    var lastInspectionOff = laneInspectionOnOff[laneInspectionOnOff.Count - 1];
                    if (lastInspectionOff.Stop != double.MaxValue)
                    {
                        infiniteLaneStopDisabled = false;
                    }
                    else
                    {
                        infiniteLaneStopDisabled = true;
                    }
                }

                laneInspectionOnOff.Clear();
                laneInspectionOnOff.ResetLocalChanges();
                if (infiniteLaneStopDisabled)
                {
                    laneInspectionOnOff.Add(new LaneDisabledStartStop{Start = 0, Stop = double.MaxValue});
                    laneInspectionOnOff.IncrementLocalChanges();
                }
            }

            m_FeatureDefects.Clear();
            m_WebWaste.Clear();
            Workflow?.Clear();
            CustomBookmarks.Clear();
            Bookmarks.Clear(true);
            Position = 0;
            Minimum = Maximum = 0;
            ResetLastUsedIndicies();
            NotifyAllPresentersToUpdate(NotifyAction.Invalidate);
        }

        /// <summary>
        /// Truncates all data back to the given repeat and sets Position and Maximum to it. Lists
        /// are walked from the end so that RemoveAt does not shift entries not yet checked.
        /// </summary>
        public virtual void ResetTo(int repeat)
        {
            Interlocked.Increment(ref m_ClearCounter);
            NotifyAllPresentersToUpdate(NotifyAction.Invalidate);
            m_Defects.ResetTo(repeat);
            foreach (var trackEvent in _trackEvents)
            {
                for (var j = trackEvent.Count - 1; j >= 0; j--)
                {
                    if (trackEvent[j].DefectPosition >= repeat)
                    {
                        trackEvent.RemoveAt(j);
                    }
                }

                trackEvent.ResetLocalChanges();
            }

            foreach (var laneWaste in m_LaneWaste)
            {
                for (var j = laneWaste.Count - 1; j >= 0; j--)
                {
                    // Waste that starts after the repeat is dropped, and waste that reaches it is
                    // cut at repeat - 1. For example, with repeat 200, [100, 300] becomes [100,
                    // 199].
                    if (laneWaste[j].Start > repeat)
                    {
                        laneWaste.RemoveAt(j);
                    }
                    else if (laneWaste[j].Stop >= repeat)
                    {
                        laneWaste[j].Stop = repeat - 1;
                    }
                }

                laneWaste.ResetLocalChanges();
            }

            foreach (var laneInspectionOnOff in m_LaneOffOn)
            {
                for (var j = laneInspectionOnOff.Count - 1; j >= 0; j--)
                {
                    if (laneInspectionOnOff[j].Start > repeat)
                    {
                        laneInspectionOnOff.RemoveAt(j);
                    }
                    else if (laneInspectionOnOff[j].Stop >= repeat)
                    {
                        // Unlike waste, a disabled interval that reaches the repeat is reopened
                        // rather than cut, so the lane stays disabled from its start onward; for
                        // example, [100, 300] becomes [100, MaxValue].
                        laneInspectionOnOff[j].Stop = double.MaxValue;
                    }
                }

                laneInspectionOnOff.ResetLocalChanges();
            }

            for (var j = m_WebWaste.Count - 1; j >= 0; j--)
            {
                if (m_WebWaste[j].Start > repeat)
                {
                    m_WebWaste.RemoveAt(j);
                }
                else if (m_WebWaste[j].Stop >= repeat)
                {
                    m_WebWaste[j].Stop = repeat - 1;
                }
            }

            m_WebWaste.ResetLocalChanges();
            CustomBookmarks.TruncateListAtRepeat(repeat);
            Bookmarks.TruncateToRepeat(repeat);
            // Position and Maximum are set before SetLastUsedIndicies runs on the truncated data.
            Maximum = Position = repeat;
            SetLastUsedIndicies();
            NotifyAllPresentersToUpdate(NotifyAction.Invalidate);
        }

        /// <summary>
        /// Reads the .tbp file next to the roll's rollmap.wbp into this object. A null roll gives
        /// an empty path, for which File.Exists returns false, and a missing file is skipped.
        /// </summary>
        public  void LoadWasteAndBookmarks(IRollTicket roll)
        {
            var file = GenerateCompleteWorkflowDataPath(roll);
            file = Path.ChangeExtension(file, ".tbp");

            if (File.Exists(file))
            {
                using (var fs = new FileStream(file, FileMode.Open))
                {
                    using (var br = new BinaryReader(fs))
                    {
                        BinaryTypeIO io = new BinaryTypeIO(RegisterKnownBinaryTubeScanTypes.Instance);
                        io.ReadStart(br);
                        (this as IBinaryAccess).BinaryRead(io, br, 0);
                    }
                }
            }

            // Logged whether or not a file was read.
            log.Info("Waste and bookmarks loaded for roll {0}.", roll);
        }

        /// <summary>
        /// Collects defects at the position from both stores, inspection defects first.
        /// </summary>
        internal IEnumerable<LaneError> GetAllDefectsOnRepeat(double defectPosition, int activeLanes)
        {
            var result = new List<LaneError>();
            result.AddRange(Defects.GetAllDefectsOnRepeat(defectPosition, activeLanes));
            result.AddRange(m_FeatureDefects.GetAllDefectsOnRepeat(defectPosition, activeLanes));
            return result;
        }

        /// <summary>
        /// Loads only the Workflow part from rollmap.wbp. Any failure is logged and swallowed, so a
        /// damaged file does not stop the roll from opening.
        /// </summary>
        public  void LoadWorkflow(IRollTicket roll)
        {
            var file = GenerateCompleteWorkflowDataPath(roll.AbsoluteDirectory);
            try
            {
                if (File.Exists(file))
                {
                    using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read))
                    {
                        using (var br = new BinaryReader(fs))
                        {
                            BinaryTypeIO io = new BinaryTypeIO(RegisterKnownBinaryTubeScanTypes.Instance);
                            io.ReadStart(br);
                            //skip values for version
                            br.ReadInt16();
                            br.ReadInt16();
                            (Workflow as IBinaryAccess).BinaryRead(io, br, (Workflow as IBinaryBase).Version);
                        }
                    }
                    // Rebuilt only after a successful read of an existing file.
                    RepeatErrors.InitializeErrors(roll.RepeatConfig.LaneCount);
                    log.Info("Workflow data from path {0} loaded for roll {1}.", file, roll);
                }
            }
            catch (Exception e)
            {
                log.Warn(e, "Error loading workflow data. User waste zones and accepted errors are lost.");
            }
        }

        /// <summary>
        /// Returns true when there is nothing to save (no workflow, no roll, or an empty roll), and
        /// returns false only when writing throws.
        /// </summary>
        public  bool SaveWorkflow(IRollTicket roll)
        {
            if (Workflow == null || roll == null || roll.IsEmpty)
            {
                return true;
            }

            try
            {
                var file = GenerateCompleteWorkflowDataPath(roll.AbsoluteDirectory);

                var io = new BinaryTypeIO(RegisterKnownBinaryTubeScanTypes.Instance);

                // FileMode.Create replaces any existing rollmap.wbp.
                using (var fs = new FileStream(file, FileMode.Create))
                {
                    using (var br = new BinaryWriter(fs))
                    {
                        io.WriteStart(br);
                        io.BinaryWrite(br, Workflow);
                    }
                }

                log.Info("Workflow changes for roll \"{0}\" successfully saved to \"{1}\"", roll, file);
                return true;
            }
            catch (Exception e)
            {
                log.Warn(e, "Error saving workflow data of roll {0}", roll);
                return false;
            }
        }

        /// <summary>
        /// Returns an empty string for a null roll, and callers treat that as a file that does not
        /// exist.
        /// </summary>
        private string GenerateCompleteWorkflowDataPath(IRollTicket roll)
        {
            if (roll == null)
            {
                return string.Empty;
            }

            var rollMapDataFilePath = roll.AbsoluteDirectory;

            return GenerateCompleteWorkflowDataPath(rollMapDataFilePath);
        }

        /// <summary>
        /// Builds the full path of rollmap.wbp inside the given directory, or returns an empty
        /// string when no directory is given.
        /// </summary>
        private string GenerateCompleteWorkflowDataPath(string pathAbsolute)
        {
            if (String.IsNullOrEmpty(pathAbsolute))
            {
                return String.Empty;
            }
            return Path.GetFullPath(Path.Combine(pathAbsolute, "rollmap.wbp"));
        }

        /// <summary>
        ///     Search for the defect closest to the passed defect position.
        ///     Defect Position gives the center of the search range.
        /// </summary>
        public  LaneError FindDefect(double defectPosition, int activeLanes)
        {
            // The feature defect store is searched only when no inspection defect is found.
            var result = m_Defects.FindDefect(defectPosition, activeLanes);
            if (result == null)
            {
                result = m_FeatureDefects.FindDefect(defectPosition, activeLanes);
            }

            return result;
        }

        /// <summary>
        ///     Search for the defect closest to and AFTER the passed defect position.
        ///     Defect Position gives the start of the search range.
        /// </summary>
        public  LaneError FindNextDefectiveRepeat(double from, int activeLanes, DefectSearchTypes findAccepted)
        {
            // Both stores are searched, and the result is the nearer of the two.
            var result = m_Defects.FindNextDefectiveRepeat(from, activeLanes, findAccepted, Workflow);
            var featureResult = m_FeatureDefects.FindNextDefectiveRepeats(from, activeLanes, findAccepted, Workflow);

            if (result == null)
            {
                return featureResult;
            }

            if (featureResult == null)
            {
                return result;
            }

            // Uses LaneError's comparison operators to return the earlier match.
            return result < featureResult ? result : featureResult;
        }

        /// <summary>
        ///     Search for the defect closest to and BEFORE the passed defect position.
        ///     Defect Position gives the start of the search range.
        /// </summary>
        public  LaneError FindPreviousDefectiveRepeat(double from, int activeLanes, DefectSearchTypes findAccepted)
        {
            var result = m_Defects.FindPreviousDefectiveRepeat(from, activeLanes, findAccepted, Workflow);
            var featureResult = m_FeatureDefects.FindPreviousDefectiveRepeat(from, activeLanes, findAccepted, Workflow);

            if (result == null)
            {
                return featureResult;
            }

            if (featureResult == null)
            {
                return result;
            }

            // Uses LaneError's comparison operators to return the later match, which is the
            // nearest before from.
            return result > featureResult ? result : featureResult;
        }

        /// <summary>
        /// Presenters are redrawn only when the workflow reports an actual change.
        /// </summary>
        public virtual bool ToggleDefect(SelectedDefect selectedDefect, int activeLanes, bool? toggleTo = default)
        {
            var changed = Workflow.ToggleDefect(selectedDefect, activeLanes, toggleTo);
            if (changed)
            {
                ExternalUpdateAllPresenters(NotifyAction.Invalidate);
            }

            return changed;
        }

        public List<LaneError> GetTrackEvents(int track, int activeLanes)
        {
            return m_FeatureDefects.GetTrackEvents(track, activeLanes);
        }

        #region Storage RWA

        /// <summary>
        /// These accessors return the live arrays and lists, not copies, so callers change this
        /// object's data directly.
        /// </summary>
        public virtual ListLaneDisabled[] LaneOffOn => m_LaneOffOn;

        public virtual InspectionDefects Defects => this.m_Defects;

        public virtual FeatureDefects FeatureDefects => m_FeatureDefects;

        public virtual ListLaneError[] TrackEvents => _trackEvents;

        public virtual ListLaneWaste[] LaneWaste => m_LaneWaste;

        public virtual ListLaneWaste WebWaste => this.m_WebWaste;

        /// <summary>
        /// Reads fields in the order BinaryWrite writes them, and each read replaces the whole
        /// array or list rather than merging into it.
        /// </summary>
        int IBinaryAccess.BinaryRead(IBinaryTypeIO io, BinaryReader reader, short aObjectVersion)
        {

            this.Bookmarks.InspectionOffOnCollection = io.BinaryRead(reader);

            m_LaneOffOn = io.BinaryRead(reader);
            
            m_LaneWaste = io.BinaryRead(reader);

            // A stream that ends after the lane waste data still loads, and web waste then keeps
            // its current content.
            try
            {
                m_WebWaste = io.BinaryRead(reader);
            }
            catch (EndOfStreamException)
            {
            }

            // Any failure while reading custom bookmarks is ignored, and the current
            // CustomBookmarks is kept.
            try
            {
                CustomBookmarks = io.BinaryRead(reader);
            }
            catch
            {
            }

            //if we want to use custom element from the xml data we generate here, 
            //we have to return the correct value
            return _fixedStorageSize;
        }

        int IBinaryAccess.BinaryWrite(IBinaryTypeIO io, BinaryWriter writer)
        {
            io.BinaryWrite(writer, Bookmarks.InspectionOffOnCollection);
            io.BinaryWrite(writer, m_LaneOffOn);
            io.BinaryWrite(writer, m_LaneWaste);
            io.BinaryWrite(writer, m_WebWaste);
            io.BinaryWrite(writer, CustomBookmarks);

            //if we want to use custom element from the xml data we generate here, 
            //we have to return the correct value
            return _fixedStorageSize;
        }

        #endregion

        #region Fixed implementation which are required for binary writer

        /// <summary>
        /// Always reports version 0, and assigned values are ignored.
        /// </summary>
        short IBinaryBase.Version
        {
            get { return 0; }
            set { }
        }

        bool IBinaryBase.IsFixedSize => false;

        int IBinaryBase.StorageSize => _fixedStorageSize;

        #endregion

        #region Level 3 functions public
        /// <summary>
        /// True when either the inspection store or the feature store holds any defect.
        /// </summary>
        public bool HasDefects => m_Defects.Count > 0 || m_FeatureDefects.HasDefects;

        /// <summary>
        /// Forwards the counters from the ReadAllMachineCounters handler. With no handler, it
        /// returns Undefined, zero counts, an empty lane array and a running machine.
        /// </summary>
        public virtual void GetAllMachineCounters(out bool machineStopped, out ProductionStateID aCurrentProductionState, out int aClearCounter, out double aPosition, out int aRepeatCounterTotal, out int aLabelCounterTotal, out int aGoodLabelCounterTotal, out int aDefectiveLabelCounterTotal, out int aGoodRepeatCounterTotal, out int aDefectiveRepeatCounterTotal, out LaneProcessingState[] laneStates)
        {
            if (ReadAllMachineCounters != null)
            {
                ReadAllMachineCounters(out machineStopped,
                    out aCurrentProductionState, out aRepeatCounterTotal, out aLabelCounterTotal,
                    out aGoodLabelCounterTotal, out aDefectiveLabelCounterTotal,
                    out aGoodRepeatCounterTotal, out aDefectiveRepeatCounterTotal, out laneStates);
            }
            else
            {
                aCurrentProductionState = ProductionStateID.Undefined;
                aRepeatCounterTotal = 
                    aLabelCounterTotal = 
                        aGoodLabelCounterTotal = 
                            aDefectiveLabelCounterTotal = 
                                aGoodRepeatCounterTotal = 
                                    aDefectiveRepeatCounterTotal = 0;
                laneStates = Array.Empty<LaneProcessingState>();
                machineStopped = false;
            }

            // Position and the clear counter come from this object whether or not a handler
            // exists.
            aPosition = this.Position;
            aClearCounter = this.m_ClearCounter;
        }
        /// <summary>
        /// Combines the change masks of all track event lists, lane waste lists and lane off/on
        /// lists with bitwise OR into one value per group.
        /// </summary>
        public virtual void GetUpdateMasks(out InspectionDefectsUpdateMasks inspectionDefectsUpdateMasks, out FeatureDefectsUpdateMasks featureDefectsUpdateMasks, out long aTrackEventsUpdateMask, out long aLaneWasteUpdateMask, out long aLaneOffOnUpdateMask)
        {
            inspectionDefectsUpdateMasks = this.m_Defects.GetUpdatedMasks();
            featureDefectsUpdateMasks = this.m_FeatureDefects.GetUpdateMasks();

            aTrackEventsUpdateMask = 0L;
            for (var traceCounter = 0; traceCounter < this._trackEvents.Length; traceCounter++)
            {
                aTrackEventsUpdateMask |= this._trackEvents[traceCounter].GetRemoteMask();
            }

            aLaneWasteUpdateMask = 0L;
            for (var laneCounter = 0; laneCounter < this.m_LaneWaste.Length; laneCounter++)
            {
                aLaneWasteUpdateMask |= this.m_LaneWaste[laneCounter].GetRemoteMask();
            }

            aLaneOffOnUpdateMask = 0L;
            for (var laneCounter = 0; laneCounter < this.m_LaneOffOn.Length; laneCounter++)
            {
                aLaneOffOnUpdateMask |= this.m_LaneOffOn[laneCounter].GetRemoteMask();
            }
        }

        #endregion
    }
}
