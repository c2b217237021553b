/*
 * Adapts WPF's GridLengthConverter for bindings: Convert passes the bound value to ConvertFrom to
 * get a GridLength, ConvertBack passes it to ConvertTo for targetType, and parameter and culture
 * are ignored.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace TubeWpfControls.Zoom
{
    public class GridLengthValueConverter : IValueConverter
    {
        private GridLengthConverter _converter = new GridLengthConverter();
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return this._converter.ConvertFrom(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return this._converter.ConvertTo(value, targetType);
        }
    }
}
