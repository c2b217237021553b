/*
 * Finds where a gray template best matches inside a live image by exhaustive block matching,
 * reporting the winning shift and a quality score. InitDownSampling stores a gray copy of the
 * reference roi, plus a half-size copy if requested. The live-only Process then loads the live
 * search area into liveImageGray8 and calls Search, going coarse-to-fine when the half-size copy
 * exists. The other two entry points bring their own reference. All four image buffers are aligned
 * native allocations owned by the instance, replaced on each load and freed by Cleanup. Derived
 * classes change only SquaredDifferences, which picks the measure.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
namespace ImagingCore
{
    public class RegistrationBase : IDisposable
    {
        public readonly DownSampling downSampling;
        /// <summary>
        /// Converts BGRA input to gray inside CopyGray8.
        /// </summary>
        public readonly BGRA2GrayAvx2 BGRA2Gray;

        /// <summary>
        /// Aligned native buffers owned by this instance: null until loaded, then freed and reset
        /// to null by Cleanup or FreeBuffer.
        /// </summary>
        public unsafe byte* referenceImageGray8;
        public unsafe byte* liveImageGray8;

        public Rectangle referenceImageRoi;
        public Rectangle liveImageRoi;
        /// <summary>
        /// liveImageSearchRoi is the roi grown by searchSize on every side. liveImageSearchRoiReal
        /// is that area clipped to the live image, and it is what liveImageGray8 actually holds.
        /// </summary>
        public Rectangle liveImageSearchRoi;
        public Rectangle liveImageSearchRoiReal;

        public int referenceImageGray8Stride;
        public int liveImageGray8Stride;
        /// <summary>
        /// Largest live stride seen since construction; it only grows and Cleanup does not reset
        /// it.
        /// </summary>
        public int liveImageGray8MaxStride;

        public Size referenceImageSize;
        public Size searchSize;

        public unsafe byte* referenceImageDownSampled;
        public unsafe byte* liveImageDownSampled;

        public Size referenceImageDownSampleSize;
        public Size liveImageDownSampleSize;

        public int referenceImageDownSampleStride;
        public int liveImageDownSampleStride;
        public int liveImageDownSampleMaxStride;

        /// <summary>
        /// Set by InitDownSampling; selects the coarse-to-fine path in the live-only Process.
        /// </summary>
        public bool bApplyDownSampling;

        /// <summary>
        /// All buffers start null, so Cleanup and FreeBuffer have nothing to free until something
        /// is loaded.
        /// </summary>
        public unsafe RegistrationBase()
        {
            downSampling = new DownSampling();
            BGRA2Gray = new BGRA2GrayAvx2();

            referenceImageGray8 = (byte*)0;
            liveImageGray8 = (byte*)0;

            referenceImageDownSampled = (byte*)0;
            liveImageDownSampled = (byte*)0;

            bApplyDownSampling = false;
        }

        /// <summary>
        /// Frees reference and live buffers alike and nulls each pointer, so a repeated call, or a
        /// call before anything was loaded, frees nothing.
        /// </summary>
        private unsafe void Cleanup()
        {
            if (referenceImageGray8 != null)
            {
                NativeMethods.AlignedFree((void*)referenceImageGray8);
                referenceImageGray8 = (byte*)0;
            }

            if (referenceImageDownSampled != null)
            {
                NativeMethods.AlignedFree((void*)referenceImageDownSampled);
                referenceImageDownSampled = (byte*)0;
            }

            if (liveImageGray8 != null)
            {
                NativeMethods.AlignedFree((void*)liveImageGray8);
                liveImageGray8 = (byte*)0;
            }

            if (liveImageDownSampled != null)
            {
                NativeMethods.AlignedFree((void*)liveImageDownSampled);
                liveImageDownSampled = (byte*)0;
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// These getters hand out internal buffer pointers that stay valid only until the buffer is
        /// freed. InitDownSampling and Dispose free every buffer, and each Process frees and
        /// reallocates liveImageGray8.
        /// </summary>
        public virtual unsafe void GetReferenceImageRoi(out nint img, out Size referenceImageRoiSz)
        {
            img = (nint)referenceImageGray8;
            referenceImageRoiSz = referenceImageRoi.Size;
        }
        public virtual unsafe void GetReferenceImageDownSampled(out nint img, out Size referenceImageDownSampleSz)
        {
            img = (nint)referenceImageDownSampled;
            referenceImageDownSampleSz = referenceImageDownSampleSize;
        }
        public virtual unsafe void GetLiveImageSearchRoi(out nint img, out Size liveImageSearchRoiSz)
        {
            img = (nint)liveImageGray8;
            liveImageSearchRoiSz = liveImageSearchRoi.Size;
        }
        public virtual unsafe void GetLiveImageDownSampled(out nint img, out Size liveImageDownSampleSz)
        {
            img = (nint)liveImageDownSampled;
            liveImageDownSampleSz = liveImageDownSampleSize;
        }

        /// <summary>
        /// True for the sum of squared differences, false for the sum of absolute differences.
        /// </summary>
        protected virtual bool SquaredDifferences
        {
            get { return false; }
        }

        /// <summary>
        /// Stores the roi of the reference (8-bit gray, or BGRA converted to the average of B, G
        /// and R) for the live-only Process; with doDownSampling a half-size copy is kept too and
        /// that Process searches coarse-to-fine.
        /// </summary>
        public virtual unsafe void InitDownSampling(nint referenceImagePointer, int referenceImageStride, Size referenceImageSize, Rectangle roi, Size searchSize, bool isGray, bool doDownSampling = true)
        {
            // Frees every buffer, the live ones included, so pointers obtained earlier from the
            // getters become invalid.
            Cleanup();

            this.referenceImageSize = referenceImageSize;
            referenceImageRoi = roi;
            this.searchSize = searchSize;
            bApplyDownSampling = doDownSampling;

            referenceImageGray8Stride = roi.Width;
            // The long cast keeps width x height from overflowing int, and the extra byte means an
            // empty roi still gets a one-byte allocation.
            referenceImageGray8 = (byte*)NativeMethods.AlignedAlloc((ulong)((long)roi.Width * roi.Height + 1));
            // The reference copy here, as in the two-image Process, uses topLine 0 and rowMask -1.
            CopyGray8(referenceImagePointer, referenceImageStride, referenceImageSize, roi, isGray, 0, -1, referenceImageGray8, referenceImageGray8Stride);

            if (doDownSampling)
            {
                // Integer halving drops an odd last row or column: a 101 x 75 roi gives 50 x 37.
                referenceImageDownSampleSize = new Size(roi.Width / 2, roi.Height / 2);
                referenceImageDownSampleStride = referenceImageDownSampleSize.Width;
                referenceImageDownSampled = (byte*)NativeMethods.AlignedAlloc((ulong)((long)referenceImageDownSampleStride * referenceImageDownSampleSize.Height + 1));
                HalveGray8(referenceImageGray8, referenceImageGray8Stride, referenceImageDownSampled, referenceImageDownSampleSize);
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// BGRA reference and live image of the same size: the roi of the reference is searched in
        /// the live image within +/- searchSize; offset is where it matched relative to roi.
        /// </summary>
        public virtual unsafe void Process(nint referenceImagePointer, nint liveImagePointer, Size imageSize, Rectangle roi, Size searchSize, long topLine, long rowMask, out Point offset, out double quality)
        {
            // The reference of this call stays apart from the one InitDownSampling stored.
            byte[] reference = new byte[(long)roi.Width * roi.Height + 1];
            // Pins the managed array so its address can be passed to pointer code; the pin ends
            // with the block.
            fixed (byte* referenceGray8 = reference)
            {
                // Source stride is width x 4, so both images are read as BGRA with rows of exactly
                // width x 4 bytes.
                CopyGray8(referenceImagePointer, imageSize.Width * 4, imageSize, roi, false, 0, -1, referenceGray8, roi.Width);

                LoadLiveSearchRoi(liveImagePointer, imageSize.Width * 4, imageSize, roi, searchSize, topLine, rowMask, false);
                // The reference roi sits at (roi.X - Real.X, roi.Y - Real.Y) inside the clipped
                // copy. Example: roi.X 5 with searchSize.Width 10 grows to start at -5, which is
                // clipped to 0, so the origin is 5 and Search skips every dx below -5.
                Search(referenceGray8, roi.Width, roi.Width, roi.Height, liveImageGray8, liveImageGray8Stride, liveImageSearchRoiReal.Size,
                    roi.X - liveImageSearchRoiReal.X, roi.Y - liveImageSearchRoiReal.Y, -searchSize.Width, searchSize.Width, -searchSize.Height, searchSize.Height, out offset, out quality);
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Searches the reference stored by InitDownSampling in the live image (8-bit gray when
        /// isGray, else BGRA) around roi within +/- searchSize.
        /// </summary>
        public virtual unsafe void Process(nint liveImagePointer, int liveImageStride, Size liveImageSize, Rectangle roi, Size searchSize, long topLine, long rowMask, bool isGray, out Point offset, out double quality)
        {
            // Overwrites liveImageGray8 and the live roi fields, which the getters and the
            // searches below read.
            LoadLiveSearchRoi(liveImagePointer, liveImageStride, liveImageSize, roi, searchSize, topLine, rowMask, isGray);
            int originX = roi.X - liveImageSearchRoiReal.X;
            int originY = roi.Y - liveImageSearchRoiReal.Y;
            // The template size comes from the roi given to InitDownSampling; the roi here only
            // sets the origin and the search area.
            int w = referenceImageRoi.Width, h = referenceImageRoi.Height;

            if (!bApplyDownSampling)
            {
                Search(referenceImageGray8, referenceImageGray8Stride, w, h, liveImageGray8, liveImageGray8Stride, liveImageSearchRoiReal.Size,
                    originX, originY, -searchSize.Width, searchSize.Width, -searchSize.Height, searchSize.Height, out offset, out quality);
                GC.KeepAlive(this);
                return;
            }

            // Coarse search on the half-size images, then the full-size search near twice the
            // coarse offset (+/- 2 covers the pixel lost by halving an odd origin).
            FreeBuffer(ref liveImageDownSampled);
            // The half-size live copy is rebuilt on every call because liveImageGray8 was just
            // reloaded.
            liveImageDownSampleSize = new Size(liveImageSearchRoiReal.Width / 2, liveImageSearchRoiReal.Height / 2);
            liveImageDownSampleStride = liveImageDownSampleSize.Width;
            liveImageDownSampled = (byte*)NativeMethods.AlignedAlloc((ulong)((long)liveImageDownSampleStride * liveImageDownSampleSize.Height + 1));
            HalveGray8(liveImageGray8, liveImageGray8Stride, liveImageDownSampled, liveImageDownSampleSize);

            // Half the range, rounded up: searchSize.Width 5 gives +/-3 on the half-size image,
            // about +/-6 at full size.
            int coarseX = (searchSize.Width + 1) / 2, coarseY = (searchSize.Height + 1) / 2;
            Search(referenceImageDownSampled, referenceImageDownSampleStride, referenceImageDownSampleSize.Width, referenceImageDownSampleSize.Height,
                liveImageDownSampled, liveImageDownSampleStride, liveImageDownSampleSize,
                originX / 2, originY / 2, -coarseX, coarseX, -coarseY, coarseY, out Point coarse, out quality);

            // Fine window example: coarse.X 2 with searchSize.Width 5 gives dx from 2 to 5,
            // because 6 is clamped to 5. The coarse quality is overwritten by this search's
            // quality.
            Search(referenceImageGray8, referenceImageGray8Stride, w, h, liveImageGray8, liveImageGray8Stride, liveImageSearchRoiReal.Size, originX, originY,
                Math.Max(-searchSize.Width, 2 * coarse.X - 2), Math.Min(searchSize.Width, 2 * coarse.X + 2),
                Math.Max(-searchSize.Height, 2 * coarse.Y - 2), Math.Min(searchSize.Height, 2 * coarse.Y + 2), out offset, out quality);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// 8-bit reference roi searched in the 8-bit live image: the match at startOffset is
        /// offset (0, 0), candidates go +/- searchSize from there.
        /// </summary>
        public virtual unsafe void ProcessGray8(nint referenceImagePointer, int referenceImageStride, Size referenceImageSize, Rectangle referenceRoi,
            nint liveImagePointer, int liveImageStride, Size liveImageSize, Point startOffset, Size searchSize, long topLine, long rowMask,
            out Point offset, out double quality)
        {
            // Address of the roi's top-left pixel; the long cast keeps Y x stride from overflowing
            // int. The template keeps the full reference stride.
            byte* template = (byte*)referenceImagePointer + (long)referenceRoi.Y * referenceImageStride + referenceRoi.X;
            // Unlike the other entry points, the live image is searched in place, with topLine and
            // rowMask applied to its rows, and positions that would leave liveImageSize are
            // skipped.
            Search(template, referenceImageStride, referenceRoi.Width, referenceRoi.Height, (byte*)liveImagePointer, liveImageStride, liveImageSize,
                startOffset.X, startOffset.Y, -searchSize.Width, searchSize.Width, -searchSize.Height, searchSize.Height, out offset, out quality, topLine, rowMask);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Copies the roi widened by searchSize and clipped to the image into liveImageGray8.
        /// </summary>
        private unsafe void LoadLiveSearchRoi(nint liveImagePointer, int liveImageStride, Size liveImageSize, Rectangle roi, Size searchSize, long topLine, long rowMask, bool isGray)
        {
            liveImageRoi = roi;
            // Inflate grows each side, so roi (20, 30, 100, 50) with searchSize (8, 4) becomes
            // (12, 26, 116, 58). Intersect then clips that to the image, and an area fully outside
            // gives an empty rectangle.
            liveImageSearchRoi = Rectangle.Inflate(roi, searchSize.Width, searchSize.Height);
            liveImageSearchRoiReal = Rectangle.Intersect(liveImageSearchRoi, new Rectangle(Point.Empty, liveImageSize));

            // The previous live buffer is freed before a new one of the clipped size is allocated,
            // so pointers from earlier getters become invalid.
            FreeBuffer(ref liveImageGray8);
            liveImageGray8Stride = liveImageSearchRoiReal.Width;
            liveImageGray8MaxStride = Math.Max(liveImageGray8MaxStride, liveImageGray8Stride);
            liveImageGray8 = (byte*)NativeMethods.AlignedAlloc((ulong)((long)liveImageGray8Stride * liveImageSearchRoiReal.Height + 1));
            CopyGray8(liveImagePointer, liveImageStride, liveImageSize, liveImageSearchRoiReal, isGray, topLine, rowMask, liveImageGray8, liveImageGray8Stride);
        }

        private unsafe void CopyGray8(nint source, int sourceStride, Size sourceSize, Rectangle rect, bool isGray, long topLine, long rowMask, byte* destination, int destinationStride)
        {
            if (!isGray)
            {
                // BGRA input goes through BGRA2Gray with the AverageChannel conversion and
                // rotation 0.
                BGRA2Gray.Process((void*)source, sourceSize, rect, destination, destinationStride, topLine, rowMask, BGRA2Gray.AverageChannel, 0);
                return;
            }
            for (int y = 0; y < rect.Height; y++)
            {
                // Gray input is copied with one memcpy per row. The row address comes from
                // NativeMethods.Row with topLine, rowMask and stride, then moves rect.X columns
                // in.
                Memory.memcpy(destination + (long)y * destinationStride, NativeMethods.Row((void*)source, rect.Y + y, topLine, rowMask, sourceStride) + rect.X, (ulong)rect.Width);
            }
        }

        /// <summary>
        /// Averages each 2 x 2 block, with halves rounding up: pixels 10, 11, 12 and 13 sum to 46,
        /// plus 2 gives 48, and shifting right by 2 gives 12 for a mean of 11.5. Rows 2y and 2y+1
        /// always exist because destinationSize was halved with integer division. Destination rows
        /// are packed at destinationSize.Width.
        /// </summary>
        private static unsafe void HalveGray8(byte* source, int sourceStride, byte* destination, Size destinationSize)
        {
            for (int y = 0; y < destinationSize.Height; y++)
            {
                byte* s0 = source + (long)2 * y * sourceStride;
                byte* s1 = s0 + sourceStride;
                byte* d = destination + (long)y * destinationSize.Width;
                for (int x = 0; x < destinationSize.Width; x++)
                {
                    d[x] = (byte)((s0[2 * x] + s0[2 * x + 1] + s1[2 * x] + s1[2 * x + 1] + 2) >> 2);
                }
            }
        }

        /// <summary>
        /// Nulls the pointer after freeing it, so Cleanup and later calls do not free it again.
        /// </summary>
        private static unsafe void FreeBuffer(ref byte* buffer)
        {
            if (buffer != null)
            {
                NativeMethods.AlignedFree(buffer);
                buffer = null;
            }
        }

        /// <summary>
        /// Exhaustive search: the template (w x h) is compared with the live image at
        /// (originX + dx, originY + dy) for every dx, dy in range where it fits. The smallest sum
        /// wins (on equal sums the offset nearer to 0); quality is 1 minus the mean difference
        /// relative to its maximum (255 or 255^2), 0 when no position fits.
        /// </summary>
        private unsafe void Search(byte* template, int templateStride, int w, int h, byte* live, int liveStride, Size liveSize,
            int originX, int originY, int minDx, int maxDx, int minDy, int maxDy, out Point offset, out double quality, long topLine = 0, long rowMask = -1)
        {
            // Read once per search; derived classes switch it to squared differences.
            bool squared = SquaredDifferences;
            long best = long.MaxValue;
            offset = Point.Empty;
            for (int dy = minDy; dy <= maxDy; dy++)
            {
                for (int dx = minDx; dx <= maxDx; dx++)
                {
                    int lx = originX + dx, ly = originY + dy;
                    // Positions where the template would leave the live image are skipped, so a
                    // clipped search area just shrinks the usable range.
                    if (lx < 0 || ly < 0 || lx + w > liveSize.Width || ly + h > liveSize.Height)
                    {
                        continue;
                    }
                    long sum = 0;
                    // Stops adding rows once the partial sum exceeds best, because that position
                    // can no longer win. An equal partial sum continues, since a tie still needs
                    // the full sum.
                    for (int y = 0; y < h && sum <= best; y++)
                    {
                        byte* t = template + (long)y * templateStride;
                        byte* l = NativeMethods.Row(live, ly + y, topLine, rowMask, liveStride) + lx;
                        for (int x = 0; x < w; x++)
                        {
                            int d = t[x] - l[x];
                            // d*d is at most 65025 and fits in an int; the running sum is a long,
                            // so large templates do not overflow it.
                            sum += squared ? d * d : (d < 0 ? -d : d);
                        }
                    }
                    // On equal sums, (1, 0) is kept over (-2, 1) whichever comes first, because 1
                    // < 3.
                    if (sum < best || (sum == best && Math.Abs(dx) + Math.Abs(dy) < Math.Abs(offset.X) + Math.Abs(offset.Y)))
                    {
                        best = sum;
                        offset = new Point(dx, dy);
                    }
                }
            }
            // Example: a 10 x 10 template with a best absolute-difference sum of 2550 has a mean
            // difference of 25.5, so quality is 1 - 2550 / 25500 = 0.9. When no position fits,
            // offset stays (0, 0).
            quality = best == long.MaxValue ? 0 : 1 - best / ((double)w * h * (squared ? 255.0 * 255.0 : 255.0));
        }

        /// <summary>
        /// Only a call with disposing true frees the buffers, through Cleanup.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                Cleanup();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
