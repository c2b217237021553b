/*
 * Keeps the operator's edits to one roll's defect view: a list of waste zones, a single ignore
 * zone, and a 64-entry array of per-lane flags for selection and disabling, plus the calls that
 * set or clear each defect's accepted state. Most changes take a lock, edit the shared state,
 * release it, and then ask the parent DefectsData to refresh its presenters. CheckWasteZoneUnion,
 * UnionWasteZone and ReplaceUserWasteZones work as a chain to merge an overlapping new zone into
 * existing ones. BinaryWrite and BinaryRead save and restore the zones, lane flags and accepted
 * defects, and must keep the same field order.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TubeContracts.IO;
using TubeContracts.QLink;
using TubeContracts.Rollmap;
using TubeStorage.Binary;
using TubeSystem.Workflow;
using TubeContracts;
using TubeContracts.Inspection;
using Newtonsoft.Json.Converters;
using System.Runtime.CompilerServices;

namespace TubeSystem.Objects
{
    public class DefectWorkflowData : IBinaryAccess
    {
        /// <summary>
        /// Three-way value for a boolean setting: set it false, set it true, or flip it.
        /// </summary>
        public enum ToggleBool
        {
            False,
            True,
            Toggle,
        }

        /// <summary>
        /// Owner that holds the defect lists and the roll range, and refreshes presenters; nearly
        /// every method here calls back into it.
        /// </summary>
        public readonly DefectsData Parent;

        /// <summary>
        /// The only ignore zone; adding one replaces it and removing sets it to null, so there is
        /// never more than one.
        /// </summary>
        public nqUserIgnoreZone UserIgnoreZone;


        /// <summary>
        /// Set by InvertEntries and reset only by Clear, so it stays true after any number of
        /// inversions.
        /// </summary>
        private bool m_Inverted;
        public bool Inverted => m_Inverted;

        //zone where defects should not be displayed or be taken into account - controlled from user -> write to file n roll mark

        public object userWasteLock = new object();
        /// <summary>
        /// Guards the assignment of UserIgnoreZone in AddUserIgnoreZone and
        /// RemoveSelectedUserIgnoreZones.
        /// </summary>
        public object userIgnoreLock = new object();

        public readonly ListUserWasteZone UserWasteZoneCollection = new ListUserWasteZone(200);

        /// <summary>
        /// Lane flags indexed by lane number, 64 entries that start as Normal; each entry can
        /// combine UserSelected and UserDisabled. The field is readonly, yet AssignData swaps in a
        /// new array through reflection.
        /// </summary>
        public readonly LaneState[] UserLaneState = Enumerable.Repeat(LaneState.Normal, 64).ToArray();

        /// <summary>
        /// Stays -1; it is returned as the storage size, which matches IsFixedSize being false.
        /// </summary>
        private int _fixedStorageSize = -1;


        public DefectWorkflowData(DefectsData aParent)
        {
            Parent = aParent;
        }

        private LaneType ActiveLanesState
        {
            get
            {
                LaneType temp = 0;
                for (int i = 63; i > 0; i--)
                {
                    temp = (LaneType)((ulong)temp << 1);
                    temp |= (LaneType)((!UserLaneState[i].HasFlag(LaneState.UserDisabled)) ? 1ul : 0ul);
                }

                return temp;
            }
        }

        /// <summary>
        /// Delegates straight to the parent's defect lists; BinaryWrite uses it to gather each
        /// lane's accepted defects.
        /// </summary>
        public IEnumerable<LaneError> GetAcceptedFromLane(int lane)
        {
            return Parent.Defects.GetAcceptedFromLane(lane);
        }

        private void NotifyAllBookmarksPresentersToUpdate()
        {
        }

        /// <summary>
        /// Mirrors the zones and lane flags across the lane count; the waste zones do it inside the
        /// collection's own InvertEntries, under the waste lock.
        /// </summary>
        public void InvertEntries(double maximum, int lanes, bool reverseAll)
        {
            InvertWasteZones(maximum, lanes);

            InvertUserLaneStates(lanes);

            m_Inverted = true;
        }

        private void InvertWasteZones(double maximum, int lanes)
        {
            lock (userWasteLock) UserWasteZoneCollection.InvertEntries(maximum, lanes);
        }

        private void InvertUserLaneStates(int lanes)
        {
            // Swaps lane i with lane lanes-1-i for the first half of the lanes. With lanes=8 the
            // pairs are 0↔7, 1↔6, 2↔5 and 3↔4. With lanes=5 only 0↔4 and 1↔3 swap and lane 2 stays
            // put. Entries at index lanes and above are left alone, and lanes must not be larger
            // than 64.
            for (int i = 0; i < lanes / 2; i++)
            {
                int delta = lanes - i - 1;
                LaneState temp = UserLaneState[delta];
                UserLaneState[delta] = UserLaneState[i];
                UserLaneState[i] = temp;
            }
        }

        /// <summary>
        /// Builds a web zone from positions only, or a lane zone that also takes a start and stop
        /// lane, and appends it. When the zone is created selected, every existing zone is
        /// unselected first, so the new one is the only selected zone.
        /// </summary>
        public UserWasteZone AddUserWasteZone(bool isWebZone, double startPosition, double stopPosition, int startLane, int stopLane, bool IsSelected = false)
        {
            UserWasteZone zone = null;
            lock (userWasteLock)
            {
                if (IsSelected)
                {
                    int count = UserWasteZoneCollection.Count;
                    for (int i = 0; i < count; i++)
                    {
                        UserWasteZone zoneUnselect = UserWasteZoneCollection[i];
                        zoneUnselect?.Unselect();
                    }
                }
                zone = isWebZone ? new UserWasteZone(startPosition, stopPosition) 
                                { IsSelected = IsSelected}
                                 : new UserWasteZone(startPosition, stopPosition, startLane, stopLane)
                                 { IsSelected = IsSelected };
                UserWasteZoneCollection.Add(zone);
            }
            // Presenters are notified after the lock is released, so their refresh reads the
            // finished collection.
            Parent.NotifyAllPresentersToUpdate();
            NotifyAllBookmarksPresentersToUpdate();
            return zone;
        }
        
        /// <summary>
        /// Static form with no locking: the caller must hold userWasteLock when it passes the
        /// shared collection. Every entry that compares equal to zone with == is removed.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void RemoveUserWasteZone(ListUserWasteZone userWasteZoneCollection, WasteStartStop zone)
        {
            userWasteZoneCollection.RemoveAll(t => zone == t);
        }
        
        public void RemoveUserWasteZone(WasteStartStop zone)
        {
            lock (userWasteLock)
            {
                RemoveUserWasteZone(UserWasteZoneCollection, zone);
            }
            Parent.NotifyAllPresentersToUpdate();
            NotifyAllBookmarksPresentersToUpdate();
        }

        /// <summary>
        /// Static, unlocked step that swaps a group of overlapping zones for one merged zone.
        /// unionWasteZones must not be null, because Contains is called on it; CheckWasteZoneUnion
        /// returns null when nothing overlaps. Unlike AddUserWasteZone, it unselects the remaining
        /// zones by clearing IsSelected directly, not by calling Unselect.
        /// </summary>
        public static void ReplaceUserWasteZones(ListUserWasteZone userWasteZoneCollection, bool isWebZone, double startPosition, double stopPosition, List<WasteStartStop> unionWasteZones, int startlane, int stopLane, bool IsSelected = false)
        {
            userWasteZoneCollection.RemoveAll(t => unionWasteZones.Contains(t));
            if (IsSelected)
            {
                int count = userWasteZoneCollection.Count;
                for (int i = 0; i < count; i++)
                {
                    UserWasteZone zoneUnselect = userWasteZoneCollection[i];
                    if (zoneUnselect != null) zoneUnselect.IsSelected = false;
                }
            }
            UserWasteZone zone = isWebZone ? new UserWasteZone(startPosition, stopPosition) 
                { IsSelected = IsSelected }
                : new UserWasteZone(startPosition, stopPosition, startlane, stopLane) 
                { IsSelected = IsSelected };
            userWasteZoneCollection.Add(zone);
        }
        public void ReplaceUserWasteZones(bool isWebZone, double startPosition, double stopPosition, List<WasteStartStop> unionWasteZones, int startlane, int stopLane, bool IsSelected = false)
        {
            lock (userWasteLock)
            {
                ReplaceUserWasteZones(UserWasteZoneCollection, isWebZone, startPosition, stopPosition, unionWasteZones, startlane, stopLane,IsSelected);
            }
            Parent.NotifyAllPresentersToUpdate();
            NotifyAllBookmarksPresentersToUpdate();
        }

        /// <summary>
        /// Replaces the whole collection with the given zones in one locked step, so readers that
        /// take the lock never see it half-filled.
        /// </summary>
        public void SetUserWasteZones(List<UserWasteZone> userWasteZones)
        {
            lock (userWasteLock)
            {
                UserWasteZoneCollection.Clear();
                UserWasteZoneCollection.AddRange(userWasteZones);
            }
            Parent.NotifyAllPresentersToUpdate();
            NotifyAllBookmarksPresentersToUpdate();
        }

        public void UnselectUserWasteZones()
        {
            lock (userWasteLock)
            {
                int count = UserWasteZoneCollection.Count;
                for (int i = 0; i < count; i++)
                {
                    UserWasteZone zoneUnselect = UserWasteZoneCollection[i];
                    zoneUnselect?.Unselect();
                }
            }
            Parent.NotifyAllPresentersToUpdate();
            NotifyAllBookmarksPresentersToUpdate();
        }
        /// <summary>
        /// Collects the selected zones first and removes them in one RemoveAll call afterwards, so
        /// no entry is removed from the list while the loop walks it.
        /// </summary>
        public void RemoveSelectedtUserWasteZones()
        {
            lock (userWasteLock)
            {

                int count = UserWasteZoneCollection.Count;
                List<UserWasteZone> ToRemove = new List<UserWasteZone>(10);
                for (int i = 0; i < count; i++)
                {
                    UserWasteZone zoneIsSelected = UserWasteZoneCollection[i];
                    if (zoneIsSelected != null && zoneIsSelected.IsSelected)
                    {
                        ToRemove.Add(zoneIsSelected);
                    }
                }
                UserWasteZoneCollection.RemoveAll(t => (ToRemove.Contains(t)));

            }
            Parent.NotifyAllPresentersToUpdate();
            NotifyAllBookmarksPresentersToUpdate();
        }

        /// <summary>
        /// Resets the user edits: waste zones are cleared, every lane loses UserDisabled while
        /// keeping UserSelected, and the inverted mark is dropped. The ignore zone is left as it
        /// is.
        /// </summary>
        public void Clear()
        {
            ClearAllUserWasteZones();
            EnableAllLanes();
            m_Inverted = false;
        }

        public void ClearAllUserWasteZones()
        {
            lock (userWasteLock)
            {
                UserWasteZoneCollection.Clear();
            }
            Parent.NotifyAllPresentersToUpdate();
            NotifyAllBookmarksPresentersToUpdate();
        }

        /// <summary>
        /// Only the first selected zone counts. If that zone is cut out and ignoreCutOut is false,
        /// the result is false even when a later selected zone is not cut out.
        /// </summary>
        public bool HasSelectedUserWasteZones(bool ignoreCutOut = false)
        {
            if (UserWasteZoneCollection == null) return false;
            if (UserWasteZoneCollection.Count <= 0) return false;
            int count = UserWasteZoneCollection.Count;
            for (int i = 0; i < count; i++)
            {
                UserWasteZone zone = UserWasteZoneCollection[i];
                if (zone != null && zone.IsSelected)
                {
                    return ignoreCutOut || !zone.CutOut;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first zone that is selected with its left or right edge grabbed, or any lane
        /// zone (not a web zone) with its top or bottom edge grabbed. In the second case IsSelected
        /// is not checked.
        /// </summary>
        public UserWasteZone GetFirstSelectedUserWasteZone()
        {
            if (UserWasteZoneCollection == null) return null;
            if (UserWasteZoneCollection.Count <= 0) return null;
            int count = UserWasteZoneCollection.Count;
            for (int i = 0; i < count; i++)
            {
                UserWasteZone zone = UserWasteZoneCollection[i];
                if (zone != null)
                {
                    if ((zone.IsSelected && (zone.IsLeftSiteSelected || zone.IsRightSiteSelected)) || ((zone.IsTopSiteSelected || zone.IsBottomSiteSelected) && !zone.IsWebZone))
                    {
                        return zone;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the zone being dragged right now: selected, mouse down, moved since the press, and
        /// with an edge grabbed. A top or bottom edge counts only for lane zones. ResizeZone sets
        /// IsMouseMoved, which this check relies on.
        /// </summary>
        public UserWasteZone GetFirstMovedUserWasteZone()
        {
            if (UserWasteZoneCollection == null) return null;
            if (UserWasteZoneCollection.Count <= 0) return null;
            int count = UserWasteZoneCollection.Count;
            for (int i = 0; i < count; i++)
            {
                UserWasteZone zone = UserWasteZoneCollection[i];
                if (zone != null && zone.IsSelected && zone.IsMouseDown && zone.IsMouseMoved)
                {
                    if ((zone.IsLeftSiteSelected || zone.IsRightSiteSelected || (((zone.IsTopSiteSelected || zone.IsBottomSiteSelected) && !zone.IsWebZone))))
                    {
                        return zone;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Takes the first selected zone whose move has been confirmed, whatever edge state it has.
        /// </summary>
        public UserWasteZone GetFirstMoveConfirmedUserWasteZone()
        {
            if (UserWasteZoneCollection == null) return null;
            if (UserWasteZoneCollection.Count <= 0) return null;
            int count = UserWasteZoneCollection.Count;
            for (int i = 0; i < count; i++)
            {
                UserWasteZone zone = UserWasteZoneCollection[i];
                if (zone != null && zone.IsSelected && zone.IsMoveConfirmed)
                {
                    return zone;
                }
            }
            return null;
        }

        /// <summary>
        /// Moves only the grabbed edge. The left edge takes priority over the right edge, and each
        /// new position is clamped to the roll range. Example: Start 5, deltaX -10 and Minimum 0
        /// give Start 0. Top and bottom drawing Y apply only to lane zones and are not clamped. No
        /// lock is taken.
        /// </summary>
        public void ResizeZone(double deltaX, double deltaY, nqUserZone current)
        {
            if (current == null) return;
            if (current.IsLeftSiteSelected)
            {
                current.Start = AdjustToRollRange(current.Start + deltaX);
            }

            else if (current.IsRightSiteSelected)
            {
                current.Stop = AdjustToRollRange(current.Stop + deltaX);
            }

            if (!current.IsWebZone)
            {
                if (current.IsTopSiteSelected)
                {
                    current.TopDrawingY += deltaY;
                }
                else if (current.IsBottomSiteSelected)
                {
                    current.BottomDrawingY += deltaY;
                }
            }
            current.IsMouseMoved = true;

            Parent.NotifyAllPresentersToUpdate();
            NotifyAllBookmarksPresentersToUpdate();
        }

        /// <summary>
        /// Clamps into [Parent.Minimum, Parent.Maximum]. With Minimum 0 and Maximum 1000, 1200
        /// becomes 1000 and 500 is returned as it is.
        /// </summary>
        private double AdjustToRollRange(double value)
        {
            if (value < Parent.Minimum) value = Parent.Minimum;
            if (value > Parent.Maximum) value = Parent.Maximum;
            return value;
        }

        /// <summary>
        /// Returns null, not an empty list, when the collection is empty or nothing overlaps. A
        /// zone counts only if it is the same kind (web or lane) and has exactly the same start and
        /// stop lanes. It overlaps when it holds the new start, holds the new stop, or lies fully
        /// inside the new range, with bounds inclusive. Example: a new range of 15–30 matches
        /// 10–20, 25–40 and 18–22, and also matches 30–35 because the bounds touch.
        /// </summary>
        public static List<WasteStartStop> CheckWasteZoneUnion(ListUserWasteZone userWasteZoneCollection, bool isWebZone, double startPosition, double stopPosition, int startLane, int stopLane)
        {
            List<WasteStartStop> unionWasteZones = null;
            int count = userWasteZoneCollection.Count;
            if (count <= 0) return null;
            for (int i = 0; i < count; i++)
            {
                UserWasteZone zone = userWasteZoneCollection[i];
                if (isWebZone == zone.IsWebZone && startLane == zone.LaneStart && stopLane == zone.LaneStop)
                {
                    if ((zone.Start <= startPosition && zone.Stop >= startPosition) ||
                        (zone.Start <= stopPosition && zone.Stop >= stopPosition) ||
                        (zone.Start >= startPosition && zone.Stop <= stopPosition))
                    {
                        if (unionWasteZones == null) unionWasteZones = new List<WasteStartStop>();
                        unionWasteZones.Add(zone);
                    }
                }
            }
            return unionWasteZones;
        }

        public List<WasteStartStop> CheckWasteZoneUnion(bool isWebZone, double startPosition, double stopPosition, int startLane, int stopLane)
        {
            return CheckWasteZoneUnion(UserWasteZoneCollection, isWebZone, startPosition, stopPosition, startLane, stopLane);
        }

        /// <summary>
        /// Widens the new range to cover each zone that holds one of its ends. Example: 15–30 with
        /// 10–20 and 25–40 becomes 10–40, and zones that lie fully inside change nothing. This is a
        /// single pass: each zone is tested against the bounds as already widened by earlier zones
        /// in the list.
        /// </summary>
        public static void UnionWasteZone(ref double startPosition, ref double stopPosition, List<WasteStartStop> unionCollection)
        {
            foreach (WasteStartStop zone in unionCollection)
            {
                if (zone.Start <= startPosition && zone.Stop >= startPosition) startPosition = zone.Start;
                if (zone.Start <= stopPosition && zone.Stop >= stopPosition) stopPosition = zone.Stop;
            }
        }

        /// <summary>
        /// Replaces any existing ignore zone outright; a zone that overlaps the old one is not
        /// merged with it.
        /// </summary>
        public void AddUserIgnoreZone(double startPosition, double stopPosition, int startLane, int stopLane, bool IsSelected = false)
        {
            lock (userIgnoreLock)
            {
                UserIgnoreZone =  new nqUserIgnoreZone(startPosition, stopPosition, startLane, stopLane){ IsSelected = IsSelected };
            }
            Parent.NotifyAllPresentersToUpdate();
            NotifyAllBookmarksPresentersToUpdate();

        }

        /// <summary>
        /// Copies the source's edits, limited to the lanes named by the filter. Clear runs first,
        /// so lanes left out of the filter end up enabled and the earlier zones are dropped. Item1
        /// of each loaded entry is a lane index, and lane flags are copied only when that index
        /// fits this array.
        /// </summary>
        internal void AssignFrom(DefectWorkflowData source, ILanesFilter lanesFilter)
        {
            this.Clear();
            //Disable and enable lanes
            var load = lanesFilter.LanesToLoad;
            foreach (var lane in load )
            {
                if(UserLaneState.Length > lane.Item1)
                   UserLaneState[lane.Item1] = source.UserLaneState[lane.Item1];
            }
            //Disable waste zones outside the available lanes
            List<UserWasteZone> newZones = new List<UserWasteZone>();
            // Web zones are added as the same objects, so the source and this instance then share
            // them. Each lane zone is narrowed to the lowest and highest loaded lanes inside its
            // range. Example: lanes 2–6 with loaded lanes {0, 3, 5, 9} become lanes 3–5. Zones
            // with no loaded lane are dropped, and rebuilt zones come back unselected.
            foreach (var usWZ in source.UserWasteZoneCollection)
            {
                if (usWZ.IsWebZone)
                {
                    newZones.Add(usWZ);
                    continue;
                }
                int min = int.MaxValue;
                int max = int.MinValue;
                for (int i = usWZ.LaneStart; i <= usWZ.LaneStop; i++)
                {
                    foreach (var lane in load)
                    {
                        if (lane.Item1 == i)
                        {
                            min = Math.Min(lane.Item1, min);
                            max = Math.Max(lane.Item1, max);
                        }
                    }
                }
                if (min != int.MaxValue)
                {
                    var zone = new UserWasteZone(usWZ.Start, usWZ.Stop, min, max);

                    newZones.Add(zone);
                }
            }
            UserWasteZoneCollection.AddRange(newZones);
        }


        /// <summary>
        /// Clears the ignore zone whether or not it is selected.
        /// </summary>
        public void RemoveSelectedUserIgnoreZones()
        {
            lock (userIgnoreLock)
            {
                UserIgnoreZone = null;
            }
            Parent.NotifyAllPresentersToUpdate();
            NotifyAllBookmarksPresentersToUpdate();
        }

        public void ClearAllUserIgnoreZones()
        {
            lock (userWasteLock)
            {
                UserIgnoreZone = null;
            }
            Parent.NotifyAllPresentersToUpdate();
            NotifyAllBookmarksPresentersToUpdate();
        }

        public bool HasSelectedUserIgnoreZones() => UserIgnoreZone != null && UserIgnoreZone.IsSelected;        

        public nqUserIgnoreZone GetFirstSelectedUserIgnoreZone()
        {
            if (UserIgnoreZone != null && UserIgnoreZone.IsSelected)
                    return UserIgnoreZone;
            return null;
        }

        /// <summary>
        /// Unlike the waste-zone version, any grabbed edge counts here, top and bottom included,
        /// because there is no web-zone case.
        /// </summary>
        public nqUserIgnoreZone GetFirstMoveSelectedUserIgnoreZone()
        {
            if (UserIgnoreZone == null) return null;
            
            if (UserIgnoreZone.IsSelected)
            {
                if (UserIgnoreZone.IsLeftSiteSelected ||
                    UserIgnoreZone.IsRightSiteSelected ||
                    UserIgnoreZone.IsTopSiteSelected ||
                    UserIgnoreZone.IsBottomSiteSelected)
                {
                    return UserIgnoreZone;
                }
            }
            return null;
        }

        public nqUserIgnoreZone GetFirstMovedUserIgnoreZone()
        {
            if (UserIgnoreZone == null) return null;
            
            if (UserIgnoreZone.IsSelected &&
                UserIgnoreZone.IsMouseDown &&
                UserIgnoreZone.IsMouseMoved)
            {
                if (UserIgnoreZone.IsLeftSiteSelected ||
                    UserIgnoreZone.IsRightSiteSelected ||
                    UserIgnoreZone.IsTopSiteSelected ||
                    UserIgnoreZone.IsBottomSiteSelected)
                {
                    return UserIgnoreZone;
                }
            }
            return null;
        }

        /// <summary>
        /// Indices outside 0–63 are ignored without error. When unselectOthers is true, the other
        /// lanes are still unselected and presenters notified even if the lane index is invalid.
        /// </summary>
        public void SelectLane(int lane, bool unselectOthers = false)
        {
            if (unselectOthers)
            {
                UnselectAllLanes();
            }
            if (lane >= 0 && lane < UserLaneState.Length)
            {
                UserLaneState[lane] |= LaneState.UserSelected;
                Parent.NotifyAllPresentersToUpdate();
                NotifyAllBookmarksPresentersToUpdate();
            }
        }

        public void UnselectAllLanes()
        {
            for (int i = 0; i < UserLaneState.Length; i++)
            {
                UserLaneState[i] &= ~LaneState.UserSelected;
            }

            Parent.NotifyAllPresentersToUpdate();
            NotifyAllBookmarksPresentersToUpdate();
        }

        public void EnableAllLanes()
        {
            for (int i = 0; i < UserLaneState.Length; i++)
            {
                UserLaneState[i] &= ~LaneState.UserDisabled;
            }

            Parent.NotifyAllPresentersToUpdate();
            NotifyAllBookmarksPresentersToUpdate();
        }

        public void DisableSelectedLanes()
        {
            for (int i = 0; i < UserLaneState.Length; i++)
            {
                if (UserLaneState[i].HasFlag(LaneState.UserSelected))
                {
                    UserLaneState[i] |= LaneState.UserDisabled;
                }
            }

            Parent.NotifyAllPresentersToUpdate();
            NotifyAllBookmarksPresentersToUpdate();
        }

        /// <summary>
        /// Gathers the disabled lanes into a LaneType by calling Set for each one.
        /// RestoreDisabledLanes reads it back with IsSet, which makes the two a save and restore
        /// pair for the disabled flags.
        /// </summary>
        public LaneType UserDisabledLanes
        {
            get
            {
                var ld = LaneType.NONE;
                for (int i = 0; i < UserLaneState.Length; i++)
                {
                    if (UserLaneState[i].HasFlag(LaneState.UserDisabled))
                    {
                        ld.Set(i);
                    }
                }
                return ld;
            }
        }

        /// <summary>
        /// Overwrites only the UserDisabled flag of every lane from the bit set; UserSelected is
        /// kept.
        /// </summary>
        public void RestoreDisabledLanes(LaneType disabledLanes)
        {
            for (int i = 0; i < UserLaneState.Length; i++)
            {
                if (disabledLanes.IsSet(i))
                {
                    UserLaneState[i] |= LaneState.UserDisabled;
                }
                else
                {
                    UserLaneState[i] &= ~LaneState.UserDisabled;
                }
            }

            Parent.NotifyAllPresentersToUpdate();
            NotifyAllBookmarksPresentersToUpdate();
        }

        public void EnableSelectedLanes()
        {
            for (int i = 0; i < UserLaneState.Length; i++)
            {
                if (UserLaneState[i].HasFlag(LaneState.UserSelected))
                {
                    UserLaneState[i] &= ~LaneState.UserDisabled;
                }
            }

            Parent.NotifyAllPresentersToUpdate();
            NotifyAllBookmarksPresentersToUpdate();
        }

        /// <summary>
        /// Flips UserDisabled on each selected lane separately, so a mix of enabled and disabled
        /// selected lanes stays mixed, with each one reversed.
        /// </summary>
        public void ToggleSelectedLanes()
        {
            for (int i = 0; i < UserLaneState.Length; i++)
            {
                if (UserLaneState[i].HasFlag(LaneState.UserSelected))
                {
                    if (UserLaneState[i].HasFlag(LaneState.UserDisabled))
                    {
                        UserLaneState[i] &= ~LaneState.UserDisabled;
                    }
                    else
                    {
                        UserLaneState[i] |= LaneState.UserDisabled;
                    }
                }
            }

            Parent.NotifyAllPresentersToUpdate();
            NotifyAllBookmarksPresentersToUpdate();
        }

        public bool HasSelectedLane()
        {
            for (int i = 0; i < UserLaneState.Length; i++)
            {
                if (UserLaneState[i].HasFlag(LaneState.UserSelected))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// HasFlag with both flags combined is true only when a lane carries both flags, so this
        /// finds a lane that is selected and also disabled.
        /// </summary>
        public bool IsSelectedLaneDisabled()
        {
            for (int i = 0; i < UserLaneState.Length; i++)
            {
                if (UserLaneState[i].HasFlag(LaneState.UserDisabled | LaneState.UserSelected))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Toggles the accepted state of the selected defect, or of all defects on its repeat when the entire repeat is selected
        /// </summary>
        /// <returns>true if any defect was toggled</returns>
        public bool ToggleDefect(SelectedDefect selectedDefectEntry, int activeLanes, bool? toggleTo = null)
        {
            if (selectedDefectEntry == null|| selectedDefectEntry.DefectPosition<0) return false;

            // A null entry or a negative position does nothing and returns false. A single entry
            // with no LaneError also returns false.
            if (!selectedDefectEntry.EntireRepeatSelected)
            {
                // single item toggeling
                var laneError = selectedDefectEntry.LaneError;

                if (laneError != null)
                {
                    // When no target state is passed in, the defect flips to the opposite of its
                    // current Accepted value.
                    toggleTo ??= !laneError.Accepted; //toogle to inverse
                    laneError.Toggle(toggleTo.Value);
                    log.Info("Toggled defect '{0}' entry to '{1}'", selectedDefectEntry.DefectPosition, selectedDefectEntry.Accepted ? "Accepted" : "NotAccepted");
                    return true;
                }
            }
            else
            {
                // whole repeat toggeling 
                bool toggeldAny = false;
                // toggleTo is filled at most once, from the first defect on the repeat, so every
                // defect on the repeat ends in that same state. Example: first accepted and second
                // not: both end not accepted. If the repeat has no defects, the result is false.
                foreach (var error in Parent.GetAllDefectsOnRepeat(selectedDefectEntry.DefectPosition, activeLanes))
                {
                        toggleTo ??= !error.Accepted;
                        error.Toggle(toggleTo.Value); 
                        log.Info("Toggled defect '{0}' entry to '{1}'", selectedDefectEntry.DefectPosition, selectedDefectEntry.Accepted ? "Accepted" : "NotAccepted");
                        toggeldAny = true;
                }
                return toggeldAny;
            }

            return false;
        }

        /// <summary>
        /// Acts only on the ignore zone while it is selected. IsMarkedAsAcceptedState records which
        /// way the last toggle went, so repeated calls alternate between accepting and rejecting
        /// everything inside the zone. Refreshes go through ExternalUpdateAllPresenters, not
        /// NotifyAllPresentersToUpdate.
        /// </summary>
        public bool ToggleDefectsInIgnoreZone()
        {
            var ignoreZone = Parent?.Workflow.GetFirstSelectedUserIgnoreZone();  
            if (ignoreZone != null)
            {
                if (ignoreZone.IsMarkedAsAcceptedState)
                {
                    RejectDefectsInIgnoreZone(ignoreZone);
                    ignoreZone.IsMarkedAsAcceptedState = false;
                }
                else
                {
                    AcceptDefectsInIgnoreZone(ignoreZone);
                    ignoreZone.IsMarkedAsAcceptedState = true;
                }
                Parent.ExternalUpdateAllPresenters();
                log.Info("Toggle: toggle ignore zone");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Every defect whose position lies in [Start, Stop] on lanes LaneStart to LaneStop, all
        /// bounds inclusive, is set to accepted whatever its prior state.
        /// </summary>
        public void AcceptDefectsInIgnoreZone(nqUserIgnoreZone ignoreZone)
        {
            for (int lane = ignoreZone.LaneStart; lane <= ignoreZone.LaneStop; lane++)
            {
                foreach (LaneError defect in Parent.Defects.GetAllDefectsFromLane(lane)
                   .Where(i => i.DefectPosition >= ignoreZone.Start &&
                               i.DefectPosition <= ignoreZone.Stop))
                {                
                    defect.Toggle(true);
                }
            }        
        }

       //sets the defect state to not accepted when in zone
        public void RejectDefectsInIgnoreZone(nqUserIgnoreZone ignoreZone)
        {            
            for (int lane = ignoreZone.LaneStart; lane <= ignoreZone.LaneStop; lane++)
            {
                foreach (LaneError defect in Parent.Defects.GetAllDefectsFromLane(lane)
                             .Where(i => i.DefectPosition >= ignoreZone.Start &&
                                         i.DefectPosition <= ignoreZone.Stop))
                {
                    defect.Toggle(false);
                }                
            }
         }


        public bool Contains(int internalLaneNumber, int defectEntryPosition)
        {
            return FindAcceptedEntry(internalLaneNumber, defectEntryPosition) != null;
        }

        /// <summary>
        /// Filters the parent's accepted list again by Accepted and by exact position, and returns
        /// the first match or null.
        /// </summary>
        public LaneError FindAcceptedEntry(int lane, int defectPos)
        {
            return Parent.Defects.GetAcceptedFromLane(lane)
                .FirstOrDefault(t => t.Accepted && t.DefectPosition == defectPos);
        }


        /// <summary>
        /// Loads the restored state into this instance. Both fields are readonly, so plain
        /// assignment outside a constructor does not compile; reflection writes them instead. Lane
        /// and zone selection is then cleared. Each saved accepted defect is marked accepted again
        /// by lane, position and size. Feature defects also receive the inspection lane count.
        /// </summary>
        private void AssignData(ListUserWasteZone aFromUserWasteZoneCollection, LaneState[] aFromUserLaneState,
            ListLaneError[] _acceptedInspectionDefects, ListLaneError _acceptedFeatureDefects)
        {
            typeof(DefectWorkflowData).GetField("UserWasteZoneCollection", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this,  aFromUserWasteZoneCollection);
            typeof(DefectWorkflowData).GetField("UserLaneState", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this, aFromUserLaneState);

            UnselectAllLanes();
            UnselectUserWasteZones();

            for (int lane = 0; lane < _acceptedInspectionDefects.Length; lane++)
            {
                ListLaneError list = _acceptedInspectionDefects[lane];
                int count = list.Count;
                for (int i = 0; i < count; i++)
                {
                    LaneError loaded = list[i];

                    Parent.Defects.ToggleDefect(lane, loaded.DefectPosition,  loaded.DefectSize, true);
                }
            }

            Parent.FeatureDefects.ToggleDefects(_acceptedFeatureDefects, true, _acceptedInspectionDefects.Length);
        }

        #region IDefectWorkFlowBinary

        /// <summary>
        /// Leaves Parent unset, since no owner is passed in.
        /// </summary>
        protected DefectWorkflowData()
        {
        }
        /// <summary>
        /// Reads in the same order BinaryWrite writes: waste zones, lane count, lane-state string,
        /// the accepted-defect lists per lane, then feature defects.
        /// </summary>
        int IBinaryAccess.BinaryRead(IBinaryTypeIO io, BinaryReader reader, short aObjectVersion)
        {
            
            ListUserWasteZone aFromUserWasteZoneCollection = io.BinaryRead(reader);
            
            // The stored lane count is read and discarded, because the lane-state string's length
            // sets the array size.
            _ = reader.ReadInt32(); //assume 64 no matter what


            //workaround for direct assignment
            var aFromUserLaneState = Array.ConvertAll(reader.ReadString().ToCharArray(), x => (LaneState)(x-'0')).ToArray();

            // If the feature-defect block cannot be read, the error is logged and an empty list is
            // used, so the rest of the data still loads.
            ListLaneError[] _acceptedInspectionDefects = io.BinaryRead(reader);
            ListLaneError _acceptedFeatureDefects = new ListLaneError();
            try
            {
                _acceptedFeatureDefects = io.BinaryRead(reader);
            }
            catch(Exception ex)
            {
                log.Info(ex, $"Could not read accepted feature defects. Probably an outdated version of the roll database has been loaded.");
            }

            AssignData(aFromUserWasteZoneCollection, aFromUserLaneState, _acceptedInspectionDefects, _acceptedFeatureDefects);
            return _fixedStorageSize;
        }

        /// <summary>
        /// Clears lane and zone selection before writing, so a saved file never carries a
        /// selection. Both calls also notify the presenters.
        /// </summary>
        int IBinaryAccess.BinaryWrite(IBinaryTypeIO io, BinaryWriter writer)
        {
            UnselectUserWasteZones();
            UnselectAllLanes();
            io.BinaryWrite(writer, UserWasteZoneCollection);

            writer.Write(UserLaneState.Length);

            //(probably due to ListLaneState being corrupted: -> cast as string
            string attempt = new string(Array.ConvertAll(UserLaneState, x => (char)('0' + (int)x)));
            writer.Write(attempt);

            // Always writes 64 lists, lane 0 to 63, whatever the number of lanes in use; lanes
            // with no accepted defects get empty lists.
            ListLaneError[] _list = new ListLaneError[64];

            for (int lane = 0; lane < _list.Length; lane++)
            {
                _list[lane] = new ListLaneError();
                _list[lane].AddRange(GetAcceptedFromLane(lane));
            }
            io.BinaryWrite(writer, _list);
            io.BinaryWrite(writer, Parent.FeatureDefects.GetAllAcceptedDefects());

            return _fixedStorageSize;
        }
        #endregion //IDefectWorkFlowBinary

        /// <summary>
        /// Always reports version 0 and ignores any value assigned.
        /// </summary>
        short IBinaryBase.Version { get => 0; set { } }
        bool IBinaryBase.IsFixedSize => false;
        int IBinaryBase.StorageSize => _fixedStorageSize;

        static NLog.Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Hands file loading to FileStream&lt;DefectWorkflowData&gt;.ReadFile, which goes through
        /// the IBinaryAccess read path above.
        /// </summary>
        public static DefectWorkflowData LoadDefectsDataFromFile(string fullFilePath)
        {
            return FileStream<DefectWorkflowData>.ReadFile(fullFilePath);
        }
    }
}
