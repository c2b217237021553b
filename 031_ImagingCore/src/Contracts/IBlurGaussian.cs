/*
 * Declares raw-pointer and nint Process overloads taking a strided source, its size and roi, and a
 * destination.
 */
using System;
using System.Drawing;
namespace ImagingCore.Contracts
{
    public interface IBlurGaussian
    {
        unsafe void Process(void* sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi, void* DescImagePointer);
        void Process(nint sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi, nint DescImagePointer);
    }
}
