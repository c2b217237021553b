/*
 * Extends the three-channel native tuple with a fourth buffer for gray, keeps that buffer's
 * used-area bounds in step with the color channels, and renders the channels into 32-bit ARGB
 * bitmaps. The Buffers list always orders the channels Gray, R, G, B. CopyRectangle and both Clone
 * overloads walk the source list and the target list by index, so the target must be a tuple of
 * this same type with a matching layout. The constructor adds mGray after the base constructor has
 * allocated R, G and B. Dispose releases the base channels first and then mGray.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using AuxiliaryFunctions;
using ImagingCore;

namespace Native
{
    public class ExclusiveNativeBufferGrRGBTuple : ExclusiveNativeBufferRGBTuple, IExclusiveNativeBufferGrGTuple
    {
        // red, green and blue channels and also the resulting Gray := 1/3(R+G+B)
        public ExclusiveNativeBuffer mGray; // Grayscale image as: (Red + Green + Blue)/3

        public ExclusiveNativeBufferGrRGBTuple(string aName, int aWidth, int aHeight) : base(aName, aWidth, aHeight)
        {
            // Uses the same size and the same 4 bytes per element as R, G and B, so one element
            // offset addresses the same pixel in all four buffers.
            mGray = new ExclusiveNativeBuffer(aName + "_Gray", aWidth, aHeight, 4, false, false, true);
        }

        public ExclusiveNativeBuffer Gray
        {
            get
            {
                return mGray;
            }
        }
        public ExclusiveNativeBuffer Green
        {
            get
            {
                return G;
            }
        }

        public List<ExclusiveNativeBuffer> Buffers
        {
            // A new list is built on each call. CopyRectangle and Clone pair source and target
            // buffers by their position in this list.
            get { return new List<ExclusiveNativeBuffer> { Gray, R, G, B }; }
        }

        // this property serves to set the bounds how many columns/rows will be used to create bitmap from the native buffer
        // Assume that all (three) RGB buffers have the same size and orientation
        public override int ColumnsInUse
        {
            // Gray's bound is returned, but the setter writes all four buffers, so reading after a
            // set returns the value just set.
            get { return mGray.ColumnsInUse; }
            set
            {
                base.ColumnsInUse = value;
                mGray.ColumnsInUse = value;
            }
        }

        public override int RowsInUse
        {
            get { return mGray.RowsInUse; }
            set
            {
                base.RowsInUse = value;
                mGray.RowsInUse = value;
            }
        }

        // get color Bitmap from buffer
        public unsafe Bitmap ColorsToBitmap()
        {
            // Each channel element is a 32-bit int holding one component. -16777216 sets the alpha
            // byte to 255, and the components are then added at bits 16, 8 and 0. For example,
            // r=200, g=100, b=50 gives 0xFFC86432. Because the components are added rather than
            // OR-ed, a value above 255 carries into the next byte.
            var r = new Rectangle(0, 0, ColumnsInUse, RowsInUse);
            Bitmap dst = new Bitmap(r.Width, r.Height, PixelFormat.Format32bppArgb);
            BitmapData bmpData = dst.LockBits(r, ImageLockMode.WriteOnly, dst.PixelFormat);

            for (int Y = 0; Y < r.Height; Y++)
            {
                // WW is the element offset of row Y. It is used for both the bitmap and the
                // channels, so the source is indexed as if each row were ColumnsInUse elements
                // long. A 32bpp bitmap row is exactly r.Width ints.
                int WW = Y * r.Width;

                int* dd = (int*)bmpData.Scan0 + WW;
                int* rH = (int*)R.MemoryPtr + WW;
                int* gH = (int*)G.MemoryPtr + WW;
                int* bH = (int*)B.MemoryPtr + WW;

                for (int x = 0; x < r.Width; x++)
                {
                    *dd = -16777216;
                    *dd += (*rH << 16);
                    *dd += (*gH << 8);
                    *dd += (*bH << 0);
                    dd++; rH++; gH++; bH++;
                }
            }
            // The bits must be unlocked before the bitmap is returned or drawn.
            dst.UnlockBits(bmpData);
            return dst;
        }

        public unsafe Bitmap GrayToBitmap()
        {
            // Works like ColorsToBitmap, but writes the single gray value into all three color
            // bytes. For example, gray 128 becomes 0xFF808080.
            var r = new Rectangle(0, 0, ColumnsInUse, RowsInUse);
            Bitmap dst = new Bitmap(r.Width, r.Height, PixelFormat.Format32bppArgb);
            BitmapData bmpData = dst.LockBits(r, ImageLockMode.WriteOnly, dst.PixelFormat);

            for (int Y = 0; Y < r.Height; Y++)
            {
                int WW = Y * r.Width;

                int* dd = (int*)bmpData.Scan0 + WW;
                int* gH = (int*)Gray.MemoryPtr + WW;

                for (int x = 0; x < r.Width; x++)
                {
                    *dd = -16777216;
                    *dd += (*gH << 16);
                    *dd += (*gH << 8);
                    *dd += (*gH << 0);
                    dd++; gH++;
                }
            }
            dst.UnlockBits(bmpData);
            return dst;
        }

        public unsafe void CopyRectangle(ExclusiveNativeBufferGrRGBTuple target, Rectangle rect)
        {
            List<ExclusiveNativeBuffer> buffers = Buffers;
            List<ExclusiveNativeBuffer> targetBuffers = target.Buffers;

            // This is the byte offset of the rectangle's top-left corner, with ColumnsInUse*4
            // bytes per row. For example, Left=10, Top=5 and ColumnsInUse=640 give 40 + 12800 =
            // 12840. This tuple's offset and stride are reused for the target, so the target rows
            // must have the same layout.
            int offset = rect.Left * 4 + rect.Top * ColumnsInUse * 4;
            int stride = ColumnsInUse * 4;
            int bufferCount = buffers.Count;
            for (int i = 0; i < bufferCount; i++)
            {
                var srcBuffer = buffers[i];
                var dstBuffer = targetBuffers[i];
                byte* srcPtr = (byte*)srcBuffer.MemoryPtr + offset;
                byte* dstPtr = (byte*)dstBuffer.MemoryPtr + offset;
                // For each buffer, rect.Height rows of rect.Width*4 bytes are copied, and both
                // pointers advance one full row per step.
                for (long y = 0; y < rect.Height; y++)
                {
                    Memory.memcpy(dstPtr, srcPtr, (ulong)rect.Width * 4);
                    srcPtr += stride;
                    dstPtr += stride;
                }
            }
        }

        public void Clone(ExclusiveNativeBufferGrRGBTuple target)
        {
            List<ExclusiveNativeBuffer> buffers = Buffers;
            List<ExclusiveNativeBuffer> targetBuffers = target.Buffers;

            // One byte count, taken from this tuple's bounds, is used for all four buffers.
            ulong byteCount = (ulong)(ColumnsInUse * RowsInUse * 4);
            int bufferCount = buffers.Count;
            for (int i = 0; i < bufferCount; i++)
            {
                var srcBuffer = buffers[i];
                var dstBuffer = targetBuffers[i];
                Memory.memcpy(dstBuffer.MemoryPtr, srcBuffer.MemoryPtr, byteCount);
                // The bounds are copied per buffer after the data, so the target's ColumnsInUse
                // and RowsInUse match the source.
                dstBuffer.ColumnsInUse = srcBuffer.ColumnsInUse;
                dstBuffer.RowsInUse = srcBuffer.RowsInUse;
            }
        }

        public void Clone(ExclusiveNativeBufferGrRGBTuple target, int xOffset)
        {
            List<ExclusiveNativeBuffer> buffers = Buffers;
            List<ExclusiveNativeBuffer> targetBuffers = target.Buffers;

            int bufferCount = buffers.Count;
            for (int i = 0; i < bufferCount; i++)
            {
                var srcBuffer = buffers[i];
                var dstBuffer = targetBuffers[i];
                // Each buffer pair, in list order, is handed to ExclusiveNativeBuffer.CloneData
                // together with the offset.
                ExclusiveNativeBuffer.CloneData(srcBuffer, dstBuffer, xOffset);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The base releases R, G and B. mGray is released only on the explicit Dispose path.
            // The finalizer passes false and touches no buffer.
            base.Dispose(disposing);
            if (disposing)
            {
                Termination.SafeDispose(ref mGray);
            }
        }

        ~ExclusiveNativeBufferGrRGBTuple()
        {
            Dispose(false);
        }

    }

}
