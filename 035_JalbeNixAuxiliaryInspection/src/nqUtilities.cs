using System;
using System.Linq;
using System.Text;
using System.Drawing.Imaging;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;
using NLog;
using TubeInterop;
using AuxiliaryFunctions;
using AuxiliaryFunctions.IO;
using Native;
using TubeContracts.Inspection.Buffers;

namespace JalbeNix.AuxiliaryInspection
{
    public static class nqUtilities
    {

        #region White balance methods


        /// <summary>
        /// Calculates the look up table to balance the white color
        /// </summary>
        /// <param name="aWhiteBalBuffer">Destination white balance buffer</param>
        /// <param name="aPathRenlatixConfig">Path of *.bmp file of white balance</param>
        /// <param name="aWhiteBalanceFileName">file name of *.bmp file of white balance</param>
        /// <param name="aWhiteBalBlueAverage">Average value of blue white region</param>
        /// <param name="aWhiteBalGreenAverage">Average value of green white region</param>
        /// <param name="aWhiteBalRedAverage">Average value of red white region</param>
        /// <param name="aVMirror">V mirror</param>
        /// <param name="aHMirror">H mirror</param>
        /// <param name="multiplier">It was used before to shift the white balance calculations in mutual programs from 8 to 10 bits - no use in 2019</param>
        public static void CalculateWhtBalLUT(ExclusiveNativeBuffer aWhiteBalBuffer, string aPathRenlatixConfig, string aWhiteBalanceFileName, int aWhiteBalBlueAverage, int aWhiteBalGreenAverage, int aWhiteBalRedAverage, bool aVMirror, bool aHMirror, int multiplier)
        {
            string bmpFileName = Path.Combine(aPathRenlatixConfig, aWhiteBalanceFileName);
            if (!File.Exists(bmpFileName))
            {
                throw new System.IO.FileNotFoundException("CalculateWhtBalLUT: File not found", bmpFileName);
            }

            Bitmap bmpso = new Bitmap(bmpFileName);

            // Horizontal flip first; a vertical mirror is then applied by Rotate180FlipX, which
            // comes out as a pure vertical flip.
            if (aHMirror)
            {
                bmpso.RotateFlip(RotateFlipType.RotateNoneFlipX);
            }

            if (aVMirror)
            {
                bmpso.RotateFlip(RotateFlipType.Rotate180FlipX);
            }

            // The buffer size comes from the bitmap, so the loops below use its Width and Height.
            aWhiteBalBuffer.FromBitmapARGB(bmpso);

            IntPtr destPtr = aWhiteBalBuffer.MemoryPtr;
            int destWidth = aWhiteBalBuffer.Width;

            unsafe
            {
                uint* dst = (uint*)destPtr.ToPointer();
                for (int y = 0; y < aWhiteBalBuffer.Height; y++)
                {
                    for (int x = 0; x < destWidth; x++)
                    {
                        int o = y * destWidth + x;
                        uint v = dst[o];
                        uint b = v & 0xFF;
                        // A zero channel would make the division below blow up; clamping it to 1
                        // turns it into the largest gain, which is then capped at 255.
                        if (b < 1)
                        {
                            b = 1;
                        }

                        uint g = (v >> 8) & 0xFF;
                        if (g < 1)
                        {
                            g = 1;
                        }

                        uint r = (v >> 16) & 0xFF;
                        if (r < 1)
                        {
                            r = 1;
                        }

                        // Gain is target average divided by the measured reference value; e.g.
                        // average 200 with measured 160 and multiplier 1 gives 1.25 stored as 1;
                        // the float result is truncated toward zero, so this stores the integer
                        // quotient, capped at 255.
                        b = (uint)(aWhiteBalBlueAverage * multiplier / (float)b);
                        if (b > 255)
                        {
                            b = 255;
                        }

                        g = (uint)(aWhiteBalGreenAverage * multiplier / (float)g);
                        if (g > 255)
                        {
                            g = 255;
                        }

                        r = (uint)(aWhiteBalRedAverage *  multiplier / (float)r);
                        if (r > 255)
                        {
                            r = 255;
                        }

                        // The alpha byte is written as zero, leaving only the per-channel
                        // correction values in the low 24 bits.
                        dst[o] = (r << 16) + (g << 8) + b;
                    }
                }
            }
        }
        #endregion

        #region Utilities

        /// <summary>
        /// Creates full color bitmap from channels R G B
        /// </summary>
        /// <param name="DestWidth">Destination width</param>
        /// <param name="DestHeight">Destination height</param>
        /// <param name="SrcLeftBound">Source left bound</param>
        /// <param name="SrcRedBuffer">Source red buffer</param>
        /// <param name="SrcGreenBuffer">Source green buffer</param>
        /// <param name="SrcBlueBuffer">Source blue buffer</param>
        /// <param name="aScaleFactor">Scale factor for intensity convertion</param>
        /// <returns>Bitmap with specified arguments</returns> 
        public static Bitmap CreateBitmapFromChannels(int aDestWidth, int aDestHeight, int aSrcLeftBound, ExclusiveNativeBuffer aSrcRedBuffer, ExclusiveNativeBuffer aSrcGreenBuffer, ExclusiveNativeBuffer aSrcBlueBuffer, int aScaleFactor)
        {
            Bitmap bmpso = new Bitmap(aSrcRedBuffer.ColumnsInUse, aSrcRedBuffer.RowsInUse, PixelFormat.Format32bppRgb);
            Rectangle rect = new Rectangle(0, 0, aSrcRedBuffer.ColumnsInUse, aSrcRedBuffer.RowsInUse);
            BitmapData bmpData = bmpso.LockBits(rect, ImageLockMode.WriteOnly, bmpso.PixelFormat);

            IntPtr srcRedPtr = aSrcRedBuffer.MemoryPtr;
            IntPtr srcGreenPtr = aSrcGreenBuffer.MemoryPtr;
            IntPtr srcBluePtr = aSrcBlueBuffer.MemoryPtr;

            IntPtr destPtr = bmpData.Scan0;
            int srcWidth = aSrcRedBuffer.Width;

            unsafe
            {
                int* dst = (int*)destPtr.ToPointer();
                int* srcR = (int*)srcRedPtr.ToPointer();
                int* srcG = (int*)srcGreenPtr.ToPointer();
                int* srcB = (int*)srcBluePtr.ToPointer();

                for (int y = 0; y < aSrcRedBuffer.RowsInUse; y++)
                {
                    for (int x = 0; x < aSrcRedBuffer.ColumnsInUse; x++)
                    {
                        // aSrcLeftBound shifts the source window to the right; the source must
                        // hold ColumnsInUse + aSrcLeftBound columns in every row. The aDestWidth
                        // and aDestHeight arguments are not used for sizing; the bitmap is sized
                        // from the red buffer.
                        int oS = srcWidth * y + x + aSrcLeftBound;
                        // Uses bmpso.Width as row length, which relies on the locked 32bpp stride
                        // being exactly Width * 4.
                        int oD = bmpso.Width * y + x;

                        // Integer division by aScaleFactor; a factor of 0 throws. Values above 255
                        // after scaling are capped, and negative inputs are not clamped.
                        int r = srcR[oS] / aScaleFactor;
                        if (r > 255)
                        {
                            r = 255;
                        }
                        int g = srcG[oS] / aScaleFactor;
                        if (g > 255)
                        {
                            g = 255;
                        }
                        int b = srcB[oS] / aScaleFactor;
                        if (b > 255)
                        {
                            b = 255;
                        }

                        dst[oD] = (r << 16) + (g << 8) + b;
                    }
                }
            }

            bmpso.UnlockBits(bmpData);

            return bmpso;
        }

        /// <summary>
        /// Creates full color bitmap from channels R G B. Does not change Scanout channels
        /// </summary>
        /// <param name="src">Buffer with three channels</param>
        /// <param name="aScaleFactor">Scale factor for intensity convertion</param>
        /// <returns>Bitmap with specified arguments</returns> 
        public static Bitmap CreateBitmapFromChannelsByte(ExclusiveNativeBufferRGBTuple aSrc, int aScaleFactor)
        {
            return ExclusiveNativeBufferRGBTuple.CreateBitmapFromChannelsUnsignedByte(aSrc.ColumnsInUse, aSrc.RowsInUse, 0, aSrc.R, aSrc.G, aSrc.B, aScaleFactor);
        }

