/*
 * Tests pixel-level helpers of the PDF comparison merge on tiny bitmaps, and how validation system
 * settings take over an overlay placement. The merge classes get their private settings field set
 * by reflection, because the tested methods read it and the public entry point that would set it
 * is not called.
 */
using System.Drawing;
using System.Drawing.Imaging;
using Brilato.Core.ImageProcessing;
using JalbeNix.PdfValidation.BitmapMerge;
using JalbeNix.PdfValidation.PdfPageImageHandling;
using JalbeNix.PdfValidation.Validation;
using Xunit;
using Image = Brilato.Core.ImageProcessing.Image;

namespace JalbeNix.PdfValidation.Tests
{
    public class BitmapMergeTests
    {
        /// <summary>
        /// Builds a one-row 32-bit ARGB bitmap with one pixel per colour, so each x equals the
        /// colour's index.
        /// </summary>
        private static Image Pixels(params Color[] colors)
        {
            var bitmap = new Bitmap(colors.Length, 1, PixelFormat.Format32bppArgb);
            for (int x = 0; x < colors.Length; x++)
                bitmap.SetPixel(x, 0, colors[x]);
            return new Image(bitmap, "test");
        }

        [Fact]
        public unsafe void DifferenceMask_MarksGreyDifferencesBeyondTheBrightnessTolerance_AndSkipsTransparentGaps()
        {
            // Tolerance 0 leaves the minimum brightness tolerance of 0.1, i.e. 25 grey levels.
            var settings = new PdfComparisonInspectionSettings { Tolerance = 0, MinBrightnessTolerance = 0.1, MinColorTolerance = 0, CompareGrey = true, IgnoreGaps = true };
            var marker = new BitmapMergeDifferenceMarker();
            // Merge sets the settings before it builds the mask; Merge itself draws into WPF.
            typeof(BitmapMergeDifferenceMarker).GetField("settings", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(marker, settings);

            // The reference is grey 100 everywhere; the composite differs by 30, by 20, and by 100
            // on a fully transparent pixel.
            var grey = Color.FromArgb(100, 100, 100);
            using (var reference = Pixels(grey, grey, grey))
            using (var composite = Pixels(Color.FromArgb(130, 130, 130), Color.FromArgb(120, 120, 120), Color.FromArgb(0, 200, 200, 200)))
            using (var mask = new Image(3, 1, true, "", true, true))
            {
                // The mask starts at 255, so pixels the marker leaves alone read 255. The 0
                // expected at x=0 is the 30-level difference beyond 25, while 20 stays within and
                // the transparent gap is skipped.
                mask.Clear(255);
                using (var r = new ImagePointer(reference))
                using (var c = new ImagePointer(composite))
                using (var m = new ImagePointer(mask))
                {
                    marker.CreateDiffMask8bpp(r, c, m, new Size(3, 1));
                    // Reads the first byte of each mask pixel.
                    Assert.Equal(new byte[] { 0, 255, 255 }, new[] { m.GetLocationPointer(new Point(0, 0))[0], m.GetLocationPointer(new Point(1, 0))[0], m.GetLocationPointer(new Point(2, 0))[0] });
                }
            }
        }

        [Fact]
        public void Blend_OfImagesThatDoNotOverlap_DoesNotThrow()
        {
            var merge = new BitmapMergeMask();
            typeof(BitmapMergeMask).GetField("settings", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(merge, new PdfComparisonInspectionSettings());

            using (var reference = Pixels(Color.Gray))
            using (var composite = Pixels(Color.White))
            using (var destination = Pixels(Color.Black))
            using (var r = new ImagePointer(reference))
            using (var c = new ImagePointer(composite))
            using (var d = new ImagePointer(destination))
            {
                // Called with an empty rectangle and a 1 by 1 size, once for each value of the
                // last flag.
                Assert.Null(Record.Exception(() => merge.ApplyDiffMask8bppWithoutDefects(r, c, d, Rectangle.Empty, new Size(1, 1), false)));
                Assert.Null(Record.Exception(() => merge.ApplyDiffMask8bppWithoutDefects(r, c, d, Rectangle.Empty, new Size(1, 1), true)));
            }
        }

        [Fact]
        public void SystemSettings_TakeTheOverlayPlacement_WithTheOffsetInMillimetres()
        {
            // The expected millimetre offset (10, -2) equals (40, -8) multiplied by the first
            // constructor value 0.25.
            var location = new LocationSettings(0.25, 90, true, 1.1, 0.9) { RelativeOffset = new Point(40, -8) };
            var stored = new PdfValidationSystemSettings();

            stored.AssignLocation(location);

            Assert.Equal(new System.Windows.Point(10, -2), stored.RelativeOffsetMM);
            // Rotation, flip and both stretches are taken over unchanged.
            Assert.Equal((90, true, 1.1, 0.9), (stored.Rotation, stored.Flipped, stored.HorizontalStretch, stored.VerticalStretch));
        }
    }
}
