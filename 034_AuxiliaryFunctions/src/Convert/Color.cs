/*
 * Converts colors between a packed 32-bit 0xAARRGGBB integer, byte components, hex strings, name
 * strings and the System.Drawing and WPF color types. Packing and unpacking shift each byte into
 * its 8-bit slot, and the other conversions go through them or through the color types' FromArgb.
 * ResolveColorFromName accepts brace-wrapped decimal lists, a # hex string or a known color name.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace AuxiliaryFunctions.Convert
{
    public static class Color
    {

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void FromUIntToArgb(uint pixel, out byte alpha, out byte red, out byte green, out byte blue)
        {
            // Example: 0x80FF4020 unpacks to alpha 128, red 255, green 64 and blue 32.
            alpha = (byte)(pixel >> 24);
            red = (byte)((pixel & 0xFF0000) >> 16);
            green = (byte)((pixel & 0xFF00) >> 8);
            blue = (byte)(pixel & 0xFF);
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint FromArgbToUInt(byte alpha, byte red, byte green, byte blue)
        {
            return (((uint)alpha) << 24) |
                   (((uint)red) << 16) |
                   (((uint)green) << 8) |
                   (blue);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint FromGrayscaleToUInt(byte alpha, byte grayscale)
        {
            return FromArgbToUInt(alpha, grayscale, grayscale, grayscale);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double FromUIntToGrayscale(uint pixel)
        {
            FromUIntToArgb(pixel, out byte alpha, out byte red, out byte green, out byte blue);
            // Plain mean of the three channels with alpha ignored: red 255, green 64 and blue 32
            // give 117.0.
            return ((double)red + (double)green + (double)blue) / 3;
        }

        public static uint FromColorToUInt(System.Windows.Media.Color color)
        {
            return FromArgbToUInt(color.A, color.R, color.G, color.B);
        }

        public static System.Windows.Media.Color FromUIntToColor(uint pixel)
        {
            FromUIntToArgb(pixel, out byte alpha, out byte red, out byte green, out byte blue);
            return System.Windows.Media.Color.FromArgb(alpha, red, green, blue);
        }

        public static System.Drawing.Color GdiColorFromHexString(string hex)
        {
            // Six hex digits leave the top byte zero, so the GDI color gets alpha 0 and is fully
            // transparent; the alpha digits must be included for an opaque color.
            return System.Drawing.Color.FromArgb((int)NumberFromHexString(hex));
        }

        public static uint NumberFromHexString(string hex)
        {
            // Only the first eight characters are read, and each digit is shifted four bits per
            // remaining position, so FF8000 gives 0xFF8000. An empty string gives 0.
            int len = Math.Min(8, hex.Length);

            // length of string
            int len1 = len - 1;

            // Converting string to upper case
            char[] streamArray = hex.ToUpper().ToCharArray();

            // Initializing the result
            uint res = 0;

            for (int i = 0; i < len; i++)
            {
                // The shift amount is (len1 - i) * 4 because * binds tighter than <<; for eight
                // digits the first is shifted by 28.
                res += (uint)(GetHexVal(streamArray[i]) << (len1 - i) * 4);
            }
            return res;
        }

        // A utility function to return the base 16 value of a hex character.
        public static int GetHexVal(char hex)
        {
            // Characters below ':' are digits and have '0' subtracted; others have '7' (code 55)
            // subtracted, so 'A' gives 10 and 'F' gives 15. Only digits and upper-case A to F give
            // 0 to 15, which is why NumberFromHexString upper-cases first.
            return (int)hex - (int)((hex < ':') ? '0' : '7');
        }

        public static System.Drawing.Color ResolveColorFromName(string colorName)
        {
            // {n} is a packed ARGB integer, {r;g;b} an opaque RGB color and {a;r;g;b} has alpha
            // first, so {255;0;0} is red. int.Parse throws on non-numbers, and any other item
            // count falls through to FromName with the braces removed.
            if (colorName.StartsWith("{"))
            {
                // Argb Color
                colorName = colorName.TrimStart('{');
                colorName = colorName.TrimEnd('}');

                string[] split = colorName.Split(';');
                if (split.GetLength(0) == 1)
                {
                    return System.Drawing.Color.FromArgb(int.Parse(split[0]));
                }
                else if (split.GetLength(0) == 3)
                {
                    // Rgb
                    return System.Drawing.Color.FromArgb(int.Parse(split[0]), int.Parse(split[1]), int.Parse(split[2]));
                }
                else if (split.GetLength(0) == 4)
                {
                    // Argb
                    return System.Drawing.Color.FromArgb(int.Parse(split[0]), int.Parse(split[1]), int.Parse(split[2]), int.Parse(split[3]));
                }
            }
            else if (colorName.StartsWith("#"))
            {
                // Expects hex digits after "#" in the AARRGGBB order that ToHexString writes.
                return GdiColorFromHexString(colorName.Substring(1, colorName.Length - 1));
            }

            return System.Drawing.Color.FromName(colorName);
        }

        public static string ToHexString(this System.Drawing.Color c)
        {
            // Always nine characters, # plus upper-case AARRGGBB, which ResolveColorFromName reads
            // back.
            return "#"
                    + c.A.ToString("X2")
                    + c.R.ToString("X2")
                    + c.G.ToString("X2")
                    + c.B.ToString("X2")
                    ;
        }

        public static string ToHexString(this System.Windows.Media.Color c)
        {
            return "#"
                    + c.A.ToString("X2")
                    + c.R.ToString("X2")
                    + c.G.ToString("X2")
                    + c.B.ToString("X2")
                    ;
        }

        public static string ToHexString(byte a, byte r, byte g, byte b)
        {
            return ToHexString(System.Windows.Media.Color.FromArgb(a, r, g, b));
        }

        public static string ToHexString(byte r, byte g, byte b)
        {
            // FromRgb sets alpha to 255, so ToHexString(255, 128, 0) returns #FFFF8000.
            return ToHexString(System.Windows.Media.Color.FromRgb(r, g, b));
        }

        public static System.Windows.Media.Color ToWpfColor(System.Drawing.Color color) => System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);

        public static System.Drawing.Color ToGdiColor(System.Windows.Media.Color color) => System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);

    }
}
