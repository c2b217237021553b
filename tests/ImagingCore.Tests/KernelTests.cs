/*
 * Tests the ImagingCore kernels on tiny synthetic images whose expected results can be worked out
 * by hand. Gray and Bgra build row-major managed buffers with the row stride equal to the width,
 * in bytes for gray and width times four for BGRA. Each test pins its buffers with fixed, passes
 * the raw pointers to a kernel together with stride, image size and ROI, and compares the output
 * buffer, returned value or queried state with the hand-made expectation. Tests share no state;
 * output buffers start zeroed, so pixels a kernel leaves alone stay 0.
 */
using System;
using System.Drawing;
using ImagingCore;
using ImagingCore.Contracts;
using Xunit;

namespace ImagingCore.Tests
{
    /// <summary>
    /// The ImagingCore kernels on small synthetic images held in managed arrays.
    /// </summary>
    public unsafe class KernelTests
    {
        /// <summary>
        /// The function result is cast to byte, so values outside 0 to 255 wrap; Pattern clamps to
        /// 255 before it gets here.
        /// </summary>
        private static byte[] Gray(int w, int h, Func<int, int, int> f)
        {
            var img = new byte[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    img[y * w + x] = (byte)f(x, y);
            return img;
        }

        private static byte[] Bgra(int w, int h, Func<int, int, Color> f)
        {
            var img = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    var c = f(x, y);
                    // Four bytes per pixel in the order B, G, R, A; for example pixel (1, 0) of a
                    // 4-wide image starts at byte 4.
                    int i = (y * w + x) * 4;
                    img[i] = c.B; img[i + 1] = c.G; img[i + 2] = c.R; img[i + 3] = c.A;
                }
            return img;
        }

        [Fact]
        public void OtsuSplitsTwoLevelImageBetweenTheLevels()
        {
            // Three columns at 50 and five at 200. Any threshold from 50 to 199 separates them,
            // and the test expects 50 to map to 0 and 200 to 255.
            var src = Gray(8, 8, (x, y) => x < 3 ? 50 : 200);
            var dst = new byte[64];
            int threshold;
            fixed (byte* s = src, d = dst)
                threshold = new ThresholdOtsu().Process(s, 8, new Size(8, 8), new Rectangle(0, 0, 8, 8), 255, 0, 0f, d);

            Assert.InRange(threshold, 50, 199);
            Assert.Equal(Gray(8, 8, (x, y) => x < 3 ? 0 : 255), dst);
        }

        [Fact]
        public void OtsuBiasRaisesThreshold()
        {
            var src = Gray(4, 4, (x, y) => x < 2 ? 50 : 200);
            var dst = new byte[16];
            fixed (byte* s = src, d = dst)
                Assert.Equal(250, new ThresholdOtsu().Process(s, 4, new Size(4, 4), new Rectangle(0, 0, 4, 4), 255, 0, 200f, d));
            Assert.All(dst, v => Assert.Equal(0, v));
        }

        [Fact]
        public void SobelMarksOnlyTheVerticalEdge()
        {
            // The step lies between columns 3 and 4. Both columns beside it are expected at 255,
            // and every other pixel at 0, the first and last rows included.
            var src = Gray(8, 6, (x, y) => x < 4 ? 0 : 200);
            var dst = new byte[48];
            fixed (byte* s = src, d = dst)
                new EdgeSobel().Process(s, 8, new Size(8, 6), new Rectangle(0, 0, 8, 6), d);

            for (int y = 0; y < 6; y++)
                for (int x = 0; x < 8; x++)
                {
                    if (x == 3 || x == 4) Assert.Equal(255, dst[y * 8 + x]);
                    else Assert.Equal(0, dst[y * 8 + x]);
                }
        }

        [Fact]
        public void BlurKeepsFlatImageFlatAndWritesOnlyTheRoi()
        {
            var src = Gray(6, 5, (x, y) => 77);
            var dst = new byte[30];
            // A flat image blurs to itself, so every ROI pixel, x 1 to 4 and y 1 to 3, must be 77,
            // while the zeroed border shows that nothing outside the ROI was written.
            fixed (byte* s = src, d = dst)
                new BlurGaussian().Process((nint)s, 6, new Size(6, 5), new Rectangle(1, 1, 4, 3), (nint)d);

            for (int y = 0; y < 5; y++)
                for (int x = 0; x < 6; x++)
                    Assert.Equal(x >= 1 && x <= 4 && y >= 1 && y <= 3 ? 77 : 0, dst[y * 6 + x]);
        }

