namespace JalbeNix.Vision.Settings
{
    /// <summary>
    /// A class that maintains range and name information for a given generic type.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ParameterInfo<T>
    {
        /// <summary>
        /// Create a new inspectable filter description.
        /// </summary>
        /// <param name="minimum">Minimum value.</param>
        /// <param name="maximum">Maximum value.</param>
        /// <param name="name">Name of the filter.</param>
        public ParameterInfo(T minimum, T maximum, string name)
        {
            // Minimum and Maximum are stored as given; nothing here checks that Minimum is not
            // above Maximum.
            Minimum = minimum;
            Maximum = maximum;
            Name = name;
        }

        /// <summary>
        /// Get the minimum value.
        /// </summary>
        public T Minimum { get; private set; }

        /// <summary>
        /// Get the maximum value.
        /// </summary>
        public T Maximum { get; private set; }

        /// <summary>
        /// Get the filter name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the underlying type of the parameter.
        /// </summary>
        public System.Type ParameterType
        {
            get { return typeof(T); }
        }

        /// <summary>
        /// Override to provide a nice rendering of the ParameterInfo content, to support debug and optional UI output.
        /// </summary>
        /// <returns>Returns a string representation of the inspectable object.</returns>
        public override string ToString()
        {
            // Only int and double get a range rendering, with int as [1,000...5,000] and double as
            // [0.50...2.00].
            System.Type parameterType = ParameterType;
            if (parameterType == typeof(int))
            {
                // N0 and N2 use the current culture, so separators differ between machines.
                return string.Format("[{0:N0}...{1:N0}]", Minimum, Maximum);
            }
            if (parameterType == typeof(double))
            {
                return string.Format("[{0:N2}...{1:N2}]", Minimum, Maximum);
            }
            // Other types fall back to the type name and show no range.
            return base.ToString();
        }
    }
}
