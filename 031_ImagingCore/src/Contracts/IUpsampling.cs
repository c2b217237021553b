using System;
using System.Drawing;

namespace ImagingCore.Contracts
{
    public interface IUpsampling
    {
        /// <summary>
        /// Nearest-neighbour enlargement of an 8-bit roi by scale.Width x scale.Height.
        /// </summary>
        int Gray2GrayNN_cpu(nint sourceImagePointer, int sourceImageStride, Rectangle roi, nint DescImagePointer, int DescImageStride, Size scale);
    }
}
