using NLog;
using JalbeNix.ServiceRegistry;
using JalbeNix.Signaling.Interface;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Signals;
using TubeSystem.Objects;

namespace JalbeNix.QLink.Services
{
    /// <summary>
    /// Queue for inspection with enqueued signals.
    /// </summary>
    internal class QLinkSignalQueue : IEnumerable<IQLinkSignal>
    {
        /// <summary>
        /// This class is used to log. The log will be written to the logger-configured text file and shown in the log viewer UI.
        /// <para>You can set the log level to write more or less logs to the file. <b>Trace</b> means more logs and <b>Error</b> means fewer logs.</para>
        /// </summary>
        private static Logger log = LogManager.GetCurrentClassLogger();

        #region Fields

        /// <summary>
        /// Keyed by repeat, so at most one signal exists per repeat; EnqueueWorkflowSignal merges
        /// types and lane masks of signals landing on the same repeat.
        /// </summary>
        private SortedList<int, QLinkSignal> m_Signals;
        private ISignalQueue m_SignalQueue = ServiceExtensions.Services[ServiceType.SignalQueue] as ISignalQueue;
        private IQLinkRewinderSettings m_RewinderSettings = ServiceExtensions.Settings[SettingsType.QLinkRewinder] as IQLinkRewinderSettings;
        private IRollSettings m_RollSettings = ServiceExtensions.Settings[SettingsType.Roll] as IRollSettings;
        private IIOControlSettings m_IOControlSettings = ServiceExtensions.Settings[SettingsType.IOControl] as IIOControlSettings;
        private IPlacementSettings m_PlacementSettings = ServiceExtensions.Settings[SettingsType.Placement] as IPlacementSettings;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        public QLinkSignalQueue(int capacity)
        {
            m_Signals = new SortedList<int, QLinkSignal>(capacity);
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Number of signals in queue.
        /// </summary>
        public int Count { get => m_Signals.Count; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Called from here when a roll is synced.
        /// </summary>
        /// <param name="defectsData">DefectsData available when roll synced.</param>
        /// <param name="activeLanes">Number of active lanes.</param>
        public void PopulateQueue(RewinderDefectsData defectsData, int activeLanes)
        {
            // Every sync rebuilds the queue from scratch, so signals from an earlier sync never
            // leak into this one.
            Clear();

            for (int lane = 0; lane < activeLanes; lane++)
            {
                // Excluded lanes get neither defect nor auto waste signals. User waste and
                // inspection-off signals are still added below for all lanes.
                if (!defectsData.Workflow.UserLaneState[lane].HasFlag(LaneState.UserDisabled))
                {
                    var unAcceptedLaneDefects = defectsData.Defects.GetAllDefectsFromLane(lane).Where(p => !p.Accepted);
                    CalculateLaneDefectsSignals(unAcceptedLaneDefects, defectsData, lane);
                    CalculateLaneDefectsSignals(defectsData.GetAllFeatureDefectsFromLane(lane), defectsData, lane);

                    if (m_RewinderSettings.CreateAutoWasteSignals)
                    {
                        CalculateAutoWasteSignals(defectsData, lane);
                    }
                }
            }

            CalculateUserWasteSignals(defectsData);
            CalculateInspectionOffSignals(defectsData);
            // CleanUpWaste must run after all signals exist, because it walks them in repeat order
            // and needs the waste start and end markers already in place.
            CleanUpWaste();

            // Trigger qlink when the defect is "current repeat count + images per lane" before the corresponding waste zone for proper operation.
            int imagesPerLane = m_RollSettings.ImagesPerLane;

            // Offset by one because a waste zone at the position of a defect could hide the defect.
            // What happens is we stop the repeat count from being incremented and the next repeat count is the repeat count we received 2 repeats ago.
            // Until we send a signal the repeat count will keep incrementing internally.
            // So we are checking the repeat count one repeat ahead so we can't miss defects in this situation..
            double repeatCountIfCameraWasPlacedAtInspectionStart = defectsData.Position + 1;

            if (!m_IOControlSettings.RewinderControlForCurrentModeEnabled && m_IOControlSettings.DefectControlForCurrentModeEnabled)
            {
                // With only defect control active the look-ahead uses the camera-to-target
                // distance instead of the single repeat. For example, Position 100, CameraToTarget
                // 8 and CameraToDefect 3 give 105.
                repeatCountIfCameraWasPlacedAtInspectionStart = defectsData.Position + (m_PlacementSettings.CameraToTarget_repeats - m_PlacementSettings.CameraToDefectRepeats);
            }

            // Waste signals get a further margin. With WorkflowToWasteOffset 2, a camera position
            // of 101 means waste signals before repeat 99 are dropped.
            double repeatCountIfWasteZonesAreReachedAtInspectionStart = repeatCountIfCameraWasPlacedAtInspectionStart - m_RewinderSettings.WorkflowToWasteOffset_Repeats;

            for (int i = 0, len = m_Signals.Count; i < len; i++)
            {
                QLinkSignal signal = m_Signals.Values[i];

                // Signals behind the look-ahead position are already passed and are not sent to
                // the signal queue, though they stay in m_Signals for display.
                if (repeatCountIfCameraWasPlacedAtInspectionStart > signal.Repeat)
                {
                    continue;
                }

                if (signal.SignalType.HasFlag(SignalTypes.QLinkWaste) &&
                    repeatCountIfWasteZonesAreReachedAtInspectionStart > signal.Repeat)
                {
                    continue;
                }

                // Signals whose lanes were all cleared are not sent. CleanUpWaste normally removes
                // them already.
                if (!signal.LaneMask.IsEmpty)
                {
                    var s = m_SignalQueue.CreateSignal(signal.Repeat, imagesPerLane, signal.SignalType);
                    s.LaneMask = signal.LaneMask;
                    m_SignalQueue.Add(s);
                }
            }

            LogSignals();
        }

        /// <summary>
        /// Walks signals in ascending repeat order, keeping a running mask of lanes currently
        /// inside a waste zone. Plain signals inside that zone lose those lanes, and any signal
        /// left with no lanes is removed.
        /// </summary>
        private void CleanUpWaste()
        {
            LaneType currentWasteFlag = 0;

            foreach (var signal in m_Signals.Values)
            {
                if (signal.SignalType.HasFlag(SignalTypes.QLinkWasteStart))
                {
                    currentWasteFlag |= signal.LaneMask;
                }
                else if (signal.SignalType.HasFlag(SignalTypes.QLinkWasteStop))
                {
                    currentWasteFlag &= ~signal.LaneMask;
                }
                else if (signal.SignalType.HasFlag(SignalTypes.QLinkWaste))
                {
                    // A steady waste signal covers its own repeat only (signals on that repeat are
                    // merged into it), so it leaves the running mask as it is and keeps its lanes.
                }
                else if (!currentWasteFlag.IsEmpty)
                {
                    signal.LaneMask &= ~currentWasteFlag;
                }
            }

            // This cleans up the signals that have 0 lanes set
            for (int i = m_Signals.Count - 1; i >= 0; i--)
            {
                if (m_Signals.Values[i].LaneMask.IsEmpty)
                {
                    m_Signals.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Called from here and from <see cref="QLinkSignalService"/> to log potential signals after a roll has been synced.
        /// </summary>
        public void LogSignals()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"QLink signal queue: {m_Signals.Count} Signals in queue");

            foreach (var s in m_Signals.Values)
            {
                sb.AppendLine($"\t{s.ToString()}");
            }

            log.Info(sb.ToString());
        }

        private void CalculateInspectionOffSignals(DefectsData defectsData)
        {
            if (!m_RewinderSettings.StopForNotInspected)
            {
                return;
            }

            int count = 0;
            foreach (var inspectionOff in defectsData.Bookmarks.InspectionOffOnCollection)
            {
                // The range is clamped to 0..Maximum so signals are never placed before the roll
                // start or past its end.
                var off = inspectionOff.Off < 0 ? 0 : inspectionOff.Off;
                var on = inspectionOff.On > defectsData.Maximum ? defectsData.Maximum : inspectionOff.On;

                // No separate start is created when the off point already lies inside an active
                // user waste zone, since that zone already holds the rewinder.
                if (!defectsData.Workflow.UserWasteZoneCollection.Any(p => off >= p.Start && off <= p.Stop && !p.Ignore(defectsData.Workflow.UserLaneState)))
                {
                    EnqueueWorkflowSignal(off, SignalTypes.QLinkWasteStart);
                    log.Info("Created inspection off signal at {0}.", (int)off);
                    ++count;
                }

                if (!defectsData.Workflow.UserWasteZoneCollection.Any(p => on >= p.Start && on <= p.Stop && !p.Ignore(defectsData.Workflow.UserLaneState)))
                {
                    EnqueueWorkflowSignal(on, SignalTypes.QLinkWasteStop);
                    log.Info("Created inspection on signal at {0}.", (int)on);
                    ++count;
                }
            }

            log.Info("Created {0} inspection zone signals", count);
        }

        private void CalculateUserWasteSignals(DefectsData defectsData)
        {
            if (m_RewinderSettings.SteadyWasteSignal)
            {
                CreateSteadyWasteSignals(defectsData);
            }
            else
            {
                CreateStartEndWasteSignals(defectsData);
            }
        }

        /// <summary>
        /// One signal per repeat from Start up to but not including Stop. For example, Start 10 and
        /// Stop 13 give signals at 10, 11 and 12.
        /// </summary>
        private void CreateSteadyWasteSignals(DefectsData defectsData)
        {
            int count = 0;

            foreach (var userWasteZone in defectsData.Workflow.UserWasteZoneCollection)
            {
                if (userWasteZone.Ignore(defectsData.Workflow.UserLaneState))
                {
                    continue;
                }

                int stop = (int)userWasteZone.Stop;
                for (int i = (int)userWasteZone.Start; i < stop; i++)
                {
                    EnqueueWorkflowSignal(i, SignalTypes.QLinkWaste, userWasteZone.LaneMask);
                    ++count;
                }

                log.Info("Created steady user waste zone from {0} to {1}.", (int)userWasteZone.Start, stop);
            }

            log.Info("Created {0} user waste zone signals.", count);
        }

        private void CreateStartEndWasteSignals(DefectsData defectsData)
        {
            int count = 0;
            var stopForNotInspected = m_RewinderSettings.StopForNotInspected;

            foreach (var userWasteZone in defectsData.Workflow.UserWasteZoneCollection)
            {
                if (userWasteZone.Ignore(defectsData.Workflow.UserLaneState))
                {
                    continue;
                }

                LaneType signalLaneMask = userWasteZone.LaneMask;

                // A start is skipped when it falls inside another active user zone, so overlapping
                // zones keep one continuous hold. The reference comparison excludes the zone
                // itself.
                if (!defectsData.Workflow.UserWasteZoneCollection.Any(p => userWasteZone.Start >= p.Start && userWasteZone.Start <= p.Stop && !p.Ignore(defectsData.Workflow.UserLaneState) && userWasteZone != p))
                {
                    // When inspection-off signals are enabled, a start strictly inside an
                    // inspection-off stretch is left to that stretch's own signals.
                    if (!stopForNotInspected || !defectsData.Bookmarks.InspectionOffOnCollection.Any(inspection => userWasteZone.Start > inspection.Off && userWasteZone.Start < inspection.On))
                    {
                        EnqueueWorkflowSignal(userWasteZone.Start, SignalTypes.QLinkWasteStart, signalLaneMask);
                        log.Info("Created user waste zone start signal at {0}.", (int)userWasteZone.Start);
                        ++count;
                    }
                }

                if (!defectsData.Workflow.UserWasteZoneCollection.Any(p => userWasteZone.Stop >= p.Start && userWasteZone.Stop <= p.Stop && !p.Ignore(defectsData.Workflow.UserLaneState) && userWasteZone != p))
                {
                    if (!stopForNotInspected || !defectsData.Bookmarks.InspectionOffOnCollection.Any(inspection => userWasteZone.Stop > inspection.Off && userWasteZone.Stop < inspection.On))
                    {
                        EnqueueWorkflowSignal(userWasteZone.Stop, SignalTypes.QLinkWasteStop, signalLaneMask);
                        log.Info("Created user waste zone stop signal at {0}.", (int)userWasteZone.Stop);
                        ++count;
                    }
                }
            }

            log.Info("Created {0} user waste zone signals.", count);
        }

        private void CalculateAutoWasteSignals(DefectsData defectsData, int lane)
        {
            var steadyWasteSignal = m_RewinderSettings.SteadyWasteSignal;
            var defects = defectsData.Defects.GetAllDefectsFromLane(lane);
            var userWasteZones = defectsData.Workflow.UserWasteZoneCollection.ToArray();
            var laneWaste = defectsData.LaneWaste[lane].ToArray();

            int count = 0;
            foreach (var waste in laneWaste)
            {
                // Zones fully outside 0..Maximum, and zones whose defects are accepted, give no
                // signal.
                if (waste.Start >= defectsData.Maximum ||
                    waste.Stop <= 0 ||
                    waste.IsAccepted(defects))
                {
                    continue;
                }

                // This writes the clamped Stop back into the LaneWaste entry itself, so the change
                // persists past this call.
                waste.Stop = waste.Stop > defectsData.Maximum ? defectsData.Maximum : waste.Stop;
                var (exposedRangeStart, exposedRangeStop) = waste.GetExposedRange(userWasteZones, lane);

                // Zones whose exposed range is fully covered by user waste zones are skipped.
                if (exposedRangeStop - exposedRangeStart <= 0)
                {
                    continue;
                }

                int start = (int)(waste.Start >= 0 ? waste.Start : 0);
                int stop = (int)waste.Stop;

                if (steadyWasteSignal)
                {
                    // on steady waste create a waste zone for every repeat in the waste zone range = zone needs a least 1 repeat
                    for (int i = start; i <= stop; i++)
                    {
                        EnqueueWorkflowSignal(i, SignalTypes.QLinkWaste, LaneType.Get(lane));
                        ++count;
                        log.Info("Created signal for auto waste zone from {0} to {1} in lane {2}.", start, stop, lane);
                    }
                }
                else // if no steady waste signal, only create a signal at beginning and one on end of waste zone
                {
                    // A start is sent only when the zone spans more than one repeat. For example,
                    // start 5 and stop 6 give an end signal only.
                    if (stop - start > 1)
                    {
                        EnqueueWorkflowSignal(start, SignalTypes.QLinkWasteStart, LaneType.Get(lane));
                        ++count;
                    }

                    // even if no waste needed at this position, we need to create signal for end so we know when to stop holding states
                    EnqueueWorkflowSignal(stop, SignalTypes.QLinkWasteStop, LaneType.Get(lane));
                    ++count;

                    log.Info("Created signals for auto waste zone start at {0} and stop at {1} in lane {2}.", start, stop, lane);
                }
            }

            log.Info("Created {0} auto waste signals.", count);
        }

        private void CalculateLaneDefectsSignals(IEnumerable<LaneError> errors, DefectsData defectsData, int lane)
        {
            int count = 0;
            foreach (var error in errors)
            {
                // A user zone covers this defect if the defect's lane is within its lane range or
                // the zone spans the whole web. Boundaries count as inside.
                var userWasted = defectsData.Workflow.UserWasteZoneCollection.Any(item => item.Start <= error.DefectPosition && item.Stop >= error.DefectPosition && ((item.LaneStart <= lane && item.LaneStop >= lane) || item.IsWebZone));
                var wasted = defectsData.LaneWaste[lane].Any(item => item.Start <= error.DefectPosition && item.Stop >= error.DefectPosition);
                if (!userWasted && !wasted) // only create a signal when not wasted
                {
                    SignalTypes signalTypes = 0;
                    if (error.DefectType.HasFlag(InspectionDefectType.WebBreak))
                    {
                        // A web break also marks the signal to ignore one signal after waste ends.
                        signalTypes |= SignalTypes.Break | SignalTypes.IgnoreOneSignalAfterWasteEnds;
                    }
                    if (error.DefectType.HasFlag(InspectionDefectType.SplicePlus))
                    {
                        signalTypes |= SignalTypes.SplicePlus;
                    }
                    if (error.DefectType.HasFlag(InspectionDefectType.SpliceMinus))
                    {
                        signalTypes |= SignalTypes.SpliceMinus;
                    }
                    if (error.DefectType.HasFlag(InspectionDefectType.TemporarySplice))
                    {
                        signalTypes |= SignalTypes.TemporarySplice;
                    }
                    if (error.DefectType.HasFlag(InspectionDefectType.EndOfWeb))
                    {
                        signalTypes |= SignalTypes.EndOfWeb;
                    }

                    // A defect with none of these types still gets a signal, carrying only QLink,
                    // which is added in the constructor.
                    EnqueueWorkflowSignal(error.DefectPosition, signalTypes, error.LaneMask);
                    ++count;
                    log.Trace("Created single defect signal for repeat {0} in lane {1} of type {2}.", (int)error.DefectPosition, error.Lane, error.DefectType);
                }
            }

            log.Info("Created {0} single defect signals.", count);
        }

        /// <summary>
        /// The repeat is truncated to int, so 12.9 and 12.1 both land on repeat 12 and merge. A
        /// merged signal keeps the union of both lane masks and both type sets.
        /// </summary>
        public void EnqueueWorkflowSignal(double repeatIndex, SignalTypes signalType, LaneType laneMask)
        {
            QLinkSignal signal = new QLinkSignal((int)repeatIndex, laneMask, signalType);
            if (m_Signals.ContainsKey(signal.Repeat))
            {
                QLinkSignal existingSignal = m_Signals[signal.Repeat];
                signalType |= existingSignal.SignalType;
                signal.SignalType = signalType;
                signal.LaneMask |= existingSignal.LaneMask;
                // The old entry is removed before adding because SortedList.Add throws on a
                // duplicate key.
                m_Signals.Remove(signal.Repeat);
            }

            m_Signals.Add(signal.Repeat, signal);
        }

        public void EnqueueWorkflowSignal(double repeatIndex, SignalTypes signalType)
        {
            // Without a lane mask the signal applies to every lane (all 64 bits set).
            EnqueueWorkflowSignal(repeatIndex, signalType, ulong.MaxValue);
        }

        /// <summary>
        /// Called on roll load and from <see cref="QLinkSignalService"/>.
        /// </summary>
        public void Clear()
        {
            m_Signals.Clear();
        }

        public IEnumerator<IQLinkSignal> GetEnumerator()
        {
            return m_Signals.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion Methods
    }
}