        /// <summary>
        /// Creates full color bitmap from channels R G B. Does not change Scanout channels
        /// </summary>
        /// <param name="DestWidth">Destination width</param>
        /// <param name="DestHeight">Destination height</param>
        /// <param name="SrcLeftBound">Source left bound</param>
        /// <param name="src">Buffer with three channels</param>
        /// <param name="aScaleFactor">Scale factor for intensity convertion</param>
        /// <returns>Bitmap with specified arguments</returns> 
        public static Bitmap CreateBitmapFromChannelsByte(int aDestWidth, int aDestHeight, int aSrcLeftBound, ExclusiveNativeBufferRGBTuple aSrc, int aScaleFactor)
        {
            return ExclusiveNativeBufferRGBTuple.CreateBitmapFromChannelsUnsignedByte(aDestWidth, aDestHeight, aSrcLeftBound, aSrc.R, aSrc.G, aSrc.B, aScaleFactor);
        }

        /// <summary>
        /// Creates full color bitmap from channels R G B. Does not change Scanout channels
        /// </summary>
        /// <param name="DestWidth">Destination width</param>
        /// <param name="DestHeight">Destination height</param>
        /// <param name="SrcLeftBound">Source left bound</param>
        /// <param name="aSrcBuffer">Source red buffer</param>
        /// <param name="aSrcGreenBuffer">Source green buffer</param>
        /// <param name="aSrcBlueBuffer">Source blue buffer</param>
        /// <param name="aScaleFactor">Scale factor for intensity convertion</param>
        /// <returns>Bitmap with specified arguments</returns> 
        public static Bitmap CreateBitmapFromChannelsByte(int aDestWidth, int aDestHeight, int aSrcLeftBound, ExclusiveNativeBuffer aSrcRedBuffer, ExclusiveNativeBuffer aSrcGreenBuffer, ExclusiveNativeBuffer aSrcBlueBuffer, int aScaleFactor)
        {
            return ExclusiveNativeBufferRGBTuple.CreateBitmapFromChannelsUnsignedByte(aDestWidth, aDestHeight, aSrcLeftBound, aSrcRedBuffer, aSrcGreenBuffer, aSrcBlueBuffer, aScaleFactor);
        }

        /// <summary>
        /// Creates full color bitmap from channels src
        /// </summary>
        /// <param name="aSrcBuffer">Source buffer</param>
        /// <param name="aScaleFactor">Scale factor for intensity convertion</param>
        /// <returns>Bitmap with specified arguments</returns> 
        public static Bitmap CreateBitmapFromOneChannelByte(ExclusiveNativeBuffer aSrcBuffer, int aScaleFactor)
        {
            return aSrcBuffer.AsGrayscaleToBitmapUnsigned(aSrcBuffer.ColumnsInUse, aSrcBuffer.RowsInUse, 0, aScaleFactor);
        }

        /// <summary>
        /// Creates full color bitmap from channels src
        /// </summary>
        /// <param name="DestWidth">Destination width</param>
        /// <param name="DestHeight">Destination height</param>
        /// <param name="SrcLeftBound">Source left bound</param>
        /// <param name="aSrcBuffer">Source buffer</param>
        /// <param name="aScaleFactor">Scale factor for intensity convertion</param>
        /// <returns>Bitmap with specified arguments</returns> 
        public static Bitmap CreateBitmapFromOneChannelByte(int DestWidth, int DestHeight, int SrcLeftBound, ExclusiveNativeBuffer aSrcBuffer, int aScaleFactor)
        {
            return aSrcBuffer.AsGrayscaleToBitmapUnsigned(DestWidth, DestHeight, SrcLeftBound, aScaleFactor);
        }

        /// <summary>
        /// Copies simple buffer with calculation width buffer's width / 2 * sizeof(long)
        /// </summary>
        /// <param name="srcBuffer">Source buffer</param>
        /// <param name="dstBuffer">Destination buffer</param>
        public static void CopyBuffer(ExclusiveNativeBuffer srcBuffer, ExclusiveNativeBuffer dstBuffer)
        {
            // Width / 2 longs per row means this assumes 4-byte pixels and an even Width; for an
            // odd Width the last pixel of every row is not copied. Source and destination must
            // share the same Width because one offset is used for both.
            long dstWidth = srcBuffer.Width / 2;

            IntPtr destPtr = dstBuffer.MemoryPtr;
            IntPtr srcPtr = srcBuffer.MemoryPtr;

            unsafe
            {
                long* dst = (long*)destPtr.ToPointer();
                long* src = (long*)srcPtr.ToPointer();

                for (long y = 0; y < srcBuffer.RowsInUse; y++)
                {
                    for (long x = 0; x < dstWidth; x++)
                    {
                        // Rows are laid out back to back with no padding, at Width / 2 longs each.
                        long offset = dstWidth * y + x;                
                        dst[offset] = src[offset];
                    }
                }
            }

            dstBuffer.RowsInUse = srcBuffer.RowsInUse;
            dstBuffer.ColumnsInUse = srcBuffer.ColumnsInUse;
        }

        /// <summary>
        /// Copies snapshot buffer with calculation width buffer's width * sizeof(int)
        /// </summary>
        /// <param name="srcBuffer">Source buffer</param>
        /// <param name="dstBuffer">Destination buffer</param>
        public static void CopyBuffer(ExclusiveNativeSnapshotBuffer srcBuffer, ExclusiveNativeBuffer dstBuffer)
        {
            long dstWidth = srcBuffer.Width;

            IntPtr destPtr = dstBuffer.MemoryPtr;
            IntPtr srcPtr = srcBuffer.MemoryPtr;

            unsafe
            {
                int* dst = (int*)destPtr.ToPointer();
                int* src = (int*)srcPtr.ToPointer();
                // TopLine marks the first logical row inside the ring buffer; without it the copy
                // would begin at physical row 0.
                long offsetTopLn = srcBuffer.TopLine;
                long mask = srcBuffer.CircularRowsMask;

                for (long y = 0; y < srcBuffer.RowsInUse; y++)
                {
                    for (long x = 0; x < dstWidth; x++)
                    {
                        // Source rows are read starting at TopLine and wrap modulo the circular
                        // row count via the mask, so the copy comes out in logical order beginning
                        // at row 0 of the destination even when the ring has wrapped.
                        long srcOffset = dstWidth * ((y + offsetTopLn) & mask) + x;
                        long dstOffset = dstWidth * y + x;
                        dst[dstOffset] = src[srcOffset];
                    }
                }
            }

            dstBuffer.RowsInUse = srcBuffer.RowsInUse;
            dstBuffer.ColumnsInUse = srcBuffer.ColumnsInUse;
        }

        /// <summary>
        /// Copies data only
        /// </summary>
        /// <param name="srcBuffer">Source buffer</param>
        /// <param name="dstBuffer">Destination buffer</param>
        public static void CopyBufferDataOnly(ExclusiveNativeSnapshotBuffer srcBuffer, ExclusiveNativeBuffer dstBuffer)
        {
            long dstLineWidth = srcBuffer.Stride;

            IntPtr destPtr = dstBuffer.MemoryPtr;
            IntPtr srcPtr = srcBuffer.MemoryPtr;

            // Rounds up: ColumnsInUse 7 gives 4 words, so an odd width copies one extra pixel past
            // the used columns in every row.
            int dstWidth = (srcBuffer.ColumnsInUse + 1) >> 1;
            int height = srcBuffer.RowsInUse;

            unsafe
            {

                byte* dst = (byte*)destPtr.ToPointer();
                byte* src = (byte*)srcPtr.ToPointer();
                long offsetTopLn = srcBuffer.TopLine;
                long mask = srcBuffer.CircularRowsMask;

                for (long y = 0; y < height; y++)
                {
                    // Each row copies ceil(ColumnsInUse / 2) 8-byte words, so two 4-byte pixels
                    // move per step; e.g. 5 columns give 3 words (24 bytes). The row step is
                    // Stride in bytes, not Width. The destination row uses the same byte stride as
                    // the source.
                    ulong* srcLine = (ulong*)dst;
                    // The source row wraps through the circular mask: row index (y + TopLine) &
                    // mask, so with mask 1023 and TopLine 1020, y = 5 reads physical row 1. The
                    // mask only wraps correctly when the row count is a power of two.
                    ulong* dstLine = (ulong*)(src + dstLineWidth * ((y + offsetTopLn) & mask));
                    for (long x = 0; x < dstWidth; x++)
                    {
                        // do the copy
                        *srcLine++ = *dstLine++;
                    }
                    dst += dstLineWidth;
                }
            }

            dstBuffer.RowsInUse = srcBuffer.RowsInUse;
            dstBuffer.ColumnsInUse = srcBuffer.ColumnsInUse;
        }

