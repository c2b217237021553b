/*
 * Static helpers that pass unmanaged image buffers to native routines, plus a few comparisons
 * computed in managed code. The allocation methods return aligned native blocks as IntPtr, and
 * SafeDeleteUnmanagedArray releases them. Most buffer methods unwrap each buffer's pointer and
 * layout, call a NativeMethods routine, and then copy ColumnsInUse and RowsInUse to the
 * destination so later stages see the same used area. Snapshot overloads also pass TopLine and
 * CircularRowsMask so rows can wrap in a ring. ComputeRegistration, the histograms and the
 * difference sums run in C#, filling caller arrays or out values.
 */
using Native;
using System;
using System.Runtime.InteropServices;

namespace TubeSpeedBaseAlgorithms {
    public class nqBaseAlgorithms {
        /// <summary>
        /// length is a byte count. The block comes from _aligned_malloc, so it must be released
        /// with SafeDeleteUnmanagedArray (_aligned_free) and not with a Marshal free call; a failed
        /// allocation returns IntPtr.Zero.
        /// </summary>
        public static unsafe System.IntPtr CreateUnmanagedUnsignedCharArray(int length, int alignment) {
            void* aPtr = NativeMethods._aligned_malloc((ulong)length, (ulong)alignment);
            return new System.IntPtr(aPtr);

        }
        public static unsafe System.IntPtr CreateUnmanagedInt32Array(int length, int alignment) {
            // length counts Int32 elements, so the byte size is length * 4, computed as ulong
            // rather than int.
            int* aPtr = (int*)NativeMethods._aligned_malloc((ulong)length * sizeof(Int32), (ulong)alignment);
            return new System.IntPtr(aPtr);
        }
        /// <summary>
        /// The ref parameter lets the caller's variable be reset to Zero, so a second call on the
        /// same variable skips the free instead of freeing twice.
        /// </summary>
        public static unsafe void SafeDeleteUnmanagedArray(ref System.IntPtr intPtr_array) {
            if (intPtr_array != System.IntPtr.Zero)
                NativeMethods._aligned_free(intPtr_array.ToPointer());
            intPtr_array = System.IntPtr.Zero;
        }

        /// <summary>
        /// Both pointers are reinterpreted as 32-bit pixels and all the work is done by the native
        /// routine; this method only converts the IntPtr arguments.
        /// </summary>
        public static unsafe void MultiColorToSpecificColor(System.IntPtr source, System.IntPtr destination, int width, int height, UInt32 specificColor) {
            var pSource = source.ToPointer();
            var pDestination = (UInt32*)destination.ToPointer();

            NativeMethods.SafeFastMultiColorToSpecificColor((UInt32*)pSource, pDestination, width, height, specificColor);

        }

        /// <summary>
        /// Same pointer handling as MultiColorToSpecificColor, without a colour argument.
        /// </summary>
        public static unsafe void SetAlphaWhereColor(System.IntPtr source, System.IntPtr destination, int width, int height) {
            var pSource = source.ToPointer();
            var pDestination = (UInt32*)destination.ToPointer();

            NativeMethods.SafeFastSetAlphaWhereColor((UInt32*)pSource, pDestination, width, height);

        }

        /// <summary>
        /// The source is read as 32-bit pixels and the destination written as one Int32 per line
        /// (callers allocate it with CreateUnmanagedInt32Array).
        /// </summary>
        public static unsafe void ComputePartialLineAverages(System.IntPtr source, System.IntPtr destination, int width, int firstLine, int numberOfLines, int firstColumn, int numberOfColumns, byte threshold) {
            var pSource = source.ToPointer();
            var pDestination = (Int32*)destination.ToPointer();

            NativeMethods.SafeFastComputePartialLineAverages((UInt32*)pSource, pDestination, width, firstLine, numberOfLines, firstColumn, numberOfColumns, threshold);
        }

        // fastCalculateSumI16
        public static unsafe int fastCalculateSumI16(ExclusiveNativeBuffer aLive, int xOffset, int yOffset, int xWindow, int yWindow) {
            // aLive.Width is the only layout value passed, so the native code locates the window
            // rows from it.
            return NativeMethods.SafeFastCalculateSumI16(aLive.MemoryPtr.ToPointer(), xOffset, yOffset, xWindow, yWindow, aLive.Width);
        }

