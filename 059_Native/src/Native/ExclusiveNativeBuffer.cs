using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Imaging;
using ImagingCore;
using TubeContracts.Inspection.Buffers;
using TubeUtilities;
using MediaPixelFormats = System.Windows.Media.PixelFormats;

namespace Native
{
    /// <summary>
    /// An image in unmanaged memory whose first row starts on a 64-byte boundary. Rows are
    /// Stride bytes apart (Width * BytesPerPixel rounded up to 4 bytes). A circular buffer is a
    /// ring of rows: row numbers are masked with CircularRowsMask (height - 1, so the height must
    /// be a power of two); a linear buffer has the mask -1, which leaves every row number as it
    /// is. Snapshots are views onto the memory of a base buffer and own none of it.
    /// </summary>
    public unsafe class ExclusiveNativeBuffer : IExclusiveNativeBuffer, IDisposable
    {
        private const int ALIGNMENT = 64;

        // Blocks of disposed buffers that were created with cacheMemory, by allocation size, so
        // the next buffer of the same size reuses them instead of allocating again.
        private static readonly Dictionary<long, Stack<IntPtr>> s_MemoryCache = new Dictionary<long, Stack<IntPtr>>();

        protected readonly int BYTES_PER_PIXEL;
        protected IntPtr mNativeAlignedResource;
        protected long mTopLine;
        protected int mHeight;
        protected long mCircularRowsMask;
        protected int mBaseBufferHeight;

        private readonly int mWidth;
        private readonly int mStride;
        private readonly bool mIsCircular;
        private readonly bool mCacheMemory;
        private readonly bool mReleaseMemoryImmediately;
        private IntPtr mAllocation; // IntPtr.Zero for a view
        private long mAllocationSize;

        public string Name { get; }

        public ExclusiveNativeBuffer(string name, int width, int height, int bytesPerPixel = 4, bool isCircular = false,
            bool cacheMemory = false, bool releaseMemoryImmediately = true)
        {
            Name = name;
            mWidth = width;
            mHeight = height;
            mBaseBufferHeight = height;
            BYTES_PER_PIXEL = bytesPerPixel;
            mStride = (width * bytesPerPixel + 3) & ~3;
            mIsCircular = isCircular;
            mCircularRowsMask = isCircular ? height - 1 : -1;
            mCacheMemory = cacheMemory;
            mReleaseMemoryImmediately = releaseMemoryImmediately;
            ColumnsInUse = width;
            RowsInUse = height;

            mAllocationSize = (long)mStride * height + ALIGNMENT;
            lock (s_MemoryCache)
            {
                if (s_MemoryCache.TryGetValue(mAllocationSize, out var cached) && cached.Count > 0)
                    mAllocation = cached.Pop();
            }
            if (mAllocation == IntPtr.Zero)
                mAllocation = Marshal.AllocHGlobal((IntPtr)mAllocationSize);
            mNativeAlignedResource = (IntPtr)((mAllocation.ToInt64() + ALIGNMENT - 1) & ~(long)(ALIGNMENT - 1));
            Clear();
        }

        /// <summary>
        /// A view of height rows of baseBuffer starting at row topline.
        /// </summary>
        protected ExclusiveNativeBuffer(string name, ExclusiveNativeBuffer baseBuffer, long topline, int width, int height)
        {
            Name = name;
            mWidth = width;
            mHeight = height;
            mTopLine = topline;
            mBaseBufferHeight = baseBuffer.mBaseBufferHeight;
            BYTES_PER_PIXEL = baseBuffer.BYTES_PER_PIXEL;
            mStride = baseBuffer.mStride;
            mIsCircular = baseBuffer.mIsCircular;
            mCircularRowsMask = baseBuffer.mCircularRowsMask;
            mNativeAlignedResource = baseBuffer.mNativeAlignedResource;
            ColumnsInUse = width;
            RowsInUse = height;
        }