        /// <summary>
        /// Copies snapshot buffer with calculation width buffer's width * sizeof(int)
        /// </summary>
        /// <param name="srcBuffer">Source buffer</param>
        /// <param name="dstBuffer">Destination buffer</param>
        /// <param name="n">Replication factor</param>
        /// <param name="columnsToCopy">ColumnsToCopy</param>
        public static void CopyBufferNTimesLength(ExclusiveNativeSnapshotBuffer srcBuffer, ExclusiveNativeBuffer dstBuffer, int n, int columnsToCopy)
        {
            long dstWidth = srcBuffer.Width;

            IntPtr srcPtr = srcBuffer.MemoryPtr;
            IntPtr destPtr = dstBuffer.MemoryPtr;

            unsafe
            {
                int* src = (int*)srcPtr.ToPointer();
                int* dst = (int*)destPtr.ToPointer();
                long offsetTopLn = srcBuffer.TopLine;
                long mask = srcBuffer.CircularRowsMask;

                // Writes n * RowsInUse destination rows while wrapping the source through the
                // mask, so the ring rows are read again from TopLine once the mask wraps. The
                // destination needs room for n * RowsInUse rows of Width ints. RowsInUse is still
                // set to the source count below, not to n times it.
                for (long y = 0; y < n * srcBuffer.RowsInUse; y++)
                {
                    for (long x = 0; x < columnsToCopy; x++)
                    {
                        long srcOffset = dstWidth * ((y + offsetTopLn) & mask) + x;
                        long dstOffset = dstWidth * y + x;

                        dst[dstOffset] = src[srcOffset];
                    }
                    //clear the rest of the line
                    for (long x = columnsToCopy; x < dstWidth; x++)
                    {
                        long dstOffset = dstWidth * y + x;
                        dst[dstOffset] = 0;
                    }
                }
            }

            dstBuffer.RowsInUse = srcBuffer.RowsInUse;
            dstBuffer.ColumnsInUse = srcBuffer.ColumnsInUse;
        }

        /// <summary>
        /// Copies snapshot buffer with calculation width buffer's width * sizeof(int)
        /// </summary>
        /// <param name="srcBuffer">Source buffer</param>
        /// <param name="dstBuffer">Destination buffer</param>
        public static void AppendBufferPart(ExclusiveNativeSnapshotBuffer srcBuffer, ExclusiveNativeBuffer dstBuffer, int sourceFromLine, int numberOfLines, int numberOfColumns, int destinationFromLine)
        {
            long dstWidth = srcBuffer.Width;

            IntPtr srcPtr = srcBuffer.MemoryPtr;
            IntPtr destPtr = dstBuffer.MemoryPtr;

            unsafe
            {
                int* src = (int*)srcPtr.ToPointer();
                // The destination pointer starts at row destinationFromLine, using the source
                // Width as row length; e.g. row 10 with Width 2048 starts at byte 10 * 2048 * 4 =
                // 81920. Both buffers must therefore share the same Width.
                int* dst = (int*)((byte*)destPtr.ToPointer() + (destinationFromLine * dstWidth) * sizeof(int));
                // ApplyOffset turns the source start into a ring position relative to TopLine
                // before masking.
                long offsetTopLn = srcBuffer.ApplyOffset(srcBuffer.TopLine, sourceFromLine);
                long mask = srcBuffer.CircularRowsMask;

                for (long y = 0; y < numberOfLines; y++)
                {
                    for (long x = 0; x < numberOfColumns; x++)
                    {
                        long srcOffset = dstWidth * ((y + offsetTopLn) & mask) + x;
                        long dstOffset = dstWidth * y + x;

                        dst[dstOffset] = src[srcOffset];
                    }
                    //clear the rest of the line
                    for (long x = numberOfColumns; x < dstWidth; x++)
                    {
                        long dstOffset = dstWidth * y + x;
                        dst[dstOffset] = 0;
                    }
                }
            }

            dstBuffer.ColumnsInUse = numberOfColumns;
            // RowsInUse becomes the end of the appended block, which assumes the parts are
            // appended in order, one after another.
            dstBuffer.RowsInUse = destinationFromLine+numberOfLines;

        }

        /// <summary>
        /// Copies snapshot buffer with calculation width buffer's width * sizeof(int)
        /// </summary>
        /// <param name="aSrcBuffer">Source buffer</param>
        /// <param name="aDstBuffer">Destination buffer</param>
        /// <returns>offset where the next copy should continue from</returns>
        public static long AppendBufferContinuous(bool aIsFirstPart, bool aIsLastPart, ExclusiveNativeSnapshotBuffer aSrcBuffer, long aSourceTopLine, ExclusiveNativeBuffer aDstBuffer, int aSourceOffset, int aNumberOfLinesOfPartOrWhole, int aNumberOfColumns)
        {
            // For the first part the copy starts at destination row 0; any later part is appended
            // after the rows already in use.
            int dstFirstLine = aIsFirstPart ? 0 : aDstBuffer.RowsInUse;
            // For the last part, aNumberOfLinesOfPartOrWhole is the target total, so only the
            // remainder is copied; e.g. total 1000 with 700 rows already in use copies 300. If the
            // part is both first and last, the whole count is copied. A result of
            // zero or less copies nothing.
            int numberOfLinesToCopy = aIsLastPart && !aIsFirstPart ? aNumberOfLinesOfPartOrWhole - aDstBuffer.RowsInUse : aNumberOfLinesOfPartOrWhole;

            long dstWidth = aSrcBuffer.Width;

            IntPtr srcPtr = aSrcBuffer.MemoryPtr;
            IntPtr destPtr = aDstBuffer.MemoryPtr;
            long inSourceOffsetTopLn;

            unsafe
            {
                int* src = (int*)srcPtr.ToPointer();
                long offsetTopLn = aSrcBuffer.ApplyOffset(aSourceTopLine, aSourceOffset);
                inSourceOffsetTopLn = offsetTopLn;
                long mask = aSrcBuffer.CircularRowsMask;
                // Destination row offset in bytes, using the source Width as the shared row
                // length.
                int* dst = (int*)((byte*)destPtr.ToPointer() + (dstFirstLine * dstWidth) * sizeof(int));

                long y;

                for (y = 0; y < numberOfLinesToCopy; y++)
                {

                    inSourceOffsetTopLn = ((y + offsetTopLn) & mask);
                    long srcOffset = dstWidth * inSourceOffsetTopLn;
                    long dstOffset = dstWidth * y;
                    
                    for (long x = 0; x < aNumberOfColumns; x++)
                    {
                        long srcOffsetAddX = srcOffset + x;
                        long dstOffsetAddX = dstOffset + x;

                        dst[dstOffsetAddX] = src[srcOffsetAddX];
                    }
                    //clear the rest of the line
                    for (long x = aNumberOfColumns; x < dstWidth; x++)
                    {
                        long dstOffset2 = dstWidth * y + x;
                        dst[dstOffset2] = 0;
                    }
                }

                // After the loop y equals the number of lines copied, so this is the ring row just
                // after the last one copied, which is where the next part should start. With zero
                // lines it is the start offset itself.
                inSourceOffsetTopLn = ((y + offsetTopLn) & mask);
            }

            aDstBuffer.ColumnsInUse = aNumberOfColumns;
            aDstBuffer.RowsInUse = dstFirstLine + numberOfLinesToCopy;

            return inSourceOffsetTopLn;
        }

        /// <summary>
        /// Advances the destination row count and the source offset without copying
        /// </summary>
        /// <param name="aSrcBuffer">Source buffer</param>
        /// <returns>offset where the next copy should continue from</returns>
        public static long AppendBufferContinuousSkipFull(bool aIsFirstPart, bool aIsLastPart, ExclusiveNativeSnapshotBuffer aSrcBuffer, long aSourceTopLine, int aSourceOffset, int aNumberOfLinesOfPartOrWhole, ref int aDstBuffer_RowsInUse)
        {
            int dstFirstLine = aIsFirstPart ? 0 : aDstBuffer_RowsInUse;
            int numberOfLinesToCopy = aIsLastPart && !aIsFirstPart ? aNumberOfLinesOfPartOrWhole - aDstBuffer_RowsInUse : aNumberOfLinesOfPartOrWhole;

            long offsetTopLn = aSrcBuffer.ApplyOffset(aSourceTopLine, aSourceOffset);
            long mask = aSrcBuffer.CircularRowsMask;

            // Gives the same ring position that AppendBufferContinuous returns after copying
            // numberOfLinesToCopy lines, so a skipped part keeps the source position in step.
            long inSourceOffsetTopLn = (numberOfLinesToCopy + offsetTopLn) & mask;

            aDstBuffer_RowsInUse = dstFirstLine + numberOfLinesToCopy;

            return inSourceOffsetTopLn;
        }

