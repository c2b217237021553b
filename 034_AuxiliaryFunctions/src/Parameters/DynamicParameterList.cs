/*
 * Converts between ';'-separated invariant-culture text and lists of doubles or integers; the
 * integer forms go through the double forms.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace AuxiliaryFunctions.Parameters
{
    internal static class DynamicParameterList
    {
        private const char ListSeparator = ';';

        public static List<double> AsListOfDoubles(string stringValue)
        {
            var result = new List<double>();
            // Null or empty text gives an empty list. A trailing ';' leaves an empty element whose
            // parse throws FormatException.
            if (!string.IsNullOrEmpty(stringValue))
            {
                var values = stringValue.Split(ListSeparator);
                foreach (var val in values)
                {
                    result.Add(double.Parse(val, CultureInfo.InvariantCulture));
                }
            }

            return result;
        }

        public static string FromListOfDoubles(List<double> list)
        {
            var sb = new StringBuilder();
            foreach (double val in list)
            {
                sb.Append(val.ToString(CultureInfo.InvariantCulture));
                sb.Append(ListSeparator);
            }

            // Each value is followed by ';' and the last one is trimmed, so [1.5, 2] gives "1.5;2"
            // and an empty list gives an empty string.
            return sb.ToString().TrimEnd(ListSeparator);
        }

        public static List<int> AsListOfIntegers(string stringValue)
        {
            // System.Convert.ChangeType rounds to nearest with halves to even (2.5 becomes 2, 3.5 becomes
            // 4), unlike the truncating cast in DynamicIntegers.
            return AsListOfDoubles(stringValue).Select(x => (int) System.Convert.ChangeType(x, typeof(int))).ToList();
        }

        public static string FromListOfIntegers(List<int> list)
        {
            // Each int converts to a double exactly, so the text matches the integer values.
            return FromListOfDoubles(
                list.Select(x => (double) System.Convert.ChangeType(x, typeof(double))).ToList());
        }
    }
}
