/*
 * Contract for 3x3 gray dilation and erosion, each in a pointer and an nint form taking the same
 * arguments.
 */
using System;
using System.Drawing;

namespace ImagingCore.Contracts
{
    /// <summary>
    /// radius is a Point, so its X and Y values are passed separately.
    /// </summary>
    public interface IMorphology
    {
        /// <summary>
        /// 3x3 gray dilation (maximum) and erosion (minimum) of the roi.
        /// </summary>
        unsafe void Dilate_3x3(void* sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi, void* DescImagePointer, Point radius);
        void Dilate_3x3(nint sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi, nint DescImagePointer, Point radius);
        /// <summary>
        /// Erosion mirrors Dilate_3x3, taking the minimum.
        /// </summary>
        unsafe void Erode_3x3(void* sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi, void* DescImagePointer, Point radius);
        void Erode_3x3(nint sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi, nint DescImagePointer, Point radius);
    }
}
