/*
 * Routes a source region to native DownSampling routines that write a destination image. Process
 * chooses between a gray destination and a BGRA destination, and BGRA2BGRA chooses a routine from
 * the pair of factors downsampleX and downsampleY. Every call passes the source stride and width,
 * the roi origin, the destination stride and size, and topLine and rowMask. roi.Width and
 * roi.Height are never passed, so the only extent the routines receive is DescImageSize.
 */
using System;
using ImagingCore.Contracts;
using System.Drawing;
using System.Runtime.InteropServices;

namespace ImagingCore
{
    public partial class DownSampling : IDownSampling
    {
        public DownSampling() 
        {
        }

        /// <summary>
        /// isGray selects the BGRA2Gray routine and otherwise the BGRA2BGRA one; imageSize.Height
        /// and the roi size are not passed on.
        /// </summary>
        public virtual unsafe void Process(void* sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi ,[MarshalAs(UnmanagedType.U1)] bool isGray ,void* DescImagePointer, int DescImageStride, Size DescImageSize,long topLine, long rowMask)
        {
            if (isGray == true)
            {
                DownSampling_BGRA2Gray(sourceImagePointer, sourceImageStride, imageSize.Width, roi.X, roi.Y, DescImagePointer, DescImageStride, DescImageSize.Width, DescImageSize.Height,topLine,rowMask);
            }
            else
            {
                // The BGRA path calls DownSampling_BGRA2BGRA, a separate routine from the
                // factor-based ones in BGRA2BGRA below.
                DownSampling_BGRA2BGRA(sourceImagePointer, sourceImageStride, imageSize.Width, roi.X, roi.Y, DescImagePointer, DescImageStride, DescImageSize.Width, DescImageSize.Height, topLine, rowMask);
            }
        }

        /// <summary>
        /// IntPtr form: casts both pointers to void* and dispatches exactly as above.
        /// </summary>
        public virtual unsafe void Process(IntPtr sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi, [MarshalAs(UnmanagedType.U1)] bool isGray, IntPtr DescImagePointer, int DescImageStride, Size DescImageSize, long topLine, long rowMask)
        {
            if (isGray == true)
            {
                DownSampling_BGRA2Gray((void*)sourceImagePointer, sourceImageStride, imageSize.Width, roi.X, roi.Y, (void*)DescImagePointer, DescImageStride, DescImageSize.Width, DescImageSize.Height, topLine, rowMask);
            }
            else
            {
                DownSampling_BGRA2BGRA((void*)sourceImagePointer, sourceImageStride, imageSize.Width, roi.X, roi.Y, (void*)DescImagePointer, DescImageStride, DescImageSize.Width, DescImageSize.Height, topLine, rowMask);
            }
        }

        /// <summary>
        /// Only seven factor pairs are handled: X 1 with Y 2, 3 or 4, and X 2 with Y 1, 2, 3 or 4.
        /// Any other pair, such as 1 and 1, or any X of 3, returns without writing the destination.
        /// </summary>
        public virtual unsafe void BGRA2BGRA(void* sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi, void* DescImagePointer, int DescImageStride, Size DescImageSize, long topLine, long rowMask,int downsampleX,int downsampleY)
        {
            {
                // The outer test is on downsampleX and the inner one on downsampleY; the chosen
                // routine receives no factor argument, so the factors serve only to pick the
                // routine.
                if (downsampleX == 1)
                {
                    if (downsampleY == 2)
                    {
                        DownSampling_BGRA2Half_BGRA2BGRA(sourceImagePointer, sourceImageStride, imageSize.Width, roi.X, roi.Y, DescImagePointer, DescImageStride, DescImageSize.Width, DescImageSize.Height, topLine, rowMask);
                    }
                    else if (downsampleY == 3)
                    {
                        DownSampling_BGRA2Third_BGRA2BGRA(sourceImagePointer, sourceImageStride, imageSize.Width, roi.X, roi.Y, DescImagePointer, DescImageStride, DescImageSize.Width, DescImageSize.Height, topLine, rowMask);
                    }
                    else if (downsampleY == 4)
                    {
                        DownSampling_BGRA2Fourth_BGRA2BGRA(sourceImagePointer, sourceImageStride, imageSize.Width, roi.X, roi.Y, DescImagePointer, DescImageStride, DescImageSize.Width, DescImageSize.Height, topLine, rowMask);
                    }
                }
                else if (downsampleX == 2)
                {
                    // For downsampleX 2, downsampleY 1 picks DownSampling_BGRA2FullX_BGRA2BGRA,
                    // and 2 to 4 pick the FullXHalfY, FullXThirdY and FullXFourthY routines.
                    if (downsampleY == 1)
                    {
                        DownSampling_BGRA2FullX_BGRA2BGRA(sourceImagePointer, sourceImageStride, imageSize.Width, roi.X, roi.Y, DescImagePointer, DescImageStride, DescImageSize.Width, DescImageSize.Height, topLine, rowMask);
                    }
                    else if (downsampleY == 2)
                    {
                        DownSampling_BGRA2FullXHalfY_BGRA2BGRA(sourceImagePointer, sourceImageStride, imageSize.Width, roi.X, roi.Y, DescImagePointer, DescImageStride, DescImageSize.Width, DescImageSize.Height, topLine, rowMask);
                    }
                    else if (downsampleY == 3)
                    {
                        DownSampling_BGRA2FullXThirdY_BGRA2BGRA(sourceImagePointer, sourceImageStride, imageSize.Width, roi.X, roi.Y, DescImagePointer, DescImageStride, DescImageSize.Width, DescImageSize.Height, topLine, rowMask);
                    }
                    else if (downsampleY == 4)
                    {
                        // The last handled pair is (2, 4); any other downsampleY does nothing.
                        DownSampling_BGRA2FullXFourthY_BGRA2BGRA(sourceImagePointer, sourceImageStride, imageSize.Width, roi.X, roi.Y, DescImagePointer, DescImageStride, DescImageSize.Width, DescImageSize.Height, topLine, rowMask);
                    }
                }
            }
        }

