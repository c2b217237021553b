/*
 * Computes the intensity-weighted centroid of a BGRA region along one axis; both public axes share
 * one summing loop.
 */
using ImagingCore.Contracts;
using System;
using System.Drawing;

namespace ImagingCore
{
    public class Centroid : ICentroid
    {
        public Centroid()
        {
        }

        /// <summary>
        /// Intensity-weighted mean column of the BGRA roi (width pixels per row), counted from
        /// roi.X; the weight of a pixel is B+G+R.
        /// </summary>
        public virtual double ProcessX(nint imagePointer, int width, Rectangle roi, long topLine, long rowMask)
        {
            return Calculate(imagePointer, width, roi, topLine, rowMask, true);
        }
        public virtual double ProcessX(nint imagePointer, int width, Rectangle roi)
        {
            // Passes topLine 0 and rowMask -1 to the row lookup.
            return Calculate(imagePointer, width, roi, 0, -1, true);
        }

        /// <summary>
        /// Intensity-weighted mean row of the BGRA roi, counted from roi.Y.
        /// </summary>
        public virtual double ProcessY(nint imagePointer, int width, Rectangle roi, long topLine, long rowMask)
        {
            return Calculate(imagePointer, width, roi, topLine, rowMask, false);
        }
        public virtual double ProcessY(nint imagePointer, int width, Rectangle roi)
        {
            return Calculate(imagePointer, width, roi, 0, -1, false);
        }

        /// <summary>
        /// The result is moment / mass, with coordinates counted from the roi origin; for a one-row
        /// roi with weights 0, 30 and 90, horizontal gives (30*1 + 90*2) / 120 = 1.75.
        /// </summary>
        private static unsafe double Calculate(nint imagePointer, int width, Rectangle roi, long topLine, long rowMask, bool horizontal)
        {
            double moment = 0, mass = 0;
            for (int y = 0; y < roi.Height; y++)
            {
                // The row stride is width * 4 bytes, so source rows can have no padding beyond
                // width pixels.
                byte* p = NativeMethods.Row((void*)imagePointer, roi.Y + y, topLine, rowMask, (long)width * 4) + (long)roi.X * 4;
                for (int x = 0; x < roi.Width; x++, p += 4)
                {
                    // The alpha byte p[3] takes no part in the weight, which ranges from 0 to 765.
                    int weight = p[0] + p[1] + p[2];
                    moment += (double)weight * (horizontal ? x : y);
                    mass += weight;
                }
            }
            // An all-black roi gives mass 0, so the result is NaN.
            return moment / mass;
        }
    }
}
