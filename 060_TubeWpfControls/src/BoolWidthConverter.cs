namespace TubeWpfControls
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Sets a bool property to a not-null width width. The width can be set with the property Width of the converter.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(int))]
    public class BoolWidthConverter : IValueConverter
    {
        /// <summary>
        /// Width returned for true; false always yields 0, so the bound element collapses to zero
        /// width.
        /// </summary>
        public int Width { get; set; } = 100;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Casts directly, so a null or non-bool value throws instead of falling back to 0.
            return ((bool)value) ? this.Width : 0;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // One-way only; a TwoWay binding through this converter throws when the target pushes
            // back.
            throw new NotImplementedException();
        }
    }
}
