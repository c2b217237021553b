/*
 * Checks the unit, colour and enum converters with exact expected values. Colours pack as ARGB
 * with alpha in the top byte and resolve from "{r;g;b}", "#AARRGGBB" or a known colour name. For
 * enum values that share a number, the converter prefers the name not hidden by Browsable(false)
 * and leaves out Obsolete members.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using AuxiliaryFunctions.Convert;
using Xunit;
using Color = AuxiliaryFunctions.Convert.Color;

namespace AuxiliaryFunctionsTests
{
    public class ConvertTests
    {
        public enum Mode
        {
            /// <summary>
            /// Old and New share the value 1. Old is hidden from browsing, so converting either
            /// value to text must give "New".
            /// </summary>
            [Browsable(false)] Old = 1,
            New = 1,
            /// <summary>
            /// Gone is obsolete, so GetValidValues must leave it out, and the shared value 1
            /// appears once, as New.
            /// </summary>
            [Obsolete] Gone = 2,
            Live = 3,
        }

        [Fact]
        public void LengthAndTimeUseExactFactors()
        {
            // One inch is 25.4 mm, so 2 inches gives 50.8, and one foot is 0.3048 m, so 10 feet
            // gives 3.048.
            Assert.Equal(50.8, Length.From_inch_To_mm(2), 10);
            Assert.Equal(3.048, Length.From_ft_To_m(10), 10);
            Assert.Equal(24.0, Length.From_ft_To_inch(2), 10);
            // A span of Stopwatch.Frequency ticks is one second, so from 0 to there is 1000 ms.
            Assert.Equal(1000.0, Time.FromTicksToMilliseconds(0, Stopwatch.Frequency), 6);
        }

        [Fact]
        public void ColorPacksArgbAndResolvesNames()
        {
            // 0x80, 0xFF, 0x10 and 0x20 pack high to low as 0x80FF1020, and unpacking gives the
            // same four bytes back.
            Assert.Equal(0x80FF1020u, Color.FromArgbToUInt(0x80, 0xFF, 0x10, 0x20));
            Color.FromUIntToArgb(0x80FF1020u, out var a, out var r, out var g, out var b);
            Assert.Equal(new byte[] { 0x80, 0xFF, 0x10, 0x20 }, new[] { a, r, g, b });

            Assert.Equal(System.Drawing.Color.Red.ToArgb(), Color.ResolveColorFromName("{255;0;0}").ToArgb());
            Assert.Equal(System.Drawing.Color.Blue.ToArgb(), Color.ResolveColorFromName("#FF0000FF").ToArgb());
            Assert.Equal(System.Drawing.Color.Green, Color.ResolveColorFromName("Green"));
            Assert.Equal("#FFFF0000", Color.ToHexString(System.Drawing.Color.Red));
        }

        [Fact]
        public void EnumsPreferVisibleNamesAndDropObsoleteValues()
        {
            Assert.Equal("New", Enums.ToString(Mode.Old));
            Assert.Equal("New", Enums.ToString((object)Mode.Old));
            Assert.Equal(new[] { Mode.New, Mode.Live }, Enums.GetValidValues<Mode>().ToArray());
        }
    }
}
