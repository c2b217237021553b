using System;
using System.Drawing;

namespace ImagingCore.Contracts
{
    public interface IDemosaicing
    {
        /// <summary>
        /// Converts the Bayer raw roi to BGRA; the output is two pixels narrower and lower than the
        /// roi. conversionType picks the interpolation (0 label, 1 bilinear cross, 2 bilinear
        /// diagonal); gain and the three colour factors scale the channels.
        /// </summary>
        unsafe void Process(void* sourceImagePointer, int srcStride, Rectangle roi, void* DescImagePointer, int DescImageWidth, long topLine, long rowMask, int rotationDegree, int firstRedX, int firstRedY, byte alpha, int num_threads, float gain, float colorCorrectionB, float colorCorrectionG, float colorCorrectionR, int conversionType);
        void Process(IntPtr sourceImagePointer, int srcStride, Rectangle roi, IntPtr DescImagePointer, int DescImageWidth, long topLine, long rowMask, int rotationDegree, int firstRedX, int firstRedY, byte alpha, int num_threads, float gain, float colorCorrectionB, float colorCorrectionG, float colorCorrectionR, int conversionType);

        /// <summary>
        /// Same conversion with the saturation factor K instead of gain and colour correction.
        /// </summary>
        unsafe void ToBGRA(void* sourceImagePointer, int srcStride, Rectangle roi, void* DescImagePointer, int DescImageWidth, long topLine, long rowMask, int rotationDegree, int firstRedX, int firstRedY, byte alpha, int num_threads, float K, int conversionType);
        void ToBGRA(IntPtr sourceImagePointer, int srcStride, Rectangle roi, IntPtr DescImagePointer, int DescImageWidth, long topLine, long rowMask, int rotationDegree, int firstRedX, int firstRedY, byte alpha, int num_threads, float K, int conversionType);
    }
}
