/*
 * Keeps the feature defects for a roll map in one of two stores, chosen by the
 * ShowFeaturesOnDefectLanes setting. When the setting is on, entries go into the per-lane storage
 * inherited from LaneBasedEntries. When it is off, they go into one list shared by all lanes, and
 * every access to that list is guarded by the list's SyncRoot. Nearly every add, query and
 * maintenance method checks the cached flag and then either delegates to the base class or works
 * on the single list under the lock. Only the constructor that takes a defect type creates the
 * list, the lock and the filter and subscribes to setting changes, so instances that use the
 * single-list path must be built with it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeStorage.Binary;
using TubeSystem.Workflow;

namespace TubeSystem.Objects.RollMap
{
    public class FeatureLanes : LaneBasedEntries
    {
        /// <summary>
        /// Both services are resolved from the registry when the instance is created; the 'as' cast
        /// gives null rather than throwing if the registered object has another type.
        /// </summary>
        private readonly IRollMapSettings m_RollMapSettings =
            ServiceExtensions.Settings[SettingsType.RollMap] as IRollMapSettings;
        private readonly ILaneService m_LaneService =
            ServiceExtensions.Services[ServiceType.Lane] as ILaneService;

        /// <summary>
        /// Holds the features for all lanes when they are not shown on lanes; each entry keeps its
        /// own lane index.
        /// </summary>
        private ListLaneError m_SingleFeatureLane;
        /// <summary>
        /// The list's SyncRoot is used as the lock, so every read or write of m_SingleFeatureLane
        /// in this class takes this object first.
        /// </summary>
        private object m_SingleFeatureLaneLock;
        /// <summary>
        /// Cached copy of the setting, read once at construction and refreshed by
        /// OnRollMapSettingsChanged; it decides which store each call uses.
        /// </summary>
        private bool m_ShowFeaturesOnLane;
        /// <summary>
        /// Built from the constructor's defect types and passed to GetDefectMask wherever this
        /// class derives a lane mask from a defect matrix.
        /// </summary>
        private ImageDefectMatrixFilter m_DefectMatrixFilter;
        private InspectionDefectType m_InspectionDefectType;

        public FeatureLanes()
        {
        }

        public FeatureLanes(InspectionDefectType defectTypes)
        {
            m_SingleFeatureLane = new ListLaneError(10000, 1);
            m_SingleFeatureLaneLock = ((ICollection)m_SingleFeatureLane).SyncRoot;
            m_DefectMatrixFilter = ImageDefectMatrixFilter.CreateFilter(defectTypes);
            m_ShowFeaturesOnLane = m_RollMapSettings.ShowFeaturesOnDefectLanes;
            // The handler only refreshes the cached flag. Entries already stored stay in the store
            // they were added to, and later calls read whichever store the new value selects.
            m_RollMapSettings.PropertyChanged += OnRollMapSettingsChanged;
            m_InspectionDefectType = defectTypes;
        }

        private void OnRollMapSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IRollMapSettings.ShowFeaturesOnDefectLanes))
            {
                m_ShowFeaturesOnLane = m_RollMapSettings.ShowFeaturesOnDefectLanes;
            }
        }

        /// <summary>
        /// Shifts the defect mask right once per iteration and counts the shifts in lane, so lane
        /// is the bit offset of the position being tested. An entry is created for each shift where
        /// the shifted mask meets LANE_INNER. The loop stops when the shifted mask equals NONE. The
        /// method returns the entry made last, or null if no position matched.
        /// </summary>
        internal new LaneError Add(double repeatNumber, ILaneImageDefectMatrix defectMatrix, int defectStorageIndex,
            int eventStorageIndex)
        {
            LaneError lastFeature = null;
            var defectMask = defectMatrix.GetDefectMask(m_DefectMatrixFilter);
            int lane = 0;
            for (LaneType lm = defectMask.LaneMask; lm != LaneType.NONE; lm = (LaneType)((ulong)lm >> 1))
            {
                if ((lm & LaneType.LANE_INNER) != LaneType.NONE)
                {
                    // In single-list mode, one entry is still made per matching lane, so a defect
                    // that spans several lanes appears several times in the shared list.
                    if (m_ShowFeaturesOnLane)
                    {
                        lastFeature = new LaneError(lane, -1, repeatNumber, defectMatrix, defectStorageIndex,
                            eventStorageIndex)
                        { DefectType = m_InspectionDefectType };
                        AddToLane(lastFeature);
                    }
                    else
                    {
                        lastFeature = new LaneError(lane, -1, repeatNumber, defectMatrix, defectStorageIndex,
                            eventStorageIndex)
                        { DefectType = m_InspectionDefectType };
                        lock (m_SingleFeatureLaneLock)
                        {
                            m_SingleFeatureLane.Add(lastFeature);
                            // The add and the change counter are updated inside one lock, so a
                            // reader holding the lock never sees one without the other.
                            m_SingleFeatureLane.IncrementLocalChanges();
                        }
                    }
                }

                lane++;
            }

            return lastFeature;
        }

        internal void Add(LaneError e)
        {
            var defectMask = e.DefectMatrix
                .GetDefectMask(m_DefectMatrixFilter);

            // This overload routes an entry that is already built, using the same flag as the
            // first Add, without checking any lane mask.
            if (m_ShowFeaturesOnLane)
            {
                AddToLane(e);
                return;
            }

            lock (m_SingleFeatureLaneLock)
            {
                m_SingleFeatureLane.Add(e);
                m_SingleFeatureLane.IncrementLocalChanges();
            }
        }

        /// <summary>
        /// In single-list mode the first entry whose position equals pos exactly wins, whatever its
        /// lane; activeLanes is ignored there.
        /// </summary>
        internal override LaneError FindDefect(double pos, int activeLanes)
        {
            if (m_ShowFeaturesOnLane)
            {
                return base.FindDefect(pos, activeLanes);
            }

            lock (m_SingleFeatureLaneLock)
            {
                return m_SingleFeatureLane.FirstOrDefault(p => p.DefectPosition == pos);
            }
        }

        /// <summary>
        /// In single-list mode lane is ignored and the first entry in list order with a position
        /// greater than position is returned.
        /// </summary>
        internal override LaneError GetNextDefect(int lane, double position)
        {
            if (m_ShowFeaturesOnLane)
            {
                return base.GetNextDefect(lane, position);
            }

            lock (m_SingleFeatureLaneLock)
            {
                return m_SingleFeatureLane.FirstOrDefault(d => d.DefectPosition > position);
            }
        }

        /// <summary>
        /// In single-list mode this takes the last entry in list order at or before pos, ignoring
        /// lane.
        /// </summary>
        internal override LaneError GetPreviousOrCurrentDefectOfLane(int lane, double pos)
        {
            if (m_ShowFeaturesOnLane)
            {
                return base.GetPreviousOrCurrentDefectOfLane(lane, pos);
            }

            lock (m_SingleFeatureLaneLock)
            {
                return m_SingleFeatureLane.LastOrDefault(x => x.DefectPosition <= pos);
            }
        }

        internal override void ResetTo(int repeat)
        {
            if (m_ShowFeaturesOnLane)
            {
                base.ResetTo(repeat);
            }
            else
            {
                lock (m_SingleFeatureLaneLock)
                {
                    m_SingleFeatureLane.ResetTo(repeat);
                }
            }
        }

        /// <summary>
        /// In single-list mode the mask comes from the shared list alone.
        /// </summary>
        internal override long GetRemoteUpdateMasks()
        {
            if (m_ShowFeaturesOnLane)
            {
                return base.GetRemoteUpdateMasks();
            }

            lock (m_SingleFeatureLaneLock)
            {
                return m_SingleFeatureLane.GetRemoteMask();
            }
        }

        public override void Invert(double maximum, int lanes)
        {
            if (m_ShowFeaturesOnLane)
            {
                base.Invert(maximum, lanes);
            }
            else
            {
                lock (m_SingleFeatureLaneLock)
                {
                    m_SingleFeatureLane.InvertEntries(maximum, lanes);
                }
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it after the lock is
        /// released.
        /// </summary>
        public override List<LaneError> GetAllEntriesUnsortedWithDuplicates(int activeLanes)
        {
            if (m_ShowFeaturesOnLane)
            {
                return base.GetAllEntriesUnsortedWithDuplicates(activeLanes);
            }

            lock (m_SingleFeatureLaneLock)
            {
                return new List<LaneError>(m_SingleFeatureLane);
            }
        }

        /// <summary>
        /// In lane mode this returns the base indexer's collection directly. In single-list mode it
        /// recomputes each entry's lane mask and tests bit (1 &lt;&lt; lane); for example, lane 3
        /// tests mask 0x8. The result is an array built inside the lock.
        /// </summary>
        public IEnumerable<LaneError> GetAllDefectsFromLane(int lane)
        {
            if (m_ShowFeaturesOnLane)
            {
                return this[lane];
            }

            var mask = (uint)(1 << lane);
            lock (m_SingleFeatureLaneLock)
            {
                return m_SingleFeatureLane.Where(e =>
                {
                    var defectMask = e.DefectMatrix
                        .GetDefectMask(m_DefectMatrixFilter);
                    return (defectMask.LaneMask & (LaneType)mask) != LaneType.NONE;
                }).ToArray();
            }
        }

        /// <summary>
        /// Count goes through the overridden property, so the empty check reads the same store the
        /// flag selects. An entry qualifies when its position is strictly after refPos and its
        /// Accepted, Waste or NotAccepted state is one of the findAccepted flags. With a single
        /// candidate and a finite position, the deviation check always passes, so the result is
        /// that first qualifying entry.
        /// </summary>
        internal override LaneError FindNextDefectiveRepeat(double refPos, int activeLanes,
            DefectSearchTypes findAccepted, DefectWorkflowData workflow)
        {
            if (Count == 0)
            {
                return null;
            }

            if (m_ShowFeaturesOnLane)
            {
                return base.FindNextDefectiveRepeat(refPos, activeLanes, findAccepted, workflow);
            }

            LaneError minEntry = null;
            double minDeviation = Double.MaxValue;

            LaneError entry;
            lock (m_SingleFeatureLaneLock)
            {
                // Only the search runs inside the lock; the deviation is computed from the chosen
                // entry after the lock is released.
                entry = m_SingleFeatureLane.FirstOrDefault(e =>
                    e.DefectPosition > refPos && findAccepted.HasFlag(e.GetDefectState(workflow)));
            }

            if (entry != null)
            {
                double deviation = entry.DefectPosition - refPos;
                if (deviation < minDeviation)
                {
                    minDeviation = deviation;
                    minEntry = entry;
                }
            }

            return minEntry;
        }

        /// <summary>
        /// Mirrors the next-repeat search: the last entry in list order that lies strictly before
        /// refPos and has an accepted state.
        /// </summary>
        internal override LaneError FindPreviousDefectiveRepeat(double refPos, int activeLanes,
            DefectSearchTypes findAccepted, DefectWorkflowData workflow)
        {
            if (Count == 0)
            {
                return null;
            }

            if (m_ShowFeaturesOnLane)
            {
                return base.FindPreviousDefectiveRepeat(refPos, activeLanes, findAccepted, workflow);
            }

            LaneError minEntry = null;
            double minDeviation = Double.MaxValue;

            LaneError entry;
            lock (m_SingleFeatureLaneLock)
            {
                entry = m_SingleFeatureLane.LastOrDefault(e =>
                    e.DefectPosition < refPos && findAccepted.HasFlag(e.GetDefectState(workflow)));
            }

            if (entry != null)
            {
                double deviation = refPos - entry.DefectPosition;
                if (deviation < minDeviation)
                {
                    minDeviation = deviation;
                    minEntry = entry;
                }
            }


            return minEntry;
        }

        /// <summary>
        /// In single-list mode a match needs exact equality with defectPosition, and activeLanes is
        /// not used.
        /// </summary>
        internal override IEnumerable<LaneError> GetAllDefectsOnRepeat(double defectPosition, int activeLanes)
        {
            if (m_ShowFeaturesOnLane)
            {
                return base.GetAllDefectsOnRepeat(defectPosition, activeLanes);
            }

            // Like the other branches this query runs under the lock and is copied before
            // returning.
            lock (m_SingleFeatureLaneLock)
            {
                return m_SingleFeatureLane.Where(d => d.DefectPosition == defectPosition).ToArray();
            }
        }

        /// <summary>
        /// In single-list mode the filter is not applied. The other instance's lock is held for the
        /// whole copy, this list's lock is taken per entry, and clones are appended to what this
        /// list already holds.
        /// </summary>
        internal void AssignFrom(FeatureLanes other, ILanesFilter filter)
        {
            if (m_ShowFeaturesOnLane)
            {
                base.AssignFrom(other, filter);
            }
            else
            {
                lock (other.m_SingleFeatureLaneLock)
                {
                    for (int i = 0, c = other.m_SingleFeatureLane.Count; i < c; i++)
                    {
                        var entry = other.m_SingleFeatureLane[i].Clone();
                        lock (m_SingleFeatureLaneLock)
                        {
                            m_SingleFeatureLane.Add(entry);
                        }
                    }
                }
            }
        }

        public override int Count
        {
            get
            {
                if (m_ShowFeaturesOnLane)
                {
                    return base.Count;
                }

                lock (m_SingleFeatureLaneLock)
                {
                    return m_SingleFeatureLane.Count;
                }
            }
        }

        /// <summary>
        /// Passes accepted to every entry found at exactly pos in whichever store the flag selects.
        /// </summary>
        internal void Toggle(double pos, bool accepted, int activeLanes)
        {
            foreach (var entry in GetAllDefectsOnRepeat(pos, activeLanes))
            {
                entry.Toggle(accepted);
            }
        }

        /// <summary>
        /// Both stores are emptied whatever the flag, and the change counter is reset, so flipping
        /// the setting after a Clear finds nothing left over.
        /// </summary>
        public override void Clear()
        {
            lock (m_SingleFeatureLaneLock)
            {
                m_SingleFeatureLane.Clear();
                m_SingleFeatureLane.ResetLocalChanges();
            }
            base.Clear();
        }

        /// <summary>
        /// Always serialises the shared list, whatever the flag.
        /// </summary>
        internal Stream RemoteToBinaryStreamWithLast(BinaryTypeIO io, int from)
        {
            lock (m_SingleFeatureLaneLock)
            {
                return m_SingleFeatureLane.RemoteToBinaryStreamWithLast(io, from);
            }
        }
    }
}
