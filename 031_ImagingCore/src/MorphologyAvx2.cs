/*
 * Stateless wrapper that forwards 3 x 3 dilation and erosion requests to the native Dilate3x3Avx2
 * and Erode3x3Avx2 routines. It unpacks the image size and roi and always passes true as the last
 * native argument.
 */
using ImagingCore.Contracts;
using System;
using System.Drawing;
namespace ImagingCore
{
    public class MorphologyAvx2 : IMorphology
    {
        public MorphologyAvx2()
        {
        }

        /// <summary>
        /// Source and destination share sourceImageStride; the nint overload below only casts to
        /// raw pointers and makes the same call.
        /// </summary>
        public virtual unsafe void Dilate_3x3(void* sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi, void* DescImagePointer, Point radius)
        {
            NativeMethods.Dilate3x3Avx2(sourceImagePointer, sourceImageStride, imageSize.Width, imageSize.Height, roi.X, roi.Y, roi.Width, roi.Height, DescImagePointer, true);
        }
        public virtual unsafe void Dilate_3x3(nint sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi, nint DescImagePointer, Point radius)
        {
            NativeMethods.Dilate3x3Avx2((void*)sourceImagePointer, sourceImageStride, imageSize.Width, imageSize.Height, roi.X, roi.Y, roi.Width, roi.Height, (void*)DescImagePointer, true);
        }

        /// <summary>
        /// Erosion counterpart with the same argument layout and the same fixed true flag.
        /// </summary>
        public virtual unsafe void Erode_3x3(void* sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi, void* DescImagePointer, Point radius)
        {
            NativeMethods.Erode3x3Avx2(sourceImagePointer, sourceImageStride, imageSize.Width, imageSize.Height, roi.X, roi.Y, roi.Width, roi.Height, DescImagePointer, true);
        }
        public virtual unsafe void Erode_3x3(nint sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi, nint DescImagePointer, Point radius)
        {
            NativeMethods.Erode3x3Avx2((void*)sourceImagePointer, sourceImageStride, imageSize.Width, imageSize.Height, roi.X, roi.Y, roi.Width, roi.Height, (void*)DescImagePointer, true);
        }
    }
}
