/*
 * Dispatches the conversion of a source region into a destination to native Cpu routines chosen by
 * conversionType: 0 calls BayerLabel2Cpu, 1 calls BayerBilinearCross2Cpu, 2 calls
 * BayerBilinearDiagonal2Cpu, and any other value does nothing. For type 1 only, Process also
 * chooses between a plain call and one that carries gain and per-channel colour correction. ToBGRA
 * instead forwards K to types 1 and 2. Each public method has a void* form and an IntPtr form with
 * the same tables, and rotationDegree reaches none of the native calls.
 */
using ImagingCore.Contracts;
using System;
using System.Drawing;


namespace ImagingCore
{
    public partial class DemosaicingCpu : IDemosaicing
    {
        /// <summary>
        /// Public mutable statics naming the three conversion types; the switches below use the
        /// literals 0, 1 and 2, so reassigning these fields has no effect on dispatch.
        /// </summary>
        public static int Convert_Label = 0;
        public static int Convert_BilinearCross = 1;
        public static int Convert_BilinearDiagonal = 2;

        public DemosaicingCpu()
            : base()
        {
        }
        /// <summary>
        /// Two-level dispatch: first whether any colour adjustment is requested, then the
        /// conversion type.
        /// </summary>
        public virtual unsafe void Process(void* sourceImagePointer, int srcStride, Rectangle roi, void* DescImagePointer, int DescImageWidth, long topLine, long rowMask, int rotationDegree, int firstRedX, int firstRedY, byte alpha, int num_threads, float gain, float colorCorrectionB, float colorCorrectionG, float colorCorrectionR, int conversionType)
        {
            // Exact float comparison with 1: gain 1 with colorCorrectionR 0.99f already selects
            // the second switch.
            if ((gain == 1) && (colorCorrectionB == 1) && (colorCorrectionG == 1) && (colorCorrectionR == 1))
            {
                // For example, conversionType 2 with all factors 1 calls BayerBilinearDiagonal2Cpu
                // without K.
                switch (conversionType)
                {
                    case 0:
                        // Types 0 and 2 take no gain or correction parameters, so both switches
                        // call them in the same way.
                        BayerLabel2Cpu((byte*)sourceImagePointer, srcStride, roi.X, roi.Y, roi.Width, roi.Height, DescImagePointer, DescImageWidth, topLine, rowMask, firstRedX, firstRedY, alpha, num_threads);
                        break;
                    case 1:
                        BayerBilinearCross2Cpu((byte*)sourceImagePointer, srcStride, roi.X, roi.Y, roi.Width, roi.Height, DescImagePointer, DescImageWidth, topLine, rowMask, firstRedX, firstRedY, alpha, num_threads);
                        break;
                    case 2:
                        BayerBilinearDiagonal2Cpu((byte*)sourceImagePointer, srcStride, roi.X, roi.Y, roi.Width, roi.Height, DescImagePointer, DescImageWidth, topLine, rowMask, firstRedX, firstRedY, alpha, num_threads);
                        break;
                    // Unknown conversion types, negative ones included, leave the destination
                    // untouched.
                    default:
                        break;
                }
            }
            else
            {
                // Only case 1 differs from the switch above: it passes gain and the B, G and R
                // corrections, while cases 0 and 2 run unadjusted even when an adjustment was
                // requested.
                switch (conversionType)
                {
                    case 0:
                        BayerLabel2Cpu((byte*)sourceImagePointer, srcStride, roi.X, roi.Y, roi.Width, roi.Height, DescImagePointer, DescImageWidth, topLine, rowMask, firstRedX, firstRedY, alpha, num_threads);
                        break;
                    case 1:
                        // The argument order after num_threads is gain, colorCorrectionB,
                        // colorCorrectionG, colorCorrectionR; all four are float, so the compiler
                        // would not catch a swap.
                        BayerBilinearCross2Cpu((byte*)sourceImagePointer, srcStride, roi.X, roi.Y, roi.Width, roi.Height, DescImagePointer, DescImageWidth, topLine, rowMask, firstRedX, firstRedY, alpha, num_threads, gain, colorCorrectionB, colorCorrectionG, colorCorrectionR);
                        break;
                    case 2:
                        BayerBilinearDiagonal2Cpu((byte*)sourceImagePointer, srcStride, roi.X, roi.Y, roi.Width, roi.Height, DescImagePointer, DescImageWidth, topLine, rowMask, firstRedX, firstRedY, alpha, num_threads);
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// IntPtr form: the source is cast to byte* and the destination to void*, then dispatch
        /// follows the void* overload exactly.
        /// </summary>
        public virtual unsafe void Process(IntPtr sourceImagePointer, int srcStride, Rectangle roi, IntPtr DescImagePointer, int DescImageWidth, long topLine, long rowMask, int rotationDegree, int firstRedX, int firstRedY, byte alpha, int num_threads, float gain, float colorCorrectionB, float colorCorrectionG, float colorCorrectionR, int conversionType)
        {
            // Keep this condition and both switches in step with the void* overload above.
            if ((gain == 1) && (colorCorrectionB == 1) && (colorCorrectionG == 1) && (colorCorrectionR ==1))
            {
                switch (conversionType)
                {
                        case 0:
                        BayerLabel2Cpu((byte*)sourceImagePointer, srcStride, roi.X, roi.Y, roi.Width, roi.Height, (void*)DescImagePointer, DescImageWidth, topLine, rowMask, firstRedX, firstRedY, alpha, num_threads);
                        break;
                    case 1:
                        BayerBilinearCross2Cpu((byte*)sourceImagePointer, srcStride, roi.X, roi.Y, roi.Width, roi.Height, (void*)DescImagePointer, DescImageWidth, topLine, rowMask, firstRedX, firstRedY, alpha, num_threads);
                        break;
                    case 2:
                        BayerBilinearDiagonal2Cpu((byte*)sourceImagePointer, srcStride, roi.X, roi.Y, roi.Width, roi.Height, (void*)DescImagePointer, DescImageWidth, topLine, rowMask, firstRedX, firstRedY, alpha, num_threads);
                        break;
                    default:
                        break;
                }
            }

            else
            {
                // As above, only type 1 carries the adjustment values.
                switch (conversionType)
                {
                    case 0:
                        BayerLabel2Cpu((byte*)sourceImagePointer, srcStride, roi.X, roi.Y, roi.Width, roi.Height, (void*)DescImagePointer, DescImageWidth, topLine, rowMask, firstRedX, firstRedY, alpha, num_threads);
                        break;
                    case 1:
                        BayerBilinearCross2Cpu((byte*)sourceImagePointer, srcStride, roi.X, roi.Y, roi.Width, roi.Height, (void*)DescImagePointer, DescImageWidth, topLine, rowMask, firstRedX, firstRedY, alpha, num_threads, gain, colorCorrectionB, colorCorrectionG, colorCorrectionR);
                        break; 
                    case 2:
                        BayerBilinearDiagonal2Cpu((byte*)sourceImagePointer, srcStride, roi.X, roi.Y, roi.Width, roi.Height, (void*)DescImagePointer, DescImageWidth, topLine, rowMask, firstRedX, firstRedY, alpha, num_threads);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// ToBGRA skips the gain test and forwards K instead.
        /// </summary>
        public virtual unsafe void ToBGRA(void* sourceImagePointer, int srcStride, Rectangle roi, void* DescImagePointer, int DescImageWidth, long topLine, long rowMask, int rotationDegree, int firstRedX, int firstRedY, byte alpha, int num_threads, float K, int conversionType)
        {
            switch (conversionType)
            {
                // Type 0 takes no K, so the label conversion runs the same way it does from
                // Process.
                case 0:
                   BayerLabel2Cpu((byte*)sourceImagePointer, srcStride, roi.X, roi.Y, roi.Width, roi.Height, DescImagePointer, DescImageWidth, topLine, rowMask, firstRedX, firstRedY, alpha, num_threads);
                   break;
                case 1:
                   // K follows num_threads as the last argument for types 1 and 2.
                   BayerBilinearCross2Cpu((byte*)sourceImagePointer, srcStride, roi.X, roi.Y, roi.Width, roi.Height, DescImagePointer, DescImageWidth, topLine, rowMask, firstRedX, firstRedY, alpha, num_threads, K);
                   break;
                case 2:
                   BayerBilinearDiagonal2Cpu((byte*)sourceImagePointer, srcStride, roi.X, roi.Y, roi.Width, roi.Height, DescImagePointer, DescImageWidth, topLine, rowMask, firstRedX, firstRedY, alpha, num_threads, K);
                   break;
                // Other types return without writing.
                default:
                    break;
            }

        }

        /// <summary>
        /// IntPtr form of ToBGRA, with the same three cases and the same casts.
        /// </summary>
        public virtual unsafe void ToBGRA(IntPtr sourceImagePointer, int srcStride, Rectangle roi, IntPtr DescImagePointer, int DescImageWidth, long topLine, long rowMask, int rotationDegree, int firstRedX, int firstRedY, byte alpha, int num_threads, float K, int conversionType)
        {
            switch (conversionType)
            {
                    case 0:
                    BayerLabel2Cpu((byte*)sourceImagePointer, srcStride, roi.X, roi.Y, roi.Width, roi.Height, (void*)DescImagePointer, DescImageWidth, topLine, rowMask, firstRedX, firstRedY, alpha, num_threads);
                    break;
                case 1:
                    BayerBilinearCross2Cpu((byte*)sourceImagePointer, srcStride, roi.X, roi.Y, roi.Width, roi.Height, (void*)DescImagePointer, DescImageWidth, topLine, rowMask, firstRedX, firstRedY, alpha, num_threads, K);
                    break;
                case 2:
                    BayerBilinearDiagonal2Cpu((byte*)sourceImagePointer, srcStride, roi.X, roi.Y, roi.Width, roi.Height, (void*)DescImagePointer, DescImageWidth, topLine, rowMask, firstRedX, firstRedY, alpha, num_threads, K);
                    break;
                default:
                    break;
            }
        }
    }
}