        ~ExclusiveNativeBuffer()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            if (mAllocation == IntPtr.Zero)
                GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Without releaseMemoryImmediately an explicit Dispose keeps the memory, and the
        /// finalizer releases it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (mAllocation == IntPtr.Zero || (disposing && !mReleaseMemoryImmediately))
                return;
            if (mCacheMemory)
            {
                lock (s_MemoryCache)
                {
                    if (!s_MemoryCache.TryGetValue(mAllocationSize, out var cached))
                        s_MemoryCache[mAllocationSize] = cached = new Stack<IntPtr>();
                    cached.Push(mAllocation);
                }
            }
            else
            {
                Marshal.FreeHGlobal(mAllocation);
            }
            mAllocation = IntPtr.Zero;
            mNativeAlignedResource = IntPtr.Zero;
        }

        public int ColumnsInUse { get; set; }
        public int RowsInUse { get; set; }

        /// <summary>
        /// Bytes of the columns in use, rounded up to whole 32-bit words and never past the stride.
        /// </summary>
        public int AlignedCopyWidth
        {
            get { return Math.Min((ColumnsInUse * BYTES_PER_PIXEL + 3) & ~3, mStride); }
        }

        public int BytesPerPixel { get { return BYTES_PER_PIXEL; } }
        public long CircularRowsMask { get { return mCircularRowsMask; } }
        public int Height { get { return mHeight; } }
        public bool IsCircular { get { return mIsCircular; } }
        public IntPtr MemoryPtr { get { return mNativeAlignedResource; } }
        public virtual IntPtr RealMemoryPtr { get { return mNativeAlignedResource; } }
        public long Size { get { return (long)mStride * mHeight; } }
        public long TopLine { get { return mTopLine; } }
        public int Width { get { return mWidth; } }
        public int Stride { get { return mStride; } }

        /// <summary>
        /// Row row counted from TopLine, wrapped through the ring mask.
        /// </summary>
        public IntPtr GetRowPtr(int row)
        {
            return (IntPtr)(mNativeAlignedResource.ToInt64() + ((mTopLine + row) & mCircularRowsMask) * mStride);
        }

        public byte* GetPointer(int x, int y)
        {
            return (byte*)GetRowPtr(y) + (long)x * BYTES_PER_PIXEL;
        }

        /// <summary>
        /// Copies rect into destPtr with rows packed at rect.Width * BytesPerPixel bytes.
        /// </summary>
        public void GetRectangle(Rectangle rect, IntPtr destPtr)
        {
            long lineLength = (long)rect.Width * BYTES_PER_PIXEL;
            byte* dest = (byte*)destPtr;
            for (int y = 0; y < rect.Height; y++)
                Memory.memcpy(dest + y * lineLength, GetPointer(rect.X, rect.Y + y), (ulong)lineLength);
        }

        /// <summary>
        /// Distance from the consumer line forward to the producer line, wrapped in the ring.
        /// </summary>
        public long GetCircularLinesDiff(long aProducer, long aConsumer)
        {
            return (aProducer - aConsumer) & mCircularRowsMask;
        }

        /// <summary>
        /// Clips rect, shifted by regX, to the area in use; rect keeps the unshifted position.
        /// Returns false when nothing of it is left.
        /// </summary>
        public bool GetValidIntersection(ref Rectangle rect, int regX)
        {
            Rectangle shifted = rect;
            shifted.Offset(regX, 0);
            shifted.Intersect(new Rectangle(0, 0, ColumnsInUse, RowsInUse));
            bool valid = shifted.Width > 0 && shifted.Height > 0;
            shifted.Offset(-regX, 0);
            rect = shifted;
            return valid;
        }

        public IExclusiveNativeBuffer CloneIfCircular()
        {
            if (!mIsCircular)
                return this;
            var linear = new ExclusiveNativeBuffer(Name + "_linear", mWidth, mHeight, BYTES_PER_PIXEL);
            for (int y = 0; y < mHeight; y++)
                Memory.memcpy(linear.GetRowPtr(y), GetRowPtr(y), (ulong)mStride);
            linear.ColumnsInUse = ColumnsInUse;
            linear.RowsInUse = RowsInUse;
            return linear;
        }

        /// <summary>
        /// Same size, format and ring layout, zeroed.
        /// </summary>
        public ExclusiveNativeBuffer CloneEmpty()
        {
            return new ExclusiveNativeBuffer(Name + "_empty", mWidth, mHeight, BYTES_PER_PIXEL, mIsCircular, mCacheMemory, mReleaseMemoryImmediately)
            {
                ColumnsInUse = ColumnsInUse,
                RowsInUse = RowsInUse
            };
        }