        // fastCalculateSumSqI16
        public static unsafe int fastCalculateSumSqI16(ExclusiveNativeBuffer aLive, int xOffset, int yOffset, int xWindow, int yWindow) {
            return NativeMethods.SafeFastCalculateSumSqI16(aLive.MemoryPtr.ToPointer(), xOffset, yOffset, xWindow, yWindow, aLive.Width);
        }

        // fastCalculateSumCorrI16
        public static unsafe int fastCalculateSumCorrI16(ExclusiveNativeBuffer aLive, int xOffset, int yOffset, ExclusiveNativeBuffer aTempl, int xTemplOffset, int yTemplOffset, int xWindow, int yWindow) {
            // Only aLive.Width is passed, so the template buffer is addressed with the live
            // buffer's width and must share that layout.
            return NativeMethods.SafeFastCalculateSumCorrI16(aLive.MemoryPtr.ToPointer(), xOffset, yOffset, aTempl.MemoryPtr.ToPointer(), xTemplOffset, yTemplOffset, xWindow, yWindow, aLive.Width);
        }

        // fastConvertBgra32ToGray16ByLuminocity
        public static unsafe void fastConvertBgra32ToGray16ByLuminocity(
            ExclusiveNativeSnapshotBuffer aSrc, int xOffset, int yOffset,
            ExclusiveNativeBuffer aDst, int xWindow, int yWindow,
            [MarshalAs(UnmanagedType.U1)] bool enableRegistrationFineTuningWeightedAveraging)
        {
            // The snapshot overload passes TopLine and CircularRowsMask so source rows can wrap
            // around the ring. The destination pitch is given in bytes: Width * 2 for 16-bit gray.
            NativeMethods.SafeFastConvertBgra32ToGray16ByLuminocity(
                aSrc.MemoryPtr.ToPointer(), (int)aSrc.TopLine, (ulong)aSrc.CircularRowsMask,
                xOffset, yOffset,
                aDst.MemoryPtr.ToPointer(), xWindow, yWindow, aSrc.Width, aDst.Width * sizeof(UInt16),
                enableRegistrationFineTuningWeightedAveraging);
        }

        public static unsafe void fastConvertBgra32ToGray16ByLuminocity(
            ExclusiveNativeBuffer aSrc, int xOffset, int yOffset,
            ExclusiveNativeBuffer aDst, int xWindow, int yWindow,
            [MarshalAs(UnmanagedType.U1)] bool enableRegistrationFineTuningWeightedAveraging)
        {
            // The plain-buffer overload passes no ring arguments, so source rows are read in
            // memory order from the start of the buffer.
            NativeMethods.SafeFastConvertBgra32ToGray16ByLuminocity(
                aSrc.MemoryPtr.ToPointer(),
                xOffset, yOffset,
                aDst.MemoryPtr.ToPointer(), xWindow, yWindow, aSrc.Width, aDst.Width * sizeof(UInt16),
                enableRegistrationFineTuningWeightedAveraging);
        }

        // fastConvertBgra32ToGray8ByLuminocity
        public static unsafe void fastConvertBgra32ToGray8ByLuminocity(ExclusiveNativeSnapshotBuffer aSrc, ExclusiveNativeBuffer aDst) {
            // This overload sizes the work by the source's used extent and both strides, not by
            // Width.
            NativeMethods.SafeFastConvertBgra32ToGray8ByLuminocity(
                aSrc.MemoryPtr.ToPointer(), (int)aSrc.TopLine, (ulong)aSrc.CircularRowsMask,
                aDst.MemoryPtr.ToPointer(),
                aSrc.ColumnsInUse, aSrc.RowsInUse,
                aSrc.Stride, aDst.Stride);
            // The extent is copied after the native call so the destination describes exactly the
            // area just converted.
            aDst.ColumnsInUse = aSrc.ColumnsInUse;
            aDst.RowsInUse = aSrc.RowsInUse;
        }

