/*
 * Converts a Bayer raw region of interest into BGRA by passing every argument to the single
 * NativeMethods.Bayer kernel, choosing the method constant and filling its four scaling arguments.
 * The CPU, AVX2 and SSE classes have identical bilinear cross bodies, so these variants produce
 * the same pixels. The overloads differ only in that last group of arguments. The plain ones pass
 * 1, 1, 1, 1, so the kernel skips both the colour scaling and the K adjustment. The gain overloads
 * fold the gain into each colour factor, and the K overloads leave the colours unscaled and pass
 * only K.
 */
using System;

namespace ImagingCore
{
    // The Bayer routines the Demosaicing wrappers call; all forward to NativeMethods.Bayer (the
    // thread count is accepted, the work runs on the calling thread).

    public partial class DemosaicingCpu
    {
        private static unsafe void BayerLabel2Cpu(byte* src, int stride, int roiX, int roiY, int roiWidth, int roiHeight, void* dst, int dstWidth, long topLine, long rowMask, int firstRedX, int firstRedY, byte alpha, int numThreads)
        {
            // The label method keeps only the site's own sample, so each output pixel has one
            // non-zero colour channel. The destination is roiWidth - 2 by roiHeight - 2 pixels
            // because the kernel leaves out a one-pixel frame of the roi.
            NativeMethods.Bayer(NativeMethods.BayerLabel, src, stride, roiX, roiY, roiWidth, roiHeight, dst, dstWidth, topLine, rowMask, firstRedX, firstRedY, alpha, 1, 1, 1, 1);
        }

        private static unsafe void BayerBilinearCross2Cpu(byte* src, int stride, int roiX, int roiY, int roiWidth, int roiHeight, void* dst, int dstWidth, long topLine, long rowMask, int firstRedX, int firstRedY, byte alpha, int numThreads)
        {
            NativeMethods.Bayer(NativeMethods.BayerBilinearCross, src, stride, roiX, roiY, roiWidth, roiHeight, dst, dstWidth, topLine, rowMask, firstRedX, firstRedY, alpha, 1, 1, 1, 1);
        }

        private static unsafe void BayerBilinearCross2Cpu(byte* src, int stride, int roiX, int roiY, int roiWidth, int roiHeight, void* dst, int dstWidth, long topLine, long rowMask, int firstRedX, int firstRedY, byte alpha, int numThreads, float gain, float colorCorrectionB, float colorCorrectionG, float colorCorrectionR)
        {
            // The products become per-channel factors while K stays 1, so gain and K never act
            // together here. For example, gain 2 and colorCorrectionR 1.5 give factorR 3, and a
            // red of 100 becomes 300, which ToByte saturates to 255.
            NativeMethods.Bayer(NativeMethods.BayerBilinearCross, src, stride, roiX, roiY, roiWidth, roiHeight, dst, dstWidth, topLine, rowMask, firstRedX, firstRedY, alpha, gain * colorCorrectionB, gain * colorCorrectionG, gain * colorCorrectionR, 1);
        }

        private static unsafe void BayerBilinearCross2Cpu(byte* src, int stride, int roiX, int roiY, int roiWidth, int roiHeight, void* dst, int dstWidth, long topLine, long rowMask, int firstRedX, int firstRedY, byte alpha, int numThreads, float K)
        {
            // Only K acts here. With blue 60, green 90, red 120 and K 1.5, the mean of 90 is kept,
            // blue moves to 45 and red to 135. K 0 would give every channel the mean, which is a
            // gray pixel.
            NativeMethods.Bayer(NativeMethods.BayerBilinearCross, src, stride, roiX, roiY, roiWidth, roiHeight, dst, dstWidth, topLine, rowMask, firstRedX, firstRedY, alpha, 1, 1, 1, K);
        }

        private static unsafe void BayerBilinearDiagonal2Cpu(byte* src, int stride, int roiX, int roiY, int roiWidth, int roiHeight, void* dst, int dstWidth, long topLine, long rowMask, int firstRedX, int firstRedY, byte alpha, int numThreads)
        {
            // The diagonal method reads the 2x2 cell that extends right and down from the pixel,
            // not a centred 3x3 window. It takes the cell's red and blue unchanged and the rounded
            // mean of its two greens.
            NativeMethods.Bayer(NativeMethods.BayerBilinearDiagonal, src, stride, roiX, roiY, roiWidth, roiHeight, dst, dstWidth, topLine, rowMask, firstRedX, firstRedY, alpha, 1, 1, 1, 1);
        }

        private static unsafe void BayerBilinearDiagonal2Cpu(byte* src, int stride, int roiX, int roiY, int roiWidth, int roiHeight, void* dst, int dstWidth, long topLine, long rowMask, int firstRedX, int firstRedY, byte alpha, int numThreads, float K)
        {
            NativeMethods.Bayer(NativeMethods.BayerBilinearDiagonal, src, stride, roiX, roiY, roiWidth, roiHeight, dst, dstWidth, topLine, rowMask, firstRedX, firstRedY, alpha, 1, 1, 1, K);
        }
    }

    public partial class DemosaicingAvx2
    {
        private static unsafe void BayerBilinearCross2Avx2(byte* src, int stride, int roiX, int roiY, int roiWidth, int roiHeight, void* dst, int dstWidth, long topLine, long rowMask, int firstRedX, int firstRedY, byte alpha, int numThreads)
        {
            // This is the same call as in the CPU class, so choosing this class over the CPU one
            // does not change the output.
            NativeMethods.Bayer(NativeMethods.BayerBilinearCross, src, stride, roiX, roiY, roiWidth, roiHeight, dst, dstWidth, topLine, rowMask, firstRedX, firstRedY, alpha, 1, 1, 1, 1);
        }

        private static unsafe void BayerBilinearCross2Avx2(byte* src, int stride, int roiX, int roiY, int roiWidth, int roiHeight, void* dst, int dstWidth, long topLine, long rowMask, int firstRedX, int firstRedY, byte alpha, int numThreads, float gain, float colorCorrectionB, float colorCorrectionG, float colorCorrectionR)
        {
            NativeMethods.Bayer(NativeMethods.BayerBilinearCross, src, stride, roiX, roiY, roiWidth, roiHeight, dst, dstWidth, topLine, rowMask, firstRedX, firstRedY, alpha, gain * colorCorrectionB, gain * colorCorrectionG, gain * colorCorrectionR, 1);
        }

        private static unsafe void BayerBilinearCross2Avx2(byte* src, int stride, int roiX, int roiY, int roiWidth, int roiHeight, void* dst, int dstWidth, long topLine, long rowMask, int firstRedX, int firstRedY, byte alpha, int numThreads, float K)
        {
            NativeMethods.Bayer(NativeMethods.BayerBilinearCross, src, stride, roiX, roiY, roiWidth, roiHeight, dst, dstWidth, topLine, rowMask, firstRedX, firstRedY, alpha, 1, 1, 1, K);
        }
    }

    public partial class DemosaicingSSE
    {
        private static unsafe void BayerBilinearCrossSseTemplate2_mt(byte* src, int stride, int roiX, int roiY, int roiWidth, int roiHeight, void* dst, int dstWidth, long topLine, long rowMask, int firstRedX, int firstRedY, byte alpha, int numThreads)
        {
            // The SSE variant also applies no scaling, so its result matches the plain CPU
            // bilinear cross.
            NativeMethods.Bayer(NativeMethods.BayerBilinearCross, src, stride, roiX, roiY, roiWidth, roiHeight, dst, dstWidth, topLine, rowMask, firstRedX, firstRedY, alpha, 1, 1, 1, 1);
        }
    }
}