        public ExclusiveNativeSnapshotBuffer CreateSnapShot(long aTopLine, int aHeight)
        {
            return new ExclusiveNativeSnapshotBuffer("", this, aTopLine, mWidth, aHeight);
        }

        /// <summary>
        /// aTopLine may be a running line count; it is wrapped into the ring first.
        /// </summary>
        public ExclusiveNativeSnapshotBuffer CreateCircularSnapShot(long aTopLine, int aHeight)
        {
            return new ExclusiveNativeSnapshotBuffer("circular", this, aTopLine & mCircularRowsMask, mWidth, aHeight);
        }

        /// <summary>
        /// A circular snapshot whose top line is moved by aOffset rows.
        /// </summary>
        public ExclusiveNativeSnapshotBuffer CreateBasedSnapshot(long aTopLine, int aHeight, int aOffset)
        {
            var snapshot = CreateCircularSnapShot(aTopLine, aHeight);
            snapshot.Shift(aOffset);
            return snapshot;
        }

        public void Fill(byte aValue)
        {
            for (int y = 0; y < mHeight; y++)
                Memory.memset(GetRowPtr(y), aValue, mStride);
        }

        public void Clear()
        {
            Fill(0);
        }

        /// <summary>
        /// Zeroes the pixels of rect (cut to the buffer).
        /// </summary>
        public void Clear(Rectangle rect)
        {
            rect.Intersect(new Rectangle(0, 0, mWidth, mHeight));
            for (int y = rect.Top; y < rect.Bottom; y++)
                Memory.memset(GetRowPtr(y) + rect.Left * BytesPerPixel, 0, rect.Width * BytesPerPixel);
        }

        public void ClearUsedLines()
        {
            for (int y = 0; y < RowsInUse; y++)
                Memory.memset(GetRowPtr(y), 0, mStride);
        }

        /// <summary>
        /// Copies the source rows in use to this buffer from row yOffset on; the rows in use then
        /// end after the copied rows.
        /// </summary>
        public void CopyLines(IExclusiveNativeBuffer aSource, long yOffset)
        {
            ulong lineLength = (ulong)Math.Min(aSource.ColumnsInUse * aSource.BytesPerPixel, mStride);
            for (int y = 0; y < aSource.RowsInUse; y++)
                Memory.memcpy(GetRowPtr((int)(yOffset + y)), aSource.GetRowPtr(y), lineLength);
            ColumnsInUse = aSource.ColumnsInUse;
            RowsInUse = (int)yOffset + aSource.RowsInUse;
        }

        /// <summary>
        /// Copies an image of this buffer's size with packed rows (e.g. a camera frame) into it.
        /// </summary>
        public void FromIntPtr(IntPtr aSource)
        {
            var lineLength = (long)mWidth * BytesPerPixel;
            for (int y = 0; y < mHeight; y++)
                Memory.memcpy(GetRowPtr(y), aSource + (int)(y * lineLength), (ulong)lineLength);
        }

        public void CopyContent(ExclusiveNativeBuffer aSource)
        {
            CloneData(aSource, this);
        }

        public void CopyContentWithOffset(ExclusiveNativeBuffer aSource, int xOffset)
        {
            CloneData(aSource, this, xOffset);
        }

        /// <summary>
        /// Copies rect to the same place in aTarget.
        /// </summary>
        public void CopyRectangle(ExclusiveNativeBuffer aTarget, Rectangle rect)
        {
            ulong lineLength = (ulong)rect.Width * (ulong)BYTES_PER_PIXEL;
            for (int y = rect.Top; y < rect.Bottom; y++)
                Memory.memcpy(aTarget.GetPointer(rect.Left, y), GetPointer(rect.Left, y), lineLength);
        }

        /// <summary>
        /// Copies the area in use to aDest, rows packed at ColumnsInUse * BytesPerPixel bytes.
        /// </summary>
        public void ToIntPtr(IntPtr aDest)
        {
            GetRectangle(new Rectangle(0, 0, ColumnsInUse, RowsInUse), aDest);
        }

