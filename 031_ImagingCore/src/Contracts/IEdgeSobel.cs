using System;
using System.Drawing;

namespace ImagingCore.Contracts
{
    public interface IEdgeSobel
    {
        /// <summary>
        /// Sobel gradient magnitude of an 8-bit roi; the destination has the source stride.
        /// </summary>
        unsafe void Process(void* sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi, void* DescImagePointer);
        void Process(nint sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi, nint DescImagePointer);
    }
}
