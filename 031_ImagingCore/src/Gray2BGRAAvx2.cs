/*
 * Forwards gray-to-BGRA requests to the native Gray2BgraAvx2 routine. It unpacks the roi into X,
 * Y, width and height, and passes source stride, destination width, topLine, rowMask, alpha and
 * thread count through unchanged. The class keeps no state, and the nint overloads only cast to
 * raw pointers. The overloads with white-balance arguments reach a longer native signature that
 * also takes a white-balance image, its width and a shift divider.
 */
using ImagingCore.Contracts;
using System;
using System.Drawing;
namespace ImagingCore
{
    public class Gray2BGRAAvx2 : IGray2BGRA
    {
        public Gray2BGRAAvx2()
        {
        }

        /// <summary>
        /// Full form: the white-balance image, its width and its shift divider go to native code
        /// together with the conversion arguments.
        /// </summary>
        public virtual unsafe void ToBGRA(void* sourceImagePointer, int srcStride, Rectangle roi, void* DescImagePointer, int DescImageWidth, long topLine, long rowMask, byte alpha, int num_threads,
            void* whiteBalanceImagePointer, int whiteBalanceWidth, int whiteBalanceShiftDivider)
        {
            NativeMethods.Gray2BgraAvx2(sourceImagePointer, srcStride, roi.X, roi.Y, roi.Width, roi.Height, DescImagePointer, DescImageWidth, topLine, rowMask, alpha, num_threads, whiteBalanceImagePointer, whiteBalanceWidth, whiteBalanceShiftDivider);
        }
        public virtual unsafe void ToBGRA(nint sourceImagePointer, int srcStride, Rectangle roi, nint DescImagePointer, int DescImageWidth, long topLine, long rowMask, byte alpha, int num_threads,
            nint whiteBalanceImagePointer, int whiteBalanceWidth, int whiteBalanceShiftDivider)
        {
            NativeMethods.Gray2BgraAvx2((void*)sourceImagePointer, srcStride, roi.X, roi.Y, roi.Width, roi.Height, (void*)DescImagePointer, DescImageWidth, topLine, rowMask, alpha,
                num_threads, (void*)whiteBalanceImagePointer, whiteBalanceWidth, whiteBalanceShiftDivider);
        }
        /// <summary>
        /// The same conversion through the native overload that takes no white-balance arguments.
        /// </summary>
        public virtual unsafe void ToBGRA(void* sourceImagePointer, int srcStride, Rectangle roi, void* DescImagePointer, int DescImageWidth, long topLine, long rowMask, byte alpha, int num_threads)
        {
            NativeMethods.Gray2BgraAvx2(sourceImagePointer, srcStride, roi.X, roi.Y, roi.Width, roi.Height, DescImagePointer, DescImageWidth, topLine, rowMask, alpha, num_threads);
        }
        public virtual unsafe void ToBGRA(nint sourceImagePointer, int srcStride, Rectangle roi, nint DescImagePointer, int DescImageWidth, long topLine, long rowMask, byte alpha, int num_threads)
        {
            NativeMethods.Gray2BgraAvx2((void*)sourceImagePointer, srcStride, roi.X, roi.Y, roi.Width, roi.Height, (void*)DescImagePointer, DescImageWidth, topLine, rowMask, alpha, num_threads);
        }
    }
}
