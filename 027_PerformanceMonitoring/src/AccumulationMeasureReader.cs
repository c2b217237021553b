/*
 * Combines several readers that share one unit into a single reader whose numeric values are the
 * sums of theirs. The constructor checks the units and then subscribes to each part's
 * PropertyChanged through WPF's WeakEventManager, so the parts do not keep this reader alive. Any
 * change in a part is re-raised unchanged as this reader's own event, so listeners re-read the
 * summed properties. Name, Help and Category join the parts' strings, while Parent and GraphColor
 * belong to the first reader.
 */
using System;
using System.Linq;
using AuxiliaryFunctions.Extensions;

namespace PerformanceMonitoring
{
    class AccumulationMeasureReader : IMeasureReader
    {
        private IMeasureReader[] m_readers;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = delegate { };

        public AccumulationMeasureReader(IMeasureReader[] readers)
        {
            m_readers = readers;
            // More than one distinct unit throws here. An empty readers array gives no element at
            // index 0, so construction throws at the Unit assignment below.
            var distinctUnits = m_readers.DistinctBy(x => x.Unit).Select(r => r.Unit).ToArray();
            if (distinctUnits.Length > 1)
            {
                throw new ArgumentException("Only readers with same Unit can be combined");
            }

            Unit = distinctUnits[0];
            foreach (var cp in m_readers)
            {
                System.Windows.WeakEventManager<System.ComponentModel.INotifyPropertyChanged, System.ComponentModel.PropertyChangedEventArgs>.AddHandler(cp, "PropertyChanged", OnBaseReaderChanged);
            }

        }
        public double CurrentValue => m_readers.Sum(x => x.CurrentValue);

        /// <summary>
        /// Each part's own minimum is added, so this is a sum of minimums rather than the lowest
        /// value the sum reached; MaxValue works the same way.
        /// </summary>
        public double MinValue => m_readers.Sum(x => x.MinValue);

        public double[] History
        {
            get
            {
                var valueList = new System.Collections.Generic.List<double[]>(m_readers.Select(r => r.History));
                // Histories can differ in length, so they are aligned at their newest end and cut
                // to the shortest. With lengths 3 and 5, values[2] = a[2] + b[4] and values[0] =
                // a[0] + b[2].
                int valueCount = valueList.Min(x => x.Length);
                double[] values = new double[valueCount];
                for (int i = 0; i < valueCount; i++)
                    foreach (var item in valueList) values[valueCount - 1 - i] += item[item.Length - 1 - i];
                return values;
            }
        }

        public double MaxValue => m_readers.Sum(x => x.MaxValue);

        public double AvgValue => m_readers.Sum(x => x.AvgValue);

        public string Name => string.Join(" + ", m_readers.Select(r => r.Name).ToArray());

        public string Parent => m_readers[0].Parent;

        public string Category => string.Join(" + ", m_readers.DistinctBy(x => x.Category).Select(r => r.Category).ToArray());

        public string Unit { get; private set; }

        public string Help => string.Join(", ", m_readers.Select(r => r.Help).ToArray());

        public int MaxHistoryLength => m_readers.Min(x => x.MaxHistoryLength);

        /// <summary>
        /// Reading and writing the colour touch the first reader only.
        /// </summary>
        public System.Windows.Media.Color GraphColor { get => m_readers[0].GraphColor; set => m_readers[0].GraphColor = value; }

        public string DisplayName => Name;

        public void Dispose()
        {
        }
        private void OnBaseReaderChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            PropertyChanged(this, e);
        }
    }
}