        public static unsafe void fastConvertBgra32ToGray8ByLuminocity(ExclusiveNativeBuffer aSrc, ExclusiveNativeBuffer aDst) {
            NativeMethods.SafeFastConvertBgra32ToGray8ByLuminocity(
                aSrc.MemoryPtr.ToPointer(),
                aDst.MemoryPtr.ToPointer(),
                aSrc.ColumnsInUse, aSrc.RowsInUse,
                aSrc.Stride, aDst.Stride);
            aDst.ColumnsInUse = aSrc.ColumnsInUse;
            aDst.RowsInUse = aSrc.RowsInUse;
        }

        /// <summary>
        /// The destination pitch here is Width bytes, one per gray pixel. Unlike the other two
        /// overloads, the used extent is not copied to aDst.
        /// </summary>
        public static unsafe void fastConvertBgra32ToGray8ByLuminocity(ExclusiveNativeBuffer aSrc, int xOffset, int yOffset, ExclusiveNativeBuffer aDst, int xWindow, int yWindow) {
            NativeMethods.SafeFastConvertBgra32ToGray8ByLuminocity(
                aSrc.MemoryPtr.ToPointer(),
                xOffset, yOffset,
                aDst.MemoryPtr.ToPointer(), xWindow, yWindow, aSrc.Width, aDst.Width * sizeof(byte));
        }

        // fastCalculateRunningHSumFromI16ToI32
        public static unsafe void fastCalculateRunningHSumFromI16ToI32(ExclusiveNativeBuffer aSrc, ExclusiveNativeBuffer aDst) {
            // The full Width and Height are summed, but only the used extent is copied to the
            // destination.
            NativeMethods.SafeFastCalculateRunningHSumFromI16ToI32(aSrc.Width, aSrc.Height, aSrc.MemoryPtr.ToPointer(), aDst.MemoryPtr.ToPointer());
            aDst.ColumnsInUse = aSrc.ColumnsInUse;
            aDst.RowsInUse = aSrc.RowsInUse;
        }

        // fastCalculateRunningHSumFromU8ToI32
        public static unsafe void fastCalculateRunningHSumFromU8ToI32(ExclusiveNativeBuffer aSrc, ExclusiveNativeBuffer aDst) {
            // Unlike the I16 variant, only the used extent (ColumnsInUse by RowsInUse) is summed.
            NativeMethods.SafeFastCalculateRunningHSumFromU8ToI32(aSrc.ColumnsInUse, aSrc.RowsInUse, aSrc.MemoryPtr.ToPointer(), aDst.MemoryPtr.ToPointer());
            aDst.ColumnsInUse = aSrc.ColumnsInUse;
            aDst.RowsInUse = aSrc.RowsInUse;
        }

        // fastCalculateRunningHSumSumSqFromI16ToI32
        public static unsafe void fastCalculateRunningHSumSumSqFromI16ToI32(ExclusiveNativeBuffer aSrc, ExclusiveNativeBuffer aDstSum, ExclusiveNativeBuffer aDstSumSq) {
            // One native pass fills both the running sum and the running square sum, and both
            // destinations receive the source's used extent.
            NativeMethods.SafeFastCalculateRunningHSumSumSqFromI16ToI32(
                aSrc.Width, aSrc.Height, aSrc.MemoryPtr.ToPointer(),
                aDstSum.MemoryPtr.ToPointer(), aDstSumSq.MemoryPtr.ToPointer());
            aDstSumSq.ColumnsInUse = aSrc.ColumnsInUse;
            aDstSumSq.RowsInUse = aSrc.RowsInUse;
            aDstSum.ColumnsInUse = aSrc.ColumnsInUse;
            aDstSum.RowsInUse = aSrc.RowsInUse;
        }

        // fastCalculateRunningVSumFromI32ToI32
        public static unsafe void fastCalculateRunningVSumFromI32ToI32(ExclusiveNativeBuffer aSrc, ExclusiveNativeBuffer aDst) {
            NativeMethods.SafeFastCalculateRunningVSumFromI32ToI32(aSrc.Width, aSrc.Height, aSrc.MemoryPtr.ToPointer(), aDst.MemoryPtr.ToPointer());
            aDst.ColumnsInUse = aSrc.ColumnsInUse;
            aDst.RowsInUse = aSrc.RowsInUse;
        }

