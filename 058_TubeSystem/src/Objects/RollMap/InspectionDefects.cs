/*
 * Groups lane-based defect entries into three size buckets and presents them as one collection.
 * Add routes each entry by its DefectSize, and most queries fan out to Small, Medium and Large and
 * then merge the results. Next, previous and current searches keep the candidate nearest the
 * reference position through GetClosestDefect. Counts and lists add up or concatenate the buckets,
 * and mouse hit-testing keeps the candidate closest to the cursor. IsInverted records whether
 * Invert has been called an odd number of times since the last Clear. Exceptions in the position
 * searches are logged at Info level and turn into a null result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
using JalbeNix.ServiceRegistry;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeStorage.Binary;
using TubeSystem.Workflow;

namespace TubeSystem.Objects.RollMap
{
    public class InspectionDefects
    {
        private static Logger log = LogManager.GetCurrentClassLogger();
        private static readonly ILaneService m_LaneService =
            ServiceExtensions.Services[ServiceType.Lane] as ILaneService;


        /// <summary>
        /// The buckets start empty; they are settable, but every method here dereferences them
        /// without a null check.
        /// </summary>
        public InspectionDefects()
        {
            Small = new LaneBasedEntries();
            Medium = new LaneBasedEntries();
            Large = new LaneBasedEntries();
        }

        /// <summary>
        /// Flipped by Invert and reset by Clear; GetAllDefectsFromLane reads it.
        /// </summary>
        public bool IsInverted { get; private set; }

        public LaneBasedEntries Small { get; set; }
        public LaneBasedEntries Medium { get; set; }
        public LaneBasedEntries Large { get; set; }

        /// <summary>
        /// An entry whose size is none of the three buckets is silently dropped.
        /// </summary>
        public void Add(LaneError d)
        {
            LaneBasedEntries disList;
            switch (d.DefectSize)
            {
                case LaneDefectSize.Small:
                    disList = Small;
                    break;

                case LaneDefectSize.Medium:
                    disList = Medium;
                    break;

                case LaneDefectSize.Large:
                    disList = Large;
                    break;

                default:
                    return;
            }

            disList.AddToLane(d);
        }

        /// <summary>
        /// Each call flips IsInverted, so two calls leave it false again.
        /// </summary>
        public void Invert(double maximum, int activeLanes)
        {
            Small.Invert(maximum, activeLanes);
            Medium.Invert(maximum, activeLanes);
            Large.Invert(maximum, activeLanes);
            IsInverted = !IsInverted;
        }

        public void Clear()
        {
            Small.Clear();
            Medium.Clear();
            Large.Clear();
            IsInverted = false;
        }

        /// <summary>
        /// Compares the last entry of each bucket by position. Because the comparison is strict,
        /// ties keep the earlier bucket. For example, Small at 12.0, Medium at 12.0 and Large at
        /// 9.5 return the Small entry.
        /// </summary>
        internal LaneError GetLastDefect()
        {
            LaneError maxPositioned = null;
            var defSmall = Small.GetLastEntry();
            if (defSmall != null)
            {
                maxPositioned = defSmall;
            }

            var defMedium = Medium.GetLastEntry();
            if (defMedium != null)
            {
                if (maxPositioned == null || defMedium.DefectPosition > maxPositioned.DefectPosition)
                {
                    maxPositioned = defMedium;
                }
            }

            var defLarge = Large.GetLastEntry();
            if (defLarge != null)
            {
                if (maxPositioned == null || defLarge.DefectPosition > maxPositioned.DefectPosition)
                {
                    maxPositioned = defLarge;
                }
            }

            return maxPositioned;
        }

        /// <summary>
        /// Only the Small bucket is serialised; lane is passed through to it.
        /// </summary>
        public Stream RemoteToBinaryStreamWithLast(BinaryTypeIO io, int from, int lane)
        {
            return Small.RemoteToBinaryStreamWithLast(io, from, lane);
        }

        /// <summary>
        /// Returns the first hit in Small, Medium, Large order rather than the nearest one, so a
        /// Small match hides Medium and Large matches at the same position.
        /// </summary>
        internal LaneError FindDefect(double pos, int activeLanes)
        {
            try
            {
                var error = Small.FindDefect(pos, activeLanes);
                if (error != null)
                {
                    return error;
                }

                error = Medium.FindDefect(pos, activeLanes);
                if (error != null)
                {
                    return error;
                }

                error = Large.FindDefect(pos, activeLanes);
                if (error != null)
                {
                    return error;
                }
            }
            catch (Exception x)
            {
                // The exception is logged and the method falls through to return null, so callers
                // cannot tell a failure from no match.
                log.Info(x, "Could not find a defect at position {0} with {1} active lanes", pos, activeLanes);
            }

            return null;
        }

        /// <summary>
        /// Each bucket supplies its own previous candidate (or null), and the one closest to
        /// refDefectPosition wins.
        /// </summary>
        internal LaneError FindPreviousDefectiveRepeat(double refDefectPosition, int activeLanes,
            DefectSearchTypes findAccepted, DefectWorkflowData workflow)
        {
            try
            {
                LaneError[] prevRepeats =
                {
                    Small.FindPreviousDefectiveRepeat(refDefectPosition, activeLanes, findAccepted, workflow),
                    Medium.FindPreviousDefectiveRepeat(refDefectPosition, activeLanes, findAccepted, workflow),
                    Large.FindPreviousDefectiveRepeat(refDefectPosition, activeLanes, findAccepted, workflow)
                };
                return GetClosestDefect(prevRepeats, refDefectPosition);
            }
            catch (Exception x)
            {
                log.Info(x, "Could not find previous defect from position {0} with {1} active lanes",
                    refDefectPosition, activeLanes);
            }

            return null;
        }

        /// <summary>
        /// Clear runs first and resets IsInverted to false; the source's IsInverted is not copied.
        /// </summary>
        public void AssignFrom(InspectionDefects defects, ILanesFilter laneFilter)
        {
            Clear();
            Small.AssignFrom(defects.Small, laneFilter);
            Medium.AssignFrom(defects.Medium, laneFilter);
            Large.AssignFrom(defects.Large, laneFilter);
        }

        /// <summary>
        /// Same merge as the previous search, applied to each bucket's next candidate.
        /// </summary>
        internal LaneError FindNextDefectiveRepeat(double refDefectPosition, int activeLanes,
            DefectSearchTypes findAccepted, DefectWorkflowData workflow)
        {
            try
            {
                LaneError[] nextRepeats =
                {
                    Small.FindNextDefectiveRepeat(refDefectPosition, activeLanes, findAccepted, workflow),
                    Medium.FindNextDefectiveRepeat(refDefectPosition, activeLanes, findAccepted, workflow),
                    Large.FindNextDefectiveRepeat(refDefectPosition, activeLanes, findAccepted, workflow)
                };
                return GetClosestDefect(nextRepeats, refDefectPosition);
            }
            catch (Exception x)
            {
                log.Info(x, "Could not find next defect from position {0} with {1} active lanes", refDefectPosition,
                    activeLanes);
            }

            return null;
        }

        internal void ResetTo(int repeat)
        {
            Small.ResetTo(repeat);
            Medium.ResetTo(repeat);
            Large.ResetTo(repeat);
        }

        internal InspectionDefectsUpdateMasks GetUpdatedMasks()
        {
            return new InspectionDefectsUpdateMasks
            {
                Small = Small.GetRemoteUpdateMasks(),
                Medium = Medium.GetRemoteUpdateMasks(),
                Large = Large.GetRemoteUpdateMasks()
            };
        }

        /// <summary>
        /// Each bucket picks its own candidate for the lane and the mouse position, and the static
        /// helper then keeps the nearest of the three that passes every bound.
        /// </summary>
        public LaneError GetLaneNearestErrorByMouseCoordinates(int lane, double leftViewBounds, double rightViewBounds,
            double min, double max, double logicalToPhysicalDir, double leftMouseSide, double rightMouseSide,
            double startSiteValues, double repeatOffset, double mousePositionX, double selectionPrecision,
            out double errorPosition)
        {
            var defects = new[]
            {
                Small.GetLaneErrorByMouseCoordinates(lane, leftViewBounds, rightViewBounds, min, max,
                    logicalToPhysicalDir, leftMouseSide, rightMouseSide, startSiteValues, repeatOffset, mousePositionX,
                    selectionPrecision),
                Medium.GetLaneErrorByMouseCoordinates(lane, leftViewBounds, rightViewBounds, min, max,
                    logicalToPhysicalDir, leftMouseSide, rightMouseSide, startSiteValues, repeatOffset, mousePositionX,
                    selectionPrecision),
                Large.GetLaneErrorByMouseCoordinates(lane, leftViewBounds, rightViewBounds, min, max,
                    logicalToPhysicalDir, leftMouseSide, rightMouseSide, startSiteValues, repeatOffset, mousePositionX,
                    selectionPrecision)
            };

            return GetNearestLaneErrorByMouseCoordinates(leftViewBounds, rightViewBounds, min, max,
                logicalToPhysicalDir, leftMouseSide, rightMouseSide, startSiteValues, repeatOffset, mousePositionX,
                selectionPrecision, out errorPosition, defects);
        }

        /// <summary>
        /// A candidate is skipped when it is null, lies outside the view bounds or the [min, max]
        /// range, maps outside the mouse window, or is not strictly closer to the mouse than
        /// selectionPrecision. errorPosition stays -1 when nothing passes.
        /// </summary>
        private static LaneError GetNearestLaneErrorByMouseCoordinates(double leftViewBounds, double rightViewBounds,
            double min,
            double max, double logicalToPhysicalDir, double leftMouseSide, double rightMouseSide,
            double startSiteValues, double repeatOffset, double mousePositionX, double selectionPrecision,
            out double errorPosition,
            LaneError[] defects)
        {
            errorPosition = -1;
            LaneError retLaneError = null;
            for (int i = 0; i < defects.Length; i++)
            {
                var err = defects[i];

                if (err == null)
                {
                    continue;
                }

                double position = err.DefectPosition;

                if (position < leftViewBounds || position > rightViewBounds)
                {
                    continue;
                }

                if (position > max || position < min)
                {
                    continue;
                }

                // Logical position to screen x. For example, position 105, start 100, direction 2
                // and offset 10 give siteX = 5 * 2 + 10 = 20. A mouse at 23 is then 3 away, which
                // is accepted only if selectionPrecision is above 3.
                var siteX = (position - startSiteValues) * logicalToPhysicalDir + repeatOffset;

                if (siteX < leftMouseSide || siteX > rightMouseSide)
                {
                    continue;
                }

                var precision = Math.Abs(mousePositionX - siteX);
                if (precision >= selectionPrecision)
                {
                    continue;
                }

                errorPosition = position;
                retLaneError = err;
                // The threshold shrinks to the accepted distance, so a later bucket must be
                // strictly closer to replace the match; ties keep the earlier bucket.
                selectionPrecision = precision;
            }

            return retLaneError;
        }

        /// <summary>
        /// Each bucket's lane collection is cast to List&lt;LaneError&gt;; accepted entries are
        /// collected in Small, Medium, Large order.
        /// </summary>
        public List<LaneError> GetAcceptedFromLane(int lane)
        {
            var ret = new List<LaneError>();
            ret.AddRange(GetAcceptedFromLane((List<LaneError>)Small[lane]));
            ret.AddRange(GetAcceptedFromLane((List<LaneError>)Medium[lane]));
            ret.AddRange(GetAcceptedFromLane((List<LaneError>)Large[lane]));

            return ret;
        }

        public int GetDefectCountOfLane(int lane)
        {
            return ((List<LaneError>)Small[lane]).Count + ((List<LaneError>)Medium[lane]).Count +
                   ((List<LaneError>)Large[lane]).Count;
        }

        /// <summary>
        /// Allocates the result only when the first accepted entry is found, and returns a shared
        /// empty array for a null lane or when none are accepted.
        /// </summary>
        private IEnumerable<LaneError> GetAcceptedFromLane(List<LaneError> lane)
        {
            List<LaneError> lst = null;
            if (lane != null)
            {
                for (int i = 0, c = lane.Count; i < c; i++)
                {
                    var e = lane[i];
                    if (e != null && e.Accepted)
                    {
                        if (lst == null)
                        {
                            // The capacity is the number of entries left from the first accepted
                            // one onwards; for example, a first hit at index 2 of 10 reserves 8,
                            // which no later add can exceed.
                            lst = new List<LaneError>(lane.Count - i);
                        }

                        lst.Add(e);
                    }
                }
            }

            if (lst != null)
            {
                return lst;
            }

            return Array.Empty<LaneError>();
        }

        /// <summary>
        /// When inverted, InvertEntries(0, 0) is called on the new list while it is still empty.
        /// The bucket entries are then appended in Small, Medium, Large order.
        /// </summary>
        public ListLaneError GetAllDefectsFromLane(int lane)
        {
            var faults = new ListLaneError();
            if (IsInverted)
            {
                faults.InvertEntries(0, 0);
            }

            faults.AddRange(Small[lane]);
            faults.AddRange(Medium[lane]);
            faults.AddRange(Large[lane]);
            return faults;
        }

        /// <summary>
        /// Concatenates the three buckets' matches without removing duplicates.
        /// </summary>
        internal IEnumerable<LaneError> GetAllDefectsOnRepeat(double defectPosition, int activeLanes)
        {
            var errors = new List<LaneError>();
            errors.AddRange(Small.GetAllDefectsOnRepeat(defectPosition, activeLanes));
            errors.AddRange(Medium.GetAllDefectsOnRepeat(defectPosition, activeLanes));
            errors.AddRange(Large.GetAllDefectsOnRepeat(defectPosition, activeLanes));
            return errors;
        }

        /// <summary>
        /// Each item goes through Add, so items of an unknown size are dropped.
        /// </summary>
        public void AddRange(IList<LaneError> ld)
        {
            foreach (var d in ld)
            {
                Add(d);
            }
        }

        /// <summary>
        /// Looks only in the lane list of the bucket that matches the entry's size; an unknown size
        /// returns false without searching.
        /// </summary>
        public bool Contains(LaneError d, int lane)
        {
            LaneBasedEntries disList;
            switch (d.DefectSize)
            {
                case LaneDefectSize.Small:
                    disList = Small;
                    break;

                case LaneDefectSize.Medium:
                    disList = Medium;
                    break;

                case LaneDefectSize.Large:
                    disList = Large;
                    break;

                default:
                    return false;
            }

            return ((List<LaneError>)disList[lane]).Contains(d);
        }

        /// <summary>
        /// Duplicates from the buckets are kept, as the called method's name states.
        /// </summary>
        internal IList<LaneError> GetAllRepeats(int activeLanes)
        {
            var defects = new List<LaneError>();
            defects.AddRange(Small.GetAllEntriesUnsortedWithDuplicates(activeLanes));
            defects.AddRange(Medium.GetAllEntriesUnsortedWithDuplicates(activeLanes));
            defects.AddRange(Large.GetAllEntriesUnsortedWithDuplicates(activeLanes));
            return defects;
        }

        /// <summary>
        /// Toggles only the first entry in that lane and bucket whose position equals
        /// defectPosition exactly; no match or an unknown size does nothing.
        /// </summary>
        internal void ToggleDefect(int lane, double defectPosition, LaneDefectSize defectSize, bool accepted)
        {
            LaneBasedEntries disList = null;
            switch (defectSize)
            {
                case LaneDefectSize.Small:
                    disList = Small;
                    break;

                case LaneDefectSize.Medium:
                    disList = Medium;
                    break;

                case LaneDefectSize.Large:
                    disList = Large;
                    break;

                default:
                    return;
            }

            var entries = disList[lane];
            var defect = entries.FirstOrDefault(d => d.DefectPosition == defectPosition);
            if (defect != null)
            {
                defect.Toggle(accepted);
            }
        }

        /// <summary>
        /// Each bucket's next entry on the lane is collected, and the one closest to position wins.
        /// </summary>
        internal LaneError GetNextDefect(int lane, double position)
        {
            LaneError[] defects =
            {
                Small.GetNextDefect(lane, position),
                Medium.GetNextDefect(lane, position),
                Large.GetNextDefect(lane, position)
            };
            return GetClosestDefect(defects, position);
        }

        /// <summary>
        /// Picks the smallest absolute distance to pos and skips null slots. Because the comparison
        /// is strict, ties keep the earlier slot. For example, with pos 50 and candidates 53, null
        /// and 47, both are 3 away and the first is returned. If every slot is null, the result is
        /// null.
        /// </summary>
        private LaneError GetClosestDefect(LaneError[] defects, double pos)
        {
            LaneError ret = null;
            double minDev = Double.MaxValue;
            foreach (LaneError d in defects)
            {
                if (d == null)
                {
                    continue;
                }

                double dev = Math.Abs(d.DefectPosition - pos);
                if (dev < minDev)
                {
                    ret = d;
                    minDev = dev;
                }
            }

            return ret;
        }

        /// <summary>
        /// Per-bucket previous-or-current entries, merged by distance like the other searches.
        /// </summary>
        internal LaneError GetPreviousOrCurrentDefectOfLane(int lane, double pos)
        {
            LaneError[] defects =
            {
                Small.GetPreviousOrCurrentDefectOfLane(lane, pos),
                Medium.GetPreviousOrCurrentDefectOfLane(lane, pos),
                Large.GetPreviousOrCurrentDefectOfLane(lane, pos)
            };
            return GetClosestDefect(defects, pos);
        }

        public int Count => Small.Count + Medium.Count + Large.Count;

        /// <summary>
        /// Any size outside the three buckets counts as zero.
        /// </summary>
        public int GetDefectCountOfLaneBySize(int lane, LaneDefectSize defectSize)
        {
            switch (defectSize)
            {
                case LaneDefectSize.Small:
                    return ((List<LaneError>)Small[lane]).Count;

                case LaneDefectSize.Medium:
                    return ((List<LaneError>)Medium[lane]).Count;

                case LaneDefectSize.Large:
                    return ((List<LaneError>)Large[lane]).Count;
            }

            return 0;
        }

        /// <summary>
        /// Only InspectionDefect returns a count; NoDefect and every other type give 0.
        /// </summary>
        public int GetDefectCountOfLaneByCategory(int lane, InspectionDefectType defectType)
        {
            switch (defectType)
            {
                case InspectionDefectType.InspectionDefect:
                    return GetDefectCountOfLane(lane);
                case InspectionDefectType.NoDefect:
                    break;
            }

            return 0;
        }

        /// <summary>
        /// For a known size this returns the bucket's own lane collection rather than a copy; other
        /// sizes get a new empty list.
        /// </summary>
        public ListLaneError GetAllDefectsFromLaneByDefectSize(int lane, LaneDefectSize size)
        {
            switch (size)
            {
                case LaneDefectSize.Small:
                    return Small[lane];

                case LaneDefectSize.Medium:
                    return Medium[lane];

                case LaneDefectSize.Large:
                    return Large[lane];
            }

            return new ListLaneError();
        }
    }
}
