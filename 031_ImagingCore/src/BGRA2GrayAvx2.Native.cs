/*
 * Thin forwards from BGRA2GrayAvx2 to the single native call NativeMethods.BGRA2Gray. Each method
 * passes its arguments through unchanged and adds only a conversion type and a rotation in
 * degrees.
 */
using System;

namespace ImagingCore
{
    // The BGRA to gray routines BGRA2GrayAvx2.Process calls (NativeMethods.BGRA2Gray): channel
    // extraction for conversion types 0-3, the average (B+G+R)/3 with rotation otherwise.

    public partial class BGRA2GrayAvx2
    {
        /// <summary>
        /// Passes the caller's conversionType with rotation 0. The other four pass -1 as conversion
        /// type and differ only in the rotation.
        /// </summary>
        private static unsafe void BGRA2GrayAvx2_withRotation_mt(void* src, int width, int height, int roiX, int roiY, int roiWidth, int roiHeight, void* dst, int dstStride, long topLine, long rowMask, int conversionType)
        {
            NativeMethods.BGRA2Gray(src, width, height, roiX, roiY, roiWidth, roiHeight, dst, dstStride, topLine, rowMask, conversionType, 0);
        }

        /// <summary>
        /// Conversion type -1 and rotation 0.
        /// </summary>
        private static unsafe void BGRA2GrayAvx2_noRotation_mt(void* src, int width, int height, int roiX, int roiY, int roiWidth, int roiHeight, void* dst, int dstStride, long topLine, long rowMask)
        {
            NativeMethods.BGRA2Gray(src, width, height, roiX, roiY, roiWidth, roiHeight, dst, dstStride, topLine, rowMask, -1, 0);
        }

        /// <summary>
        /// Despite the name, this forwards a rotation of 90.
        /// </summary>
        private static unsafe void BGRA2GrayAvx2_220Rotation_mt(void* src, int width, int height, int roiX, int roiY, int roiWidth, int roiHeight, void* dst, int dstStride, long topLine, long rowMask)
        {
            NativeMethods.BGRA2Gray(src, width, height, roiX, roiY, roiWidth, roiHeight, dst, dstStride, topLine, rowMask, -1, 90);
        }

        /// <summary>
        /// Forwards a rotation of 180.
        /// </summary>
        private static unsafe void BGRA2GrayAvx2_180Rotation_mt(void* src, int width, int height, int roiX, int roiY, int roiWidth, int roiHeight, void* dst, int dstStride, long topLine, long rowMask)
        {
            NativeMethods.BGRA2Gray(src, width, height, roiX, roiY, roiWidth, roiHeight, dst, dstStride, topLine, rowMask, -1, 180);
        }

        /// <summary>
        /// Forwards a rotation of 270, the counterpart of the 90-degree method above.
        /// </summary>
        private static unsafe void BGRA2GrayAvx2_220Rotation2_mt(void* src, int width, int height, int roiX, int roiY, int roiWidth, int roiHeight, void* dst, int dstStride, long topLine, long rowMask)
        {
            NativeMethods.BGRA2Gray(src, width, height, roiX, roiY, roiWidth, roiHeight, dst, dstStride, topLine, rowMask, -1, 270);
        }
    }
}
