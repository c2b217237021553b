/*
 * Reduces a BGRA region, whose rows are located through the topLine/rowMask ring-buffer mapping,
 * by averaging blocks of factorX x factorY pixels. Each method fixes one factor pair and one
 * output format and passes them to NativeMethods.DownSample. Only the Gray method writes one byte
 * per destination pixel; the others write four. The caller owns both buffers and must provide
 * dstHeight * factorY source rows, each with dstWidth * factorX pixels from the roi start.
 */
using System;

namespace ImagingCore
{
    /// <summary>
    /// The downsampling routines: block averages of factor X x Y from (roiX, roiY) of a BGRA image
    /// into a dstWidth x dstHeight destination (NativeMethods.DownSample). Process halves both
    /// directions; BGRA2BGRA uses the factor pair its caller picked.
    /// </summary>
    public partial class DownSampling
    {
        private static unsafe void DownSampling_BGRA2Gray(void* src, int stride, int srcWidth, int roiX, int roiY, void* dst, int dstStride, int dstWidth, int dstHeight, long topLine, long rowMask)
        {
            // The gray output averages B, G and R over all twelve samples of a 2x2 block, with
            // rounding. For example, B 10, G 20 and R 30 give (240 + 6) / 12 = 20.
            NativeMethods.DownSample(src, stride, roiX, roiY, dst, dstStride, dstWidth, dstHeight, topLine, rowMask, 2, 2, true);
        }

        private static unsafe void DownSampling_BGRA2BGRA(void* src, int stride, int srcWidth, int roiX, int roiY, void* dst, int dstStride, int dstWidth, int dstHeight, long topLine, long rowMask)
        {
            // Each of the four channels, alpha included, becomes (sum + 2) / 4 over its 2x2 block.
            NativeMethods.DownSample(src, stride, roiX, roiY, dst, dstStride, dstWidth, dstHeight, topLine, rowMask, 2, 2, false);
        }

        private static unsafe void DownSampling_BGRA2Half_BGRA2BGRA(void* src, int stride, int srcWidth, int roiX, int roiY, void* dst, int dstStride, int dstWidth, int dstHeight, long topLine, long rowMask)
        {
            // Factors 1 x 2 average two rows per output row and keep every column, so dstWidth can
            // equal the roi width.
            NativeMethods.DownSample(src, stride, roiX, roiY, dst, dstStride, dstWidth, dstHeight, topLine, rowMask, 1, 2, false);
        }

        private static unsafe void DownSampling_BGRA2Third_BGRA2BGRA(void* src, int stride, int srcWidth, int roiX, int roiY, void* dst, int dstStride, int dstWidth, int dstHeight, long topLine, long rowMask)
        {
            // Three rows are averaged per output row, rounded as (sum + 1) / 3, so the values 10,
            // 10 and 11 give 10.
            NativeMethods.DownSample(src, stride, roiX, roiY, dst, dstStride, dstWidth, dstHeight, topLine, rowMask, 1, 3, false);
        }

        private static unsafe void DownSampling_BGRA2Fourth_BGRA2BGRA(void* src, int stride, int srcWidth, int roiX, int roiY, void* dst, int dstStride, int dstWidth, int dstHeight, long topLine, long rowMask)
        {
            NativeMethods.DownSample(src, stride, roiX, roiY, dst, dstStride, dstWidth, dstHeight, topLine, rowMask, 1, 4, false);
        }

        private static unsafe void DownSampling_BGRA2FullX_BGRA2BGRA(void* src, int stride, int srcWidth, int roiX, int roiY, void* dst, int dstStride, int dstWidth, int dstHeight, long topLine, long rowMask)
        {
            // Factors 2 x 1 halve only horizontally; each output pixel averages two neighbours in
            // one row.
            NativeMethods.DownSample(src, stride, roiX, roiY, dst, dstStride, dstWidth, dstHeight, topLine, rowMask, 2, 1, false);
        }

        private static unsafe void DownSampling_BGRA2FullXHalfY_BGRA2BGRA(void* src, int stride, int srcWidth, int roiX, int roiY, void* dst, int dstStride, int dstWidth, int dstHeight, long topLine, long rowMask)
        {
            // These are the same 2 x 2 factors as BGRA2BGRA, so both give identical output.
            NativeMethods.DownSample(src, stride, roiX, roiY, dst, dstStride, dstWidth, dstHeight, topLine, rowMask, 2, 2, false);
        }

        private static unsafe void DownSampling_BGRA2FullXThirdY_BGRA2BGRA(void* src, int stride, int srcWidth, int roiX, int roiY, void* dst, int dstStride, int dstWidth, int dstHeight, long topLine, long rowMask)
        {
            // Blocks are two wide and three high, so n = 6 and the rounding is (sum + 3) / 6.
            NativeMethods.DownSample(src, stride, roiX, roiY, dst, dstStride, dstWidth, dstHeight, topLine, rowMask, 2, 3, false);
        }

        private static unsafe void DownSampling_BGRA2FullXFourthY_BGRA2BGRA(void* src, int stride, int srcWidth, int roiX, int roiY, void* dst, int dstStride, int dstWidth, int dstHeight, long topLine, long rowMask)
        {
            // Blocks are two wide and four high, so n = 8 and every output row consumes four
            // source rows.
            NativeMethods.DownSample(src, stride, roiX, roiY, dst, dstStride, dstWidth, dstHeight, topLine, rowMask, 2, 4, false);
        }
    }
}
