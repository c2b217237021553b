using System;
using System.Windows.Data;
using System.Globalization;

namespace JalbeNix.EnhancedZoneInspection.UI.Converter
{
    /// <summary>
    /// Converter allowing to edit an integer using TextBox by converting to string 
    /// in a way thatprevents ugly popup notifications.
    /// </summary>
    class IntToStringConverter : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// Null input throws here, because ToString is called on it unchecked.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
                              CultureInfo culture)
        {
            return value.ToString();
        }
        /// <summary>
        /// Parse back the value. Will throw exception if parsing failed, which will be correctly
        /// displayed for the user with the red border around the text box.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Convert.ToInt32 throws on non-numeric or out-of-range text. The binding reports this
            // as a validation error and does not show a dialog.
            return System.Convert.ToInt32(value.ToString());
        }
    }
}
