/*
 * Routes the conversion of an image region into a destination buffer to one of several native
 * BGRA2GrayAvx2_*_mt routines. conversionType 0 to 3 go to one routine; any other type picks a
 * routine by rotationDegree. Both Process overloads dispatch the same way, and the IntPtr one only
 * casts its pointers to void*. The source size and roi are split into separate integers, and
 * topLine, rowMask and the destination stride are passed on unchanged.
 */
using System;
using ImagingCore.Contracts;
using System.Drawing;
using ImagingCoreUnmanaged;

namespace ImagingCore
{
public partial class BGRA2GrayAvx2 : IBGRA2Gray
{

/// <summary>
/// Five public selector fields; the constructor numbers them 0 to 4 in the order they are declared.
/// </summary>
public int BlueChannel;
public int GreenChannel;
public int RedChannel;
public int AlphaChannel;
public int AverageChannel;

public BGRA2GrayAvx2() 
{
   BlueChannel = 0;
   GreenChannel = 1;
   RedChannel = 2;
   AlphaChannel =3;
   AverageChannel = 4;
}



/// <summary>
/// For example, conversionType 5 with rotationDegree 180 calls BGRA2GrayAvx2_180Rotation_mt, while
/// conversionType 2 with any angle calls BGRA2GrayAvx2_withRotation_mt.
/// </summary>
public virtual unsafe void Process(void* sourceImagePointer, Size imageSize, Rectangle roi, void* DescImagePointer, int DescImageStride, long topLine, long rowMask, int conversionType, int rotationDegree)
{
    switch (conversionType)
    {
        case 0:
        case 1:
        case 2:
        case 3:
           // rotationDegree is not forwarded here, so a caller's angle has no effect on types 0 to
           // 3; the routine receives conversionType instead.
           BGRA2GrayAvx2_withRotation_mt(sourceImagePointer, imageSize.Width, imageSize.Height, roi.X, roi.Y, roi.Width, roi.Height, DescImagePointer, DescImageStride,topLine,rowMask, conversionType);
           break;
        default:
            // Only exact angles 0, 90, 180 and 270 are matched; any other value, such as -90 or
            // 360, falls through and writes nothing to the destination.
            switch (rotationDegree)
            {
                case 0:           
                   BGRA2GrayAvx2_noRotation_mt(sourceImagePointer, imageSize.Width, imageSize.Height, roi.X, roi.Y, roi.Width, roi.Height, DescImagePointer, DescImageStride,topLine,rowMask);
                   break;
                case 90:          
                   // 90 maps to BGRA2GrayAvx2_220Rotation_mt and 270 to
                   // BGRA2GrayAvx2_220Rotation2_mt, so keep these two entries as they are when
                   // editing the table.
                   BGRA2GrayAvx2_220Rotation_mt(sourceImagePointer, imageSize.Width, imageSize.Height, roi.X, roi.Y, roi.Width, roi.Height, DescImagePointer, DescImageStride,topLine,rowMask);
                   break;
                case 180:          
                   BGRA2GrayAvx2_180Rotation_mt(sourceImagePointer, imageSize.Width, imageSize.Height, roi.X, roi.Y, roi.Width, roi.Height, DescImagePointer, DescImageStride,topLine,rowMask);
                   break;
                case 270:          
                   BGRA2GrayAvx2_220Rotation2_mt(sourceImagePointer, imageSize.Width, imageSize.Height, roi.X, roi.Y, roi.Width, roi.Height, DescImagePointer, DescImageStride,topLine,rowMask);
                   break;
            }     
            break;
        }
    

}

/// <summary>
/// Keep this switch table in step with the void* overload whenever a conversion type or an angle is
/// added.
/// </summary>
public virtual unsafe void Process(IntPtr sourceImagePointer, Size imageSize, Rectangle roi, IntPtr DescImagePointer, int DescImageStride, long topLine, long rowMask, int conversionType, int rotationDegree)
{
    switch (conversionType)
    {
        case 0:
        case 1:
        case 2:
        case 3:
           BGRA2GrayAvx2_withRotation_mt((void*)sourceImagePointer, imageSize.Width, imageSize.Height, roi.X, roi.Y, roi.Width, roi.Height, (void*)DescImagePointer, DescImageStride,topLine,rowMask, conversionType);
           break;
        default:
            switch (rotationDegree)
            {
                case 0:           
                   BGRA2GrayAvx2_noRotation_mt((void*)sourceImagePointer, imageSize.Width, imageSize.Height, roi.X, roi.Y, roi.Width, roi.Height, (void*)DescImagePointer, DescImageStride,topLine,rowMask);
                   break;
                case 90:          
                   BGRA2GrayAvx2_220Rotation_mt((void*)sourceImagePointer, imageSize.Width, imageSize.Height, roi.X, roi.Y, roi.Width, roi.Height, (void*)DescImagePointer, DescImageStride,topLine,rowMask);
                   break;
                case 180:          
                   BGRA2GrayAvx2_180Rotation_mt((void*)sourceImagePointer, imageSize.Width, imageSize.Height, roi.X, roi.Y, roi.Width, roi.Height, (void*)DescImagePointer, DescImageStride,topLine,rowMask);
                   break;
                case 270:          
                   BGRA2GrayAvx2_220Rotation2_mt((void*)sourceImagePointer, imageSize.Width, imageSize.Height, roi.X, roi.Y, roi.Width, roi.Height, (void*)DescImagePointer, DescImageStride,topLine,rowMask);
                   break;
            }     
            break;
        }
    

}

}
}
