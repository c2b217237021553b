using System.Globalization;

namespace Brilato.Core.Converter
{
    /// <summary>
    /// Reads numbers typed by users or written in text files, with a point or a comma as the
    /// decimal separator.
    /// </summary>
    public static class StringToDoubleConverter
    {
        /// <summary>
        /// False, with value set to defaultValue, when the text is no number.
        /// </summary>
        public static bool Convert(string text, out double value, double defaultValue)
        {
            if (text != null && double.TryParse(text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return true;
            }

            value = defaultValue;
            return false;
        }
    }
}
