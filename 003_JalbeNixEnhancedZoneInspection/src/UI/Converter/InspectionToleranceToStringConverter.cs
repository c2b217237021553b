/*
 * Shows a fractional tolerance as a whole-percentage string and turns edited percentage text back
 * into a fraction.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace JalbeNix.EnhancedZoneInspection.UI.Converter
{
    internal class InspectionToleranceToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // Going through decimal turns 0.29 into 29, whereas double multiplication alone gives
            // 28.999… and truncates to 28.
            return ((int)((decimal)(double)value * 100)).ToString();
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return System.Convert.ToDouble(int.Parse(value.ToString()))/100;
        }
    }
}