        /// <summary>
        /// Advances the destination row count without copying
        /// </summary>
        public static void AppendBufferContinuousSkip(bool aIsFirstPart, bool aIsLastPart, int aNumberOfLinesOfPartOrWhole, ref int aDstBuffer_RowsInUse)
        {
            int dstFirstLine = aIsFirstPart ? 0 : aDstBuffer_RowsInUse;
            // Like AppendBufferContinuousSkipFull, a call that is both first and last uses the
            // whole count and does not subtract the current rows; only a last part that is not
            // first subtracts them.
            int numberOfLinesToCopy = !aIsLastPart | aIsFirstPart ? aNumberOfLinesOfPartOrWhole : aNumberOfLinesOfPartOrWhole - aDstBuffer_RowsInUse;

            aDstBuffer_RowsInUse = dstFirstLine + numberOfLinesToCopy;
        }
        

        /// <summary>
        /// Copies snapshot buffer with calculation width buffer's width * sizeof(int)
        /// </summary>
        /// <param name="srcBuffer">Source buffer</param>
        /// <param name="dstBuffer">Destination buffer</param>
        /// <param name="aYShift">Vertical shift of the source</param>
        public static void CopyBuffer(ExclusiveNativeSnapshotBuffer srcBuffer, ExclusiveNativeBuffer dstBuffer, int aYShift)
        {
            long dstWidth = srcBuffer.Width;

            IntPtr destPtr = dstBuffer.MemoryPtr;
            IntPtr srcPtr = srcBuffer.MemoryPtr;

            unsafe
            {
                int* dst = (int*)destPtr.ToPointer();
                int* src = (int*)srcPtr.ToPointer();
                // aYShift is added before masking, so a negative or positive shift still wraps
                // inside the ring.
                long offsetTopLn = srcBuffer.TopLine + aYShift;
                long mask = srcBuffer.CircularRowsMask;

                for (long y = 0; y < srcBuffer.RowsInUse; y++)
                {
                    for (long x = 0; x < dstWidth; x++)
                    {
                        long srcOffset = dstWidth * ((y + offsetTopLn) & mask) + x;
                        long dstOffset = dstWidth * y + x;

                        dst[dstOffset] = src[srcOffset];
                    }
                }

            }

            dstBuffer.RowsInUse = srcBuffer.RowsInUse;
            dstBuffer.ColumnsInUse = srcBuffer.ColumnsInUse;
        }

        /// <summary>
        /// Splits bitmap with 32bppRGB pixel format into three channels
        /// </summary>
        /// <param name="aInBuffer">Source buffer</param>
        /// <param name="aOutRedBuffer">Destination buffer with red channel</param>
        /// <param name="aOutGreenBuffer">Destination buffer with green channel</param>
        /// <param name="aOutBlueBuffer">Destination buffer with blue channel</param>       
        public static unsafe void SplitToChannels(ExclusiveNativeBuffer aInBuffer, ExclusiveNativeBuffer aOutRedBuffer, 
            ExclusiveNativeBuffer aOutGreenBuffer, ExclusiveNativeBuffer aOutBlueBuffer)
        {
            int InWidth = aInBuffer.Width;
            int RedOutWidth = aOutRedBuffer.Width;

            int x = 0, y = 0;

            // Clamping RowsInUse and ColumnsInUse to the allocated size keeps the read loops
            // inside the input buffer.
            int height = aInBuffer.RowsInUse;
            if (height > aInBuffer.Height) height = aInBuffer.Height;
            int width = aInBuffer.ColumnsInUse;
            if (width > aInBuffer.Width) width = aInBuffer.Width;

            IntPtr inPtr = aInBuffer.MemoryPtr;
            IntPtr redPtr = aOutRedBuffer.MemoryPtr;
            IntPtr greenPtr = aOutGreenBuffer.MemoryPtr;
            IntPtr bluePtr = aOutBlueBuffer.MemoryPtr;

            int* src = (int*)inPtr.ToPointer();
            int* redDst = (int*)redPtr.ToPointer();
            int* greenDst = (int*)greenPtr.ToPointer();
            int* blueDst = (int*)bluePtr.ToPointer();

            for (y = 0; y < height; y++)
            {
                for (x = 0; x < width; x++)
                {
                    int r = 0, g = 0, b = 0;
                    int o = (src + y * InWidth)[x];
                    b = o & 0xFF;
                    g = (o >> 8) & 0xFF;
                    r = (o >> 16) & 0xFF;
                    (redDst + y * RedOutWidth)[x] = r;
                    (greenDst + y * RedOutWidth)[x] = g;
                    (blueDst + y * RedOutWidth)[x] = b;
                }
            }
            // After the loops y and x equal height and width, so the outputs report the processed
            // size. If height is 0, x stays 0 and ColumnsInUse becomes 0.
            aOutRedBuffer.RowsInUse = y;
            aOutGreenBuffer.RowsInUse = y;
            aOutBlueBuffer.RowsInUse = y;

            aOutRedBuffer.ColumnsInUse = x;
            aOutGreenBuffer.ColumnsInUse = x;
            aOutBlueBuffer.ColumnsInUse = x;
        }

        /// <summary>
        /// Splits bitmap with 32bppRGB pixel format into three channels
        /// </summary>
        /// <param name="aInBuffer">Source buffer</param>
        /// <param name="aOutRedBuffer">Destination buffer with red channel</param>
        /// <param name="aOutGreenBuffer">Destination buffer with green channel</param>
        /// <param name="aOutBlueBuffer">Destination buffer with blue channel</param>       
        public static unsafe void SplitToCompactChannelsForSIMDByte
            (ExclusiveNativeBuffer aInBuffer, ExclusiveNativeBuffer aOutRedBuffer,
            ExclusiveNativeBuffer aOutGreenBuffer, ExclusiveNativeBuffer aOutBlueBuffer)
        {
            int InWidth = aInBuffer.Width;
            int compactOutWidth = aOutRedBuffer.Width;

            int x = 0, y = 0;

            int height = aInBuffer.RowsInUse;
            if (height > aInBuffer.Height) height = aInBuffer.Height;
            int width = aInBuffer.ColumnsInUse;
            if (width > aInBuffer.Width) width = aInBuffer.Width;
            // Ceiling division by 4: width 10 gives 3 packed words. The last word then reads up to
            // 2 pixels past the used columns, so the input row needs that slack.
            int compactWidth = width >> 2; // divide by 4 
            while ((compactWidth << 2) < width) compactWidth++;

            IntPtr inPtr = aInBuffer.MemoryPtr;
            IntPtr redPtr = aOutRedBuffer.MemoryPtr;
            IntPtr greenPtr = aOutGreenBuffer.MemoryPtr;
            IntPtr bluePtr = aOutBlueBuffer.MemoryPtr;

            uint* src = (uint*)inPtr.ToPointer();
            uint* redDst = (uint*)redPtr.ToPointer();
            uint* greenDst = (uint*)greenPtr.ToPointer();
            uint* blueDst = (uint*)bluePtr.ToPointer();

            for (y = 0; y < height; y++)
            {
                for (x = 0; x < compactWidth; x++)
                {
                    uint o0 = (src + y * InWidth)[x * 4 + 0];
                    uint o1 = (src + y * InWidth + x * 4)[1];
                    uint o2 = (src + y * InWidth + x * 4)[2];
                    uint o3 = (src + y * InWidth + x * 4)[3];
                    // Four pixels go into one uint with the lowest byte holding the leftmost
                    // pixel; e.g. blue values 1, 2, 3, 4 pack to 0x04030201.
                    uint b = ((o3 & 0xFF) << 24) + ((o2 & 0xFF) << 16) + ((o1 & 0xFF) << 8) + (o0 & 0xFF);
                    uint g = (((o3 >> 8) & 0xFF) << 24) + (((o2 >> 8) & 0xFF) << 16) + (((o1 >> 8) & 0xFF) << 8) + ((o0 >> 8) & 0xFF);
                    uint r = (((o3 >> 16) & 0xFF) << 24) + (((o2 >> 16) & 0xFF) << 16) + (((o1 >> 16) & 0xFF) << 8) + ((o0 >> 16) & 0xFF);
                    (redDst + y * compactOutWidth)[x] = r;
                    (greenDst + y * compactOutWidth)[x] = g;
                    (blueDst + y * compactOutWidth)[x] = b;
                }
            }

            aOutRedBuffer.RowsInUse = y;
            aOutGreenBuffer.RowsInUse = y;
            aOutBlueBuffer.RowsInUse = y;

            // ColumnsInUse is rounded up to a multiple of 4, so it can be larger than the input's
            // used width.
            aOutRedBuffer.ColumnsInUse = x * 4;
            aOutGreenBuffer.ColumnsInUse = x * 4;
            aOutBlueBuffer.ColumnsInUse = x * 4;
        }

