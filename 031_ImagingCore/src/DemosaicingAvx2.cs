/*
 * Dispatches the conversion of a source region into a destination to native
 * BayerBilinearCross2Avx2 overloads; only conversionType 1 does any work, and any other type
 * returns without writing. Process picks either the plain overload or the one with gain and colour
 * correction, while ToBGRA uses the overload that takes K. rotationDegree is accepted by all four
 * methods but is passed to none of them.
 */
using ImagingCore.Contracts;
using System;
using System.Drawing;

namespace ImagingCore
{
    public partial class DemosaicingAvx2 : IDemosaicing
    {
        /// <summary>
        /// Mutable public static holding 1; the dispatch below compares against the literal 1, so
        /// changing this field does not change which path runs.
        /// </summary>
        public static int Convert_BilinearCross = 1;

        public DemosaicingAvx2()
            : base()
        {
        }

        public virtual unsafe void Process(void* sourceImagePointer, int srcStride, Rectangle roi, void* DescImagePointer, int DescImageWidth, long topLine, long rowMask, int rotationDegree, int firstRedX, int firstRedY, byte alpha, int num_threads, float gain, float colorCorrectionB, float colorCorrectionG, float colorCorrectionR, int conversionType)
        {
           if (conversionType == 1)
           {
              // This is an exact float comparison: the plain overload runs only when gain and all
              // three corrections equal 1, so a gain of 1.0001f already takes the correcting path.
              if ((gain == 1) && (colorCorrectionB == 1) && (colorCorrectionG == 1) && (colorCorrectionR == 1))
              {
                 // The plain overload receives no gain or correction values at all.
                 BayerBilinearCross2Avx2((byte*)sourceImagePointer, srcStride, roi.X, roi.Y, roi.Width, roi.Height, DescImagePointer, DescImageWidth, topLine, rowMask, firstRedX, firstRedY, alpha, num_threads);
              }
              else
              {
                 // Gain and the B, G and R corrections are forwarded in that order after
                 // num_threads.
                 BayerBilinearCross2Avx2((byte*)sourceImagePointer, srcStride, roi.X, roi.Y, roi.Width, roi.Height, DescImagePointer, DescImageWidth, topLine, rowMask, firstRedX, firstRedY, alpha, num_threads, gain, colorCorrectionB, colorCorrectionG, colorCorrectionR);
              }
           }
        }

        /// <summary>
        /// Has the same dispatch as the void* overload; the source is cast straight to byte* and
        /// the destination to void*.
        /// </summary>
        public virtual unsafe void Process(IntPtr sourceImagePointer, int srcStride, Rectangle roi, IntPtr DescImagePointer, int DescImageWidth, long topLine, long rowMask, int rotationDegree, int firstRedX, int firstRedY, byte alpha, int num_threads, float gain, float colorCorrectionB, float colorCorrectionG, float colorCorrectionR, int conversionType)
        {
           if (conversionType == 1)
           {
              if ((gain == 1) && (colorCorrectionB == 1) && (colorCorrectionG == 1) && (colorCorrectionR == 1))
              {
                 BayerBilinearCross2Avx2((byte*)sourceImagePointer, srcStride, roi.X, roi.Y, roi.Width, roi.Height, (void*)DescImagePointer, DescImageWidth, topLine, rowMask, firstRedX, firstRedY, alpha, num_threads);
              }
              else
              {
                 BayerBilinearCross2Avx2((byte*)sourceImagePointer, srcStride, roi.X, roi.Y, roi.Width, roi.Height, (void*)DescImagePointer, DescImageWidth, topLine, rowMask, firstRedX, firstRedY, alpha, num_threads, gain, colorCorrectionB, colorCorrectionG, colorCorrectionR);
              }
           }
        }

        public virtual unsafe void ToBGRA(void* sourceImagePointer, int srcStride, Rectangle roi, void* DescImagePointer, int DescImageWidth, long topLine, long rowMask, int rotationDegree, int firstRedX, int firstRedY, byte alpha, int num_threads, float K, int conversionType)
        {
           // K is forwarded as the last argument; gain and the corrections do not exist on this
           // path.
           if (conversionType == 1)
              BayerBilinearCross2Avx2((byte*)sourceImagePointer, srcStride, roi.X, roi.Y, roi.Width, roi.Height, DescImagePointer, DescImageWidth, topLine, rowMask, firstRedX, firstRedY, alpha, num_threads, K);
        }

        public virtual unsafe void ToBGRA(IntPtr sourceImagePointer, int srcStride, Rectangle roi, IntPtr DescImagePointer, int DescImageWidth, long topLine, long rowMask, int rotationDegree, int firstRedX, int firstRedY, byte alpha, int num_threads, float K, int conversionType)
        {
           if (conversionType == 1)
              BayerBilinearCross2Avx2((byte*)sourceImagePointer, srcStride, roi.X, roi.Y, roi.Width, roi.Height, (void*)DescImagePointer, DescImageWidth, topLine, rowMask, firstRedX, firstRedY, alpha, num_threads, K);
        }
    }
}
