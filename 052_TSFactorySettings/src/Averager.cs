/*
 * Tracks the running minimum, maximum and mean of added values without storing them; all three
 * read 0 before the first Add.
 */
using System;
using System.Linq;

namespace TS_Factory_Settings
{
    public class Averager
    {
        public double Min { get; private set; } = 0D;
        public double Max { get; private set; } = 0D;
        public double Avg { get; private set; } = 0D;
        private Int64 m_Count = 0;

        public void Add(double value)
        {
            if (m_Count == 0)
            {
                Max = Avg = Min = value;
            }
            else
            {
                Min = Math.Min(Min, value);
                Max = Math.Max(Max, value);
                // Weights the old mean by its count: a mean of 4 over 2 values, plus 7, gives
                // (8+7)/3 = 5.
                Avg = (m_Count * Avg + value) / (m_Count + 1);
            }
            ++m_Count;
        }
    }
}
