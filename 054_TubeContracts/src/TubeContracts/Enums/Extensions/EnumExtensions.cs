/*
 * Converts between enum values and their Description text: GetDescription goes from a value to its
 * label, and FromDescription parses text back, trying member names first and then labels.
 */
using System;
using System.ComponentModel;

namespace TubeContracts.Enums.Extensions
{
    public static class EnumExtensions
    {
        public static string GetDescription(this Enum enumValue)
        {
            // The value must be a named member, since a combined or undefined value has no field
            // of that name.
            var fi = enumValue.GetType().GetField(enumValue.ToString());
            var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
            // Without a Description the member name is returned, so AutoZoomMode.Off gives Off;
            // unlike EnumDescriptionTypeConverter, an empty Description is returned as it is.
            return attributes != null && attributes.Length > 0 ? attributes[0].Description : enumValue.ToString();
        }

        public static bool FromDescription<T>(string enumText, out T result) where T : struct, Enum
        {
            // TryParse ignores case and also accepts numeric text, so normal or 1 succeeds here
            // for AutoWasteMode before any label is tried.
            if (!Enum.TryParse<T>(enumText, true, out result))
            {
                foreach (var val in Enum.GetValues(typeof(T)))
                {
                    var fi = typeof(T).GetField(val.ToString());
                    var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                    // Labels also match without regard to case: for AutoWasteMode, the text no
                    // auto waste yields Off.
                    if (attributes?.Length > 0 && String.Compare(attributes[0].Description, enumText, true) == 0)
                    {
                        result = (T)val;
                        return true;
                    }
                }

                // When nothing matches, result is reset to the enum's zero value before false is
                // returned.
                result = new T();
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
