/*
 * Holds a ';'-separated list of doubles that reads past its end as a default value and grows when
 * written past its end.
 */
using System.Collections.Generic;

namespace AuxiliaryFunctions.Parameters
{
    public class DynamicDoubles
    {
        protected readonly List<double> m_list;
        protected readonly double m_defaultValue;

        public DynamicDoubles(string values, double defaultValue = 0)
        {
            m_list = DynamicParameterList.AsListOfDoubles(values);
            m_defaultValue = defaultValue;
        }

        public double this[int index]
        {
            get { return GetFromIndex(index); }
            set { SetFromIndex(index, value); }
        }

        public override string ToString()
        {
            return DynamicParameterList.FromListOfDoubles(m_list);
        }

        protected double GetFromIndex(int index)
        {
            // Reading beyond the end does not grow the list; a negative index throws from the
            // list.
            if (index < m_list.Count)
            {
                return m_list[index];
            }

            return m_defaultValue;
        }

        /// <summary>
        /// Example: with list 1;2 and default 0, writing 9 at index 4 pads the list to 1;2;0;0;9,
        /// which ToString then returns.
        /// </summary>
        protected void SetFromIndex(int index, double value)
        {
            Refill(index);
            m_list[index] = value;
        }

        private void Refill(int index)
        {
            int oldCount = m_list.Count;
            if (oldCount <= index)
            {
                for (int i = oldCount; i <= index; ++i)
                {
                    m_list.Add(m_defaultValue);
                }
            }
        }
    }
}
