/*
 * Exercises ExclusiveNativeBuffer pixel handling with 32-bit pixels written through raw pointers:
 * cropping and cloning into a bitmap, snapshots over a ring of rows, subsampled clones,
 * column-shifted copies and rectangle clipping. Every test is a BufferFact, so it is skipped where
 * PresentationCore cannot load. Each buffer is disposed through using.
 */
using System.Drawing;
using Xunit;

namespace Native.Tests
{
    public unsafe class ExclusiveNativeBufferTests
    {
        /// <summary>
        /// Writes one 32-bit pixel at the address GetPointer returns for (x, y), which is why the
        /// class is unsafe.
        /// </summary>
        private static void SetPixel(ExclusiveNativeBuffer buffer, int x, int y, uint value)
        {
            *(uint*)buffer.GetPointer(x, y) = value;
        }

        private static int Rgb(Bitmap bitmap, int x, int y)
        {
            // Drops the alpha byte so only RGB is compared; for example, 0xFF112233 becomes
            // 0x112233.
            return bitmap.GetPixel(x, y).ToArgb() & 0xFFFFFF;
        }

        [BufferFact]
        public void FilledBufferCroppedAndClonedGivesBitmapWithItsPixels()
        {
            using (var buffer = new ExclusiveNativeBuffer("source", 8, 4))
            using (var crop = new ExclusiveNativeBuffer("crop", 3, 2))
            using (var clone = new ExclusiveNativeBuffer("clone", 3, 2))
            {
                // The expected 0x101010 for an untouched pixel shows that the fill byte lands in
                // every colour byte.
                buffer.Fill(0x10);
                SetPixel(buffer, 2, 1, 0x00112233);
                SetPixel(buffer, 4, 2, 0x00445566);

                // Copies the 3×2 block at (2,1), so source pixel (2,1) becomes crop (0,0) and
                // source pixel (4,2) becomes crop (2,1).
                buffer.GetRectangle(new Rectangle(2, 1, 3, 2), crop.MemoryPtr);
                ExclusiveNativeBuffer.CloneData(crop, clone);

                using (var bitmap = clone.ToBitmap())
                {
                    Assert.Equal(new Size(3, 2), bitmap.Size);
                    Assert.Equal(0x112233, Rgb(bitmap, 0, 0));
                    Assert.Equal(0x445566, Rgb(bitmap, 2, 1));
                    Assert.Equal(0x101010, Rgb(bitmap, 1, 0));
                }
            }
        }

        [BufferFact]
        public void CircularSnapshotWrapsAndShiftsOverTheRing()
        {
            // Both pixels of each of the 8 rows hold that row's index, so the bitmap colours below
            // show which ring rows a snapshot covers.
            using (var ring = new ExclusiveNativeBuffer("ring", 2, 8, 4, true))
            {
                for (int row = 0; row < 8; row++)
                {
                    SetPixel(ring, 0, row, (uint)row);
                    SetPixel(ring, 1, row, (uint)row);
                }

                var snapshot = ring.CreateCircularSnapShot(8 + 6, 4);
                Assert.Equal(2, snapshot.NextLine);
                using (var bitmap = snapshot.ToBitmap())
                    Assert.Equal(new[] { 6, 7, 0, 1 }, new[] { Rgb(bitmap, 0, 0), Rgb(bitmap, 0, 1), Rgb(bitmap, 0, 2), Rgb(bitmap, 1, 3) });

                // Shifting by 3 moves the top to (6 + 3) mod 8 = 1 and the next line to 5, so the
                // bitmap shows rows 1 to 4.
                snapshot.Shift(3);
                Assert.Equal(1, snapshot.TopLine);
                Assert.Equal(5, snapshot.NextLine);
                Bitmap copy = null;
                using (var bitmap = snapshot.ToBitmap2(ref copy))
                    Assert.Equal(new[] { 1, 4 }, new[] { Rgb(bitmap, 0, 0), Rgb(bitmap, 1, 3) });

                Assert.Equal(3, snapshot.GetLinesDiff(1, 6));
            }
        }

        [BufferFact]
        public void SubsamplingCloneKeepsEveryNthPixelOfEveryNthRow()
        {
            using (var source = new ExclusiveNativeBuffer("source", 4, 4))
            using (var target = new ExclusiveNativeBuffer("target", 2, 2))
            {
                for (int y = 0; y < 4; y++)
                    for (int x = 0; x < 4; x++)
                        SetPixel(source, x, y, (uint)(10 * y + x));

                // With a step of 2 both ways, target (1,1) takes source (2,2) = 22, and target
                // (1,0) takes source (2,0) = 2.
                ExclusiveNativeBuffer.CloneData(source, target, 2, 2);

                Assert.Equal(new Size(2, 2), new Size(target.ColumnsInUse, target.RowsInUse));
                Assert.Equal(22u, *(uint*)target.GetPointer(1, 1));
                Assert.Equal(2u, *(uint*)target.GetPointer(1, 0));
            }
        }

        [BufferFact]
        public void ShiftedCloneMovesTheImageAndZeroesUncoveredColumns()
        {
            using (var source = new ExclusiveNativeBuffer("source", 4, 1))
            using (var target = new ExclusiveNativeBuffer("target", 4, 1))
            {
                for (int x = 0; x < 4; x++)
                    SetPixel(source, x, 0, (uint)(x + 1));
                // Filling with 0xff first shows that the last column is actively zeroed rather
                // than left unwritten.
                target.Fill(0xff);

                // An offset of −1 makes target column x take source column x + 1; column 3 has no
                // source and must come out as 0.
                target.CopyContentWithOffset(source, -1);

                Assert.Equal(new uint[] { 2, 3, 4, 0 },
                    new[] { *(uint*)target.GetPointer(0, 0), *(uint*)target.GetPointer(1, 0), *(uint*)target.GetPointer(2, 0), *(uint*)target.GetPointer(3, 0) });
            }
        }

        [BufferFact]
        public void ValidIntersectionClipsRectangleShiftedByRegistration()
        {
            using (var buffer = new ExclusiveNativeBuffer("b", 10, 10))
            {
                var rect = new Rectangle(6, 8, 4, 4);
                // The rectangle ends at x = 8 = 10 − 2 but at y = 10, so the registration shift of
                // 2 narrows only the horizontal range, giving 2×2.
                Assert.True(buffer.GetValidIntersection(ref rect, 2));
                Assert.Equal(new Rectangle(6, 8, 2, 2), rect);

                var outside = new Rectangle(9, 0, 2, 2);
                // x = 9 already lies beyond the shifted limit of 8, so nothing is left and the
                // method returns false.
                Assert.False(buffer.GetValidIntersection(ref outside, 2));
            }
        }
    }
}
