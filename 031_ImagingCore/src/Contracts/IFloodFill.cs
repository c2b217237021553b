using System;
using System.Drawing;

namespace ImagingCore.Contracts
{
    public interface IFloodFill
    {
        /// <summary>
        /// Fills, in place, the 4-connected area of the 8-bit image around seed that has the seed's
        /// value, limited to roi; returns the number of pixels filled.
        /// </summary>
        unsafe int Process(void* imagePointer, int imageStride, Size imageSize, Rectangle roi, Point seed, byte fillValue);
        int Process(nint imagePointer, int imageStride, Size imageSize, Rectangle roi, Point seed, byte fillValue);
    }
}
