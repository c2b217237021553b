/*
 * Holds the good-image label count and the net label count of one lane. UpdateInspectionLabelCount
 * pulls the lane's good-image count from the roll counter service, and the stored value only ever
 * grows. UpdateNettoLabelCount builds the net count from that stored value plus the lane's
 * workflow difference, so it uses whatever inspection count was stored last.
 */
using JalbeNix.ServiceRegistry;
using System;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection.RollCounter;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace TubeSystem.Workflow.NetCounters
{
    [Serializable]
    public class LaneLabelCounter
    {
        /// <summary>
        /// Looked up in the service registry as each instance is constructed. The 'as' cast leaves
        /// it null if the registered service is not an IRollCounterReadService.
        /// </summary>
        protected IRollCounterReadService m_RollCounter = Services[ServiceType.RollCounter]
                                                            as IRollCounterReadService;

        public LaneLabelCounter() { }

        public LaneLabelCounter(int lane)
        {
            Lane = lane;
        }

        public int Lane { get; protected set; }

        public long InspectionGoodLabelCount { get; set; }

        public virtual long NettoLabelCount { get; set; }

        public long UpdateInspectionLabelCount(bool InspectionOffAsDefect, int totalCounter, TubeContracts.Enums.LaneDefectSize filter)
        {
            long newValue = m_RollCounter.GetGoodImageCountOfLane(Lane, InspectionOffAsDefect, filter, totalCounter);
            // The stored count never decreases. If 100 is stored and the service now reports 90,
            // 100 is kept and returned.
            if (InspectionGoodLabelCount < newValue)
            {
                InspectionGoodLabelCount = newValue;
                return newValue;
            }
            else
                return InspectionGoodLabelCount;
        }

        internal long UpdateNettoLabelCount(WebNetCountersSupport netCounters)
        {
            long nettoValue = 0;
            // An inactive lane gets a net count of 0 whatever its inspection count. An active lane
            // with inspection count 500 and difference -20 gets 480.
            if (netCounters.IsLaneActive(Lane))
                nettoValue = InspectionGoodLabelCount + netCounters.Lanes[Lane].TotalDifference;
            NettoLabelCount = nettoValue;
            return nettoValue;
        }

        public void Reset()
        {
            InspectionGoodLabelCount = 0;
            NettoLabelCount = 0;
        }

        public void UpdateLaneIndex(int lane)
        {
            Lane = lane;
        }

        public override string ToString()
        {
            return NettoLabelCount.ToString();
        }
    }
}
