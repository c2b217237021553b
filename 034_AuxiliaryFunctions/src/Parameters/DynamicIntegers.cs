/*
 * Integer view of DynamicDoubles whose getter truncates the stored doubles toward zero, so 2.7
 * reads as 2 and -2.7 as -2.
 */
namespace AuxiliaryFunctions.Parameters
{
    public class DynamicIntegers : DynamicDoubles
    {
        public DynamicIntegers(string values, int defaultValue = 0) : base(values, defaultValue)
        {
        }

        public new int this[int index]
        {
            get { return (int)GetFromIndex(index); }

            set { SetFromIndex(index, value); }
        }

        /// <summary>
        /// A size of -1 copies the current count. Larger sizes pad with the default, and smaller
        /// ones cut the list.
        /// </summary>
        public int[] AsArray(int size = -1)
        {
            if (size == -1)
            {
                size = m_list.Count;
            }

            var ret = new int[size];
            for (int i = 0; i < size; ++i)
            {
                if (i >= m_list.Count)
                {
                    ret[i] = (int)m_defaultValue;
                }
                else
                {
                    ret[i] = (int)m_list[i];
                }
            }

            return ret;
        }
    }
}
