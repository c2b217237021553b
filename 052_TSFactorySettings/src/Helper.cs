/*
 * Describes a width entry, whose type list is matched case-insensitively and whose millimetre text
 * parses to an int, plus a struct of camera padding values.
 */
using System;

namespace TS_Factory_Settings
{
    internal class TSWidth
    {
        public string Types { get; set; }
        public string WidthMM { get; set; }

        public bool HasType(string type)
        {
            // Splitting on commas and spaces lets a list like "A, B" match "b".
            foreach (var token in Types.Split(new[] { ',', ' ' }))
            {
                if (String.Equals(token.Replace(" ", ""), type, StringComparison.OrdinalIgnoreCase))
                {
                    return true; // Found a match
                }
            }
            return false;
        }
        public int Width
        {
            get
            {
                if (int.TryParse(WidthMM, out int width))
                    return width;

                // Text that isn't a whole number, such as "12.5", gives -1.
                return -1; // fallback if parsing fails
            }
        }
    }

    public struct CameraPadding
    {
        public int Left;
        public int Right;
        public int SensorWidth;
    }
}
