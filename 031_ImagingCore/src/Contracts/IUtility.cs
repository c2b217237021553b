using System;
using System.Drawing;

namespace ImagingCore.Contracts
{
    public interface IUtility
    {
        /// <summary>
        /// Per-channel maximum of a BGRA roi, packed as one BGRA value.
        /// </summary>
        unsafe uint BGRA_Max_avx2(void* sourceImagePointer, Size imageSize, Rectangle roi, long topLine, long rowMask);
        uint BGRA_Max_avx2(nint sourceImagePointer, Size imageSize, Rectangle roi, long topLine, long rowMask);
    }
}
