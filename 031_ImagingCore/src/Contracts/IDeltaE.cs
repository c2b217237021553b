/*
 * Declares a Process that returns a double for a roi of a live image, as raw-pointer and nint
 * overloads, plus getters for reference and live RGB and Lab values.
 */
using System;
using System.Drawing;
namespace ImagingCore.Contracts
{
    public interface IDeltaE
    {
        unsafe double Process(void* liveImagePointer, Size imageSize, Rectangle roi, long topLine, long rowMask);
        double Process(nint liveImagePointer, Size imageSize, Rectangle roi, long topLine, long rowMask);

        void GetReferenceRGB(out byte r, out byte g, out byte b);
        void GetLiveRGB(out byte r, out byte g, out byte b);
        void GetReferenceLab(out double l, out double a, out double b);
        void GetLiveLab(out double l, out double a, out double b);
    }
}