        /// <summary>
        /// Extracts blue channel from ByteRGB into ByteCompact format
        /// </summary>
        /// <param name="aInBuffer">Source buffer</param>
        /// <param name="aOutBuffer">Destination buffer with blue channel</param>       
        public static unsafe void ExtractBlueChannelForSIMDByte
            (ExclusiveNativeBuffer aInBuffer, ExclusiveNativeBuffer aOutBuffer)
        {
            int InWidth = aInBuffer.Width;
            int compactOutWidth = aOutBuffer.Width;

            int x = 0, y = 0;

            int height = aInBuffer.RowsInUse;
            if (height > aInBuffer.Height) height = aInBuffer.Height;
            int width = aInBuffer.ColumnsInUse;
            if (width > aInBuffer.Width) width = aInBuffer.Width;
            int compactWidth = width >> 2; // divide by 4 
            while ((compactWidth << 2) < width) compactWidth++;

            IntPtr inPtr = aInBuffer.MemoryPtr;
            IntPtr outPtr = aOutBuffer.MemoryPtr;

            uint* src = (uint*)inPtr.ToPointer();
            uint* dst = (uint*)outPtr.ToPointer();

            for (y = 0; y < height; y++)
            {
                for (x = 0; x < compactWidth; x++)
                {
                    uint o0 = (src + y * InWidth)[x * 4 + 0];
                    uint o1 = (src + y * InWidth + x * 4)[1];
                    uint o2 = (src + y * InWidth + x * 4)[2];
                    uint o3 = (src + y * InWidth + x * 4)[3];
                    uint b = ((o3 & 0xFF) << 24) + ((o2 & 0xFF) << 16) + ((o1 & 0xFF) << 8) + (o0 & 0xFF);
                    (dst + y * compactOutWidth)[x] = b;
                }
            }

            aOutBuffer.RowsInUse = y;
            aOutBuffer.ColumnsInUse = x * 4;
        }

        /// <summary>
        /// Splits bitmap with 32bppRGB pixel format into three channels
        /// </summary>
        /// <param name="aInBuffer">Source buffer</param>
        /// <param name="aOutRedBuffer">Destination buffer with red channel</param>
        /// <param name="aOutGreenBuffer">Destination buffer with green channel</param>
        /// <param name="aOutBlueBuffer">Destination buffer with blue channel</param>       
        public static unsafe void SplitToCompactChannelsForSIMDWord
            (ExclusiveNativeBuffer aInBuffer, ExclusiveNativeBuffer aOutRedBuffer,
            ExclusiveNativeBuffer aOutGreenBuffer, ExclusiveNativeBuffer aOutBlueBuffer)
        {
            int InWidth = aInBuffer.Width;
            int compactOutWidth = aOutRedBuffer.Width;

            int x = 0, y = 0;

            int height = aInBuffer.RowsInUse;
            if (height > aInBuffer.Height) height = aInBuffer.Height;
            int width = aInBuffer.ColumnsInUse;
            if (width > aInBuffer.Width) width = aInBuffer.Width;
            // Ceiling division by 2: width 7 gives 4 words. The last word reads one pixel past the
            // used width.
            int compactWidth = width >> 1; // divide by 2 
            while ((compactWidth << 1) < width) compactWidth++;

            IntPtr inPtr = aInBuffer.MemoryPtr;
            IntPtr redPtr = aOutRedBuffer.MemoryPtr;
            IntPtr greenPtr = aOutGreenBuffer.MemoryPtr;
            IntPtr bluePtr = aOutBlueBuffer.MemoryPtr;

            uint* src = (uint*)inPtr.ToPointer();
            uint* redDst = (uint*)redPtr.ToPointer();
            uint* greenDst = (uint*)greenPtr.ToPointer();
            uint* blueDst = (uint*)bluePtr.ToPointer();

            for (y = 0; y < height; y++)
            {
                for (x = 0; x < compactWidth; x++)
                {
                    uint o0 = (src + y * InWidth)[x * 2 + 0];
                    uint o1 = (src + y * InWidth + x * 2)[1];
                    // Two pixels per uint, each in its own 16-bit half: the left pixel in the low
                    // half, the right pixel in the high half. Values stay at 8 bits, so the top
                    // byte of each half is zero.
                    uint b = ((o1 & 0xFF) << 16) + (o0 & 0xFF);
                    uint g = (((o1 >> 8) & 0xFF) << 16) + ((o0 >> 8) & 0xFF);
                    uint r = (((o1 >> 16) & 0xFF) << 16) + ((o0 >> 16) & 0xFF);
                    (redDst + y * compactOutWidth)[x] = r;
                    (greenDst + y * compactOutWidth)[x] = g;
                    (blueDst + y * compactOutWidth)[x] = b;
                }
            }

            aOutRedBuffer.RowsInUse = y;
            aOutGreenBuffer.RowsInUse = y;
            aOutBlueBuffer.RowsInUse = y;

            aOutRedBuffer.ColumnsInUse = x * 2;
            aOutGreenBuffer.ColumnsInUse = x * 2;
            aOutBlueBuffer.ColumnsInUse = x * 2;
        }

        /// <summary>
        /// Unpacks a channel compacted to one byte per value into one value per pixel
        /// </summary>   
        public static unsafe void UncompactChannelSIMDByte(ExclusiveNativeBuffer aInBuffer, ExclusiveNativeBuffer aOutBuffer)
        {
            int InWidth = aInBuffer.Width;
            int RedOutWidth = aOutBuffer.Width;

            int x = 0, y = 0;

            int height = aInBuffer.RowsInUse;
            // The test is against Height - 1 but the clamp is to Height, so RowsInUse equal to
            // Height is also clamped to Height and the result is the same.
            if (height > aInBuffer.Height - 1) height = aInBuffer.Height;
            int width = aInBuffer.ColumnsInUse;
            if (width > aInBuffer.Width - 1) width = aInBuffer.Width;
            // Here ColumnsInUse counts unpacked pixels, as set by the split methods, so the number
            // of packed words is its quarter, rounded up.
            int compactWidth = width >> 2; // divide by 4 
            while ((compactWidth << 2) < width) compactWidth++;

            IntPtr InPtr = aInBuffer.MemoryPtr;
            IntPtr OutPtr = aOutBuffer.MemoryPtr;

            uint* src = (uint*)InPtr.ToPointer();
            uint* dst = (uint*)OutPtr.ToPointer();

            for (y = 0; y < height; y++)
            {
                for (x = 0; x < compactWidth; x++)
                {
                    // Reverses SplitToCompactChannelsForSIMDByte: byte k of the word becomes pixel
                    // x * 4 + k, giving one uint per pixel.
                    uint o = (src + y * InWidth)[x];
                    uint b3 = (o & 0xff000000) >> 24;
                    uint b2 = (o & 0xff0000) >> 16;
                    uint b1 = (o & 0xff00) >> 8;
                    uint b0 = (o & 0xff);
                    (dst + y * RedOutWidth)[x * 4 + 0] = b0;
                    (dst + y * RedOutWidth + x * 4)[1] = b1;
                    (dst + y * RedOutWidth + x * 4)[2] = b2;
                    (dst + y * RedOutWidth + x * 4)[3] = b3;
                }
            }

            aOutBuffer.RowsInUse = y;
            aOutBuffer.ColumnsInUse = x * 4;
        }

