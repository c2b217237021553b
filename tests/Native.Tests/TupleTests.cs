/*
 * Builds colour and gray bitmaps from ExclusiveNativeBuffer tuples whose planes are written
 * directly through pointers. In the GrRGB tuple, each plane holds one int per pixel. In the RGB
 * tuple, each 32-bit word of a plane packs the bytes of four consecutive pixels, lowest byte
 * first, and the destination width limits how many columns are written per row.
 */
using System.Drawing;
using Xunit;

namespace Native.Tests
{
    public unsafe class TupleTests
    {
        private static int Rgb(Bitmap bitmap, int x, int y)
        {
            return bitmap.GetPixel(x, y).ToArgb() & 0xFFFFFF;
        }

        [BufferFact]
        public void GrRGBTupleCombinesItsPlanesIntoColourAndGrayBitmaps()
        {
            using (var tuple = new ExclusiveNativeBufferGrRGBTuple("t", 2, 2))
            {
                tuple.ColumnsInUse = 2;
                tuple.RowsInUse = 2;
                *(int*)tuple.R.GetPointer(1, 1) = 0x10;
                *(int*)tuple.G.GetPointer(1, 1) = 0x20;
                *(int*)tuple.B.GetPointer(1, 1) = 0x30;
                *(int*)tuple.Gray.GetPointer(0, 1) = 0x40;

                using (var colour = tuple.ColorsToBitmap())
                using (var gray = tuple.GrayToBitmap())
                {
                    // R 0x10, G 0x20 and B 0x30 combine into 0x102030, while pixels left unwritten
                    // stay black.
                    Assert.Equal(0x102030, Rgb(colour, 1, 1));
                    Assert.Equal(0, Rgb(colour, 0, 0));
                    // The gray value 0x40 is repeated in all three channels.
                    Assert.Equal(0x404040, Rgb(gray, 0, 1));
                }
            }
        }

        [BufferFact]
        public void RGBTupleUnpacksFourBytePixelsPerWordIntoColourBitmap()
        {
            using (var tuple = new ExclusiveNativeBufferRGBTuple("t", 4, 1))
            {
                tuple.ColumnsInUse = 4;
                tuple.RowsInUse = 1;
                *(uint*)tuple.R.MemoryPtr = 0x04030201;
                *(uint*)tuple.G.MemoryPtr = 0x40302010;
                *(uint*)tuple.B.MemoryPtr = 0xFFEEDDCC;

                // Pixel 0 takes the low byte of each word: R 0x01, G 0x10 and B 0xCC give
                // 0x0110CC; pixel 3 takes the high bytes, giving 0x0440FF.
                using (var bitmap = ExclusiveNativeBufferRGBTuple.CreateBitmapFromChannelsByte(tuple, 1))
                {
                    Assert.Equal(new[] { 0x0110CC, 0x0220DD, 0x0330EE, 0x0440FF },
                        new[] { Rgb(bitmap, 0, 0), Rgb(bitmap, 1, 0), Rgb(bitmap, 2, 0), Rgb(bitmap, 3, 0) });
                }
            }
        }

        [BufferFact]
        public void RGBTupleWritesNoMoreColumnsThanTheDestinationWidth()
        {
            using (var tuple = new ExclusiveNativeBufferRGBTuple("t", 8, 1))
            {
                *((uint*)tuple.R.MemoryPtr + 1) = 0xFF;

                using (var bitmap = ExclusiveNativeBufferRGBTuple.CreateBitmapFromChannelsByte(4, 2, 0, tuple, 1))
                    Assert.Equal(0, Rgb(bitmap, 0, 1));
            }
        }
    }
}
