/*
 * Returns true only when the first value, unboxed as an int, is positive and the second value is a
 * ConfigRow whose Type is not "factory" in any letter case. Conversion is one-way.
 */
using AuxiliaryFunctions.Configuration;
using System;
using System.Globalization;
using System.Windows.Data;

namespace TubeScan.Services.UI.Converter
{
    class SelectedFactorySettingsConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var settingsRow = values[1] as ConfigRow;

            if (settingsRow == null)
            {
                return false;
            }

            // A first value that is not a boxed int throws InvalidCastException.
            return ((int)values[0] > 0) && (settingsRow.Type.ToLower() != "factory");
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