        /// <summary>
        /// The source holds one byte per pixel; each becomes an opaque gray 32-bit pixel of aDest.
        /// </summary>
        public void CopyTo32Gray(ExclusiveNativeBuffer aDest)
        {
            for (int y = 0; y < RowsInUse; y++)
            {
                byte* src = (byte*)GetRowPtr(y);
                uint* dst = (uint*)aDest.GetRowPtr(y);
                for (int x = 0; x < ColumnsInUse; x++)
                    dst[x] = 0xFF000000u | (uint)src[x] * 0x010101u;
            }
            aDest.ColumnsInUse = ColumnsInUse;
            aDest.RowsInUse = RowsInUse;
        }

        /// <summary>
        /// Nearest neighbour: every source pixel in use becomes a horizontalStep by verticalStep
        /// block, the first block row going to row yOffset.
        /// </summary>
        public void UpsampleNN(ExclusiveNativeBuffer aSource, long yOffset, int horizontalStep, int verticalStep, bool setUsedArea = false)
        {
            int bpp = BYTES_PER_PIXEL;
            for (int sy = 0; sy < aSource.RowsInUse; sy++)
            {
                byte* src = (byte*)aSource.GetRowPtr(sy);
                for (int k = 0; k < verticalStep; k++)
                {
                    byte* dst = (byte*)GetRowPtr((int)(yOffset + (long)sy * verticalStep + k));
                    for (int sx = 0; sx < aSource.ColumnsInUse; sx++)
                        for (int j = 0; j < horizontalStep; j++)
                            for (int b = 0; b < bpp; b++)
                                dst[((long)sx * horizontalStep + j) * bpp + b] = src[(long)sx * bpp + b];
                }
            }
            if (setUsedArea)
            {
                ColumnsInUse = aSource.ColumnsInUse * horizontalStep;
                RowsInUse = aSource.RowsInUse * verticalStep;
            }
        }

        /// <summary>
        /// Copies the pixels of aBitmap that fit into the buffer, 32-bit ARGB with transparency
        /// and RGB without; a buffer of another pixel size takes the blue byte. The area in use
        /// becomes the copied area.
        /// </summary>
        public void FromBitmap(Bitmap aBitmap, bool transparency = false)
        {
            int columns = Math.Min(aBitmap.Width, mWidth);
            int rows = Math.Min(aBitmap.Height, mHeight);
            var format = transparency ? PixelFormat.Format32bppArgb : PixelFormat.Format32bppRgb;
            BitmapData data = aBitmap.LockBits(new Rectangle(0, 0, columns, rows), ImageLockMode.ReadOnly, format);
            try
            {
                for (int y = 0; y < rows; y++)
                {
                    byte* src = (byte*)data.Scan0 + (long)y * data.Stride;
                    byte* dst = (byte*)GetRowPtr(y);
                    if (BYTES_PER_PIXEL == 4)
                        Memory.memcpy(dst, src, (ulong)columns * 4);
                    else
                        for (int x = 0; x < columns; x++)
                            dst[x * BYTES_PER_PIXEL] = src[x * 4];
                }
            }
            finally
            {
                aBitmap.UnlockBits(data);
            }
            ColumnsInUse = columns;
            RowsInUse = rows;
        }

        public void FromBitmapARGB(Bitmap aBitmap)
        {
            FromBitmap(aBitmap, true);
        }

        public static ExclusiveNativeBuffer CreateFromBitmap(Bitmap aBitmap)
        {
            var buffer = new ExclusiveNativeBuffer(nameof(CreateFromBitmap), aBitmap.Width, aBitmap.Height);
            buffer.FromBitmap(aBitmap, true);
            return buffer;
        }

        /// <summary>
        /// Copies the rows and columns in use of aSource to aDest.
        /// </summary>
        public static void CloneData(IExclusiveNativeBuffer aSource, ExclusiveNativeBuffer aDest)
        {
            ulong lineLength = (ulong)aSource.ColumnsInUse * (ulong)aSource.BytesPerPixel;
            for (int y = 0; y < aSource.RowsInUse; y++)
                Memory.memcpy(aDest.GetRowPtr(y), aSource.GetRowPtr(y), lineLength);
            aDest.ColumnsInUse = aSource.ColumnsInUse;
            aDest.RowsInUse = aSource.RowsInUse;
        }