        // fastCalculateInPlaceRunningVSumFromI32ToI32
        public static unsafe void fastCalculateInPlaceRunningVSumFromI32ToI32(ExclusiveNativeBuffer aSrcDst) {
            // The result overwrites the input, so aSrcDst no longer holds the original values
            // afterwards.
            NativeMethods.SafeFastCalculateInPlaceRunningVSumFromI32ToI32(aSrcDst.Width, aSrcDst.Height, aSrcDst.MemoryPtr.ToPointer());
        }

        // fastCalculateLineUp16InPlaceRunningVSumFromI32ToI32
        public static unsafe void fastCalculateLineUp16InPlaceRunningVSumFromI32ToI32(ExclusiveNativeBuffer aSrcDst) {
            // Only the used extent is processed here, not the full Width and Height.
            NativeMethods.SafeFastCalculateLineUp16InPlaceRunningVSumFromI32ToI32(aSrcDst.ColumnsInUse, aSrcDst.RowsInUse, aSrcDst.MemoryPtr.ToPointer());
        }

        // fastCheckLineUp16MinPixelsFromI32
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool fastCheckLineUp16MinPixelsFromI32(ExclusiveNativeBuffer aSrc, int aWindowWidth, int aWindowHeight, int aMinPixels) {
            // The native result is returned directly; the U1 marshalling matches the one-byte bool
            // return.
            return NativeMethods.SafeFastCheckLineUp16MinPixelsFromI32(aSrc.ColumnsInUse, aSrc.RowsInUse, aWindowWidth, aWindowHeight, aMinPixels, aSrc.MemoryPtr.ToPointer());
        }
        /// <summary>
        /// Finds the vertical shift of the live line profile (searchHeight values) against the
        /// reference profile (refHeight values). Every placement of the reference inside the live
        /// profile is tried; regY is the placement with the smallest normalised squared difference,
        /// counted from yOffsetToCenter (live value yOffsetToCenter + regY matches reference value
        /// 0), and ccNormedSqDiff is 1 minus that difference, so identical profiles give 1. Equal
        /// differences keep the placement nearest the centre.
        /// </summary>
        public static unsafe void ComputeRegistration(System.IntPtr refAvg, System.IntPtr liveAvg, int searchHeight, int yOffsetToCenter, int refHeight, out int regY, out double ccNormedSqDiff) {
            var pRef = (Int32*)refAvg.ToPointer();
            var pLive = (Int32*)liveAvg.ToPointer();
            // Starting at MaxValue marks "no placement tried". If refHeight exceeds searchHeight
            // the loop never runs, so regY stays 0 and ccNormedSqDiff becomes 0.
            double best = double.MaxValue;
            regY = 0;
            for (int start = 0; start + refHeight <= searchHeight; start++) {
                double sqDiff = 0, sqRef = 0, sqLive = 0;
                for (int i = 0; i < refHeight; i++) {
                    double r = pRef[i], l = pLive[start + i];
                    sqDiff += (r - l) * (r - l);
                    sqRef += r * r;
                    sqLive += l * l;
                }
                double norm = Math.Sqrt(sqRef * sqLive);
                // When norm is 0, one profile is all zeros: two all-zero profiles score 0, and
                // anything else scores the worst value 1. Example: ref [2], live [1] gives sqDiff
                // 1 and norm sqrt(4 * 1) = 2, so the score is 0.5 and ccNormedSqDiff is 0.5.
                double normedSqDiff = norm > 0 ? sqDiff / norm : (sqDiff == 0 ? 0 : 1);
                // Example: searchHeight 10, refHeight 4 and yOffsetToCenter 3 give starts 0 to 6,
                // which are shifts -3 to 3.
                int shift = start - yOffsetToCenter;
                if (normedSqDiff < best || (normedSqDiff == best && Math.Abs(shift) < Math.Abs(regY))) {
                    best = normedSqDiff;
                    regY = shift;
                }
            }
            ccNormedSqDiff = best == double.MaxValue ? 0 : 1 - best;
        }

