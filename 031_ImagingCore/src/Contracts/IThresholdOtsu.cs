using System;
using System.Drawing;

namespace ImagingCore.Contracts
{
    public interface IThresholdOtsu
    {
        /// <summary>
        /// Otsu threshold of the 8-bit roi plus bias; pixels above it get foreground, the others
        /// background. Returns the threshold used.
        /// </summary>
        unsafe int Process(void* sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi, byte foreground, byte background, float bias, void* DescImagePointer);
        int Process(nint sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi, byte foreground, byte background, float bias, nint DescImagePointer);
    }
}