        /// <summary>
        /// As CloneData, with the image moved xOffset pixels to the right (left when negative);
        /// the columns it uncovers are zeroed.
        /// </summary>
        public static void CloneData(IExclusiveNativeBuffer aSource, ExclusiveNativeBuffer aDest, int xOffset)
        {
            int bpp = aSource.BytesPerPixel;
            int columns = aSource.ColumnsInUse;
            int shift = Math.Min(Math.Abs(xOffset), columns);
            ulong copyLength = (ulong)((columns - shift) * bpp);
            for (int y = 0; y < aSource.RowsInUse; y++)
            {
                byte* src = (byte*)aSource.GetRowPtr(y);
                byte* dst = (byte*)aDest.GetRowPtr(y);
                if (xOffset >= 0)
                {
                    Memory.memcpy(dst + shift * bpp, src, copyLength);
                    Memory.memset(dst, 0, shift * bpp);
                }
                else
                {
                    Memory.memcpy(dst, src + shift * bpp, copyLength);
                    Memory.memset(dst + (columns - shift) * bpp, 0, shift * bpp);
                }
            }
            aDest.ColumnsInUse = columns;
            aDest.RowsInUse = aSource.RowsInUse;
        }

        /// <summary>
        /// Subsamples aSource into aDest, keeping every subsamplingHorizontal-th pixel of every
        /// subsamplingVertical-th row.
        /// </summary>
        public static void CloneData(IExclusiveNativeBuffer aSource, ExclusiveNativeBuffer aDest, int subsamplingHorizontal, int subsamplingVertical)
        {
            int bpp = aSource.BytesPerPixel;
            int columns = aSource.ColumnsInUse / subsamplingHorizontal;
            int rows = aSource.RowsInUse / subsamplingVertical;
            for (int y = 0; y < rows; y++)
            {
                byte* src = (byte*)aSource.GetRowPtr(y * subsamplingVertical);
                byte* dst = (byte*)aDest.GetRowPtr(y);
                for (int x = 0; x < columns; x++)
                    for (int b = 0; b < bpp; b++)
                        dst[x * bpp + b] = src[(long)x * subsamplingHorizontal * bpp + b];
            }
            aDest.ColumnsInUse = columns;
            aDest.RowsInUse = rows;
        }

        /// <summary>
        /// Copies the memory as one block, as much as the smaller buffer holds.
        /// </summary>
        public static void CloneDataBlock2Memory(ExclusiveNativeBuffer aSource, ExclusiveNativeBuffer aDest)
        {
            Memory.memcpy(aDest.MemoryPtr, aSource.MemoryPtr, (ulong)Math.Min(aSource.Size, aDest.Size));
            aDest.ColumnsInUse = aSource.ColumnsInUse;
            aDest.RowsInUse = aSource.RowsInUse;
        }

        /// <summary>
        /// rect as a WPF image: 32-bit buffers as Bgra32, one-byte buffers as Indexed8 with
        /// palette, or as Gray8 without one.
        /// </summary>
        public BitmapSource GetBitmapSource(Rectangle rect, BitmapPalette palette = null, bool refresh = false)
        {
            int stride = rect.Width * BYTES_PER_PIXEL;
            var pixels = new byte[(long)stride * rect.Height];
            fixed (byte* p = pixels)
                GetRectangle(rect, (IntPtr)p);
            var format = BYTES_PER_PIXEL == 4 ? MediaPixelFormats.Bgra32
                : palette != null ? MediaPixelFormats.Indexed8 : MediaPixelFormats.Gray8;
            var source = BitmapSource.Create(rect.Width, rect.Height, 96, 96, format, palette, pixels, stride);
            source.Freeze();
            return source;
        }

        public virtual Bitmap ToBitmap(bool fullHeight = false, int? fromLine = null, int? toLinePlus1 = null, bool transparency = false, bool fullWidth = false)
        {
            int usedColumns = fullWidth ? Width : ColumnsInUse;
            int usedHeight = fullHeight ? Height : RowsInUse;
            int first = fromLine ?? 0;
            int end = toLinePlus1 ?? usedHeight;
            Bitmap bitmap = null;
            return CopyToBitmap(ref bitmap, 0, first, usedColumns, end - first,
                transparency ? PixelFormat.Format32bppArgb : PixelFormat.Format32bppRgb);
        }

