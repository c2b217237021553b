/*
 * Checks the base image kernels on inputs small enough to trace by hand: grayscale conversion,
 * running row and column sums, windowed pixel counts, line-average registration and
 * shift-difference profiles. Native kernels get pinned managed arrays. The registration test keeps
 * its line averages in unmanaged arrays from nqBaseAlgorithms and frees them in a finally block.
 */
using System;
using Xunit;

namespace TubeSpeedBaseAlgorithms.Tests
{
    /// <summary>
    /// The kernels are driven through their raw-pointer entry points (the ExclusiveNativeBuffer
    /// wrappers need WPF, which Mono lacks).
    /// </summary>
    public unsafe class BaseAlgorithmsTests
    {
        [Fact]
        public void Bgra32ToGray8GivesTheLuminosityOfKnownPixels()
        {
            // Pure red, green and blue, with red at bits 16-23, then white; the three channel
            // results 77 + 149 + 29 add up to white's 255.
            uint[] bgra = { 0x00FF0000, 0x0000FF00, 0x000000FF, 0x00FFFFFF };
            var gray = new byte[4];
            fixed (uint* src = bgra)
            fixed (byte* dst = gray)
                NativeMethods.SafeFastConvertBgra32ToGray8ByLuminocity(src, dst, 4, 1, 16, 4);

            Assert.Equal(new byte[] { 77, 149, 29, 255 }, gray);
        }

        [Fact]
        public void SnapshotGrayConversionReadsRowsFromTheTopLineRoundTheRing()
        {
            uint[] ring = { 0x00FFFFFF, 0x00000000 };
            var gray = new byte[2];
            fixed (uint* src = ring)
            fixed (byte* dst = gray)
                NativeMethods.SafeFastConvertBgra32ToGray8ByLuminocity(src, 1, 1UL, dst, 1, 2, 4, 1);

            Assert.Equal(new byte[] { 0, 255 }, gray);
        }

        [Fact]
        public void RunningRowThenColumnSumsGiveTheIntegralImage()
        {
            // Two rows of three: row sums give 1 3 6 / 4 9 15, then adding each row to the one
            // above gives 1 3 6 / 5 12 21.
            short[] values = { 1, 2, 3, 4, 5, 6 };
            var sums = new int[6];
            fixed (short* src = values)
            fixed (int* dst = sums)
            {
                NativeMethods.SafeFastCalculateRunningHSumFromI16ToI32(3, 2, src, dst);
                NativeMethods.SafeFastCalculateInPlaceRunningVSumFromI32ToI32(3, 2, dst);
            }

            Assert.Equal(new[] { 1, 3, 6, 5, 12, 21 }, sums);
        }

        [Fact]
        public void LineUp16SumsFindAWindowWithEnoughPixels()
        {
            // 20 columns are kept at a pitch of 32; a 2x2 block of ones sits at columns 17-18.
            var map = new byte[32 * 4];
            // The ones are in rows 1 and 2, at byte offsets 32 and 64 of the 32-byte pitch.
            map[32 + 17] = map[32 + 18] = map[64 + 17] = map[64 + 18] = 1;
            var sums = new int[32 * 4];
            fixed (byte* src = map)
            fixed (int* dst = sums)
            {
                NativeMethods.SafeFastCalculateRunningHSumFromU8ToI32(20, 4, src, dst);
                NativeMethods.SafeFastCalculateLineUp16InPlaceRunningVSumFromI32ToI32(20, 4, dst);

                // A 2 x 2 window can hold all four ones, so a minimum of 4 is met and 5 is not.
                Assert.True(NativeMethods.SafeFastCheckLineUp16MinPixelsFromI32(20, 4, 2, 2, 4, dst));
                Assert.False(NativeMethods.SafeFastCheckLineUp16MinPixelsFromI32(20, 4, 2, 2, 5, dst));
            }
        }

