/*
 * Checks the native image kernels and the blob filter on tiny hand-built images whose expected
 * results can be counted by hand. The first two tests pin BGRA and signed-byte buffers and call
 * the kernels directly. The blob tests go through a small nqBlobFilter subclass that passes a
 * pinned planar map to the native filter. They then read counts, bounds, flags and run-length
 * codes back through the filter's own methods. Each test owns its buffers, so the tests share no
 * state.
 */
using System.Drawing;
using TubeContracts.Enums;
using TubeContracts.Inspection;
using Xunit;

namespace TubeSpeedAlgorithms.Tests
{
    /// <summary>
    /// The kernels are driven through NativeKernels' raw-pointer entry points, called as the
    /// nqAlgorithms wrappers call them (those take ExclusiveNativeBuffer, which needs WPF).
    /// </summary>
    public unsafe class AlgorithmsTests
    {
        /// <summary>
        /// Packs red into bits 16-23, green into 8-15 and blue into 0-7, with alpha 0, so in
        /// little-endian memory the bytes run B, G, R, A; Bgra(100, 100, 100) is 0x00646464.
        /// </summary>
        private static uint Bgra(int r, int g, int b)
        {
            return (uint)(r << 16 | g << 8 | b);
        }

        [Fact]
        public void MinMaxReferenceAndCompareMapMarkPixelsOutsideTolerance()
        {
            // One row of 4 pixels, stride 16, with the two margin rows above and below that the
            // padded calls pass (pointers two rows early, rows + 4).
            const int stride = 16, rows = 1 + 4;
            // Each uint row is 4 pixels, the same 16 bytes as stride; only row 2, between the two
            // margin rows on each side, carries data.
            var reference = new uint[rows * 4];
            var live = new uint[rows * 4];
            for (int x = 0; x < 4; x++)
                reference[2 * 4 + x] = Bgra(100, 100, 100);
            // Against the 55 to 145 red band, 50 and 150 fall outside and 100 and 140 fall inside.
            int[] liveRed = { 50, 100, 150, 140 };
            for (int x = 0; x < 4; x++)
                live[2 * 4 + x] = Bgra(liveRed[x], 100, 100);
            var planes = new byte[9][];
            for (int i = 0; i < planes.Length; i++)
                planes[i] = new byte[rows * stride];
            var result = new byte[4];

            fixed (uint* pRef = reference, pLive = live)
            fixed (byte* minR = planes[0], minG = planes[1], minB = planes[2], maxR = planes[3], maxG = planes[4], maxB = planes[5], r = planes[6], g = planes[7], b = planes[8])
            fixed (byte* res = result)
            {
                // Red band: 100 * (1 -/+ 0.2) -/+ 0.1 * 255, i.e. 55 to 145.
                NativeKernels.FastBGRASplitToBGRMinMaxByteAndSigned(4, rows, stride, (long)pRef, (long)minR, (long)minG, (long)minB, (long)maxR, (long)maxG, (long)maxB, 0xFFFF, 0.1, 0.1, 0.1, 0.2, 0.2, 0.2);
                NativeKernels.FastBGRASplitToBGRSignedByte(4, rows, stride, (long)pLive, (long)r, (long)g, (long)b);
                // The compare covers the data row only, so every plane pointer is moved 2 * stride
                // past the top margin; it checks the live red plane against the min and max red
                // planes.
                NativeKernels.FastLowerOrEqualAndGreaterOrEqualSignedByte(4, 1, stride, stride, stride, 4, r + 2 * stride, minR + 2 * stride, maxR + 2 * stride, res);
            }

            // The planes hold values with the top bit flipped (signed bytes), so XOR 0x80 turns
            // them back into 55 and 145.
            Assert.Equal(55, planes[0][2 * stride] ^ 0x80);
            Assert.Equal(145, planes[3][2 * stride] ^ 0x80);
            // 0xFF marks the two pixels outside the band and 0 the two inside.
            Assert.Equal(new byte[] { 0xFF, 0, 0xFF, 0 }, result);
            // Spot checks that the first min plane is still 0 in both margins and in the row
            // padding past the 4 pixels.
            Assert.All(new[] { 0, stride - 1, 3 * stride, rows * stride - 1 }, i => Assert.Equal(0, planes[0][i]));
        }