        /// <summary>
        /// Unpacks a channel compacted to one word per value into one value per pixel
        /// </summary>   
        public static unsafe void UncompactChannelSIMDWord(ExclusiveNativeBuffer aInBuffer, ExclusiveNativeBuffer aOutBuffer)
        {
            int InWidth = aInBuffer.Width;
            int RedOutWidth = aOutBuffer.Width;

            int x = 0, y = 0;

            int height = aInBuffer.RowsInUse;
            if (height > aInBuffer.Height - 1) height = aInBuffer.Height;
            int width = aInBuffer.ColumnsInUse;
            if (width > aInBuffer.Width - 1) width = aInBuffer.Width;
            int compactWidth = width >> 1; // divide by 2 
            while ((compactWidth << 1) < width) compactWidth++;

            IntPtr InPtr = aInBuffer.MemoryPtr;
            IntPtr OutPtr = aOutBuffer.MemoryPtr;

            uint* src = (uint*)InPtr.ToPointer();
            uint* dst = (uint*)OutPtr.ToPointer();

            for (y = 0; y < height; y++)
            {
                for (x = 0; x < compactWidth; x++)
                {
                    uint o = (src + y * InWidth)[x];
                    // Only the low byte of each 16-bit half is taken, matching the packing in
                    // SplitToCompactChannelsForSIMDWord.
                    uint b1 = (o & 0xff0000) >> 16;
                    uint b0 = (o & 0xff);
                    (dst + y * RedOutWidth)[x * 2 + 0] = b0;
                    (dst + y * RedOutWidth + x * 2)[1] = b1;
                }
            }

            aOutBuffer.RowsInUse = y;
            aOutBuffer.ColumnsInUse = x * 2;
        }


        /// <summary>
        /// Saves calculated look up table for whiteness balancing
        /// </summary>
        /// <param name="aWhiteBalBuffer">Source buffer</param>
        public static void SaveWhtBalLUT(ExclusiveNativeBuffer aWhiteBalBuffer, string Globals_pathDebugLog, string whiteBalLUTFilename)
        {
            // The table is saved as a bitmap so the per-channel gains can be inspected as an
            // image.
            Bitmap bmpso = aWhiteBalBuffer.ToBitmap();
            bmpso.Save(Path.Combine(Globals_pathDebugLog, whiteBalLUTFilename), ImageFormat.Bmp);
            bmpso.Dispose();
        }

        /// <summary>
        /// Saves multichannel buffer with using of fileformatstring with {0}
        /// </summary>
        /// <param name="aBuffer">Source buffer</param>
        /// <param name="aPath">Folder path</param>
        /// <param name="aFormatFileName">File format</param>
        public static void SaveMultichannelColorBuffers(IExclusiveNativeBufferTuple aBuffer, string aPath, string aFormatFileName)
        {
            if (aBuffer != null)
            {
                // The GrRGB check comes first, and a tuple of any other type saves nothing.
                if (aBuffer is ExclusiveNativeBufferGrRGBTuple)
                {
                    SaveGrRGBBuffers((ExclusiveNativeBufferGrRGBTuple)aBuffer, aPath, aFormatFileName);
                }
                else if (aBuffer is ExclusiveNativeBufferRGBTuple)
                {
                    SaveRGBBuffers((ExclusiveNativeBufferRGBTuple)aBuffer, aPath, aFormatFileName);
                }
            }
        }

        /// <summary>
        /// Saves RGB buffers with using of fileformatstring with {0}
        /// </summary>
        /// <param name="aBuffer">Source buffer</param>
        /// <param name="aPath">Folder path</param>
        /// <param name="aFormatFileName">File format</param>
        public static void SaveRGBBuffers(ExclusiveNativeBufferRGBTuple aBuffer, string aPath, string aFormatFileName)
        {
            SaveGrayscaleBuffer(aBuffer.R, aPath, String.Format(aFormatFileName, "Red"));
            SaveGrayscaleBuffer(aBuffer.G, aPath, String.Format(aFormatFileName, "Green"));
            SaveGrayscaleBuffer(aBuffer.B, aPath, String.Format(aFormatFileName, "Blue"));
        }

        /// <summary>
        /// Saves Gray-RGB buffers with using of fileformatstring with {0}
        /// </summary>
        /// <param name="aBuffer">Source buffer</param>
        /// <param name="aPath">Folder path</param>
        /// <param name="aFormatFileName">File format</param>
        public static void SaveGrRGBBuffers(ExclusiveNativeBufferGrRGBTuple aBuffer, string aPath, string aFormatFileName)
        {
            SaveGrayscaleBuffer(aBuffer.R, aPath, String.Format(aFormatFileName, "Red"));
            SaveGrayscaleBuffer(aBuffer.G, aPath, String.Format(aFormatFileName, "Green"));
            SaveGrayscaleBuffer(aBuffer.B, aPath, String.Format(aFormatFileName, "Blue"));
            SaveGrayscaleBuffer(aBuffer.Gray, aPath, String.Format(aFormatFileName, "Gray"));
        }

        /// <summary>
        /// Saves all R, G, B buffers
        /// </summary>
        /// <param name="aBuffer">Source buffer</param>
        /// <param name="aPath">Folder path</param>
        /// <param name="aRFileName">File name for R buffer</param>
        /// <param name="aGFileName">File name for G buffer</param>
        /// <param name="aBFileName">File name for B buffer</param> 
        public static void SaveRGBBuffers(ExclusiveNativeBufferRGBTuple aBuffer, string aPath, string aRFileName, string aGFileName, string aBFileName)
        {
            SaveGrayscaleBuffer(aBuffer.R, aPath, aRFileName);
            SaveGrayscaleBuffer(aBuffer.G, aPath, aGFileName);
            SaveGrayscaleBuffer(aBuffer.B, aPath, aBFileName);
        }

        /// <summary>
        /// Saves buffer
        /// </summary>
        /// <param name="aBuffer">Source buffer</param>
        /// <param name="aPath">Folder path</param>
        /// <param name="aFileName">File name<</param>
        /// <param name="columnsInUse">End column</param>
        /// <param name="rowsInUse">End row</param>
        public static void SaveBufferCR(ExclusiveNativeBuffer aBuffer, string aPath, string aFileName, int columnsInUse, int rowsInUse)
        {
            if (aBuffer != null)
            {
                // Empty buffers are skipped without writing a file.
                if (aBuffer.RowsInUse > 0 && aBuffer.ColumnsInUse > 0)
                {
                    Bitmap bmpso = aBuffer.ToBitmapCR(columnsInUse, rowsInUse);
                    bmpso.Save(Path.Combine(aPath, aFileName), ImageFormat.Bmp);
                    bmpso.Dispose();
                }
            }
        }

        /// <summary>
        /// Saves buffer. Not to use for saving grayscale buffers because there will be incorrect color schema. Use SaveBufferAsGrayscaleByte instead
        /// </summary>
        /// <param name="aBuffer">Source buffer</param>
        /// <param name="aPath">Folder path</param>
        /// <param name="aFileName">File name<</param>
        public static void SaveBuffer(IExclusiveNativeBuffer aBuffer, string aPath, string aFileName, int? fromLine = null, int? toLinePlus1 = null)
        {
            if (aBuffer != null)
            {
                if (aBuffer.RowsInUse > 0 && aBuffer.ColumnsInUse > 0)
                {
                    // The false flag and optional line range go straight to ToBitmap; toLinePlus1
                    // is an exclusive end.
                    Bitmap bmpso = aBuffer.ToBitmap(false, fromLine, toLinePlus1);
                    bmpso.Save(Path.Combine(aPath, aFileName), ImageFormat.Bmp);
                    bmpso.Dispose();
                }
            }
        }

        /// <summary>
        /// Saves buffer
        /// </summary>
        /// <param name="aBuffer">Source buffer</param>
        /// <param name="aPath">Folder path</param>
        /// <param name="aFileName">File name<</param>
        private static void SaveGrayscaleBuffer(ExclusiveNativeBuffer aBuffer, string aPath, string aFileName)
        {
            if (aBuffer != null)
            {
                if (aBuffer.RowsInUse > 0 && aBuffer.ColumnsInUse > 0)
                {
                    // The true flag here differs from SaveBufferAsGrayscaleByte, which passes
                    // false.
                    Bitmap bmpso = aBuffer.AsGrayscaleToBitmap(true);
                    bmpso.Save(Path.Combine(aPath, aFileName), ImageFormat.Bmp);
                    bmpso.Dispose();
                }
            }
        }

