/*
 * Wraps a WPF WriteableBitmap so image data can be copied into its back buffer in two ways. One
 * uses WPF's own WritePixels on the owning thread. The other works from any thread by marshalling
 * only Lock, Unlock and AddDirtyRect onto the dispatcher and copying pixels directly. The
 * ReArrange methods replace the inner bitmap when size or format change, and the used width and
 * height limit how much Fill copies and marks dirty. Fill takes rows from a native circular row
 * buffer and copies them in parallel: as whole blocks when strides match, row by row otherwise.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using TubeContracts.Imaging;
using ImagingCore;
using Native;
using NLog;

namespace TubeUtilities
{
    public class nqDynamicWriteableBitmap : IDynamicWriteableBitmap
    {
        private static Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The ReArrange methods replace this bitmap instead of resizing it, so a Source obtained
        /// earlier may refer to an older bitmap.
        /// </summary>
        private WriteableBitmap mBitmap;
        /// <summary>
        /// Marks the part of the bitmap that actually holds data; Fill copies at most
        /// usedPixelHeight rows and marks at most usedPixelWidth columns dirty.
        /// </summary>
        private int usedPixelWidth;
        private int usedPixelHeight;

        /// <summary>
        /// Native copy from WPF's graphics library: it copies height rows of copyWidthInBits bits
        /// between two strided buffers, each starting at a bit offset within its first byte.
        /// PreserveSig false turns a failing result code into an exception.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        [SecurityCritical]
        [DllImport("wpfgfx_v0400.dll", EntryPoint = "MilUtility_CopyPixelBuffer", PreserveSig = false)]
        internal static extern unsafe void MILCopyPixelBuffer(byte* pOutputBuffer, uint outputBufferSize, uint outputBufferStride, uint outputBufferOffsetInBits, byte* pInputBuffer, uint inputBufferSize, uint inputBufferStride, uint inputBufferOffsetInBits, uint height, uint copyWidthInBits);

        public PixelFormat Format
        {
            get
            {
                return mBitmap.Format;
            }
        }

        public int PixelHeight
        {
            get
            {
                return mBitmap.PixelHeight;
            }
        }

        public int PixelWidth
        {
            get
            {
                return mBitmap.PixelWidth;
            }
        }

        public BitmapSource Source
        {
            get
            {
                return mBitmap;
            }
        }

        public double DpiX
        {
            get
            {
                return mBitmap.DpiX;
            }
        }

        public double DpiY
        {
            get
            {
                return mBitmap.DpiY;
            }
        }

        public int UsedPixelWidth
        {
            get
            {
                return usedPixelWidth;
            }
        }

        public int UsedPixelHeight
        {
            get
            {
                return usedPixelHeight;
            }

            // Lets a caller shrink the number of rows Fill copies without reallocating; the
            // ReArrange methods overwrite this value.
            set
            {
                usedPixelHeight = value;
            }
        }


        [SecurityCritical]
        public nqDynamicWriteableBitmap(int pixelWidth, int pixelHeight, double dpiX, double dpiY, PixelFormat pixelFormat, BitmapPalette palette)
        {
            // The used sizes start out equal to the full bitmap size.
            mBitmap = new WriteableBitmap(pixelWidth, pixelHeight, dpiX, dpiY, pixelFormat, palette);
            usedPixelWidth = mBitmap.PixelWidth;
            usedPixelHeight = mBitmap.PixelHeight;
        }

        /// <summary>
        /// Holds the dispatcher of the thread that constructed this object; Fill blocks on it for
        /// Lock, Unlock and AddDirtyRect.
        /// </summary>
        private Dispatcher m_Dispatcher = Dispatcher.CurrentDispatcher;

        [SecurityCritical]
        public nqDynamicWriteableBitmap(IDynamicWriteableBitmap aSource, PixelFormat pixelFormat, BitmapPalette palette)
        {
            // Takes only size and resolution from aSource; no pixels are copied.
            mBitmap = new WriteableBitmap(aSource.PixelWidth, aSource.PixelHeight, aSource.DpiX, aSource.DpiY, pixelFormat, palette);
            usedPixelWidth = mBitmap.PixelWidth;
            usedPixelHeight = mBitmap.PixelHeight;
        }

        [SecurityCritical]
        public bool ReArrangeWithTolerance(int pixelWidth, int pixelHeight, double dpiX, double dpiY, PixelFormat pixelFormat, BitmapPalette palette)
        {
            // Same steps as ReArrange: a new bitmap is created only when size or format differ,
            // and a change of DPI or palette alone keeps the current bitmap.
            if (mBitmap == null || mBitmap.PixelWidth != pixelWidth || mBitmap.PixelHeight != pixelHeight || mBitmap.Format != pixelFormat)
            {
                mBitmap = new WriteableBitmap(pixelWidth, pixelHeight, dpiX, dpiY, pixelFormat, palette);
                usedPixelWidth = mBitmap.PixelWidth;
                usedPixelHeight = mBitmap.PixelHeight;
                return true;
            }

            // Reached only when the sizes match the bitmap, so the used sizes go back to the full
            // bitmap size.
            usedPixelWidth = pixelWidth;
            usedPixelHeight = pixelHeight;
            return false;
        }


        [SecurityCritical]
        public bool ReArrange(int pixelWidth, int pixelHeight, double dpiX, double dpiY, PixelFormat pixelFormat, BitmapPalette palette)
        {
            // Returns true when a new, blank bitmap was created and false when the existing one is
            // kept.
            if (mBitmap == null || mBitmap.PixelWidth != pixelWidth || mBitmap.PixelHeight != pixelHeight || mBitmap.Format != pixelFormat)
            {
                mBitmap = new WriteableBitmap(pixelWidth, pixelHeight, dpiX, dpiY, pixelFormat, palette);
                usedPixelWidth = mBitmap.PixelWidth;
                usedPixelHeight = mBitmap.PixelHeight;
                return true;
            }

            usedPixelWidth = pixelWidth;
            usedPixelHeight = pixelHeight;
            return false;
        }

        [SecurityCritical]
        public bool ReArrangeToSize(nqDynamicWriteableBitmap aSource, PixelFormat pixelFormat, BitmapPalette palette)
        {
            if (mBitmap == null || mBitmap.PixelWidth != aSource.PixelWidth || mBitmap.PixelHeight != aSource.PixelHeight || mBitmap.Format != pixelFormat)
            {
                // DPI is read directly from the source's inner bitmap.
                mBitmap = new WriteableBitmap(aSource.PixelWidth, aSource.PixelHeight, aSource.mBitmap.DpiX, aSource.mBitmap.DpiY, pixelFormat, palette);
                usedPixelWidth = mBitmap.PixelWidth;
                usedPixelHeight = mBitmap.PixelHeight;
                return true;
            }

            usedPixelWidth = aSource.PixelWidth;
            usedPixelHeight = aSource.PixelHeight;
            return false;
        }



        public void Fill(ExclusiveNativeBuffer source)
        {
            IntPtr pBackBuffer = IntPtr.Zero;
            long backBufferStride = 0;
            // Copies no more rows than the source has in use or this bitmap allows.
            int height = Math.Min(source.RowsInUse, UsedPixelHeight);
            long start = source.TopLine;
            // End is the masked row index of the last row to copy. The block copy needs end >
            // start, meaning the rows do not cross the mask boundary. For a single row, end equals
            // start, so the row-by-row path is used.
            long end = (start + height - 1) & source.CircularRowsMask;
            // WPF requires Lock and BackBuffer access on the bitmap's dispatcher thread. Invoke
            // waits, so the pointer and stride are set before copying begins.
            m_Dispatcher.Invoke(() =>
            {
                mBitmap.Lock();
                pBackBuffer = mBitmap.BackBuffer;
                backBufferStride = mBitmap.BackBufferStride;
            });

            unsafe
            {
                // With equal strides and no wrap past the mask, each thread copies a run of rows
                // as one contiguous span, starting at the source's row pointer for its first row.
                if (source.Stride == backBufferStride && end > start)
                {
                    // Uses half the processor count, with a minimum of 2. For example, with 8
                    // processors and a height of 1001 rows, h is 250 and blocks start at 0, 250,
                    // 500 and 750, with the last block taking 251 rows.
                    int blockCount = Environment.ProcessorCount >> 1;
                    if (blockCount < 2) blockCount = 2;
                    int h = height / blockCount;

                    (int, int) GetBlockParams(int idx)
                    {
                        if (idx == blockCount - 1)
                        {
                            int blockStart = idx * h;
                            return (blockStart, height - blockStart);
                        }
                        return (idx * h, h);
                    }

                    Parallel.For(0, blockCount, block =>
                    {
                        var blockParams = GetBlockParams(block);
                        Memcpy(blockParams.Item1, blockParams.Item2);
                    });
                }
                else
                {
                    // Otherwise each row is located separately and copied, at most one back-buffer
                    // stride wide, with the rows spread over threads by range.
                    long copyWidth = source.AlignedCopyWidth;
                    if (copyWidth > backBufferStride)
                        copyWidth = backBufferStride;
                    Parallel.ForEach(Partitioner.Create(0, height), (range, state) =>
                    {
                        for (int m = range.Item1; m < range.Item2; m++)
                        {
                            int* source_ptr = (int*)source.GetRowPtr(m);
                            Memory.memcpy((void*)GetBackBufferPtr(m), (void*)source_ptr, (ulong)copyWidth);
                        }
                    });
                }

                // Gives the back-buffer address of row y, so source row m always lands on
                // back-buffer row m.
                unsafe int* GetBackBufferPtr(int y)
                {
                    return (int*)(((IntPtr)pBackBuffer) + (int)(y * backBufferStride));
                }

                // Copies count rows of full back-buffer stride, starting at row start in both
                // buffers.
                unsafe void Memcpy(int start, int count)
                {
                    int* source_ptr = (int*)source.GetRowPtr(start);
                    Memory.memcpy((void*)GetBackBufferPtr(start), (void*)source_ptr, (ulong)backBufferStride * (ulong)count);
                }

            }

            // Marks the copied area as changed before unlocking so WPF redraws it; the width is
            // limited by the source's used columns and by UsedPixelWidth.
            m_Dispatcher.Invoke(() =>
            {
                mBitmap.AddDirtyRect(new Int32Rect(0, 0, Math.Min(source.ColumnsInUse, UsedPixelWidth), height));
                mBitmap.Unlock();
            });
        }

        /// <summary>
        /// These WritePixels overloads must be called on the thread that owns the bitmap, because
        /// WriteableBitmap is a dispatcher object.
        /// </summary>
        [SecurityCritical]
        public void WritePixels(Int32Rect sourceRect, Array sourcePixels, int sourcePixelsStride, int sourceOffset)
        {
            // The finally block keeps Lock and Unlock paired even if WritePixels throws.
            mBitmap.Lock();
            try
            {
                mBitmap.WritePixels(sourceRect, sourcePixels, sourcePixelsStride, sourceOffset);
            }
            finally
            {
                mBitmap.Unlock();
            }
        }

        [SecurityCritical]
        public void WritePixels(Int32Rect sourceRect, IntPtr sourceBuffer, int sourceBufferSize, int sourceBufferStride)
        {
            mBitmap.Lock();
            try
            {
                mBitmap.WritePixels(sourceRect, sourceBuffer, sourceBufferSize, sourceBufferStride);
            }
            finally
            {
                mBitmap.Unlock();
            }
        }
        
        [SecurityCritical]
        public void WritePixelsAnyThread(Int32Rect sourceRect, IntPtr sourceBuffer, int sourceBufferSize, int sourceBufferStride)
        {
            // The source X becomes the destination X, and the rectangle is read from the source's
            // origin. Because Y is zeroed first, the destination row is always 0.
            int dx = sourceRect.X;
            sourceRect.X = 0;
            sourceRect.Y = 0;
            WritePixelsAnyThread(sourceRect, sourceBuffer, sourceBufferSize, sourceBufferStride, dx, sourceRect.Y);
        }

        [SecurityCritical]
        public unsafe void WritePixelsAnyThread(Int32Rect sourceRect, IntPtr sourceBuffer, int sourceBufferSize, int sourceBufferStride, int destinationX, int destinationY)
        {
            // Empty or non-positive rectangles are ignored without taking the lock.
            if (sourceRect.IsEmpty || sourceRect.Width <= 0 || sourceRect.Height <= 0)
                return;

            int bitPerPixel = 0;
            int backBufferStride = 0;
            IntPtr backBuffer = new IntPtr();
            int pixelHeight = 0;

            // Only the lock and the reads of bitmap state run on the dispatcher; the copy itself
            // runs on the calling thread against the locked back buffer.
            mBitmap.Dispatcher.Invoke(() =>
            {
                mBitmap.Lock();

                bitPerPixel = mBitmap.Format.BitsPerPixel;
                backBufferStride = mBitmap.BackBufferStride;
                backBuffer = mBitmap.BackBuffer;
                pixelHeight = mBitmap.PixelHeight;
            }
            );

            int backBufferSize = backBufferStride * pixelHeight;

            // Only the height is clipped to the bitmap here.
            if (sourceRect.Height > pixelHeight)
                sourceRect.Height = pixelHeight;

            UInt32 inputCopyPixelWidth = (UInt32)(sourceRect.Width * bitPerPixel);

            // Pixel positions become a byte offset plus a leftover bit offset. At 32 bits per
            // pixel, X = 10 gives byte 40, bit 0; at 1 bit per pixel, X = 10 gives byte 1, bit 2.
            UInt32 inputSourceByteOffset = (UInt32)(sourceRect.X * bitPerPixel / 8);
            UInt32 inputSourcePixelOffsetInBits = (UInt32)(sourceRect.X * bitPerPixel % 8);
            // Holds the source start offset, which is Y rows of source stride plus the X byte
            // offset; the size passed below is the number of bytes left after it.
            UInt32 inputByteBufferSize = (UInt32)(sourceRect.Y * sourceBufferStride) + inputSourceByteOffset;

            UInt32 outputDestinationByteOffset = (UInt32)(destinationX * bitPerPixel / 8);
            UInt32 outputDestinationPixelOffsetInBits = (UInt32)(destinationX * bitPerPixel % 8);
            
            // The dirty rectangle has the copied size, placed at the destination position.
            Int32Rect dirtyRect = sourceRect;
            dirtyRect.X = destinationX;
            dirtyRect.Y = destinationY;

            try
            {
                // The destination start offset is built the same way, and the buffer size passed
                // is the back-buffer bytes left after it.
                UInt32 outputStartOffset = (UInt32)(destinationY * backBufferStride) + outputDestinationByteOffset;

                MILCopyPixelBuffer(
                    (byte*)((IntPtr)backBuffer).ToPointer() + outputStartOffset,
                    (UInt32)backBufferSize - outputStartOffset,
                    (UInt32)backBufferStride,
                    outputDestinationPixelOffsetInBits,
                    (byte*)sourceBuffer.ToPointer() + inputByteBufferSize,
                    (UInt32)(sourceBufferSize - inputByteBufferSize),
                    (UInt32)sourceBufferStride,
                    inputSourcePixelOffsetInBits,
                    (UInt32)sourceRect.Height,
                    inputCopyPixelWidth);
            }
            catch (System.Exception e)
            {
                // A failed copy is logged and not rethrown.
                log.Warn(e, "Couldn't copy bitmap");
            }

            // Runs even after a failed copy and pairs with the Lock taken above, so the bitmap
            // does not stay locked.
            mBitmap.Dispatcher.Invoke(() =>
            {
                mBitmap.AddDirtyRect(dirtyRect);
                mBitmap.Unlock();
            });

           
        }






        /// <summary>
        /// Same pattern with an explicit destination position; call it only on the owning thread.
        /// </summary>
        [SecurityCritical]
        public void WritePixels(Int32Rect sourceRect, Array sourceBuffer, int sourceBufferStride, int destinationX, int destinationY)
        {
            mBitmap.Lock();
            try
            {
                mBitmap.WritePixels(sourceRect, sourceBuffer, sourceBufferStride, destinationX, destinationY);
            }
            finally
            {
                mBitmap.Unlock();
            }
        }


        [SecurityCritical]
        public void WritePixels(Int32Rect sourceRect, IntPtr sourceBuffer, int sourceBufferSize, int sourceBufferStride, int destinationX, int destinationY)
        {
            mBitmap.Lock();
            try
            {
                mBitmap.WritePixels(sourceRect, sourceBuffer, sourceBufferSize, sourceBufferStride, destinationX, destinationY);
            }
            finally
            {
                mBitmap.Unlock();
            }
        }

        //
        // Summary:
        //     Re-arranges the size of the bitmap to match the size of the passed in bitmap!
        //
        // Parameters:
        //   aSource:
        //     Source bitmap to arrange to.
        //
        //   pixelFormat:
        //     Rearranged pixel format.
        //
        //   palette:
        //     Palette of the rearranged bitmap.
        public bool ReArrangeToSize(IDynamicWriteableBitmap aSource, PixelFormat pixelFormat, BitmapPalette palette)
        {
            // Compares only size and format; when they match, the used sizes are reset to the
            // source's full size.
            if (mBitmap == null || mBitmap.PixelWidth != aSource.PixelWidth || mBitmap.PixelHeight != aSource.PixelHeight || mBitmap.Format != pixelFormat)
            {
                mBitmap = new WriteableBitmap(aSource.PixelWidth, aSource.PixelHeight, aSource.DpiX, aSource.DpiY, pixelFormat, palette);
                usedPixelWidth = mBitmap.PixelWidth;
                usedPixelHeight = mBitmap.PixelHeight;
                return true;
            }

            usedPixelWidth = aSource.PixelWidth;
            usedPixelHeight = aSource.PixelHeight;
            return false;
        }

    }
}