        /// <summary>
        /// Live counterpart of the reference X histogram: the sum of blue + green + red of each of
        /// the histW + 2 * searchRange columns from histX - searchRange on, over len rows starting
        /// extraLines rows below the buffer's top line (ring rows wrap).
        /// </summary>
        public static unsafe void fastCalculateXHistogram(ExclusiveNativeBuffer aBuffer, int histX, int histW, int searchRange, int extraLines, int len, int[] dst) {
            var pBuffer = (byte*)aBuffer.MemoryPtr.ToPointer();
            // dst is cleared first because the row loop adds to it with +=.
            for (int x = 0; x < histW + 2 * searchRange; x++)
                dst[x] = 0;
            for (int y = 0; y < len; y++) {
                // Stride is in bytes because pBuffer is a byte pointer; the cast to UInt32* then
                // offsets by pixels. The & with the mask wraps ring rows, for example (1020 + 2 +
                // 3) & 1023 = 1.
                var row = (UInt32*)(pBuffer + ((aBuffer.TopLine + extraLines + y) & aBuffer.CircularRowsMask) * aBuffer.Stride) + histX - searchRange;
                for (int x = 0; x < histW + 2 * searchRange; x++) {
                    UInt32 p = row[x];
                    // The top byte (bits 24 to 31) is ignored, so each pixel adds at most 3 * 255
                    // = 765.
                    dst[x] += (int)((p & 0xFF) + ((p >> 8) & 0xFF) + ((p >> 16) & 0xFF));
                }
            }
        }

        /// <summary>
        /// Live counterpart of the reference Y histogram: for each of size rows starting extraLines
        /// rows below the top line, the sum of blue + green + red over the histW columns from
        /// histX + xPos on.
        /// </summary>
        public static unsafe void fastCalculateYHistogram(ExclusiveNativeBuffer aBuffer, int histX, int histW, int xPos, int extraLines, int size, int[] dst) {
            var pBuffer = (byte*)aBuffer.MemoryPtr.ToPointer();
            for (int y = 0; y < size; y++) {
                // Rows wrap through the mask in the same way as in fastCalculateXHistogram, and
                // each row starts at column histX + xPos.
                var row = (UInt32*)(pBuffer + ((aBuffer.TopLine + extraLines + y) & aBuffer.CircularRowsMask) * aBuffer.Stride) + histX + xPos;
                int sum = 0;
                for (int x = 0; x < histW; x++) {
                    UInt32 p = row[x];
                    sum += (int)((p & 0xFF) + ((p >> 8) & 0xFF) + ((p >> 16) & 0xFF));
                }
                // dst is assigned rather than added to, so it needs no clearing beforehand.
                dst[y] = sum;
            }
        }

        /// <summary>
        /// dst[s] for each shift s from 0 to size - 1 that keeps the window inside aAct is the sum,
        /// over i from aFrom to aTo - 1, of the squared difference of aRef[i] and aAct[i + s];
        /// the entries of the shifts past aAct's end are left as they are.
        /// </summary>
        public static void fastCalculateSumOfSquareDiffFromI32ToI64(int[] aRef, int[] aAct, int size, int aFrom, int aTo, long[] dst) {
            // The clamp keeps i + s inside aAct, because the largest index is (aTo - 1) + (size -
            // 1). Example: aAct.Length 100 and aTo 90 limit size to 11, so s runs to 10 and i + s
            // to 99.
            size = Math.Min(size, aAct.Length - aTo + 1);
            for (int s = 0; s < size; s++) {
                long sum = 0;
                for (int i = aFrom; i < aTo; i++) {
                    // Casting to long before subtracting keeps the difference of two extreme ints,
                    // and its square, from overflowing.
                    long d = aRef[i] - (long)aAct[i + s];
                    sum += d * d;
                }
                dst[s] = sum;
            }
        }

        /// <summary>
        /// As fastCalculateSumOfSquareDiffFromI32ToI64 with absolute differences.
        /// </summary>
        public static void fastCalculateSumOfAbsDiffFromI32ToI64(int[] aRef, int[] aAct, int size, int aFrom, int aTo, long[] dst) {
            // Same clamp as in the square-difference version, so i + s never passes the end of
            // aAct.
            size = Math.Min(size, aAct.Length - aTo + 1);
            for (int s = 0; s < size; s++) {
                long sum = 0;
                for (int i = aFrom; i < aTo; i++)
                    sum += Math.Abs(aRef[i] - (long)aAct[i + s]);
                dst[s] = sum;
            }
        }
    }
}