        /// <summary>
        /// Creates text from int array
        /// </summary>
        /// <param name="aSource">Pointer to input data</param>
        /// <param name="firstEntry">First entry to save</param>
        /// <param name="lastEntry">Number of entries to save</param>   
        public static StringBuilder CreateInt32Text(IntPtr aSource, int firstEntry, int numberOfEntries)
        {
            // A zero pointer or a non-positive count returns null instead of an empty builder.
            if (aSource != IntPtr.Zero && numberOfEntries > 0)
            {
                StringBuilder sb = new StringBuilder();
                unsafe
                {
                    int* src = (int*)aSource.ToPointer();
                    src += firstEntry;
                    for (int i = firstEntry; i < firstEntry + numberOfEntries; i++)
                    {
                        int a = *src;
                        // Indices are padded to at least three digits and keep their absolute
                        // position, starting from firstEntry.
                        string line = string.Format("{0:000}: {1}", i, a);
                        sb.AppendLine(line);
                        src++;
                    }
                }
                return sb;
            }
            return null;
        }

        /// <summary>
        /// Creates text from byte array
        /// </summary>
        /// <param name="aSource">Pointer to input data</param>
        /// <param name="firstEntry">First entry to save</param>
        /// <param name="lastEntry">Number of entries to save</param>   
        public static StringBuilder CreateByteText(IntPtr aSource, int firstEntry, int numberOfEntries)
        {
            if (aSource != IntPtr.Zero && numberOfEntries > 0)
            {
                StringBuilder sb = new StringBuilder();
                unsafe
                {
                    byte* src = (byte*)aSource.ToPointer();
                    src += firstEntry;
                    for (int i = firstEntry; i < firstEntry + numberOfEntries; i++)
                    {
                        int a = *src;
                        string line = string.Format("{0:000}: {1:000}", i, a);
                        sb.AppendLine(line);
                        src++;
                    }
                }
                return sb;
            }
            return null;
        }


        /// <summary>
        /// Save byte array
        /// </summary>
        /// <param name="aSource">Pointer to input data</param>
        /// <param name="aPath">Parent folder</param>
        /// <param name="aFileName">Filename</param>
        /// <param name="firstEntry">First entry to save</param>
        /// <param name="lastEntry">Number of entries to save</param>   
        public static void SaveByteArray(IntPtr aSource, string aPath, string aFileName, int firstEntry, int numberOfEntries)
        {
            if (aSource != IntPtr.Zero && numberOfEntries > 0)
            {
                string outFile = Path.Combine(aPath, aFileName);
                // The pointer and count are checked here first, so CreateByteText cannot return
                // null at this call.
                StringBuilder sb = CreateByteText(aSource, firstEntry, numberOfEntries);
                File.WriteAllText(outFile, sb.ToString());
            }
        }

        /// <summary>
        /// Save int array
        /// </summary>
        /// <param name="aSource">Pointer to input data</param>
        /// <param name="aPath">Parent folder</param>
        /// <param name="aFileName">Filename</param>
        /// <param name="firstEntry">First entry to save</param>
        /// <param name="lastEntry">Number of entries to save</param>   
        public static void SaveInt32Array(IntPtr aSource, string aPath, string aFileName, int firstEntry, int numberOfEntries)
        {
            if (aSource != IntPtr.Zero && numberOfEntries > 0)
            {
                string outFile = Path.Combine(aPath, aFileName);
                StringBuilder sb = CreateInt32Text(aSource, firstEntry, numberOfEntries);
                File.WriteAllText(outFile, sb.ToString());
            }
        }

        /// <summary>
        /// Save char array
        /// </summary>
        /// <param name="aSource">Pointer to input data</param>
        /// <param name="aPath">Parent folder</param>
        /// <param name="aFileName">Filename</param>
        /// <param name="firstEntry">First entry to save</param>
        /// <param name="lastEntry">Number of entries to save</param>   
        public static void SaveCharArray(IntPtr aSource, string aPath, string aFileName, int firstEntry, int numberOfEntries)
        {
            if (aSource != IntPtr.Zero && numberOfEntries > 0)
            {
                string outFile = Path.Combine(aPath, aFileName);
                StringBuilder sb = new StringBuilder();
                unsafe
                {
                    // Each entry is two bytes: firstEntry is counted in 16-bit units and printed
                    // as its unsigned numeric value.
                    char* src = (char*)((short*)aSource.ToPointer() + firstEntry);
                    for (int i = firstEntry; i < firstEntry + numberOfEntries; i++)
                    {
                        int a = *src;
                        string line = string.Format("{0:000}: {1:000}", i, a);
                        sb.AppendLine(line);
                        src++;
                    } 
                }
                File.WriteAllText(outFile, sb.ToString());
            }
        }

        /// <summary>
        /// Saves under certain name
        /// </summary>
        /// <param name="aBuffer">Saving buffer</param>
        /// <param name="aPath">Parent folder</param>
        /// <param name="aFileName">File name</param>
        public static void SaveBufferAsGrayscaleByte(ExclusiveNativeBuffer aBuffer, string aPath, string aFileName)
        {
            Bitmap bmpso = aBuffer.AsGrayscaleToBitmap(false);
            bmpso.Save(Path.Combine(aPath, aFileName), ImageFormat.Bmp);
            bmpso.Dispose();
        }

        /// <summary>
        /// Saves under certain name
        /// </summary>
        /// <param name="aPath">Parent folder</param>
        /// <param name="aFileName">File name</param>
        public static void SaveChannels(ExclusiveNativeBuffer aRedBuffer, ExclusiveNativeBuffer aGreenBuffer, ExclusiveNativeBuffer aBlueBuffer, int aScaleFactor, string aPath, string aFileName)
        {
            Bitmap bmpso = CreateBitmapFromChannels(aRedBuffer.ColumnsInUse, aRedBuffer.RowsInUse, 0, aRedBuffer, aGreenBuffer, aBlueBuffer, aScaleFactor);
            bmpso.Save(Path.Combine(aPath, aFileName), ImageFormat.Bmp);
            bmpso.Dispose();
        }

        /// <summary>
        /// Saves live averages
        /// </summary>
        /// <param name="aPath">Parent folder</param>
        public static void SaveLiveAverages(string aPath, int aRegX, int aRegY, ExclusiveNativeBuffer aRedBuffer, ExclusiveNativeBuffer aGreenBuffer, ExclusiveNativeBuffer aBlueBuffer, int aScaleFactor)
        {
            // {0} stays as a placeholder that is later filled with the channel name. The time
            // stamp only has seconds resolution, so two saves within the same second write to the
            // same file names.
            string s = "live_{0}" + "_SX" + aRegX + "_SY" + aRegY + "_NX" + aRedBuffer.ColumnsInUse + "_NY" + aRedBuffer.RowsInUse + "_" + DateTime.UtcNow.ToString("HHmmss") + ".bmp";
            SaveBuffer(aRedBuffer, aPath, String.Format(s, "Red"));
            SaveBuffer(aGreenBuffer, aPath, String.Format(s, "Green"));
            SaveBuffer(aBlueBuffer, aPath, String.Format(s, "Blue"));
            SaveChannels(aRedBuffer, aGreenBuffer, aBlueBuffer, aScaleFactor, aPath, String.Format(s, "Combined"));
        }

        /// <summary>
        /// Emergency saving of important images
        /// </summary>
        /// <returns>Emergency data folder</returns>
        public static string EmergencySaveImages(int aRepeatCounterTotal, long aProcessedLines, bool aIsFineInspection, int aRegX, int aRegY, int aScaleFactor, IExclusiveNativeBuffer aReferenceBuffer, ExclusiveNativeBuffer aDefectBuffer, ExclusiveNativeSnapshotBuffer aLiveBuffer, ExclusiveNativeBufferRGBTuple aLiveAverageBuffer, ExclusiveNativeBufferRGBTuple aMinRefBuffer, ExclusiveNativeBufferRGBTuple aMaxRefBuffer, ExclusiveNativeBuffer aInspectionZonesBuffer, ExclusiveNativeBuffer aCannyFeatureBuffer, bool aIsRunCoarseInspection, bool aIsRunFineInspection)
        {
            return EmergencySaveImages(aRepeatCounterTotal, aProcessedLines, aIsFineInspection, aRegX, aRegY, aScaleFactor, aReferenceBuffer, aDefectBuffer, aLiveBuffer,
                aLiveAverageBuffer.R, aLiveAverageBuffer.G, aLiveAverageBuffer.B,
                aMinRefBuffer.R, aMaxRefBuffer.R, aMinRefBuffer.G, aMaxRefBuffer.G, aMinRefBuffer.B, aMaxRefBuffer.B, aInspectionZonesBuffer, aCannyFeatureBuffer, aIsRunCoarseInspection, aIsRunFineInspection);
        }


