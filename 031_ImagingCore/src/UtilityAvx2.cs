/*
 * Stateless wrapper that hands an image roi, with topLine and rowMask, to the native BgraMaxAvx2
 * and returns its 32-bit result unchanged.
 */
using ImagingCore.Contracts;
using System;
using System.Drawing;

namespace ImagingCore
{
    public class UtilityAvx2 : IUtility
    {
        public UtilityAvx2()
        {
        }

        public virtual unsafe uint BGRA_Max_avx2(void* sourceImagePointer, Size imageSize, Rectangle roi, long topLine, long rowMask)
        {
            uint dw = NativeMethods.BgraMaxAvx2(sourceImagePointer, imageSize.Width, imageSize.Height, roi.X, roi.Y, roi.Width, roi.Height, topLine, rowMask);
            // Keeps the instance reachable until the native call has returned.
            GC.KeepAlive(this);
            return dw;
        }
        /// <summary>
        /// nint form: only casts the pointer and makes the same native call.
        /// </summary>
        public virtual unsafe uint BGRA_Max_avx2(nint sourceImagePointer, Size imageSize, Rectangle roi, long topLine, long rowMask)
        {
            uint dw = NativeMethods.BgraMaxAvx2((void*)sourceImagePointer, imageSize.Width, imageSize.Height, roi.X, roi.Y, roi.Width, roi.Height, topLine, rowMask);
            GC.KeepAlive(this);
            return dw;
        }
    }
}
