/*
 * Turns a setting string into a WPF Color. TryGetColorFromString tries ColorFromString first and
 * falls back to WPF's ColorConverter only if that throws. If both fail, it logs the value and
 * returns false with Transparent. ColorFromString accepts "#" hex, comma-separated RGB, or the
 * name of a static property of Colors, which it looks up by reflection.
 */
using NLog;
using System;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;

namespace JalbeNix.DefectQueue.Utils
{

	public static class ColorConvertion
    {
        public static bool TryGetColorFromString(string value, out Color color)
        {
            // The out value starts as Transparent so that a failed conversion returns that colour.
            color = Colors.Transparent;
            bool success = false;
            try
            {
                color = ColorFromString(value);
                success = true;
            }
            catch
            {
                try
                {
                    // This fallback only runs when the custom parser throws, for example on an
                    // invalid hex digit or a byte value out of range.
                    color = (Color)ColorConverter.ConvertFromString(value);
                    success = true;
                }
                catch
                {
                    log.Warn("DefectQueueControl: Could not convert color value from m_DefectQueueSettings. Value:{0}", value);
                }
            }
            return success;
        }


        /**
         * Supported ways to represent a color as a string:
                1. Hexadecimal Notation   #ff0000           8 or 6 Digits
                2. Comma-separated RGB    255,0,0           3 Integers
                3. Color name             Red
         */
        public static Color ColorFromString(string s)
        {
            if (s != null && s.StartsWith("#"))
            {
                // Every "#" is removed, not just the first one.
                s = s.Replace("#", string.Empty);

                var alpha = 255;
                byte red;
                byte green;
                byte blue;
                int start = 0;
                switch (s.Length)
                {
                    case 6:
                        // For example, "#ff8000" gives red 255, green 128 and blue 0, with alpha
                        // left at 255.
                        red = Convert.ToByte(s.Substring(start, 2), 16);
                        start = start + 2;
                        green = Convert.ToByte(s.Substring(start, 2), 16);
                        start = start + 2;
                        blue = Convert.ToByte(s.Substring(start, 2), 16);
                        break;
                    case 8:
                        // With eight digits the alpha comes first, so "#80ff0000" is red at alpha
                        // 128.
                        alpha = Convert.ToByte(s.Substring(start, 2), 16);
                        start = start + 2;
                        red = Convert.ToByte(s.Substring(start, 2), 16);
                        start = start + 2;
                        green = Convert.ToByte(s.Substring(start, 2), 16);
                        start = start + 2;
                        blue = Convert.ToByte(s.Substring(start, 2), 16);
                        break;
                    default:
                        // Hex of any other length does not throw; it gives opaque black, so the
                        // fallback is not tried.
                        red = 0;
                        green = 0;
                        blue = 0;
                        break;
                }
                return Color.FromArgb((byte) alpha, red, green, blue);
            }
            else if (s != null && s.Contains(","))  //    comma-separated values like (255, 127, 0) for R, G, B vales
            {
                // Removing spaces lets "255, 127, 0" parse. Fewer than three values throw an index
                // exception, values above 255 overflow, and extra values are ignored.
                s = s.Replace(" ", String.Empty);
                
                string[] values = s.Split(',');
                byte red = Convert.ToByte(values[0]);
                byte green = Convert.ToByte(values[1]);
                byte blue = Convert.ToByte(values[2]);
                // FromRgb always sets alpha to 255.
                return Color.FromRgb(red, green, blue);
            }

                //    other, hope that it's the color name
            return GetColorFromString(s);
            
        }

        static Color GetColorFromString(string colorString)
        {
            Type colorUtilType = typeof(Colors);
            // The lookup is case-sensitive, so "red" returns Transparent without throwing;
            // TryGetColorFromString then reports success and never reaches ColorConverter.
            if (colorUtilType.GetProperty(colorString) == null)
            {
                return Colors.Transparent;
            }

            // The property is static, so no target object is passed.
            object color = colorUtilType.InvokeMember(
                colorString,
                System.Reflection.BindingFlags.GetProperty,
                null,
                null,
                null
            );

            try
            {
                return (Color)color;
            }
            catch
            {
                // A property whose value is not a Color is reported as an InvalidCastException.
                throw new InvalidCastException("Color not defined");
            }

        }


        static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
    }
}