        public virtual Bitmap ToBitmap(int width, int height, bool transparency = false)
        {
            Bitmap bitmap = null;
            return CopyToBitmap(ref bitmap, 0, 0, Math.Min(Width, width), Math.Min(Height, height),
                transparency ? PixelFormat.Format32bppArgb : PixelFormat.Format32bppRgb);
        }

        public Bitmap ToBitmapCR(int columnsInUse, int rowsInUse)
        {
            return ToBitmap(columnsInUse, rowsInUse);
        }

        public virtual Bitmap ToBitmap2(ref Bitmap CopyBitmap, bool wholeBitmap = false, int? fromLine = null, int? toLinePlus1 = null,
            int? fromColumn = null, int? toColumnPlus1 = null)
        {
            int usedColumns = wholeBitmap ? Width : ColumnsInUse;
            int usedHeight = wholeBitmap ? Height : RowsInUse;
            int firstLine = fromLine ?? 0;
            int firstColumn = fromColumn ?? 0;
            return CopyToBitmap(ref CopyBitmap, firstColumn, firstLine, (toColumnPlus1 ?? usedColumns) - firstColumn,
                (toLinePlus1 ?? usedHeight) - firstLine, PixelFormat.Format32bppRgb);
        }

        /// <summary>
        /// Copies columns by rows pixels from (firstColumn, firstLine) into aBitmap, which is
        /// reused when its size matches and replaced otherwise. One-byte pixels become gray.
        /// </summary>
        private Bitmap CopyToBitmap(ref Bitmap aBitmap, int firstColumn, int firstLine, int columns, int rows, PixelFormat format)
        {
            if (aBitmap != null && (aBitmap.Width != columns || aBitmap.Height != rows))
            {
                aBitmap.Dispose();
                aBitmap = null;
            }
            if (aBitmap == null)
                aBitmap = new Bitmap(columns, rows, format);
            BitmapData data = aBitmap.LockBits(new Rectangle(0, 0, columns, rows), ImageLockMode.WriteOnly, aBitmap.PixelFormat);
            for (int y = 0; y < rows; y++)
            {
                byte* src = GetPointer(firstColumn, firstLine + y);
                byte* dst = (byte*)data.Scan0 + (long)y * data.Stride;
                if (BYTES_PER_PIXEL == 4)
                    Memory.memcpy(dst, src, (ulong)columns * 4);
                else
                    for (int x = 0; x < columns; x++)
                        ((uint*)dst)[x] = 0xFF000000u | src[x * BYTES_PER_PIXEL] * 0x010101u;
            }
            aBitmap.UnlockBits(data);
            return aBitmap;
        }

        public Bitmap AsGrayscaleToBitmap(bool aUseSignedBytes = false)
        {
            if (aUseSignedBytes)
                return ExclusiveNativeBufferRGBTuple.CreateBitmapFromChannelsSignedByte(ColumnsInUse, RowsInUse, 0, this, this, this, 1);
            return ExclusiveNativeBufferRGBTuple.CreateBitmapFromChannelsUnsignedByte(ColumnsInUse, RowsInUse, 0, this, this, this, 1);
        }

        public Bitmap AsGrayscaleToBitmapUnsigned(int aDestWidth, int aDestHeight, int aSrcLeftBound, int aScaleFactor)
        {
            return ExclusiveNativeBufferRGBTuple.CreateBitmapFromChannelsUnsignedByte(aDestWidth, aDestHeight, aSrcLeftBound, this, this, this, aScaleFactor);
        }

        /// <summary>
        /// Writes the visible rows from line RegY + aTop and column aLeft to the WPF bitmap.
        /// </summary>
        public virtual void WritePixels4Bpp(nqDynamicWriteableBitmap aWBitmap, int aLeft, int aTop, int aVisibleWidth, int aVisibleHeight, int RegY)
        {
            IntPtr start = (IntPtr)(GetRowPtr(RegY + aTop).ToInt64() + aLeft * (long)BYTES_PER_PIXEL);
            aWBitmap.WritePixelsAnyThread(new Int32Rect(0, 0, aVisibleWidth, aVisibleHeight), start, mStride * aVisibleHeight, mStride);
        }
    }
}
