/*
 * Keeps a moving average of the most recent MaxCount values, updating the mean incrementally from
 * the queued history instead of summing it again on each Add.
 */
using System.Collections.Generic;

namespace AuxiliaryFunctions
{
    public class AverageBuilder
    {
        public AverageBuilder(int maxCount)
        {
            m_MaxCount = maxCount;
            m_Values = new Queue<double>(maxCount);
        }

        public int MaxCount
        {
            get => m_MaxCount;
            set
            {
                if (value != m_MaxCount && value > 0)
                {
                    var count = m_Values.Count;
                    if (value < count)
                    {
                        var removedSum = 0.0;
                        for (int i = count - value; i > 0; i--)
                            removedSum += m_Values.Dequeue();
                        // Drops the oldest values and rescales. History 2, 3, 6 (mean 11/3) shrunk
                        // to 2 removes the 2, giving (11 - 2) / 2 = 4.5. Values of zero or less
                        // are ignored, and growing only raises the limit.
                        m_Current = (m_Current * count - removedSum) / value;

                    }
                    m_MaxCount = value;
                }
            }
        }

        public void Add(double value)
        {
            var count = m_Values.Count;
            if (count == 0)
            {
                m_Current = value;
                m_Values.Enqueue(value);
            }
            else if (count < m_MaxCount)
            {
                m_Values.Enqueue(value);
                m_Current = (m_Current * count + value) / (count + 1);
            }
            else
            {
                m_Values.Enqueue(value);
                var removal = m_Values.Dequeue();
                // When the window is full, the oldest value leaves, the newest enters and count is
                // unchanged. With MaxCount 3 and history 1, 2, 3 (mean 2), adding 6 gives (6 - 1 +
                // 6) / 3 ≈ 3.667.
                m_Current = (m_Current * count - removal + value) / count;
            }
        }

        public double Current
        {
            get => m_Current;
            // Setting clears the history, so the next Add sees an empty queue and replaces this
            // value instead of averaging with it.
            set
            {
                m_Values.Clear();
                m_Current = value;
            }
        }

        double m_Current;
        Queue<double> m_Values;
        int m_MaxCount = 1;
    }
}
