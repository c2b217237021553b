/*
 * Small data holders: red, green and blue weights for a colour mix, a start offset and expansion
 * size for a default area of interest, and a static lookup from lowercase camera family name to
 * serial number prefix.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace JalbeNix.Vision.Data
{
    public struct ColorWeight
    {
        public double Red { get; set; }
        public double Green { get; set; }
        public double Blue { get; set; }
    }

    public class DefaultAoiSettings : JalbeNix.Vision.Contracts.IAoiSettings
    {
        public int StartOffset { get; set; }

        public int ExpansionSize { get; set; }
    }

    public class CameraSpecific
    {
        public static Dictionary<string, string> SerialNumberPrefixes = new Dictionary<string, string>() { { "bluefox", "FF" }, { "cougar", "GX" } };
    }
}
