/*
 * Views a ring-organized native buffer from a movable top line. Row indices are wrapped by AND-ing
 * with mCircularRowsMask, so a view whose rows run past the end of the underlying memory continues
 * at row 0. The base constructor sets up the view from a base buffer and a top line. mNextLine
 * marks the row just after the view. Shift moves both the top line and mNextLine by the same
 * amount. The rendering methods handle the wrap in one of two ways. The WritePixels methods split
 * the copy into an upper part up to the end of the memory and a lower part from its start.
 * ToBitmap and CopyAreaPartByteFastBlock wrap each row index through the mask.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime;
using System.Runtime.ExceptionServices;
using System.Windows;
using ImagingCore;
using TubeContracts.Imaging;
using TubeContracts.Inspection.Buffers;
using TubeUtilities;
using Interop = System.Runtime.InteropServices;
using NLog;

namespace Native
{
    public unsafe sealed class ExclusiveNativeSnapshotBuffer : ExclusiveNativeBuffer, IExclusiveNativeSnapshotBuffer
    {
        // ring-buffer
        private long mNextLine; // the follower

        public long NextLine
        { get { return mNextLine; } }

        internal ExclusiveNativeSnapshotBuffer(string name, ExclusiveNativeBuffer baseBuffer, long topline, int width, int height)
            : base(name + "_snapshot_of_" + baseBuffer.Name, baseBuffer, topline, width, height)
        {
            // '+' binds tighter than '&', so this is (top + height) & mask. For example, with a
            // mask of 1023, top=1000 and height=100, 1100 & 1023 gives 76.
            this.mNextLine = this.mTopLine + this.mHeight & this.mCircularRowsMask;
        }

        public void Shift(int aOffset)
        {
            // Both values move together, so the view height between them is kept. Negative offsets
            // also wrap: with a mask of 1023, top=2 and offset=-5 give -3 & 1023 = 1021.
            this.mTopLine = ApplyOffset(this.mTopLine, aOffset);
            this.mNextLine = ApplyOffset(this.mNextLine, aOffset);
        }

        public long GetLinesDiff(long aProducer, long aConsumer)
        {
            // Delegates to GetCircularLinesDiff with the producer and consumer line positions
            // unchanged.
            return GetCircularLinesDiff(aProducer, aConsumer);
        }

        public override IntPtr RealMemoryPtr
        {
            get
            {
                // This is the byte address of the view's top row: the aligned native memory plus
                // mTopLine rows of Stride bytes.
                return (IntPtr)((Int64)this.mNativeAlignedResource + this.mTopLine * this.Stride);
            }
        }
        public long ApplyOffset(long aBase, long aOffset)
        {
            // This is evaluated as (aBase + aOffset) & mask.
            return aBase + aOffset & this.mCircularRowsMask;
        }

        [HandleProcessCorruptedStateExceptions]
        public override void WritePixels4Bpp(nqDynamicWriteableBitmap aWBitmap, int aLeft, int aTop, int aVisibleWidth, int aVisibleHeight, int RegY)
        {
            // The first row to show is the top line plus RegY and aTop, wrapped into the ring. The
            // start column adds aLeft pixels of BYTES_PER_PIXEL bytes.
            long offset = ApplyOffset(this.mTopLine, RegY + aTop);
            long startAddress = aLeft * (long)this.BYTES_PER_PIXEL + offset * this.Stride;
            IntPtr startIntPtr = (IntPtr)(this.MemoryPtr.ToInt64() + startAddress);
            // If the visible rows end at or before the last row of the underlying memory, one
            // contiguous write is enough. Otherwise the copy is split. For example, with 1024
            // rows, offset=1000 and 100 visible rows, the upper part is 24 rows and the lower part
            // is 76 rows taken from row 0.
            if (offset + aVisibleHeight <= this.mBaseBufferHeight)
            {
                aWBitmap.WritePixelsAnyThread(new Int32Rect(0, 0, aVisibleWidth, aVisibleHeight), startIntPtr, this.Stride * aVisibleHeight, this.Stride);
                return;
            }
            int upperHeight = this.mBaseBufferHeight - (int)offset;
            int lowerHeight = aVisibleHeight - upperHeight;
            // The lower part starts at row 0 of the memory with the same column offset.
            IntPtr wIntPtr = (IntPtr)(MemoryPtr.ToInt64() + aLeft * 4L);

            try
            {
                aWBitmap.WritePixelsAnyThread(new Int32Rect(0, 0, aVisibleWidth, upperHeight), startIntPtr, this.Stride * upperHeight, this.Stride);
                aWBitmap.WritePixelsAnyThread(new Int32Rect(0, 0, aVisibleWidth, lowerHeight), wIntPtr, this.Stride * lowerHeight, this.Stride, 0, upperHeight);
            }
            catch (Exception e)
            {
                // Rethrows with the sizes in the message and keeps the original exception as the
                // inner one.
                throw new Exception(String.Format("aVisibleWidth = {0}, upperHeight = {1}, this.Width = {2}, aHeight = {3}",
                    aVisibleWidth, upperHeight, Width, aVisibleHeight), e);
            }
        }

        /// <summary>
        /// Always starts at mTopLine and column 0, with no left, top or registration offset.
        /// </summary>
        public void WritePixels4BppCircular(IDynamicWriteableBitmap aWBitmap, int aVisibleWidth, int aVisibleHeight)
        {
            int upperHeight = 0;
            int destinationX = 0;
            int destinationY = 0;

            long startAddress = mTopLine * Stride;
            IntPtr startIntPtr = (IntPtr)(MemoryPtr.ToInt64() + startAddress);
            // The byte size of the whole visible height is passed as the buffer size for every
            // write call below.
            int srcBufferStride = Stride * aVisibleHeight;
            try
            {
                if (mTopLine + aVisibleHeight <= mBaseBufferHeight)
                {
                    aWBitmap.WritePixels(new Int32Rect(0, 0, aVisibleWidth, aVisibleHeight), startIntPtr, srcBufferStride, Stride, destinationX, destinationY);
                    return;
                }
                upperHeight = mBaseBufferHeight - (int)this.mTopLine;
                aWBitmap.WritePixels(new Int32Rect(0, 0, aVisibleWidth, upperHeight), startIntPtr, srcBufferStride, Stride, destinationX, destinationY);

                // The lower part is placed in the bitmap directly below the upper rows, and its
                // source starts at row 0 of the memory.
                destinationY = upperHeight;
                int lowerHeight = aVisibleHeight - upperHeight;
                aWBitmap.WritePixels(new Int32Rect(0, 0, aVisibleWidth, lowerHeight), MemoryPtr, srcBufferStride, Stride, destinationX, destinationY);
            }
            catch (Exception e)
            {
                throw new Exception(
                    String.Format("usedColumns = {0}, upperHeight = {1}, aVisibleWidth = {2}, aVisibleHeight = {3} destinationX = {4}, destinationY = {5}",
                    aVisibleWidth, upperHeight, aVisibleWidth, aVisibleHeight, destinationX, destinationY), e);
            }
        }

        public override unsafe Bitmap ToBitmap(bool fullHeight = false, int? fromLine = null, int? toLinePlus1 = null, bool transparency=false, bool fullWidth= false)
        {
            // fullWidth and fullHeight select the allocated size instead of the in-use bounds.
            int usedColumns = fullWidth ? Width : ColumnsInUse;
            int usedHeight = fullHeight ? Height : RowsInUse;
            int int_fromLine = !fromLine.HasValue ? 0 : fromLine.Value;
            // The lines are counted relative to the top line as the half-open range [from, to).
            // For example, from=10 and to=50 give usedHeight 40.
            int int_toLinePlus1 = !toLinePlus1.HasValue ? usedHeight : toLinePlus1.Value; // The default means a closed left-side interval !
            usedHeight = int_toLinePlus1 - int_fromLine;
            var pixelFormat = transparency ? PixelFormat.Format32bppArgb : PixelFormat.Format32bppRgb;
            Bitmap copyBitmap = new Bitmap(usedColumns, usedHeight, pixelFormat);
            Rectangle rectangle = new Rectangle(0, 0, usedColumns, usedHeight);
            BitmapData bitmapData = copyBitmap.LockBits(rectangle, ImageLockMode.WriteOnly, copyBitmap.PixelFormat);

            IntPtr destinationImagePointer = bitmapData.Scan0;  // pointer to Destination image - Copied To
            IntPtr sourceImagePointer = this.MemoryPtr;         // pointer to Source image - Copied From

            int* ptrDestination = (int*)destinationImagePointer.ToPointer();

            int* ptrSource = (int*)sourceImagePointer.ToPointer();

            int CircularRowsMask = (int)this.mCircularRowsMask;
            int destinationOffset = 0;
            for (int i1 = int_fromLine; i1 < int_toLinePlus1; i1++)
            {
                for (int i2 = 0; i2 < usedColumns; i2++)
                {
                    // The row index is wrapped through the ring mask and uses Stride as the row
                    // length in bytes.
                    ulong offsetInBuffer = (ulong)this.Stride * (((ulong)i1 + (ulong)this.mTopLine) & (ulong)CircularRowsMask) + (ulong)i2 * 4;
                    // The destination index takes each bitmap row to be usedColumns ints long,
                    // which is what a 32bpp bitmap row holds.
                    Int64 offsetInBitmap = usedColumns * destinationOffset + i2;
                    *(int*)((Int64)ptrDestination + offsetInBitmap * 4) = *(int*)((byte*)ptrSource + offsetInBuffer);
                }
                destinationOffset++;
            }
            copyBitmap.UnlockBits(bitmapData);
            return copyBitmap;
        }

        public override unsafe Bitmap ToBitmap(int width, int height, bool transparency=false)
        {
            // The requested size is clamped to the buffer's allocated size. Copying always starts
            // at the view's first row.
            int usedColumns = Math.Min(this.Width, width);
            int usedHeight = Math.Min(this.Height, height);
            var pixelFormat = transparency ? PixelFormat.Format32bppArgb : PixelFormat.Format32bppRgb;
            Bitmap copyBitmap = new Bitmap(usedColumns, usedHeight, pixelFormat);
            Rectangle rectangle = new Rectangle(0, 0, usedColumns, usedHeight);
            BitmapData bitmapData = copyBitmap.LockBits(rectangle, ImageLockMode.WriteOnly, copyBitmap.PixelFormat);
            IntPtr destinationImagePointer = bitmapData.Scan0;
            IntPtr sourceImagePointer = this.MemoryPtr;

            int* ptrDestination = (int*)destinationImagePointer.ToPointer();
            int* ptrSource = (int*)sourceImagePointer.ToPointer();

            int CircularRowsMask = (int)this.mCircularRowsMask;
            int destinationOffset = 0;
            for (int i1 = 0; i1 < usedHeight; i1++)
            {
                for (int i2 = 0; i2 < usedColumns; i2++)
                {
                    ulong offsetInBuffer = (ulong)this.Stride * (((ulong)i1 + (ulong)this.mTopLine) & (ulong)CircularRowsMask) + (ulong)i2 * 4;
                    Int64 offsetInBitmap = usedColumns * destinationOffset + i2;
                    *(int*)((Int64)ptrDestination + offsetInBitmap * 4) = *(int*)((byte*)ptrSource + offsetInBuffer);
                }
                destinationOffset++;
            }
            copyBitmap.UnlockBits(bitmapData);
            return copyBitmap;
        }
        public override Bitmap ToBitmap2(ref Bitmap CopyBitmap, bool wholeBitmap = false,
                                         int? fromLine = null, int? toLinePlus1 = null, int? fromColumn = null, int? toColumnPlus1 = null)
        {
            int usedColumns = wholeBitmap ? Width : ColumnsInUse;
            int usedHeight = wholeBitmap ? Height : RowsInUse;
            int int_fromLine = !fromLine.HasValue ? 0 : fromLine.Value;
            int int_toLinePlus1 = !toLinePlus1.HasValue ? usedHeight : toLinePlus1.Value; // The default means a closed left-side interval !
            usedHeight = int_toLinePlus1 - int_fromLine;
            // The column range is half-open too and defaults to all used columns, so usedColumns
            // becomes the width of the chosen range.
            int int_fromColumn = !fromColumn.HasValue ? 0 : fromColumn.Value;
            int int_toColumnPlus1 = !toColumnPlus1.HasValue ? usedColumns : toColumnPlus1.Value;
            usedColumns = int_toColumnPlus1 - int_fromColumn;

            // A null bitmap or one of the wrong size is replaced with a new 32bpp bitmap. The old
            // one is disposed, and the caller's variable is updated through ref.
            if (CopyBitmap == null)
            {
                CopyBitmap = new Bitmap(usedColumns, usedHeight, PixelFormat.Format32bppRgb);
            }
            else
            {
                if (CopyBitmap.Width != usedColumns || CopyBitmap.Height != usedHeight)
                {
                    CopyBitmap.Dispose();
                    CopyBitmap = new Bitmap(usedColumns, usedHeight, PixelFormat.Format32bppRgb);
                }
            }
            Rectangle rectangle = new Rectangle(0, 0, usedColumns, usedHeight);

            BitmapData bitmapData = CopyBitmap.LockBits(rectangle, ImageLockMode.WriteOnly, CopyBitmap.PixelFormat);
            // Copies whole rows with memcpy, using the bitmap's own stride for the destination
            // rows.
            CopyAreaPartByteFastBlock(bitmapData.Scan0, bitmapData.Stride, int_fromColumn, int_fromLine, int_toLinePlus1, usedColumns);
            CopyBitmap.UnlockBits(bitmapData);

            return CopyBitmap;
        }

       private unsafe void CopyAreaPartByteFastBlock(IntPtr aBitmapSource_Scan0, int
       aBitmapSource_Stride, int int_fromColumn, int int_fromLine, int int_toLinePlus1, int
       usedColumns) // using memcpy() for each line
       {
           IntPtr ptrSource = this.MemoryPtr;
           IntPtr ptrDestination = aBitmapSource_Scan0;

           byte* pDest_row = (byte*)ptrDestination.ToPointer();
           // The column offset is added once to the base pointer; each row then adds Stride times
           // its wrapped row index.
           byte* pSrc_row = (byte*)ptrSource.ToPointer() + int_fromColumn * this.BytesPerPixel;
           // Each row copies usedColumns * BytesPerPixel bytes.
           ulong oneRowLength = (ulong)(usedColumns * this.BytesPerPixel);

           long CircularRowsMask = this.mCircularRowsMask;
           int destinationOffset = 0;
           for (int i1 = int_fromLine; i1 < int_toLinePlus1; i1++)
           {
               // (i1 + top) is wrapped into the ring, so rows past the end of the memory continue
               // at row 0.
               long offsetInSourceImage = ((i1 + this.mTopLine) & CircularRowsMask);
               long sourceRowByteOffset = this.Stride * offsetInSourceImage;
               long destinationRowByteOffset = aBitmapSource_Stride * destinationOffset;
               void* pDestRow = (void*)(pDest_row + destinationRowByteOffset);
               void* pSrcRow = (void*)(pSrc_row + sourceRowByteOffset);
               Memory.memcpy(pDestRow, pSrcRow, oneRowLength);
               destinationOffset++;
           }
       }
    }
}