        private static uint[] GrayRows(int width, int height, int shift)
        {
            var image = new uint[width * height];
            for (int y = 0; y < height; y++)
            {
                // Each row gets one gray value from a quadratic in y - shift, kept between 40 and
                // 219 by the modulo. With shift 3, live row y equals reference row y - 3. For y -
                // shift = -3 the sum is still 63 - 39 + 1000, so it never goes negative.
                uint v = (uint)(40 + ((y - shift) * (y - shift) * 7 + (y - shift) * 13 + 1000) % 180);
                for (int x = 0; x < width; x++)
                    image[y * width + x] = v | v << 8 | v << 16;
            }
            return image;
        }

        [Fact]
        public void RegistrationFindsTheVerticalShiftOfTheLiveImage()
        {
            const int width = 8, searchHeight = 30, referenceHeight = 16;
            int firstLine = (searchHeight - referenceHeight) / 2;
            uint[] reference = GrayRows(width, searchHeight, 0), live = GrayRows(width, searchHeight, 3);
            IntPtr referenceAverages = nqBaseAlgorithms.CreateUnmanagedInt32Array(referenceHeight, 32);
            IntPtr liveAverages = nqBaseAlgorithms.CreateUnmanagedInt32Array(searchHeight, 32);
            try
            {
                fixed (uint* pReference = reference)
                fixed (uint* pLive = live)
                {
                    nqBaseAlgorithms.ComputePartialLineAverages((IntPtr)pReference, referenceAverages, width, firstLine, referenceHeight, 2, 4, 0);
                    nqBaseAlgorithms.ComputePartialLineAverages((IntPtr)pLive, liveAverages, width, 0, searchHeight, 2, 4, 0);
                }

                nqBaseAlgorithms.ComputeRegistration(referenceAverages, liveAverages, searchHeight, firstLine, referenceHeight, out int regY, out double quality);

                Assert.Equal(3, regY);
                Assert.Equal(1.0, quality, 9);
            }
            finally
            {
                nqBaseAlgorithms.SafeDeleteUnmanagedArray(ref referenceAverages);
                nqBaseAlgorithms.SafeDeleteUnmanagedArray(ref liveAverages);
            }
            // SafeDeleteUnmanagedArray also zeroes the variable it is handed by reference.
            Assert.Equal(IntPtr.Zero, referenceAverages);
        }

        [Fact]
        public void AbsDiffProfileIsSmallestAtTheAligningShift()
        {
            int[] reference = { 5, 9, 2, 7, 0, 0, 0, 0 };
            int[] actual = { 0, 0, 5, 9, 2, 7, 0, 0 };
            var differences = new long[4];

            // Entry k sums |reference[i] - actual[i + k]| for i = 0 to 3. For k = 0 that is 5 + 9
            // + 3 + 2 = 19, and k = 2 lines the values up exactly for 0.
            nqBaseAlgorithms.fastCalculateSumOfAbsDiffFromI32ToI64(reference, actual, 4, 0, 4, differences);

            Assert.Equal(new long[] { 19, 21, 0, 23 }, differences);
        }

        [Fact]
        public void YProfile_AtTheRegistrationsSizes_FindsTheShiftOfARepeatAtTheMaximumHeight()
        {
            // As the coarse Y registration calls it for a 1000-line repeat with a 1000-line
            // maximum: profiles of (2 * 1000 + 110) * 1.25 + 1 = 2638, 2500 shifts, window 0..1250.
            var reference = new int[2638];
            var actual = new int[2638];
            // The last 138 reference values stay 0, and actual is reference delayed by 300
            // entries.
            for (int i = 0; i < 2500; i++)
                reference[i] = (i * 37) % 101;
            for (int i = 300; i < 2638; i++)
                actual[i] = reference[i - 300];
            var differences = new long[2638];

            nqBaseAlgorithms.fastCalculateSumOfSquareDiffFromI32ToI64(reference, actual, 2500, 0, 1250, differences);

            var first = new long[1100];
            System.Array.Copy(differences, first, first.Length);
            // IndexOf finds the first zero among the first 1100 shifts, so no smaller shift may
            // match exactly either.
            Assert.Equal(300, System.Array.IndexOf(first, 0L));
        }
    }
}
