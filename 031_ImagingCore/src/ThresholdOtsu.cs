using ImagingCore.Contracts;
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace ImagingCore
{
    /// <summary>
    /// Has no fields; Process thresholds at the Otsu level.
    /// </summary>
    public class ThresholdOtsu : IThresholdOtsu
    {
        public ThresholdOtsu()
        {

        }

        /// <summary>
        /// Pixels above the Otsu threshold plus bias get foreground, the others background; the
        /// destination has the source stride. Returns the threshold used.
        /// </summary>
        public virtual unsafe int Process(void* sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi, byte foreground, byte background, float bias, void* DescImagePointer)
        {
            return NativeMethods.ThresholdOtsuUnmanagedProcess(null, sourceImagePointer, sourceImageStride, imageSize.Width, imageSize.Height, roi.X, roi.Y, roi.Width, roi.Height, background, foreground, bias, DescImagePointer);
        }
        public virtual unsafe int Process(nint sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi, byte foreground, byte background, float bias, nint DescImagePointer)
        {
            return NativeMethods.ThresholdOtsuUnmanagedProcess(null, (void*)sourceImagePointer, sourceImageStride, imageSize.Width, imageSize.Height, roi.X, roi.Y, roi.Width, roi.Height, background, foreground, bias, (void*)DescImagePointer);
        }
    }
}
