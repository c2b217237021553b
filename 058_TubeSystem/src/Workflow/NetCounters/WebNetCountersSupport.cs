/*
 * Computes net label counters for a web of up to 64 lanes from defect data and user waste zones.
 * Web-wide totals go in the inherited fields and per-lane totals in Lanes. calculateNetCounters
 * clears everything, splits the zones to one lane each and joins touching ones, then counts
 * defects, zone length and not-inspected labels per zone. It next counts accepted defects outside
 * zones, checks that the lane sums match the totals, and finally derives the repeat counters and
 * the active-lane bit mask. The binary read and write carry the totals, an optional roll
 * description and per-lane data, and a read raises WebNetCountersChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TubeContracts.IO;
using TubeContracts.QLink;
using TubeStorage.Binary;
using TubeSystem.Objects;
using TubeSystem.Objects.Orders;

namespace TubeSystem.Workflow.NetCounters
{
    [Serializable]
    public class WebNetCountersSupport : LaneNetCountersSupport
    {
        /// <summary>
        /// Widens each zone by 0.01 on both sides when testing defect positions. For zone [10, 20],
        /// a defect at 9.995 counts as inside while one at 9.99 does not.
        /// </summary>
        const double epsilon = 0.01;

        private int numberOfActivelanes = 0;
        private bool hasLaneInformations = false;

        /// <summary>
        /// Bit n set means lane n is not user-disabled; only the low 32 lanes have a bit.
        /// </summary>
        private uint activeLanesState = 0;

        /// <summary>
        /// Holds 64 per-lane counter objects allocated up front; BinaryRead rejects a stored lane
        /// count larger than this.
        /// </summary>
        public LaneNetCountersSupport[] Lanes = Enumerable.Range(0, 64).Select(i => new LaneNetCountersSupport()).ToArray();

        /// <summary>
        /// Starts with a no-op handler, so BinaryRead raises it without a null check.
        /// </summary>
        public event WebNetCountersSupportChangetFromClientDlg WebNetCountersChanged = new WebNetCountersSupportChangetFromClientDlg(delegate { });

        private bool transmittRollDescription = true;

        public WebNetCountersSupport()
        {
            m_RollInfo = new RollTicket();
        }

        public WebNetCountersSupport(RollTicket description)
        {
            m_RollInfo = description;
        }

        /// <summary>
        /// Replaces the roll info and sets whether BinaryWrite puts it into the stream.
        /// </summary>
        public void SetRollDescription(string aArticleID, int aRollNumber, string id, bool aActivateTramsmission = true)
        {
            m_RollInfo = new RollTicket() { ArticleID = aArticleID, RollNumber = aRollNumber, RollUniqueID = id };
            this.TransmittRollDescription = aActivateTramsmission;
        }

        public void SetRollDescription(IRollTicket ticket, bool aActivateTramsmission = true)
        {
            m_RollInfo = ticket;
            this.TransmittRollDescription = aActivateTramsmission;
        }

        public override void Clear()
        {
            base.Clear();

            foreach (var item in Lanes)
            {
                item.Clear();
            }
        }

        /// <summary>
        /// The static type of the argument picks the overload. A destination typed as
        /// LaneNetCountersSupport receives only the five base counters, while the
        /// WebNetCountersSupport overload also copies lanes, settings and repeat counters.
        /// </summary>
        public override void CopyTo(LaneNetCountersSupport dest)
        {
            base.CopyTo(dest);
        }

        public void CopyTo(WebNetCountersSupport dest)
        {
            base.CopyTo(dest);
            dest.numberOfActivelanes = numberOfActivelanes;
            dest.hasLaneInformations = hasLaneInformations;
            dest.transmittRollDescription = transmittRollDescription;
            dest.activeLanesState = activeLanesState;
            dest.NotAcceptedRepeatsInWasteZones = NotAcceptedRepeatsInWasteZones;
            dest.AcceptedRepeatsInWasteZones = AcceptedRepeatsInWasteZones;
            dest.AcceptedRepeatsNotInWasteZones = AcceptedRepeatsNotInWasteZones;
            dest.RepeatsInWasteZones = RepeatsInWasteZones;
            dest.TotalRepeatDifference = TotalRepeatDifference;

            // A null source roll info leaves dest's roll info unchanged; otherwise both refer to
            // the same object.
            if (m_RollInfo != null)
            {
                dest.m_RollInfo = m_RollInfo;
            }

            // Copies all 64 lanes, whatever NumberOfActivelanes says.
            for (int i = 0; i < this.Lanes.Length; i++)
            {
                this.Lanes[i].CopyTo(dest.Lanes[i]);
            }
        }

        public int NumberOfActivelanes
        {
            get { return numberOfActivelanes; }
            set { numberOfActivelanes = value; }
        }

        /// <summary>
        /// UWZ 
        /// </summary>
        private long NotAcceptedRepeatsInWasteZones { get; set; } = 0;

        /// <summary>
        /// UWZ
        /// </summary>
        private long AcceptedRepeatsInWasteZones { get; set; } = 0;

        /// <summary>
        /// out of UWZ
        /// </summary>
        private long AcceptedRepeatsNotInWasteZones { get; set; } = 0;

        /// <summary>
        /// UWZ 
        /// </summary>
        private long RepeatsInWasteZones { get; set; } = 0;

        /// <summary>
        /// UWZ 
        /// </summary>
        private long NotInspectedRepeatsInWasteZones { get; set; } = 0;

        public long TotalRepeatDifference { get; private set; } = 0;

        public bool HasLaneInformations 
        { 
            get { return hasLaneInformations; } 
            set { hasLaneInformations = value; } 
        }

        public bool IsLaneActive(int lane)
        {
            // Bit n of ActiveLanesState marks lane n; lanes from 32 on have no bit and count as active.
            var state = lane >= 32 || (0 != ((int)this.ActiveLanesState & (1 << lane)));
            // Without lane information, every lane counts as active.
            return !HasLaneInformations || state;
        }

        public bool TransmittRollDescription
        {
            get { return transmittRollDescription; }
            set { transmittRollDescription = value; }
        }

        public uint ActiveLanesState
        {
            get { return activeLanesState; }
            set { activeLanesState = value; }
        }

        /// <summary>
        /// Builds a new list with one single-lane zone per lane of each input zone, spreading web
        /// zones over lanes 0 to activeLanes - 1. For example, a web zone [10, 20] with 3 active
        /// lanes becomes three zones on lanes 0, 1 and 2. It then merges zones that
        /// CheckWasteZoneUnion reports as touching, until a whole pass merges nothing. After each
        /// merge the scan restarts, because the list has changed under the enumeration.
        /// </summary>
        private ListUserWasteZone SplitAndJoinZones(ListUserWasteZone aUserWasteZoneCollection, int activeLanes)
        {
            /*
             * Prerequisites:
             * - aUserWasteZoneCollection has no overlaps
             * 
             * 1 - split all wasteZones into single lane WZ
             * 2 - join the split wasteZones
             */

            var newList = new ListUserWasteZone();
            foreach (var wz in aUserWasteZoneCollection)
            {
                if (wz == null) break; // end of list

                int minLane = wz.IsWebZone ? 0 : wz.LaneStart;
                int maxLane = (wz.IsWebZone ? activeLanes - 1 : wz.LaneStop);

                for (int i = minLane; i <= maxLane; i++)
                {
                    newList.Add(new UserWasteZone()
                    {
                        Start = wz.Start,
                        Stop = wz.Stop,
                        IsWebZone = false,
                        LaneStart = i,
                        LaneStop = i,
                    });
                }
            }

            bool isDone = false;
            while (!isDone)
            {
                isDone = true;

                foreach (var wz in newList)
                {
                    //check for merge with touching zones
                    var masterZones = DefectWorkflowData.CheckWasteZoneUnion(newList, wz.IsWebZone, wz.Start, wz.Stop, wz.LaneStart, wz.LaneStop);
                    if (masterZones == null)
                        continue;

                    // A result holding only the zone itself means there is nothing to merge.
                    if (masterZones.Count == 1 && masterZones[0] == wz)
                        continue;

                    var newStart = wz.Start;
                    var newStop = wz.Stop;

                    DefectWorkflowData.UnionWasteZone(ref newStart, ref newStop, masterZones);

                    DefectWorkflowData.RemoveUserWasteZone(newList, wz);
                    DefectWorkflowData.ReplaceUserWasteZones(newList, wz.IsWebZone, newStart, newStop, masterZones, wz.LaneStart, wz.LaneStop);

                    isDone = false;
                    break;
                }
            }

            return newList;
        }

        /// <summary>
        /// Sets bit n for each lane n below NumberOfActivelanes that is not UserDisabled.
        /// NumberOfActivelanes must therefore be set first, and aUserLaneState must be at least
        /// that long. Example: three lanes with lane 1 disabled give 0b101 = 5. After 32 shifts the
        /// uint mask becomes 0, so lanes from 32 on add no bits.
        /// </summary>
        public void SetActiveLaneState(LaneState[] aUserLaneState)
        {
            uint states = 0;
            uint index = 1;
            for (int lane = 0; lane < this.NumberOfActivelanes; lane++)
            {
                states |= aUserLaneState[lane].HasFlag(LaneState.UserDisabled) ? 0 : index;
                index <<= 1;
            }

            this.ActiveLanesState = states;
        }

        /// <summary>
        /// Sums GetCount over the not-accepted defects strictly inside the epsilon-widened zone on
        /// each lane the zone covers. Each lane's share goes into that lane's counter as well as
        /// into the returned total.
        /// </summary>
        private long countNotAcceptedDefectsInUserWasteZone(DefectsData aDefects, UserWasteZone wasteZone, int activeLanes)
        {
            long count = 0;

            double zoneLowerBound = wasteZone.Start - epsilon;
            double zoneUpperBound = wasteZone.Stop + epsilon;

            int minLane = wasteZone.IsWebZone ? 0 : wasteZone.LaneStart;
            int maxLane = wasteZone.IsWebZone ? activeLanes - 1 : wasteZone.LaneStop;

            for (int laneIdx = minLane; laneIdx <= maxLane; laneIdx++)
            {
                var allDefectsOfCurrLane = aDefects.Defects.GetAllDefectsFromLane(laneIdx);
                long currLaneCount = 0;
                foreach (LaneError defect in allDefectsOfCurrLane)
                {
                    if (defect == null) break;// end of list

                    if (defect.Accepted) continue;// only not accepted defects are of interest here

                    if (defect.DefectPosition <= zoneLowerBound) continue; // defect is before zone
                    if (defect.DefectPosition >= zoneUpperBound) continue; // defect is behind zone

                    // Each defect counts as the label span GetCount finds for it, not as one.
                    currLaneCount += defect.GetCount(aDefects);
                }
                count += currLaneCount;

                Lanes[laneIdx].notAcceptedSingleDefectsInsideUwzCount += currLaneCount;
            }

            return count;
        }

        /// <summary>
        /// Works like the not-accepted count, but takes the lane's accepted defects from Workflow
        /// and adds their label spans to acceptedSingleDefectsInsideUwzCount.
        /// </summary>
        private long countAcceptedDefectsInUserWasteZone(DefectsData aDefectsData, UserWasteZone wasteZone, int activeLanes)
        {
            long labelCount = 0;

            double zoneLowerBound = wasteZone.Start - epsilon;
            double zoneUpperBound = wasteZone.Stop + epsilon;

            int minLane = wasteZone.IsWebZone ? 0 : wasteZone.LaneStart;
            int maxLane = wasteZone.IsWebZone ? activeLanes - 1 : wasteZone.LaneStop;

            for (int laneIdx = minLane; laneIdx <= maxLane; laneIdx++)
            {
                long currLaneCount = 0;
                foreach (LaneError defect in aDefectsData.Workflow.GetAcceptedFromLane(laneIdx))
                {
                    if (defect == null) break;// end of list

                    if (defect.DefectPosition <= zoneLowerBound) continue; // defect is before zone
                    if (defect.DefectPosition >= zoneUpperBound) continue; // defect is behind zone

                    currLaneCount += defect.GetCount(aDefectsData);
                }
                labelCount += currLaneCount;

                Lanes[laneIdx].acceptedSingleDefectsInsideUwzCount += currLaneCount;
            }

            return labelCount;
        }

        /// <summary>
        /// For each lane below ActiveLanes, sums the label spans of accepted defects that lie in no
        /// zone of that lane. Zones are matched by LaneStart because the joined zones cover one
        /// lane each. The lane counter is assigned rather than added to, since each lane is visited
        /// once.
        /// </summary>
        private long countAcceptedDefectsNotInUserWasteZone(ListUserWasteZone aSingleLaneUserWasteZoneCollection, DefectsData aDefectsData, int ActiveLanes)
        {
            long labelCount = 0;

            for (int laneIdx = 0; laneIdx < ActiveLanes; laneIdx++)
            {
                long currLaneCount = 0;
                foreach (LaneError defect in aDefectsData.Workflow.GetAcceptedFromLane(laneIdx))
                {
                    if (defect == null) break;// end of list

                    if (aSingleLaneUserWasteZoneCollection.Any(p => (p.LaneStart == laneIdx
                    && p.Start - epsilon < (defect.DefectPosition) && p.Stop + epsilon > (defect.DefectPosition)))) continue; // defect is within zone

                    currLaneCount += defect.GetCount(aDefectsData);
                }
                labelCount += currLaneCount;

                Lanes[laneIdx].acceptedSingleDefectsOutsideUwzCount = currLaneCount;
            }

            return labelCount;
        }

        /// <summary>
        /// Recomputes every counter from scratch. Clear removes earlier values first, because the
        /// per-zone steps only add to the counters they touch.
        /// </summary>
        public void calculateNetCounters(DefectsData aDefectsData, int aActiveLanes)
        {
            //clear old values
            this.Clear();

            //join zones that should be considered together
            ListUserWasteZone newWasteZoneCollection = SplitAndJoinZones(aDefectsData.Workflow.UserWasteZoneCollection, aActiveLanes);

            foreach (var userWasteZone in newWasteZoneCollection)
            {
                long notAcceptedCount = countNotAcceptedDefectsInUserWasteZone(aDefectsData, userWasteZone, aActiveLanes);
                long acceptedCount = countAcceptedDefectsInUserWasteZone(aDefectsData, userWasteZone, aActiveLanes);
                // Zone length in labels rounds the span up and counts both ends, so [10, 14.2]
                // gives ceil(4.2) + 1 = 6.
                long zonesLength = ((long)Math.Ceiling(userWasteZone.Stop - userWasteZone.Start)) + 1;
                long notInspectedLabels = CalculateNotInspectedLabelsInWasteZones(aDefectsData.Bookmarks.InspectionOffOnCollection, userWasteZone);

                notAcceptedSingleDefectsInsideUwzCount += notAcceptedCount;
                acceptedSingleDefectsInsideUwzCount += acceptedCount;
                zonesSpaceInLabels += zonesLength;
                // Zones from SplitAndJoinZones cover a single lane, so LaneStart names the lane
                // that receives the length.
                Lanes[userWasteZone.LaneStart].zonesSpaceInLabels += zonesLength;
                notInspectedLabelsInWasteZones += notInspectedLabels;
                Lanes[userWasteZone.LaneStart].notInspectedLabelsInWasteZones += notInspectedLabels;
            }

            //acceptedDefectsNotInUwz = count all accepted defects that are not within UWZ
            acceptedSingleDefectsOutsideUwzCount = countAcceptedDefectsNotInUserWasteZone(newWasteZoneCollection, aDefectsData, aActiveLanes);


            // Checks that the counters of lanes 0 to aActiveLanes - 1 add up to the web totals,
            // and throws InvalidOperationException on any difference. A zone on a lane at or above
            // aActiveLanes would make the sums differ, so every zone lane must lie below
            // aActiveLanes.
            long notAcceptedSingleDefectsInsideUwzCountConsistency = 0;
            long acceptedSingleDefectsInsideUwzCountConsistency = 0;
            long totalLabelWasteConsistency = 0;
            long acceptedSingleDefectsOutsideUwzCountConsistency = 0;
            for (int i = 0; i < aActiveLanes; i++)
            {
                LaneNetCountersSupport curr = this.Lanes[i];

                notAcceptedSingleDefectsInsideUwzCountConsistency += curr.notAcceptedSingleDefectsInsideUwzCount;
                acceptedSingleDefectsInsideUwzCountConsistency += curr.acceptedSingleDefectsInsideUwzCount;
                totalLabelWasteConsistency += curr.zonesSpaceInLabels;
                acceptedSingleDefectsOutsideUwzCountConsistency += curr.acceptedSingleDefectsOutsideUwzCount;
            }
            if (notAcceptedSingleDefectsInsideUwzCountConsistency != this.notAcceptedSingleDefectsInsideUwzCount)
            {
                throw new InvalidOperationException(String.Format("The whole {0} of {1} is not equal to total of {2} for all lanes.", nameof(this.notAcceptedSingleDefectsInsideUwzCount), notAcceptedSingleDefectsInsideUwzCount, notAcceptedSingleDefectsInsideUwzCountConsistency));
            }
            if (acceptedSingleDefectsInsideUwzCountConsistency != this.acceptedSingleDefectsInsideUwzCount)
            {
                throw new InvalidOperationException(String.Format("The whole {0} of {1} is not equal to total of {2} for all lanes.", nameof(this.acceptedSingleDefectsInsideUwzCount), acceptedSingleDefectsInsideUwzCount, acceptedSingleDefectsInsideUwzCountConsistency));
            }
            if (totalLabelWasteConsistency != this.zonesSpaceInLabels)
            {
                throw new InvalidOperationException(String.Format("The whole lostSpace of {0} is not equal to total of {1} for all lanes.", this.zonesSpaceInLabels, totalLabelWasteConsistency));
            }
            if (acceptedSingleDefectsOutsideUwzCountConsistency != this.acceptedSingleDefectsOutsideUwzCount)
            {
                throw new InvalidOperationException(String.Format("The whole {0} of {1} is not equal to total of {2} for all lanes.", nameof(this.acceptedSingleDefectsOutsideUwzCount), acceptedSingleDefectsOutsideUwzCount, acceptedSingleDefectsOutsideUwzCountConsistency));
            }

            CalculateRepeatCounters(aDefectsData, newWasteZoneCollection);

            // NumberOfActivelanes is set before SetActiveLaneState, which loops up to it.
            this.HasLaneInformations = true;
            this.NumberOfActivelanes = aActiveLanes;
            SetActiveLaneState(aDefectsData.Workflow.UserLaneState);
        }

        /// <summary>
        /// Counts repeat errors inside and outside the joined zones, then combines them with zone
        /// length and not-inspected repeats into TotalRepeatDifference. This parallels
        /// LostLabelsInUserWasteZones, including the roll-info rule for not-inspected repeats.
        /// Example: 50 repeat positions in zones, 5 not inspected and counted, 10 accepted and 20
        /// not accepted inside, and 3 accepted outside give 50 - 5 - 10 - 20 - 3 = 12.
        /// </summary>
        private void CalculateRepeatCounters(DefectsData aDefectsData, ListUserWasteZone newUwzList)
        {
            this.CalculateRepeatsInWasteZones(newUwzList);
            this.CalculateNotInspectedRepeatsInWasteZones(aDefectsData.Bookmarks.InspectionOffOnCollection, newUwzList);

            this.NotAcceptedRepeatsInWasteZones = 0;
            this.AcceptedRepeatsInWasteZones = 0;
            this.AcceptedRepeatsNotInWasteZones = 0;

            foreach (var repeatError in aDefectsData.RepeatErrors.In(newUwzList))
            {
                if (repeatError.Accepted)
                    this.AcceptedRepeatsInWasteZones++;
                else
                    this.NotAcceptedRepeatsInWasteZones++;
            }

            foreach (var repeatError in aDefectsData.RepeatErrors.NotIn(newUwzList).Where(p => p.Accepted))
            {
                this.AcceptedRepeatsNotInWasteZones++;
            }

            this.TotalRepeatDifference = this.RepeatsInWasteZones
                                         - (this.m_RollInfo == null || this.m_RollInfo.CountNotInsepctedAsBad ? this.NotInspectedRepeatsInWasteZones : 0)
                                         - this.AcceptedRepeatsInWasteZones
                                         - this.NotAcceptedRepeatsInWasteZones
                                         - this.AcceptedRepeatsNotInWasteZones;
        }

        /// <summary>
        /// Measures the web length covered by zones. It keeps only Start and Stop of each zone and
        /// rejoins the copies with activeLanes 1. Each joined range then adds Stop - Start + 1
        /// truncated, so [10, 14.5] adds 5.
        /// </summary>
        private void CalculateRepeatsInWasteZones(ListUserWasteZone newUwzList)
        {
            RepeatsInWasteZones = 0;

            var flats = new ListUserWasteZone();

            foreach (var item in newUwzList)
            {
                flats.Add(new UserWasteZone(item.Start, item.Stop));
            }

            flats = this.SplitAndJoinZones(flats, 1);

            foreach (var item in flats)
            {
                this.RepeatsInWasteZones += (long)(item.Stop - item.Start + 1);
            }
        }

        /// <summary>
        /// Collects the integer positions where an inspection off-on range overlaps a joined zone
        /// into a set. A position shared by several zones or lanes therefore counts once.
        /// </summary>
        private void CalculateNotInspectedRepeatsInWasteZones(ListOffOn inspectionZones, ListUserWasteZone joinedZones)
        {
            NotInspectedRepeatsInWasteZones = 0;

            var nonInspectedLabels = new HashSet<int>();
            // Loop over bookmark WasteZones
            foreach (var inspectionZone in inspectionZones)
            {
                // Picks zones that overlap the off-on range: Off lies inside the zone, On lies
                // inside it, or the range spans the whole zone.
                foreach (var zoneLeft in joinedZones.FindAll(p =>
                        (inspectionZone.Off >= p.Start && inspectionZone.Off < p.Stop)
                        || (inspectionZone.On > p.Start && inspectionZone.On <= p.Stop)
                        || (inspectionZone.Off < p.Start && inspectionZone.On > p.Stop)
                    ))
                {
                    var intersectionIndicies = this.GetIntersectionIndicies(inspectionZone, zoneLeft);
                    foreach (var index in intersectionIndicies)
                    {
                        nonInspectedLabels.Add(index);
                    }
                }
            }

            NotInspectedRepeatsInWasteZones = nonInspectedLabels.Count();
        }

        /// <summary>
        /// Adds up the overlap of every off-on range with one zone. Unlike the repeat count, an
        /// overlap between two ranges is counted once per range.
        /// </summary>
        private long CalculateNotInspectedLabelsInWasteZones(ListOffOn inspectionOffOnCollection, UserWasteZone wasteZone)
        {
            int notInspectedIndicies = 0;
            //loop over bookmark WasteZones
            foreach (var inspectionZone in inspectionOffOnCollection)
            {
                notInspectedIndicies += this.GetIntersectionIndicies(inspectionZone, wasteZone).Count;
            }

            return notInspectedIndicies;
        }

        /// <summary>
        /// Returns the integer positions from max(Off, Start) to min(On, Stop), both truncated
        /// toward zero and inclusive. Example: Off 5, On 20 and zone [10, 15.7] give 10 to 15, six
        /// positions. With no overlap, start exceeds end and the set is empty.
        /// </summary>
        private HashSet<int> GetIntersectionIndicies(OffOn inspectionZone, UserWasteZone wasteZone)
        {
            var result = new HashSet<int>();
            int end = 0;

            int start = (int)(inspectionZone.Off >= wasteZone.Start ? inspectionZone.Off : wasteZone.Start);
            end = (int)(inspectionZone.On >= wasteZone.Stop ? wasteZone.Stop : inspectionZone.On);

            for (int i = start; i <= end; i++)
            {
                result.Add(i);
            }

            return result;
        }

        /// <summary>
        /// Stream layout: TotalRepeatDifference; a transmit flag followed by the roll info when
        /// set; the five base counters; then a lane-info flag followed by the active-lane mask, the
        /// lane count and each lane's data. BinaryRead follows the same order. The other repeat
        /// counters are not stored.
        /// </summary>
        protected override int BinaryWrite(IBinaryTypeIO io, BinaryWriter writer)
        {
            writer.Write(this.TotalRepeatDifference);
            // The flag tells the reader whether roll info follows; it is written only when
            // transmission is on and roll info exists.
            var transmitt = this.transmittRollDescription && m_RollInfo != null;
            writer.Write(transmitt);
            if (transmitt)
            {
                io.BinaryWriteData(writer, m_RollInfo);
            }

            base.BinaryWrite(io, writer);

            writer.Write(this.hasLaneInformations);
            if (this.hasLaneInformations)
            {
                writer.Write(this.activeLanesState);
                writer.Write(this.numberOfActivelanes);

                for (int i = 0; i < this.numberOfActivelanes; i++)
                {
                    io.BinaryWriteData(writer, Lanes[i]);
                }
            }

            return -1;
        }

        protected override int BinaryRead(IBinaryTypeIO io, BinaryReader reader, short aObjectVersion)
        {
            this.TotalRepeatDifference = reader.ReadInt64();

            // Reading overwrites transmittRollDescription. When no roll info was sent, the current
            // m_RollInfo stays as it was.
            this.transmittRollDescription = reader.ReadBoolean();
            if (this.transmittRollDescription)
            {
                if (m_RollInfo == null)
                    m_RollInfo = new RollTicket();

                io.ReadObjectData(reader, m_RollInfo);
            }

            base.BinaryRead(io, reader, aObjectVersion);

            this.hasLaneInformations = reader.ReadBoolean();
            if (this.hasLaneInformations)
            {
                this.activeLanesState = reader.ReadUInt32();
                int lanesInStream = reader.ReadInt32();
                // A lane count outside 0 to Lanes.Length would index past Lanes, so it is
                // rejected. Lanes beyond a valid count keep their previous values.
                if (lanesInStream < 0 || lanesInStream > Lanes.Length)
                {
                    throw new InvalidDataException(String.Format("The number of lanes {0} is out of the range 0 to {1}.", lanesInStream, Lanes.Length));
                }
                this.numberOfActivelanes = lanesInStream;

                for (int i = 0; i < this.numberOfActivelanes; i++)
                {
                    io.ReadObjectData(reader, Lanes[i]);
                }
            }

            // Listeners are told only after the whole object has been read.
            this.WebNetCountersChanged(this);

            return -1;
        }

        /// <summary>
        /// One shared instance, created during the type's static initialization.
        /// </summary>
        public static WebNetCountersSupport CommunicationInstance { get; } = new WebNetCountersSupport();
    }
}