        /// <summary>
        /// IntPtr form with the same seven pairs; any change to the table above must be mirrored
        /// here.
        /// </summary>
        public virtual unsafe void BGRA2BGRA(IntPtr sourceImagePointer, int sourceImageStride, Size imageSize, Rectangle roi, IntPtr DescImagePointer, int DescImageStride, Size DescImageSize, long topLine, long rowMask, int downsampleX, int downsampleY)
        {
            {
                // For example, downsampleX 2 and downsampleY 3 take the second branch and call
                // DownSampling_BGRA2FullXThirdY_BGRA2BGRA.
                if (downsampleX == 1)
                {
                    if (downsampleY == 2)
                    {
                        DownSampling_BGRA2Half_BGRA2BGRA((void*)sourceImagePointer, sourceImageStride, imageSize.Width, roi.X, roi.Y, (void*)DescImagePointer, DescImageStride, DescImageSize.Width, DescImageSize.Height, topLine, rowMask);
                    }
                    else if (downsampleY == 3)
                    {
                        DownSampling_BGRA2Third_BGRA2BGRA((void*)sourceImagePointer, sourceImageStride, imageSize.Width, roi.X, roi.Y, (void*)DescImagePointer, DescImageStride, DescImageSize.Width, DescImageSize.Height, topLine, rowMask);
                    }
                    else if (downsampleY == 4)
                    {
                        DownSampling_BGRA2Fourth_BGRA2BGRA((void*)sourceImagePointer, sourceImageStride, imageSize.Width, roi.X, roi.Y, (void*)DescImagePointer, DescImageStride, DescImageSize.Width, DescImageSize.Height, topLine, rowMask);
                    }
                }
                else if (downsampleX == 2)
                {
                    if (downsampleY == 1)
                    {
                        DownSampling_BGRA2FullX_BGRA2BGRA((void*)sourceImagePointer, sourceImageStride, imageSize.Width, roi.X, roi.Y, (void*)DescImagePointer, DescImageStride, DescImageSize.Width, DescImageSize.Height, topLine, rowMask);
                    }
                    else if (downsampleY == 2)
                    {
                        DownSampling_BGRA2FullXHalfY_BGRA2BGRA((void*)sourceImagePointer, sourceImageStride, imageSize.Width, roi.X, roi.Y, (void*)DescImagePointer, DescImageStride, DescImageSize.Width, DescImageSize.Height, topLine, rowMask);
                    }
                    else if (downsampleY == 3)
                    {
                        DownSampling_BGRA2FullXThirdY_BGRA2BGRA((void*)sourceImagePointer, sourceImageStride, imageSize.Width, roi.X, roi.Y, (void*)DescImagePointer, DescImageStride, DescImageSize.Width, DescImageSize.Height, topLine, rowMask);
                    }
                    else if (downsampleY == 4)
                    {
                        DownSampling_BGRA2FullXFourthY_BGRA2BGRA((void*)sourceImagePointer, sourceImageStride, imageSize.Width, roi.X, roi.Y, (void*)DescImagePointer, DescImageStride, DescImageSize.Width, DescImageSize.Height, topLine, rowMask);
                    }
                }
            }
        }
    }
}
