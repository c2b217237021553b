using System;
using System.Collections.Generic;
using System.Linq;

namespace TubeScan
{
    /// <summary>
    /// A queue of measurements that takes a new value only when it is plausible; the last value
    /// it took stands in for a rejected one.
    /// </summary>
    public abstract class nqToleranceQueue<TValue, TWeight>
    {
        public TValue LastAcceptedValue { get; protected set; }

        /// <summary>
        /// Offers a measurement with its weight; returns whether it was accepted.
        /// </summary>
        public abstract bool Push(TValue value, TWeight weight);
    }

    /// <summary>
    /// Sliding median queue of integer positions (e.g. the coarse X registration). During the
    /// start phase (the first switchCount measurements) a value is accepted when its distance to
    /// the switch point lies in startFrom..startTo; afterwards when it lies within
    /// medianTolerance of the median of the last capacity accepted values (weighted by their
    /// weights with weightedMedian). Values farther than maximumDeviation from the switch point
    /// are never accepted. With acceptAllDuringStart the start phase is skipped.
    /// </summary>
    public class nqToleranceWeightedIntQueue : nqToleranceQueue<int, double>
    {
        private readonly Queue<(int Value, double Weight)> m_Values = new Queue<(int, double)>();
        private readonly int m_Capacity;
        private readonly int m_SwitchPoint;
        private readonly int m_StartFrom;
        private readonly int m_StartTo;
        private readonly int m_SwitchCount;
        private readonly double m_MedianTolerance;
        private readonly int m_MaximumDeviation;
        private readonly bool m_WeightedMedian;
        private int m_Measurements;

        public nqToleranceWeightedIntQueue(int capacity, int switchPoint, int startFrom, int startTo, int switchCount, double medianTolerance,
                                           int maximumDeviation, bool weightedMedian, bool acceptAllDuringStart)
        {
            m_Capacity = Math.Max(1, capacity);
            m_SwitchPoint = switchPoint;
            m_StartFrom = startFrom;
            m_StartTo = startTo;
            m_SwitchCount = acceptAllDuringStart ? 0 : switchCount;
            m_MedianTolerance = medianTolerance;
            m_MaximumDeviation = maximumDeviation;
            m_WeightedMedian = weightedMedian;
            LastAcceptedValue = switchPoint;
        }

        public override bool Push(int value, double weight)
        {
            m_Measurements++;
            bool accepted;
            if (Math.Abs(value - m_SwitchPoint) > m_MaximumDeviation)
                accepted = false;
            else if (m_Measurements <= m_SwitchCount)
                accepted = value - m_SwitchPoint >= m_StartFrom && value - m_SwitchPoint <= m_StartTo;
            else
                accepted = m_Values.Count == 0 || Math.Abs(value - Median()) <= m_MedianTolerance;

            if (accepted)
            {
                m_Values.Enqueue((value, weight));
                while (m_Values.Count > m_Capacity)
                    m_Values.Dequeue();
                LastAcceptedValue = value;
            }
            return accepted;
        }

        private double Median()
        {
            var sorted = m_Values.OrderBy(v => v.Value).ToList();
            if (!m_WeightedMedian)
                return sorted.Count % 2 == 1 ? sorted[sorted.Count / 2].Value : (sorted[sorted.Count / 2 - 1].Value + sorted[sorted.Count / 2].Value) / 2.0;
            var half = sorted.Sum(v => v.Weight) / 2;
            double sum = 0;
            foreach (var v in sorted)
            {
                sum += v.Weight;
                if (sum >= half)
                    return v.Value;
            }
            return sorted[sorted.Count - 1].Value;
        }
    }
}
