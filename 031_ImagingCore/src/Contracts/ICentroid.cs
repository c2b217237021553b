/*
 * Declares ProcessX and ProcessY, each returning a double for a roi of an image, with and without
 * topLine and rowMask.
 */
using System;
using System.Drawing;
namespace ImagingCore.Contracts
{
    public interface ICentroid
    {
        double ProcessX(nint imagePointer, int width, Rectangle roi, long topLine, long rowMask);
        double ProcessX(nint imagePointer, int width, Rectangle roi);

        double ProcessY(nint imagePointer, int width, Rectangle roi, long topLine, long rowMask);
        double ProcessY(nint imagePointer, int width, Rectangle roi);
    }
}
