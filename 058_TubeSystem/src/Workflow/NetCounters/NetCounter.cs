/*
 * Base class for roll and order counters. It holds repeat, label and length totals plus one
 * LaneLabelCounter per lane. The per-lane setters take m_lock and shift the matching total by the
 * lane's change, so the total stays the sum of its lanes without re-summing. Derived classes
 * supply Description and RollNumber and may compute the lengths instead of storing them.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace TubeSystem.Workflow.NetCounters
{
    [Serializable]
    public abstract class NetCounter : INetCounter
    {
        public abstract string Description { get; }

        public abstract int RollNumber { get; }

        public long NettoLabelCounter { get; protected set; }

        public long NettoRepeatCounter { get; protected set; }


        public long InspectionGoodLabelCounter { get; protected set; }

        public long InspectionGoodRepeatCounter { get; protected set; }

        public long TotalRepeatCounter { get; protected set; }

        public long InspectionDisabledRepeatCounter { get; protected set; }

        public long InspectionDisabledLabelCounter { get; protected set; }

        public virtual double GoodLength_m { get; protected set; }

        public virtual double TotalLength_m { get; protected set; }

        /// <summary>
        /// The index in this list is expected to equal each counter's Lane.
        /// UpdateLaneCounterIndices restores that after loading.
        /// </summary>
        public ObservableCollection<LaneLabelCounter> CountersPerLane { get; set; } = new ObservableCollection<LaneLabelCounter>();

        [XmlIgnore]
        public long InspectionDefectiveRepeatCounter
        {
            // Derived on each read. 1000 total repeats with 940 good gives 60 defective.
            get { return TotalRepeatCounter - InspectionGoodRepeatCounter; }
        }

        [XmlIgnore]
        public double DefectRate => TotalRepeatCounter == 0 ? 0.1 : Math.Max((double)(TotalRepeatCounter - NettoRepeatCounter) / (double)TotalRepeatCounter * 100.0, 0.1);

        protected object m_lock = new object();

        public NetCounter()
        {
            // The parameterless constructor always creates 64 lanes, numbered 0 to 63.
            for (int lane = 0; lane < 64; lane++)
                CountersPerLane.Add(new LaneLabelCounter(lane));
        }

        public NetCounter(int activeLanes)
        {
            // A non-positive lane count falls back to 64 lanes.
            if (activeLanes <= 0)
                activeLanes = 64;

            for (int lane = 0; lane < activeLanes; lane++)
                CountersPerLane.Add(new LaneLabelCounter(lane));
        }

        /// <summary>
        /// Clears every lane and the label totals, plus the good and disabled repeat totals.
        /// NettoRepeatCounter, TotalRepeatCounter and the lengths keep their values.
        /// </summary>
        public void Reset()
        {

            int n = CountersPerLane.Count;
            for (int i = 0; i < n; i++)
            {
                CountersPerLane[i].Reset();
            }

            NettoLabelCounter = 0;
            InspectionGoodLabelCounter = 0;

            InspectionGoodRepeatCounter = 0;
            InspectionDisabledLabelCounter = 0;
            InspectionDisabledRepeatCounter = 0;
        }

        public void SetInspectionCounter(long value, int lane)
        {
            lock (m_lock)
            {
                // Applies only the lane's change. If the lane held 40 and the new value is 55, the
                // total rises by 15, so repeated calls with the same value do not double count.
                InspectionGoodLabelCounter += value - CountersPerLane[lane].InspectionGoodLabelCount;
                CountersPerLane[lane].InspectionGoodLabelCount = value;
            }
        }

        public void SetNettoCounter(long value, int lane)
        {
            // Lanes at or beyond the end of the list are ignored.
            if (lane >= CountersPerLane.Count)
                return;
            lock (m_lock)
            {
                // Same delta rule as SetInspectionCounter, applied to the net label total.
                NettoLabelCounter += value - CountersPerLane[lane].NettoLabelCount;
                CountersPerLane[lane].NettoLabelCount = value;
            }
        }

        public void SetNettoLabelCounter(long value)
        {
            // Overwrites the total directly, so it can differ from the sum of the lane values.
            NettoLabelCounter = value;
        }

        public void SetNettoRepeatCounter(long value)
        {
            NettoRepeatCounter = value;
        }

        public long GetInspectionLabelCounter(int lane)
        {
            // A lane beyond the list reads as 0 instead of failing.
            if (lane >= CountersPerLane.Count)
                return 0;

            return CountersPerLane[lane].InspectionGoodLabelCount;
        }

        public long GetNettoLabelCounter(int lane)
        {
            if (lane >= CountersPerLane.Count)
                return 0;

            return CountersPerLane[lane].NettoLabelCount;
        }

        /// <summary>
        /// Renumbers each lane counter to its position in the list. Order.Restore calls this after
        /// reading the counters from XML.
        /// </summary>
        public void UpdateLaneCounterIndices()
        {
            int n = CountersPerLane.Count;
            for (int lane = 0; lane < n; lane++)
                CountersPerLane[lane].UpdateLaneIndex(lane);
        }
    }
}
