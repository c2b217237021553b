/*
 * Wraps a native 3x3 Gaussian blur, passing the roi and the image size to it as separate integers.
 */
using ImagingCore.Contracts;
using System;
using System.Drawing;

namespace ImagingCore
{
    public class BlurGaussian : IBlurGaussian
    {
        public BlurGaussian()
        {
        }

        /// <summary>
        /// 3x3 Gaussian of the roi into the destination, which has the source stride.
        /// </summary>
        public virtual unsafe void Process(void* sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi, void* DescImagePointer)
        {
            // The destination is addressed with sourceImageStride, so its rows must be laid out
            // like the source rows they cover.
            NativeMethods.BlurGaussianUnmanagedProcess(null, sourceImagePointer, sourceImageStride, imageSize.Width, imageSize.Height, roi.X, roi.Y, roi.Width, roi.Height, DescImagePointer);
        }
        /// <summary>
        /// The nint overload only casts both pointers to void*.
        /// </summary>
        public virtual unsafe void Process(nint sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi, nint DescImagePointer)
        {
            NativeMethods.BlurGaussianUnmanagedProcess(null, (void*)sourceImagePointer, sourceImageStride, imageSize.Width, imageSize.Height, roi.X, roi.Y, roi.Width, roi.Height, (void*)DescImagePointer);
        }
    }
}