        [Fact]
        public void DilationGrowsAndErosionRemovesASinglePixel()
        {
            const int size = 5, stride = 8;
            var src = new byte[size * stride];
            // Every byte, padding columns 5 to 7 included, is -100 as a signed byte, so the 50 at
            // (2, 2) is the only bright pixel.
            for (int i = 0; i < src.Length; i++)
                src[i] = unchecked((byte)(sbyte)-100);
            src[2 * stride + 2] = 50;
            var dilated8 = new byte[src.Length];
            var dilated4 = new byte[src.Length];
            var eroded = new byte[src.Length];
            fixed (byte* s = src, d8 = dilated8, d4 = dilated4, e = eroded)
            {
                // All three kernels read the same source and write separate outputs, so none sees
                // another's result.
                NativeKernels.FastDilationSignedByte8(size, size, stride, s, d8);
                NativeKernels.FastDilationSignedByte4(size, size, stride, s, d4);
                NativeKernels.FastErosionSignedByte8(size, size, stride, s, e);
            }

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    int dx = x - 2, dy = y - 2;
                    // 8-neighbour dilation gives the 3 x 3 square round (2, 2), 4-neighbour
                    // dilation only the plus shape (dx² + dy² ≤ 1), and erosion removes the lone
                    // pixel because none of its neighbours is 50.
                    Assert.Equal(dx * dx <= 1 && dy * dy <= 1 ? 50 : -100, (sbyte)dilated8[y * stride + x]);
                    Assert.Equal(dx * dx + dy * dy <= 1 ? 50 : -100, (sbyte)dilated4[y * stride + x]);
                    Assert.Equal(-100, (sbyte)eroded[y * stride + x]);
                }
            }
        }

        /// <summary>
        /// The filter as ApplyInPlace runs it, on a planar map in managed memory.
        /// </summary>
        private sealed class PlanarBlobFilter : nqBlobFilter
        {
            public PlanarBlobFilter(int width, int height) : base(width, height, 1)
            {
            }

            public void Apply(byte[] planar, int stride, int columns, int rows)
            {
                // Pins the managed map only for the native call; filter is the native handle kept
                // by nqBlobFilter.
                fixed (byte* image = planar)
                    NativeKernels.BlobsFilteringProcess(filter, image, stride, columns, rows);
            }

            public int EncodeRLE(int blobNumber, out byte[] rle)
            {
                // Returns the native result and the RLE bytes of the given 1-based blob.
                return NativeKernels.BlobsFilteringEncodeRLE(filter, blobNumber, out rle);
            }
        }

        // Planar map 12 x 8: each row holds the primary, secondary, matrix and structure planes.
        private const int Columns = 12, Rows = 8, Stride = 4 * Columns;

        private static void Set(byte[] planar, int plane, int x, int y)
        {
            // The planes sit side by side in each 48-byte row, so plane 2 at x 1, y 7 is byte 7 *
            // 48 + 2 * 12 + 1 = 361.
            planar[y * Stride + plane * Columns + x] = 1;
        }

        private static PlanarBlobFilter CreateFilter(int minArea, int minStreak)
        {
            // Puts the same minimum area, 100 % density and streak size into each of the first 5
            // entries of the limit arrays.
            var filter = new PlanarBlobFilter(Columns, Rows) { MinBlobExclusionWidth = 1, MinBlobExclusionHeight = 1, AreaSubFilterEnabled = true };
            for (int i = 0; i < 5; i++)
            {
                filter.MinAreaWidth[i] = minArea;
                filter.MinAreaHeight[i] = minArea;
                filter.MinAreaDensityInPercent[i] = 100;
                filter.MinBlobStreakWidth[i] = minStreak;
                filter.MinBlobStreakHeight[i] = minStreak;
            }
            return filter;
        }

        [Fact]
        public void BlobFilterCountsAndBoundsTwoBlobsAndDropsOneBelowTheMinimumArea()
        {
            var planar = new byte[Rows * Stride];
            for (int y = 1; y <= 3; y++)
                for (int x = 1; x <= 3; x++)
                    Set(planar, 0, x, y);
            // With corners counting as connected, the blob grows to 10 pixels with bounds (1, 1)
            // to (4, 4).
            Set(planar, 0, 4, 4); // joins the primary blob through its corner
            for (int y = 5; y <= 6; y++)
                for (int x = 7; x <= 10; x++)
                    Set(planar, 1, x, y);
            Set(planar, 2, 1, 7); // one matrix pixel, below the 4 pixels of a 2 x 2 area

            // A streak size of 100 is larger than the 12 x 8 map, so no blob here can pass as a
            // streak.
            using (var filter = CreateFilter(2, 100))
            {
                filter.Apply(planar, Stride, Columns, Rows);

                Assert.Equal(2, filter.GetBlobCount());
                // 4 is the pixel count of the 2 x 2 minimum area at 100 % density.
                Assert.Equal(4, filter.MinBlobHotPixels[0]);
                Assert.True(filter.GetBlobsBounds(1, out int left, out int top, out int right, out int bottom));
                Assert.Equal(new[] { 1, 1, 4, 4 }, new[] { left, top, right, bottom });
                Assert.Equal(10, filter.GetBlobsPixelCount(1));
                // Blob indexes start at 1; blob 1 is the primary blob and, with no structure pixel
                // under it, lands in the unstructured primary zone.
                Assert.Equal((int)HRDefectInspectionMode.PrimaryUnstructured, filter.GetBlobZoneFilter(1));

                var rect = Rectangle.Empty;
                int pixels = 0, flags = 0;
                Assert.True(filter.GetBlobInfo(2, ref rect, ref pixels, ref flags));
                // Rectangle takes x, y, width and height: columns 7 to 10 and rows 5 to 6 give (7,
                // 5, 4, 2) and 8 pixels.
                Assert.Equal(new Rectangle(7, 5, 4, 2), rect);
                Assert.Equal(8, pixels);
                Assert.Equal((int)nqDefectBlobFlags.dbfBlobDefectTypeSecondary, flags);
                // Only two blobs survive, so index 3 is out of range and returns false.
                Assert.False(filter.GetBlobInfo(3, ref rect, ref pixels, ref flags));

                // The dropped matrix pixel is cleared from the map, while the kept primary pixel
                // at (4, 4) stays 1.
                Assert.Equal(0, planar[7 * Stride + 2 * Columns + 1]);
                Assert.Equal(1, planar[4 * Stride + 4]);

                // Rows of the first blob's bounds: XXX. XXX. XXX. ...X as (zeros, defects) runs.
                Assert.Equal(4, filter.EncodeRLE(1, out byte[] rle));
                // Runs carry over row ends, so a row's trailing zero joins the next row's leading
                // zeros: the last three rows give (1, 3), then 1 + 3 zeros and one defect give (4,
                // 1). That makes four pairs, hence the return value 4.
                Assert.Equal(new byte[] { 0, 3, 1, 3, 1, 3, 4, 1 }, rle);
            }
        }

        [Fact]
        public void StreakBelowTheMinimumAreaIsKeptAndFlagged()
        {
            var planar = new byte[Rows * Stride];
            // This 1 x 6 column at x = 5 has 6 pixels, fewer than the 16 of a 4 x 4 area, but its
            // height reaches the streak minimum of 6.
            for (int y = 0; y < 6; y++)
                Set(planar, 0, 5, y);
            Set(planar, 3, 5, 0); // on the structure map

            using (var filter = CreateFilter(4, 6))
            {
                filter.Apply(planar, Stride, Columns, Rows);

                Assert.Equal(1, filter.GetBlobCount());
                // The structure pixel under the line's top end puts the blob in the structured
                // primary zone.
                Assert.Equal((int)HRDefectInspectionMode.PrimaryStructured, filter.GetBlobZoneFilter(1));
                var rect = Rectangle.Empty;
                int pixels = 0, flags = 0;
                filter.GetBlobInfo(1, ref rect, ref pixels, ref flags);
                Assert.Equal((int)(nqDefectBlobFlags.dbfBlobDefectTypePrimary | nqDefectBlobFlags.dbfStreak), flags);
            }
        }
    }
}
