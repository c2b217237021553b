/*
 * Declares Process as raw-pointer and nint overloads taking a source image, its size and roi, a
 * strided destination, topLine, rowMask, a conversion type and a rotation.
 */
using System;
using System.Drawing;

namespace ImagingCore.Contracts
{
    public interface IBGRA2Gray
    {
        unsafe void Process(void* sourceImagePointer, Size imageSize, Rectangle roi, void* DescImagePointer, int DescImageStride,
            long topLine, long rowMask, int conversionType, int rotationDegree);
        void Process(nint sourceImagePointer, Size imageSize, Rectangle roi, nint DescImagePointer, int DescImageStride,
            long topLine, long rowMask, int conversionType, int rotationDegree);
    }
}
