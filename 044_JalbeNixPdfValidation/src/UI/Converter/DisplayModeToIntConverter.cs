/*
 * Lets a WPF binding show a DisplayModes value as its integer and turn an entered integer back
 * into DisplayModes, by casting directly each way.
 */
using System;

using JalbeNix.PdfValidation.Confirmation;

namespace JalbeNix.PdfValidation.UI.Converter
{
    public class DisplayModeToIntConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (int)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (DisplayModes)(int)value;
        }
    }
}