        [Fact]
        public void MorphologyOpeningRemovesSpeckAndClosingFillsHole()
        {
            // 4x4 square with a one-pixel hole at (4,4) and a lone speck at (9,1).
            var src = Gray(12, 10, (x, y) => (x >= 3 && x <= 6 && y >= 3 && y <= 6 && !(x == 4 && y == 4)) || (x == 9 && y == 1) ? 255 : 0);
            var tmp = new byte[120];
            var opened = new byte[120];
            var closed = new byte[120];
            var m = new BinaryMorphology();
            var size = new Size(12, 10);
            var roi = new Rectangle(0, 0, 12, 10);
            fixed (byte* s = src, t = tmp, o = opened, c = closed)
            {
                // Opening as 044 does it: erosion (255 kept only under a full kernel), then dilation.
                m.Process(s, 12, size, roi, t, new Size(3, 3), 255, 0);
                m.Process(t, 12, size, roi, o, new Size(3, 3), 0, 255);
                // Closing: dilation, then erosion.
                m.Process(s, 12, size, roi, t, new Size(3, 3), 0, 255);
                m.Process(t, 12, size, roi, c, new Size(3, 3), 255, 0);
            }

            // The lone speck at (9,1) must vanish after opening, and closing must fill the hole at
            // (4,4), keep the square's corner (3,3) and leave the neighbours (2,3) and (4,8)
            // outside it at 0.
            Assert.Equal(0, opened[1 * 12 + 9]);
            Assert.Equal(255, closed[4 * 12 + 4]);
            Assert.Equal(255, closed[3 * 12 + 3]);
            Assert.Equal(0, closed[3 * 12 + 2]);
            Assert.Equal(0, closed[8 * 12 + 4]);
        }

        [Fact]
        public void GrayDilateAndErode3x3TakeNeighbourhoodMaxAndMin()
        {
            // One 90 pixel on a background of 10. Dilation is expected to spread it over the 3x3
            // block around (2,2), and erosion to remove it, leaving all 10.
            var src = Gray(5, 5, (x, y) => x == 2 && y == 2 ? 90 : 10);
            var dil = new byte[25];
            var ero = new byte[25];
            var m = new MorphologyAvx2();
            fixed (byte* s = src, d = dil, e = ero)
            {
                m.Dilate_3x3(s, 5, new Size(5, 5), new Rectangle(0, 0, 5, 5), d, new Point(1, 1));
                m.Erode_3x3(s, 5, new Size(5, 5), new Rectangle(0, 0, 5, 5), e, new Point(1, 1));
            }
            Assert.Equal(Gray(5, 5, (x, y) => Math.Abs(x - 2) <= 1 && Math.Abs(y - 2) <= 1 ? 90 : 10), dil);
            Assert.All(ero, v => Assert.Equal(10, v));
        }

        [Fact]
        public void FloodFillFillsOnlyTheClosedRegion()
        {
            // Ring of 255 from (1,1) to (5,5); inside and outside are 0.
            var img = Gray(7, 7, (x, y) => (x == 1 || x == 5 || y == 1 || y == 5) && x >= 1 && x <= 5 && y >= 1 && y <= 5 ? 255 : 0);
            int filled;
            fixed (byte* p = img)
                filled = new FloodFill().Process(p, 7, new Size(7, 7), new Rectangle(0, 0, 7, 7), new Point(3, 3), 128);

            Assert.Equal(9, filled);
            for (int y = 0; y < 7; y++)
                for (int x = 0; x < 7; x++)
                {
                    bool inside = x >= 2 && x <= 4 && y >= 2 && y <= 4;
                    bool ring = !inside && x >= 1 && x <= 5 && y >= 1 && y <= 5;
                    Assert.Equal(inside ? 128 : ring ? 255 : 0, img[y * 7 + x]);
                }
        }

