using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace ImagingCore.Contracts
{
    public interface IDownSampling
    {
        /// <summary>
        /// Halves a BGRA region in both directions into gray (isGray) or BGRA output of
        /// DescImageSize.
        /// </summary>
        unsafe void Process(void* sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi, [MarshalAs(UnmanagedType.U1)] bool isGray, void* DescImagePointer, int DescImageStride, Size DescImageSize, long topLine, long rowMask);
        void Process(IntPtr sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi, [MarshalAs(UnmanagedType.U1)] bool isGray, IntPtr DescImagePointer, int DescImageStride, Size DescImageSize, long topLine, long rowMask);

        /// <summary>
        /// BGRA to BGRA with the factors downsampleX (1 or 2) and downsampleY (1 to 4).
        /// </summary>
        unsafe void BGRA2BGRA(void* sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi, void* DescImagePointer, int DescImageStride, Size DescImageSize, long topLine, long rowMask, int downsampleX, int downsampleY);
        void BGRA2BGRA(IntPtr sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi, IntPtr DescImagePointer, int DescImageStride, Size DescImageSize, long topLine, long rowMask, int downsampleX, int downsampleY);
    }
}
