/*
 * Declares raw-pointer and nint Process overloads taking a strided source, its size and roi, a
 * destination, a kernel size, and foreground and background byte values.
 */
using System;
using System.Drawing;

namespace ImagingCore.Contracts
{
    public interface IBinaryMorphology
    {
        unsafe void Process(void* sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi, void* DescImagePointer, Size kernel, byte foreground, byte background);
        void Process(nint sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi, nint DescImagePointer, Size kernel, byte foreground, byte background);
    }
}
