/*
 * Counts one roll. UpdateInspectionCounters reads repeat and per-lane good-image counts from the
 * roll counter service. UpdateNettoCounters derives net label and repeat counts from those stored
 * values and from the workflow differences copied in by UpdateWorkflowCounters. Order runs the
 * inspection update before the net update. Lengths and total labels are computed from the roll's
 * repeat configuration rather than stored. SlitterRollNetCounter counts only lanes whose roll
 * state is OK and derives good length from net labels.
 */
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection.RollCounter;
using TubeContracts.QLink;
using NLog;
using JalbeNix.ServiceRegistry;
using System;
using System.Linq;
using System.Xml.Serialization;
using TubeSystem.Objects.Orders;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace TubeSystem.Workflow.NetCounters
{
    [Serializable]
    public class RollNetCounter : NetCounter, IRollNetCounter
    {
        /// <summary>
        /// Holds the latest workflow differences. Only UpdateWorkflowCounters replaces its
        /// contents, and only for the matching roll.
        /// </summary>
        protected WebNetCountersSupport m_WorkflowCounters;
        protected double m_RepeatHeight_M;
        protected int m_LaneCount;
        protected int m_ImagesPerLane;
        protected IRollCounterReadService m_RollCounter = Services[ServiceType.RollCounter]
                                                            as IRollCounterReadService;
        protected IRollCounterSettings m_RollCounterSettings = Settings[SettingsType.RollCounter]
                                                            as IRollCounterSettings;

        [XmlIgnore]
        public long TotalLabels
        {
            // Total repeats times lanes times images per lane. 200 repeats on 4 lanes with 2
            // images each gives 1600.
            get { return TotalRepeatCounter * Roll.RepeatConfig.LaneCount * Roll.RepeatConfig.ImagesPerLane; }
        }

        [XmlIgnore]
        public override double GoodLength_m
        {
            // Net repeats times repeat height, converted from mm to m. 1500 repeats of 250 mm give
            // 375 m.
            get { return NettoRepeatCounter * Roll.RepeatConfig.RepeatHeightMM / 1000.0; }
        }

        [XmlIgnore]
        public override double TotalLength_m
        {
            get { return TotalRepeatCounter * Roll.RepeatConfig.RepeatHeightMM / 1000.0; }
        }

        public IRollTicket Roll { get; private set; }

        public override string Description => Roll.RollDescription;

        public override int RollNumber => Roll.RollNumber;

        public bool InspectionOffAsDefect { get; set; }

        public RollNetCounter()
        {
            m_WorkflowCounters = new WebNetCountersSupport();
            // Lanes, images per lane and repeat height stay 0 here, and the base constructor adds
            // 64 lanes.
            Roll = RollTicket.Empty;
        }

        /// <summary>
        /// One lane counter per configured lane, or 64 if the configured count is not positive.
        /// </summary>
        public RollNetCounter(IRollTicket roll, bool inspectionOffAsDefect) : base(roll.RepeatConfig.LaneCount)
        {
            InspectionOffAsDefect = inspectionOffAsDefect;
            m_WorkflowCounters = new WebNetCountersSupport();
            Roll = roll;
            var repeatConfig = roll.RepeatConfig;
            m_ImagesPerLane = repeatConfig.ImagesPerLane;
            m_LaneCount = repeatConfig.LaneCount;
            m_RepeatHeight_M = repeatConfig.RepeatHeightMM / 1000.0;
        }

        public void UpdateWorkflowCounters(WebNetCountersSupport newCounter)
        {
            // Differences meant for another roll are ignored.
            if (Roll.IsSameRollAs(newCounter.RollInfo.RollUniqueID))
                newCounter.CopyTo(m_WorkflowCounters);
        }

        public void UpdateInspectionCounters(bool? inspectionOffAsDefect)
        {
            // A null argument keeps the previous setting.
            if (inspectionOffAsDefect != null)
                InspectionOffAsDefect = inspectionOffAsDefect.Value;

            int repeatCounter = m_RollCounter.RepeatCount;

            long goodRepeatCounter = m_RollCounter.GetGoodRepeatCount(InspectionOffAsDefect,
                                                                           m_RollCounterSettings.TubeScanCounterFilter,
                                                                           repeatCounter);
            // The good repeat count is taken as reported, so it can go down.
            InspectionGoodRepeatCounter = goodRepeatCounter;
            // The total repeat count only grows, keeping the highest value seen.
            if (repeatCounter > TotalRepeatCounter)
                TotalRepeatCounter = repeatCounter;

            lock (m_lock)
            {
                long good = 0;
                foreach (var lane in CountersPerLane)
                {
                    // Each lane returns its stored count, which never decreases, so the label
                    // total cannot drop either.
                    good += lane.UpdateInspectionLabelCount(InspectionOffAsDefect, repeatCounter, m_RollCounterSettings.TubeScanCounterFilter);
                }
                InspectionGoodLabelCounter = good;
            }
            // These two values are overwritten from the service on every update.
            InspectionDisabledLabelCounter = m_RollCounter.NotInspectedImageCount;
            InspectionDisabledRepeatCounter = m_RollCounter.NotInspectedRepeats;
        }

        virtual public void UpdateNettoCounters()
        {
            lock (m_lock)
            {
                long nettoValue = 0;
                foreach (var lane in CountersPerLane)
                {
                    // Inactive lanes contribute 0.
                    nettoValue += lane.UpdateNettoLabelCount(m_WorkflowCounters);
                }
                NettoLabelCounter = nettoValue;
                // Good repeats minus the workflow repeat difference. 1000 good repeats with a
                // difference of 30 give 970.
                NettoRepeatCounter = InspectionGoodRepeatCounter - m_WorkflowCounters.TotalRepeatDifference;
            }
        }

        private static Logger log = LogManager.GetCurrentClassLogger();
    }

    public class SlitterRollNetCounter : RollNetCounter
    {
        public SlitterRollNetCounter() { }

        public SlitterRollNetCounter(IRollTicket roll, bool inspectionOffAsDefect) : base(roll, inspectionOffAsDefect)
        { }

        public override void UpdateNettoCounters()
        {
            lock (m_lock)
            {
                long nettoValue = 0;
                // Iterates over a snapshot of the lanes.
                foreach (var lane in CountersPerLane.ToArray())
                {
                    long value = lane.UpdateNettoLabelCount(m_WorkflowCounters);

                    // The lane's own net count is still updated, but only lanes whose roll state
                    // is OK add to the roll total.
                    if (Roll.GetLaneState(lane.Lane).IsOK())
                        nettoValue += value;
                }
                NettoLabelCounter = nettoValue;
                NettoRepeatCounter = InspectionGoodRepeatCounter - m_WorkflowCounters.TotalRepeatDifference;
            }
        }

        public override double GoodLength_m
        {
            // Net labels are turned into repeats before applying the height. With 2 lanes of 3
            // images, 1200 labels at 0.25 m give 50 m. If lanes or images per lane are 0, as after
            // the parameterless constructor, the length is 0.
            get { return m_LaneCount * m_ImagesPerLane == 0 ? 0 : NettoLabelCounter * m_RepeatHeight_M / (m_LaneCount * m_ImagesPerLane); }
        }
    }
}