        /// <summary>
        /// Emergency saving of important images
        /// </summary>
        /// <returns>Emergency data folder</returns>
        public static string EmergencySaveImages(int aRepeatCounterTotal, long aProcessedLines, bool aIsFineInspection, int aRegX, int aRegY, int aScaleFactor, IExclusiveNativeBuffer aReferenceBuffer, ExclusiveNativeBuffer aDefectBuffer, ExclusiveNativeSnapshotBuffer aLiveBuffer, ExclusiveNativeBuffer aLiveAverageRedBuffer, ExclusiveNativeBuffer aLiveAverageGreenBuffer, ExclusiveNativeBuffer aLiveAverageBlueBuffer, ExclusiveNativeBuffer aMinRefRedBuffer, ExclusiveNativeBuffer aMaxRefRedBuffer, ExclusiveNativeBuffer aMinRefGreenBuffer, ExclusiveNativeBuffer aMaxRefGreenBuffer, ExclusiveNativeBuffer aMinRefBlueBuffer, ExclusiveNativeBuffer aMaxRefBlueBuffer, ExclusiveNativeBuffer aInspectionZonesBuffer, ExclusiveNativeBuffer aCannyFeatureBuffer, bool aIsRunCoarseInspection, bool aIsRunFineInspection)
        {
            DateTime dt = DateTime.UtcNow;
            string inspection = dt.ToString("yyyyMMdd-HHmmss");
            string fullPath = Path.Combine(Directories.PathDebug, inspection);
            int ii = 1;
            // If the timestamped folder exists, a counter is appended to the name; the name keeps
            // growing from the previous try, so the second try ends in "1", the third in "12", and
            // so on.
            while (Directory.Exists(fullPath))
            {
                fullPath = String.Format("{0}{1}", fullPath, ii);
                ii++;
            }
            string rep = Directory.CreateDirectory(fullPath).FullName;

            //because of speed overhead data is dumped to RAM and saved here in case something goes wrong downstream
            SaveBuffer(aReferenceBuffer, rep, Files.ReferenceFileName);
            // Fine inspection defect data is saved as grayscale; otherwise it is saved as a color
            // buffer.
            if (aIsFineInspection)
            {
                SaveBufferAsGrayscaleByte(aDefectBuffer, rep, Files.DefectFileName);
            }
            else
            {
                SaveBuffer(aDefectBuffer, rep, Files.DefectFileName);
            }
            SaveBuffer(aLiveBuffer, rep, Files.LiveFileName);
            SaveLiveAverages(rep, aRegX, aRegY, aLiveAverageRedBuffer, aLiveAverageGreenBuffer, aLiveAverageBlueBuffer, aScaleFactor);
            SaveBuffer(aMinRefRedBuffer, rep, Files.MinRedFileName);
            SaveBuffer(aMinRefGreenBuffer, rep, Files.MinGreenFileName);
            SaveBuffer(aMinRefBlueBuffer, rep, Files.MinBlueFileName);
            SaveBuffer(aMaxRefRedBuffer, rep, Files.MaxRedFileName);
            SaveBuffer(aMaxRefGreenBuffer, rep, Files.MaxGreenFileName);
            SaveBuffer(aMaxRefBlueBuffer, rep, Files.MaxBlueFileName);
            SaveChannels(aMinRefRedBuffer, aMinRefGreenBuffer, aMinRefBlueBuffer, aScaleFactor, rep, Files.MinCombinedFileName);
            SaveChannels(aMaxRefRedBuffer, aMaxRefGreenBuffer, aMaxRefBlueBuffer, aScaleFactor, rep, Files.MaxCombinedFileName);

            SaveBuffer(aInspectionZonesBuffer, rep, Files.GetInspectionZonesFileName(aIsRunCoarseInspection, aIsRunFineInspection));
            if (aCannyFeatureBuffer != null)
            {
                // This bitmap is saved in the default format of Save and is not disposed.
                aCannyFeatureBuffer.AsGrayscaleToBitmap(false).Save(Path.Combine(rep, Files.HRInspectionFeatureMapFileName));
            }


            // The counters are written as text so the ring state at failure (TopLine, NextLine)
            // can be matched with the images.
            StreamWriter file = new StreamWriter(new FileStream(Path.Combine(rep, "Info.txt"), FileMode.Create));
            file.WriteLine("Info.txt");
            file.WriteLine(String.Format("aRepeatCounterTotal={0}", aRepeatCounterTotal));
            file.WriteLine(String.Format("aLiveBuffer.TopLine={0}", aLiveBuffer.TopLine));
            file.WriteLine(String.Format("aLiveBuffer.NextLine={0}", aLiveBuffer.NextLine));
            file.WriteLine(String.Format("aLiveBuffer.RowsInUse={0}", aLiveBuffer.RowsInUse));
            file.WriteLine(String.Format("aLiveBuffer.ColumnsInUse={0}", aLiveBuffer.ColumnsInUse));
            file.WriteLine(String.Format("aRegX={0}, aRegY{1}", aRegX, aRegY));
            file.WriteLine(String.Format("aProcessedLines={0}", aProcessedLines));
            file.Close();

            return rep;
        }

        /// <summary>
        /// Creates buffer from binary file. Used to load huge images
        /// </summary>
        /// <param name="aFileName">Filename. Use \\ instead of \ in string constants</param>
        /// <param name="aRowWidth">Row width</param>
        /// <returns></returns>
        public static ExclusiveNativeBuffer FromFile(string aFileName, int aRowWidth)
        {
            // kernel32 is only there on Windows; elsewhere the same rows are read through a FileStream.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return FromFileStream(aFileName, aRowWidth);
            TubeInterop.Kernel32.OFSTRUCT lpReOpenBuff = new TubeInterop.Kernel32.OFSTRUCT();
            int fileHandle = TubeInterop.Kernel32.OpenFile(aFileName, out lpReOpenBuff, TubeInterop.Kernel32.OF_READ);
            long fileLength;
            TubeInterop.Kernel32.GetFileSizeEx(fileHandle, out fileLength);
            // The file length is cut to int, so files of 2 GB or more are not handled; trailing
            // bytes that do not fill a whole row are dropped. E.g. 10,000 bytes with width 1000
            // (4000 bytes per row) give 2 rows.
            int fileRows = (int)fileLength;
            int rowWidth = aRowWidth;
            int rowWidthBytes = rowWidth * 4;
            int rowsPerFile = (int)(fileRows / (rowWidthBytes));
            ExclusiveNativeBuffer retval = new ExclusiveNativeBuffer("FromFile_" + aFileName, rowWidth, rowsPerFile);
            uint bytesRead;
            // The open, size and read results are not checked here, so the buffer contents depend
            // on the read succeeding.
            TubeInterop.Kernel32.ReadFile(fileHandle, retval.MemoryPtr, (uint)(rowWidthBytes * rowsPerFile), out bytesRead, IntPtr.Zero);
            TubeInterop.Kernel32.CloseHandle(new IntPtr(fileHandle));
            retval.RowsInUse = retval.Height;
            retval.ColumnsInUse = retval.Width;
            return retval;
        }

        private static ExclusiveNativeBuffer FromFileStream(string aFileName, int aRowWidth)
        {
            using (FileStream stream = new FileStream(aFileName, FileMode.Open, FileAccess.Read))
            {
                int rowWidthBytes = aRowWidth * 4;
                int rowsPerFile = (int)stream.Length / rowWidthBytes;
                ExclusiveNativeBuffer retval = new ExclusiveNativeBuffer("FromFile_" + aFileName, aRowWidth, rowsPerFile);
                byte[] data = new byte[rowWidthBytes * rowsPerFile];
                stream.Read(data, 0, data.Length);
                Marshal.Copy(data, 0, retval.MemoryPtr, data.Length);
                retval.RowsInUse = retval.Height;
                retval.ColumnsInUse = retval.Width;
                return retval;
            }
        }

        /// <summary>
        /// Creates bitmap from file. Used to load huge images
        /// </summary>
        /// <param name="aFileName">Filename. Use \\ instead of \ in string constants</param>
        /// <param name="aRowsInUse">Number of rows to convert to bitmap</param>
        /// <param name="aRowWidth">Row width</param>
        /// <returns></returns>
        public static Bitmap BitmapFromFile(string aFileName, int aRowsInUse, int aRowWidth)
        {
            using (ExclusiveNativeBuffer buffer = FromFile(aFileName, aRowWidth))
            {
                // Only the first aRowsInUse rows go into the bitmap. The bitmap is built before
                // the buffer is disposed at the end of the using block.
                buffer.RowsInUse = aRowsInUse;
                return buffer.ToBitmap();
            }
        }

        #endregion
    }
}
