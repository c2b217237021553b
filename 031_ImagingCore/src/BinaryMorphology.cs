using ImagingCore.Contracts;
using System;
using System.Drawing;

namespace ImagingCore
{
    /// <summary>
    /// Carries no state of its own, and construction does nothing.
    /// </summary>
    public class BinaryMorphology : IBinaryMorphology
    {
        public BinaryMorphology()
        {
        }

        /// <summary>
        /// A pixel stays foreground only where the whole kernel covers foreground (erosion of
        /// foreground, which is the dilation of background); the destination has the source stride.
        /// </summary>
        public virtual unsafe void Process(void* sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi, void* DescImagePointer, Size kernel, byte foreground, byte background)
        {
            NativeMethods.BinaryMorphologyUnmanagedProcess(null, sourceImagePointer, sourceImageStride, imageSize.Width, imageSize.Height, roi.X, roi.Y, roi.Width, roi.Height, DescImagePointer, kernel.Width, kernel.Height, foreground, background);
        }
        public virtual unsafe void Process(nint sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi, nint DescImagePointer, Size kernel, byte foreground, byte background)
        {
            NativeMethods.BinaryMorphologyUnmanagedProcess(null, (void*)sourceImagePointer, sourceImageStride, imageSize.Width, imageSize.Height, roi.X, roi.Y, roi.Width, roi.Height, (void*)DescImagePointer, kernel.Width, kernel.Height, foreground, background);
        }
    }
}