        [Fact]
        public void CentroidOfBlobIsRelativeToRoi()
        {
            var img = Bgra(10, 6, (x, y) => x >= 4 && x <= 6 && y >= 2 && y <= 3 ? Color.White : Color.FromArgb(0, 0, 0, 0));
            var c = new Centroid();
            fixed (byte* p = img)
            {
                // The blob covers x 4 to 6 and y 2 to 3. Its mean x of 5 minus the ROI's left edge
                // 2 gives 3, and its mean y of 2.5 stays 2.5 with the ROI's top at 0.
                Assert.Equal(3.0, c.ProcessX((nint)p, 10, new Rectangle(2, 0, 8, 6)), 9);
                Assert.Equal(2.5, c.ProcessY((nint)p, 10, new Rectangle(2, 0, 8, 6)), 9);
                // Ring buffer: logical row 0 is physical row 2, so the blob sits at rows 0 and 1.
                Assert.Equal(0.5, c.ProcessY((nint)p, 10, new Rectangle(0, 0, 10, 4), 2, 7), 9);
            }
        }

        [Fact]
        public void DeltaEOfRedAgainstBlue()
        {
            var reference = Bgra(4, 4, (x, y) => Color.Red);
            var live = Bgra(4, 4, (x, y) => Color.Blue);
            fixed (byte* r = reference, l = live)
            {
                // The reference is taken from the 2x2 ROI at (1,1) of an all-red image and
                // compared against an all-blue live image.
                using (var deltaE = new DeltaECpu((IntPtr)r, new Size(4, 4), new Rectangle(1, 1, 2, 2), 0, -1, 1))
                {
                    // The expected reference Lab values are the CIELAB coordinates of pure sRGB
                    // red. 176.314 is the Euclidean Lab distance to pure blue at about (32.297,
                    // 79.188, -107.860): the roots of 20.944², 0.904² and 175.063² sum to it.
                    Assert.Equal(176.314, deltaE.Process((IntPtr)l, new Size(4, 4), new Rectangle(0, 0, 4, 4), 0, -1), 3);
                    deltaE.GetReferenceLab(out var lr, out var ar, out var br);
                    Assert.Equal(53.241, lr, 3);
                    Assert.Equal(80.092, ar, 3);
                    Assert.Equal(67.203, br, 3);
                    deltaE.GetLiveRGB(out var cr, out var cg, out var cb);
                    Assert.Equal((0, 0, 255), (cr, cg, cb));
                }
            }
        }

        [Fact]
        public void DeltaEAveragesLiveColourOverFrameHistory()
        {
            var reference = Bgra(2, 2, (x, y) => Color.FromArgb(255, 0, 0, 0));
            var white = Bgra(2, 2, (x, y) => Color.White);
            IDeltaE deltaE;
            fixed (byte* r = reference, w = white)
            {
                deltaE = new DeltaEAvx2((IntPtr)r, new Size(2, 2), new Rectangle(0, 0, 2, 2), 0, -1, 2);
                // Against a black reference, a white frame is expected to give 100, the full L
                // distance from 0 to 100.
                Assert.Equal(100.0, deltaE.Process((IntPtr)w, new Size(2, 2), new Rectangle(0, 0, 2, 2), 0, -1), 3);
                deltaE.Process((IntPtr)r, new Size(2, 2), new Rectangle(0, 0, 2, 2), 0, -1);
            }
            // White then black: the live colour is their rounded mean.
            deltaE.GetLiveRGB(out var cr, out var cg, out var cb);
            // White 255 and black 0 average 127.5 per channel, which becomes 128.
            Assert.Equal((128, 128, 128), (cr, cg, cb));
        }

