/*
 * Forwards conversion type 1 of a region to the native BayerBilinearCrossSseTemplate2_mt routine;
 * any other type returns without writing.
 */
using ImagingCore.Contracts;
using System;
using System.Drawing;

namespace ImagingCore
{
    public partial class DemosaicingSSE : IDemosaicing
    {
        /// <summary>
        /// Holds 1, which matches the only type Process handles, but Process tests the literal
        /// rather than this field.
        /// </summary>
        public static int Convert_BilinearCross = 1;

        public DemosaicingSSE()
            : base()
        {
        }

        /// <summary>
        /// gain, the three colour corrections and rotationDegree are accepted but not passed on, so
        /// the output does not depend on them.
        /// </summary>
        public virtual unsafe void Process(void* sourceImagePointer, int srcStride, Rectangle roi, void* DescImagePointer, int DescImageWidth, long topLine, long rowMask, int rotationDegree, int firstRedX, int firstRedY, byte alpha, int num_threads, float gain, float colorCorrectionB, float colorCorrectionG, float colorCorrectionR, int conversionType)
        {
            if (conversionType == 1)
            {
                // The source goes as byte* with its stride, the destination with DescImageWidth,
                // and topLine, rowMask and num_threads go through unchanged.
                BayerBilinearCrossSseTemplate2_mt((byte*)sourceImagePointer, srcStride, roi.X, roi.Y, roi.Width, roi.Height, DescImagePointer, DescImageWidth, topLine, rowMask, firstRedX, firstRedY, alpha, num_threads);
            }
        }

        /// <summary>
        /// IntPtr form with the same behaviour; only the pointer casts differ.
        /// </summary>
        public virtual unsafe void Process(IntPtr sourceImagePointer, int srcStride, Rectangle roi, IntPtr DescImagePointer, int DescImageWidth, long topLine, long rowMask, int rotationDegree, int firstRedX, int firstRedY, byte alpha, int num_threads, float gain, float colorCorrectionB, float colorCorrectionG, float colorCorrectionR, int conversionType)
        {
            if (conversionType == 1)
            {
                BayerBilinearCrossSseTemplate2_mt((byte*)sourceImagePointer, srcStride, roi.X, roi.Y, roi.Width, roi.Height, (void*)DescImagePointer, DescImageWidth, topLine, rowMask, firstRedX, firstRedY, alpha, num_threads);
            }
        }

        public virtual unsafe void ToBGRA(void* sourceImagePointer, int srcStride, Rectangle roi, void* DescImagePointer, int DescImageWidth, long topLine, long rowMask, int rotationDegree, int firstRedX, int firstRedY, byte alpha, int num_threads, float K, int conversionType)
        {
        }

        public virtual void ToBGRA(IntPtr sourceImagePointer, int srcStride, Rectangle roi, IntPtr DescImagePointer, int DescImageWidth, long topLine, long rowMask, int rotationDegree, int firstRedX, int firstRedY, byte alpha, int num_threads, float K, int conversionType)
        {
        }
    }
}
