/*
 * Keeps running statistics over added values: each Add updates maximum, minimum, sum and count,
 * and Average divides sum by count, giving 0 when nothing was added or the sum is NaN.
 */
using System;
using System.Linq;

namespace TS_Factory_Settings
{
    public class Averager
    {
        /// <summary>
        /// Max and Min start at the opposite extreme so the first Add replaces them; until then
        /// they read as double.MinValue and double.MaxValue.
        /// </summary>
        public double Max { get; private set; } = double.MinValue;
        public double Min { get; private set; } = double.MaxValue;
        public double Sum { get; private set; } = 0;
        public int Total { get; private set; } = 0;
        public double Average
        {
            get
            {
                if (Total == 0) return 0;
                var sum = Sum;
                if (double.IsNaN(sum))
                    return 0;
                return sum / Total;
            }
        }

        public void Add(double value)
        {
            Max = Math.Max(value, Max);
            Min = Math.Min(value, Min);
            Sum += value;
            Total++;
        }

    }
}
