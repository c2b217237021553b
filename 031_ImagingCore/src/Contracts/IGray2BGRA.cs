/*
 * Contract for turning an 8-bit gray roi into BGRA. It comes as pointer and nint overload pairs,
 * one pair taking a white-balance image and one without.
 */
using System;
using System.Drawing;

namespace ImagingCore.Contracts
{
    /// <summary>
    /// Worked gain example: gray 100, gain 300, shift 8 gives 100 * 300 &gt;&gt; 8 = 117 for that
    /// channel.
    /// </summary>
    public interface IGray2BGRA
    {
        /// <summary>
        /// Gray roi to BGRA; with a white-balance image each channel is gray * gain >> shift.
        /// </summary>
        unsafe void ToBGRA(void* sourceImagePointer, int srcStride, Rectangle roi, void* DescImagePointer, int DescImageWidth, long topLine, long rowMask, byte alpha, int num_threads,
            void* whiteBalanceImagePointer, int whiteBalanceWidth, int whiteBalanceShiftDivider);
        /// <summary>
        /// Same arguments as the pointer form, with nint addresses.
        /// </summary>
        void ToBGRA(nint sourceImagePointer, int srcStride, Rectangle roi, nint DescImagePointer, int DescImageWidth, long topLine, long rowMask, byte alpha, int num_threads,
            nint whiteBalanceImagePointer, int whiteBalanceWidth, int whiteBalanceShiftDivider);
        /// <summary>
        /// Without a white-balance image, gain and shift.
        /// </summary>
        unsafe void ToBGRA(void* sourceImagePointer, int srcStride, Rectangle roi, void* DescImagePointer, int DescImageWidth, long topLine, long rowMask, byte alpha, int num_threads);
        void ToBGRA(nint sourceImagePointer, int srcStride, Rectangle roi, nint DescImagePointer, int DescImageWidth, long topLine, long rowMask, byte alpha, int num_threads);
    }
}
