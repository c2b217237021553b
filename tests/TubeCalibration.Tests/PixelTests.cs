using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using Brilato.Core.GrayValueProfile;
using nqCalibrationCode;
using Xunit;
using static TubeCalibration.nqCalibrationCode;

namespace TubeCalibration.Tests
{
    /// <summary>
    /// The pixel work of the live view: averaging, saturation marking, border distance, and the
    /// edge search of the PDF calibration.
    /// </summary>
    public class PixelTests
    {
        private static IntPtr Buffer(uint[] pixels) => GCHandle.Alloc(pixels, GCHandleType.Pinned).AddrOfPinnedObject();

        [Fact]
        public void AveragingSumsFramesPerChannelAndWritesTheMeanAtTheStripeLines()
        {
            var sum = new ulong[3, 2];
            ImageAdd(sum, Buffer(new uint[] { 0xFF0A1420, 0xFFFFFFFF }), 2, 1, 0, 1);
            ImageAdd(sum, Buffer(new uint[] { 0xFF141E40, 0xFFFFFFFF }), 2, 1, 0, 1);
            var display = new uint[6];

            ImageDivide(Buffer(display), sum, 2, 1, 2, 1);

            Assert.Equal(new uint[] { 0, 0, 0xFF0F1930, 0xFFFFFFFF, 0, 0 }, display);
        }

        [Fact]
        public void SaturationMarksAlmostSaturatedOrangeAndFullChannelsRed()
        {
            var pixels = new uint[] { 0xFF101010, 0xFF10F810, 0xFF10FF10 };

            Assert.Equal(SaturationTypes.Saturated, DetectAndWritePixelsSaturation(Buffer(pixels), 3, 1, 247));
            Assert.Equal(new uint[] { 0xFF101010, 0xFFFF8000, 0xFFFF0000 }, pixels);
            Assert.Equal(SaturationTypes.AlmostSaturated, DetectAndWritePixelsSaturation(Buffer(new uint[] { 0xFFF80000 }), 1, 1, 247));
            Assert.Equal(SaturationTypes.NotSaturated, DetectAndWritePixelsSaturation(Buffer(new uint[] { 0xFFF7F7F7 }), 1, 1, 247));
        }

        [Fact]
        public void BorderEdgeIsFoundRelativeToTheExpectedLine()
        {
            // 3 x 40 image, dark above line 25, bright from line 25 on; centre line 20.
            var pixels = Enumerable.Range(0, 120).Select(i => i / 3 < 25 ? 0xFF000000u : 0xFFC8C8C8u).ToArray();

            GetGradient(8, 17, 1, 3, Buffer(pixels), 3, 40, 1, 3, true, out double magnitude, out double edgeY);

            Assert.Equal(200, magnitude);
            Assert.Equal(1.5, edgeY, 6);   // between lines 24 and 25, 23 being the expected line
        }

        [Fact]
        public void PdfPatternGivesOneEdgePerPrintedBar()
        {
            // White line with 4 pixel dark bars every 20 pixels; a bar's two edges are closer
            // than the minimum edge distance, so each bar counts once.
            using (var bitmap = new Bitmap(100, 4, PixelFormat.Format32bppArgb))
            {
                for (int x = 0; x < 100; x++)
                    for (int y = 0; y < 4; y++)
                        bitmap.SetPixel(x, y, x % 20 >= 10 && x % 20 < 14 ? Color.Black : Color.White);
                var profile = new GrayValueProfile1DHorizontal(new Rectangle(5, 1, 88, 2));

                profile.Process(bitmap, new EdgeDetectionConfig(), TubeContracts.Enums.GrayValueProfileEvaluationMode.AverageOfAll, 10, null);

                var positions = profile.GetEdges().Select(e => e.Position).ToArray();
                Assert.Equal(new[] { 4.5, 24.5, 44.5, 64.5, 84.5 }, positions);
            }
        }
    }
}