        private static int Pattern(int x, int y)
        {
            // Smooth, non-periodic relief: three Gaussian blobs.
            double v = 20
                + 200 * Math.Exp(-((x - 14) * (x - 14) + (y - 12) * (y - 12)) / 30.0)
                + 150 * Math.Exp(-((x - 26) * (x - 26) + (y - 20) * (y - 20)) / 18.0)
                + 100 * Math.Exp(-((x - 10) * (x - 10) + (y - 28) * (y - 28)) / 40.0);
            // Min keeps the sum within a byte before the cast.
            return (int)Math.Min(255, v);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RegistrationFindsKnownShiftInGray8(bool squared)
        {
            const int w = 48, h = 48;
            var reference = Gray(w, h, Pattern);
            // Live(x, y) is Pattern(x - 3, y + 2), so a feature at reference (x0, y0) shows at
            // live (x0 + 3, y0 - 2); hence the expected offset (3, -2) with a perfect quality of
            // 1.
            var live = Gray(w, h, (x, y) => Pattern(x - 3, y + 2)); // content moved by (+3, -2)
            // The two cases cover squared differences on the CPU and absolute differences with
            // AVX2; the BGRA test below uses the opposite pairing.
            IRegistration registration = squared ? (IRegistration)new SumOfSquaredDifferencesCpu() : new SumOfAbsoluteDifferencesAvx2();
            var roi = new Rectangle(8, 8, 24, 24);
            Point offset;
            double quality;
            fixed (byte* r = reference, l = live)
                registration.ProcessGray8((nint)r, w, new Size(w, h), roi, (nint)l, w, new Size(w, h), roi.Location, new Size(5, 5), 0, -1,
                    out offset, out quality);

            Assert.Equal(new Point(3, -2), offset);
            Assert.Equal(1.0, quality, 9);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RegistrationWithDownSamplingFindsKnownShiftInBgra(bool squared)
        {
            const int w = 48, h = 48;
            Func<int, Color> gray = v => Color.FromArgb(255, v, v, v);
            var reference = Bgra(w, h, (x, y) => gray(Pattern(x, y)));
            var live = Bgra(w, h, (x, y) => gray(Pattern(x - 5, y + 3)));
            IRegistration registration = squared ? (IRegistration)new SumOfSquaredDifferencesAvx2() : new SumOfAbsoluteDifferencesCpu();
            var roi = new Rectangle(8, 8, 24, 24);
            fixed (byte* r = reference, l = live)
            {
                // BGRA rows are w * 4 bytes. Down-sampling is set up from the reference before
                // live frames are registered, and the second Process overload passes reference and
                // live together; both are expected to find the (5, -3) shift.
                registration.InitDownSampling((nint)r, w * 4, new Size(w, h), roi, new Size(7, 7), false, true);
                registration.Process((nint)l, w * 4, new Size(w, h), roi, new Size(7, 7), 0, -1, false, out var offset, out var quality);
                Assert.Equal(new Point(5, -3), offset);
                Assert.Equal(1.0, quality, 9);

                registration.Process((nint)r, (nint)l, new Size(w, h), roi, new Size(7, 7), 0, -1, out offset, out quality);
                Assert.Equal(new Point(5, -3), offset);
            }
        }

        [Fact]
        public void BgraToGrayToBgraRoundTrip()
        {
            var src = Bgra(4, 3, (x, y) => Color.FromArgb(255, 30 * x, 20 * y, 90));
            var gray = new byte[4 * 3];
            var back = new byte[4 * 3 * 4];
            var toGray = new BGRA2GrayAvx2();
            fixed (byte* s = src, g = gray, b = back)
            {
                toGray.Process(s, new Size(4, 3), new Rectangle(0, 0, 4, 3), g, 4, 0, -1, toGray.AverageChannel, 0);
                new Gray2BGRAAvx2().ToBGRA(g, 4, new Rectangle(0, 0, 4, 3), b, 4, 0, -1, 200, 1);
            }
            for (int y = 0; y < 3; y++)
                for (int x = 0; x < 4; x++)
                {
                    // The expected gray value is the integer mean of the three channels; for x 1,
                    // y 2 that is (30 + 40 + 90) / 3 = 53.
                    int v = (90 + 20 * y + 30 * x) / 3;
                    Assert.Equal(v, gray[y * 4 + x]);
                    int i = (y * 4 + x) * 4;
                    // Converting back repeats the gray value in B, G and R and writes the alpha
                    // given to ToBGRA, 200.
                    Assert.Equal(new byte[] { (byte)v, (byte)v, (byte)v, 200 }, new[] { back[i], back[i + 1], back[i + 2], back[i + 3] });
                }
        }

        [Fact]
        public void BgraToGrayRotatesAndExtractsChannels()
        {
            var src = Bgra(3, 2, (x, y) => Color.FromArgb(255, 10 * (y * 3 + x), 7, 0));
            var rotated = new byte[2 * 3];
            var red = new byte[3 * 2];
            var toGray = new BGRA2GrayAvx2();
            fixed (byte* s = src, d = rotated, r = red)
            {
                // The rotated output is 2 pixels wide, so its stride is 2; the red-channel output
                // keeps the source width of 3.
                toGray.Process(s, new Size(3, 2), new Rectangle(0, 0, 3, 2), d, 2, 0, -1, toGray.AverageChannel, 90);
                toGray.Process(s, new Size(3, 2), new Rectangle(0, 0, 3, 2), r, 3, 0, -1, toGray.RedChannel, 0);
            }
            // 90 degrees clockwise: the bottom-left source pixel becomes the top-left one.
            Assert.Equal(new byte[] { (30 + 7) / 3, 7 / 3, (40 + 7) / 3, (10 + 7) / 3, (50 + 7) / 3, (20 + 7) / 3 }, rotated);
            // Blue is 0 and green 7 everywhere, so for instance the first rotated byte comes from
            // red 30 at source (0, 1): (30 + 7 + 0) / 3 = 12.
            Assert.Equal(new byte[] { 0, 10, 20, 30, 40, 50 }, red);
        }

        [Theory]
        [InlineData(0, 0)]
        [InlineData(1, 1)]
        public void BilinearCrossDemosaicingRestoresFlatColour(int firstRedX, int firstRedY)
        {
            // Bayer mosaic of the colour R=200, G=100, B=50.
            var raw = Gray(8, 6, (x, y) =>
            {
                // A pixel is red when its row and column have the parity of the first red
                // position, blue when both differ, and green otherwise.
                bool redRow = ((y - firstRedY) & 1) == 0, redCol = ((x - firstRedX) & 1) == 0;
                return redRow && redCol ? 200 : !redRow && !redCol ? 50 : 100;
            });
            var bgra = new byte[6 * 4 * 4];
            fixed (byte* s = raw, d = bgra)
                new DemosaicingCpu().Process(s, 8, new Rectangle(0, 0, 8, 6), d, 6, 0, -1, 0, firstRedX, firstRedY, 255, 1, 1f, 1f, 1f, 1f, DemosaicingCpu.Convert_BilinearCross);

            // The output holds 6x4 pixels, two fewer than the mosaic in each direction. Every one
            // of them is expected to show B 50, G 100, R 200 and alpha 255.
            for (int i = 0; i < bgra.Length; i += 4)
                Assert.Equal(new byte[] { 50, 100, 200, 255 }, new[] { bgra[i], bgra[i + 1], bgra[i + 2], bgra[i + 3] });
        }

        [Fact]
        public void FeatureMapMarksTheEdgeOfABrightSquare()
        {
            const int w = 24, h = 24;
            // A white 8x8 square spans x and y from 8 to 15 on black; only the dword map is
            // checked.
            var src = Bgra(w, h, (x, y) => x >= 8 && x < 16 && y >= 8 && y < 16 ? Color.White : Color.Black);
            var byteMap = new byte[w * h * 4];
            var dwordMap = new byte[w * h * 4];
            using (var featureMap = new FeatureMapGaussianSobelOtsu(w, h, 0f, 255, 0, new Size(3, 3), new Size(0, 0)))
            {
                fixed (byte* s = src, b = byteMap, d = dwordMap)
                    featureMap.Process(s, w * 4, new Size(w, h), new Rectangle(0, 0, w, h), Point.Empty, 0, -1, b, d, null);
            }
            // Reads the four bytes of a map pixel as one uint in the machine's byte order.
            uint At(int x, int y) => BitConverter.ToUInt32(dwordMap, (y * w + x) * 4);
            // (8,12) on the left edge and (15,8) on the top-right corner are expected at
            // 0xFFFFFFFF. The background at (2,2) and the square's inside at (12,12) are expected
            // at 0xFF000000.
            Assert.Equal(0xFFFFFFFFu, At(8, 12));
            Assert.Equal(0xFFFFFFFFu, At(15, 8));
            Assert.Equal(0xFF000000u, At(2, 2));
            Assert.Equal(0xFF000000u, At(12, 12));
        }
    }
}
