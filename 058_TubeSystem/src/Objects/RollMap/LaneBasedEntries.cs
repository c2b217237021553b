using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brilato.Licensing;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.QLink;
using TubeStorage.Binary;
using TubeSystem.Workflow;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace TubeSystem.Objects.RollMap
{
    /// <summary>
    /// Holds defects per lane in a fixed set of 64 lane lists; callers pass the number of active
    /// lanes, which must not exceed 64, or the indexing throws.
    /// </summary>
    public class LaneBasedEntries
    {
        public bool Inverted { get; private set; }

        private ListLaneError[] m_EntryLanes;

        private readonly ILaneService m_LaneService = Services[ServiceType.Lane] as ILaneService;

        public LaneBasedEntries()
        {
            // Lane lists are created once here and never reallocated, so every index below 64 is
            // always non-null; Invert only swaps them.
            m_EntryLanes = new ListLaneError[64];
            for (int lane = 0; lane < m_EntryLanes.Length; lane++)
            {
                // these are allocated for the 64 lanes which we support -> we use a list to have a resizable array
                m_EntryLanes[lane] = new ListLaneError(1000, lane);
            }
        }

        /// <summary>
        /// Returns a list with entries of all lanes from first to "activeLanes". In the list still contains also duplicates in sites where there are defects on multiple lanes (saves memory). Unordered list.
        /// </summary>
        /// <param name="activeLanes">Number of lanes to retrieve, starting from first lane forwards</param>
        /// <returns></returns>
        public virtual List<LaneError> GetAllEntriesUnsortedWithDuplicates(int activeLanes)
        {
            // Entries are appended lane by lane, so the result is grouped by lane, not by
            // position; a repeat with defects on three lanes appears three times.
            var list = new List<LaneError>();
            for (var i = 0; i < activeLanes; i++)
            {
                list.AddRange(m_EntryLanes[i]);
            }
            return list;
        }

        internal virtual void ResetTo(int repeat)
        {
            foreach (var arr in m_EntryLanes)
            {
                arr.ResetTo(repeat);
            }
        }

        /// <summary>
        /// Searches the errors for a particular defect with the exact position.
        /// </summary>
        /// <param name="pos">Position to search.</param>
        /// <returns>The defect if available.</returns>
        internal virtual LaneError FindDefect(double pos, int activeLanes)
        {
            // Exact double equality is used, so the position must come from the same stored value,
            // not from a recomputed one.
            for (int lane = 0; lane < activeLanes; lane++)
            {
                var res = m_EntryLanes[lane].FirstOrDefault(p => p.DefectPosition == pos);
                if (res != null)
                    return res;
            }
            return null;
        }

        /// <summary>
        /// Searches for the previous repeat, not the previous defect. never gets previous repeats in the same lane
        /// </summary>
        /// <param name="refPos">The position to search</param>
        /// <returns></returns>
        internal virtual LaneError FindPreviousDefectiveRepeat(double refPos, int activeLanes, DefectSearchTypes findAccepted, DefectWorkflowData workflow)
        {
            LaneError closestDefect = null;
            double closestDist = double.MaxValue;
            // Each lane gives only its last entry before refPos, so the lists are assumed sorted
            // by position; the closest across lanes wins, and on a tie the higher lane is kept
            // because only a strictly smaller distance replaces it.
            for (int lane = activeLanes - 1; lane >= 0; lane--)
            {
                // An entry counts only if its workflow state is one of the flags in findAccepted;
                // an empty flag set matches only a state whose value is zero.
                var candidate = m_EntryLanes[lane].LastOrDefault(entry =>
                    entry.DefectPosition < refPos && findAccepted.HasFlag(entry.GetDefectState(workflow)));
                if (candidate != null)
                {
                    double dist = refPos - candidate.DefectPosition;
                    if (dist < closestDist)
                    {
                        closestDist = dist;
                        closestDefect = candidate;
                    }
                }
            }
            return closestDefect;
        }

        /// <summary>
        /// Searches for the next repeat, not the next defect. never gets subsequent repeats in the same lane
        /// </summary>
        /// <param name="refPos">The position to search</param>
        /// <returns></returns>
        internal virtual LaneError FindNextDefectiveRepeat(double refPos, int activeLanes, DefectSearchTypes findAccepted, DefectWorkflowData workflow)
        {
            LaneError closestDefect = null;
            double closestDist = double.MaxValue;
            // Mirror of the previous search: first entry after refPos per lane, closest wins, ties
            // keep the lower lane.
            for (int lane = 0; lane < activeLanes; lane++)
            {
                var candidate = m_EntryLanes[lane].FirstOrDefault(entry =>
                    entry.DefectPosition > refPos && findAccepted.HasFlag(entry.GetDefectState(workflow)));
                if (candidate != null)
                {
                    double dist = candidate.DefectPosition - refPos;
                    if (dist < closestDist)
                    {
                        closestDist = dist;
                        closestDefect = candidate;
                    }
                }
            }

            return closestDefect;
        }

        /// <summary>
        /// ORs the remote masks of all 64 lanes, not just the active ones.
        /// </summary>
        internal virtual long GetRemoteUpdateMasks()
        {
            long result = 0;
            for (int lane = 0; lane < m_EntryLanes.Length; lane++)
            {
                result |= m_EntryLanes[lane].GetRemoteMask();
            }
            return result;
        }

        internal void AddToLane(LaneError e)
        {
            // Entries with a lane outside 0..63 are dropped silently, and the local change count
            // is raised only for accepted entries.
            if (e.Lane >= 0 && e.Lane < m_EntryLanes.Length)
            {
                var lst = m_EntryLanes[e.Lane];
                lst.Add(e);
                lst.IncrementLocalChanges();
            }
        }

        public virtual void Clear()
        {
            foreach (var arr in m_EntryLanes)
            {
                // Clearing also resets the local change counter and the inverted flag, so a
                // cleared map counts as freshly loaded.
                arr.Clear();
                arr.ResetLocalChanges();
            }
            Inverted = false;
        }

        public virtual void Invert(double maximum, int lanes)
        {
            // A single lane has no partner to swap with, so only its positions are mirrored;
            // Inverted is left unchanged on this path.
            if (lanes == 1)
            {
                m_EntryLanes[0].InvertEntries(maximum, lanes);
                return;
            }

            // Swaps lane i with lane lanes-1-i and mirrors both. Example: with 5 lanes, 0 swaps
            // with 4 and 1 with 3, and lane 2 is handled below.
            for (int lane = 0; lane < lanes / 2; lane++)
            {
                int otherLane = lanes - lane - 1;
                var tmp = m_EntryLanes[otherLane];
                m_EntryLanes[otherLane] = m_EntryLanes[lane];
                m_EntryLanes[lane] = tmp;
                m_EntryLanes[otherLane].InvertEntries(maximum, lanes);
                m_EntryLanes[lane].InvertEntries(maximum, lanes);
            }

            // middle lane not swapped by the loop if the lane count is odd
            if (lanes % 2 > 0)
            {
                m_EntryLanes[lanes / 2].InvertEntries(maximum, lanes);
            }

            // Toggling means calling Invert twice restores the original order.
            Inverted = !Inverted;
        }

        internal void AssignFrom(LaneBasedEntries other, ILanesFilter filter)
        {
            // Clear resets Inverted to false even if other is inverted.
            Clear();
            foreach (var tuple in filter.LanesToLoad)
            {
                var index = tuple.Item1;
                var l = index;

                // Lanes of the filter outside either list are skipped rather than throwing;
                // entries are cloned so the two maps do not share LaneError objects.
                if (m_EntryLanes.Length > l && other.m_EntryLanes.Length > index)
                {
                    for (int i = 0, n = other.m_EntryLanes[index].Count; i < n; i++)
                    {
                        var entry = other.m_EntryLanes[index][i].Clone();
                        entry.Lane = l;
                        m_EntryLanes[l].Add(entry);
                    }
                }
            }
        }

        /// <summary>
        /// Gets all the defects in the specified lane.
        /// </summary>
        /// <param name="lane">The lane for which the defects shall be returned.</param>
        /// <returns>Array with all defects for the lane.</returns>
        public ListLaneError this[int lane]
        {
            get
            {
                // Returns null instead of throwing for a lane outside 0..63.
                if (lane >= 0 && lane < m_EntryLanes.Length)
                    return m_EntryLanes[lane];
                return null;
            }
        }

        public virtual LaneError GetLastEntry()
        {
            LaneError last = null;
            foreach (var e in m_EntryLanes)
            {
                var le = e.LastOrDefault();
                // Uses the last entry of each list as its largest position. If the first lane is
                // empty, last stays null and the next non-empty lane takes over.
                if (last == null || (le != null && le.DefectPosition > last.DefectPosition))
                {
                    last = le;
                }
            }
            return last;
        }

        public virtual int Count
        {
            get
            {
                var count = 0;
                for (int lane = 0; lane < m_EntryLanes.Length; lane++)
                {
                    count += m_EntryLanes[lane].Count;
                }
                return count;
            }
        }

        public LaneError GetLaneErrorByMouseCoordinates(int lane, double leftViewBounds, double rightViewBounds, double min,
            double max, double logicalToPhysicalDir, double leftMouseSide, double rightMouseSide, double startSiteValues, double repeatOffset, double mousePositionX,
            double selectionPrecision)
        {
            // The lane is not range-checked here, so an out-of-range lane throws.
            var errorsList = m_EntryLanes[lane];
            LaneError closestDefect = null;
            var errorCount = errorsList.Count;
            for (var lineCount = 0; lineCount < errorCount; lineCount++)
            {
                var lineError = errorsList[lineCount];
                double value = lineError.DefectPosition;

                //Ignore sites outside of the viewable area
                if (value >= leftViewBounds &&
                    value <= rightViewBounds &&
                    value <= max &&
                    value >= min)
                {
                    //so we get the actual position of the site
                    var sitePosition = (value - startSiteValues) * logicalToPhysicalDir + repeatOffset;

                    if (sitePosition >= leftMouseSide &&
                        sitePosition <= rightMouseSide)
                    {
                        //We want to get the tracking area with the most precision
                        var precision = sitePosition - mousePositionX;
                        if (precision < 0) precision = -precision;
                        // selectionPrecision shrinks with each match, so the entry nearest the
                        // mouse wins; on equal distance the earlier entry stays.
                        if (precision < selectionPrecision)
                        {
                            //We will return this site as the one selected
                            closestDefect = lineError;
                            selectionPrecision = precision;
                        }
                    }
                }
            }
            return closestDefect;
        }


        internal virtual IEnumerable<LaneError> GetAllDefectsOnRepeat(double defectPosition, int activeLanes)
        {
            var list = new List<LaneError>();
            for (int lane = 0; lane < activeLanes; lane++)
            {
                // Returns at most one entry per lane, using the same exact position match as
                // FindDefect.
                var e = m_EntryLanes[lane].FirstOrDefault(d => d.DefectPosition == defectPosition);
                if (e != null)
                {
                    list.Add(e);
                }
            }
            return list;
        }

        internal virtual LaneError GetNextDefect(int lane, double position)
        {
            // Relies on the lane list being sorted by position; the entry at exactly position is
            // not returned.
            return m_EntryLanes[lane].FirstOrDefault(d => d.DefectPosition > position);
        }

        internal virtual LaneError GetPreviousOrCurrentDefectOfLane(int lane, double pos)
        {
            // Unlike GetNextDefect, an entry at exactly pos is returned.
            return m_EntryLanes[lane].LastOrDefault(x => x.DefectPosition <= pos);
        }

        public virtual Stream RemoteToBinaryStreamWithLast(IBinaryListTypeIO io, int skipFirst, int lane)
        {
            return m_EntryLanes[lane].RemoteToBinaryStreamWithLast(io, skipFirst);
        }
    }
}
