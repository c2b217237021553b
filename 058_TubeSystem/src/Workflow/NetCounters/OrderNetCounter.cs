/*
 * Aggregate counter for a whole order. Order overwrites its totals through these setters with sums
 * computed from its rolls. It reports the ORDER text as description and 0 as roll number. Its
 * parameterless base constructor starts it with 64 lane counters.
 */
using TubeResources;
using System;

namespace TubeSystem.Workflow.NetCounters
{
    [Serializable]
    public class OrderNetCounter : NetCounter
    {
        public OrderNetCounter()
        {
        }

        public void SetGoodLength(double value)
        {
            GoodLength_m = value;
        }

        public void SetTotalLength(double value)
        {
            TotalLength_m = value;
        }

        public void SetTotalLabels(long labels)
        {
            TotalLabels = labels;
        }

        public void SetInspectionGoodRepeatCounter(long value)
        {
            InspectionGoodRepeatCounter = value;
        }

        public void SetInspectionTotalRepeatCounter(long value)
        {
            TotalRepeatCounter = value;
        }

        public override string Description => UserMessages.ORDER;

        /// <summary>
        /// An order spans several rolls, so no single roll number applies.
        /// </summary>
        public override int RollNumber => 0;

        public long TotalLabels { get; private set; }

        internal void SetInspectionDisabledRepeatCounter(long inspectionDisabledRepeats)
        {
            InspectionDisabledRepeatCounter = inspectionDisabledRepeats;
        }

        internal void SetInspectionDisabledLabelsCounter(long inspectionDisabledLabels)
        {
            InspectionDisabledLabelCounter = inspectionDisabledLabels;
        }
    }
}
