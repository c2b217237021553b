/*
 * Stateless wrapper that passes a gray roi, the source and destination strides, and a horizontal
 * and vertical scale to the native nearest-neighbour routine.
 */
using ImagingCore.Contracts;
using System;
using System.Drawing;

namespace ImagingCore
{
    public class Upsampling : IUpsampling
    {
        public Upsampling()
        {
        }

        public virtual unsafe int Gray2GrayNN_cpu(nint sourceImagePointer, int sourceImageStride, Rectangle roi, nint DescImagePointer, int DescImageStride, Size scale)
        {
            NativeMethods.Gray2GrayNearestNeighbor((void*)sourceImagePointer, sourceImageStride, roi.X, roi.Y, roi.Width, roi.Height, (void*)DescImagePointer, DescImageStride, scale.Width, scale.Height);

            // Returns 0 whatever the native call did.
            return 0;
        }

    }
}
