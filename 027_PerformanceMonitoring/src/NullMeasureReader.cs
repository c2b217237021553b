/*
 * Reports zeros and an empty history for a counter that could not be opened, with its name
 * prefixed by "Not found: ", and never raises PropertyChanged.
 */
namespace PerformanceMonitoring
{
    public class NullMeasureReader : IMeasureReader
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = delegate { };
        private string m_name;
        private string m_category;

        public System.Windows.Media.Color GraphColor { get; set; } = System.Windows.Media.Colors.White;

        public NullMeasureReader(string name, string category = null)
        {
            m_name = name;
            m_category = category;
        }

        public double CurrentValue => 0;

        public string Name => "Not found: " + m_name;

        public string Parent => string.Empty;

        /// <summary>
        /// Without a given category, the reader counts as part of the application's own category.
        /// </summary>
        public string Category
        {
            get
            {
                if (m_category != null)
                    return m_category;
                return MeasureCreation.Category;
            }
        }

        public double MinValue => 0;

        public double[] History => new double[0];

        public double MaxValue => 0;

        public double AvgValue => 0;

        public string Unit => string.Empty;

        public string Help => string.Empty;

        /// <summary>
        /// Follows MeasureReader's shared window length.
        /// </summary>
        public int MaxHistoryLength => MeasureReader.s_historyLength;

        public void Dispose()
        {

        }

        public string DisplayName => Name;
    }
}
