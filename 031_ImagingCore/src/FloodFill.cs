/*
 * Performs an in-place 4-connected flood fill on a one-byte-per-pixel image with an explicit
 * stack, limited to the roi clipped to the image.
 */
using ImagingCore.Contracts;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ImagingCore
{
    public class FloodFill : IFloodFill
    {
        public FloodFill()
        {
        }

        /// <summary>
        /// Sets fillValue, in place, on every roi pixel 4-connected to seed that has the seed's
        /// value. Returns the number of pixels filled (0 when the seed is outside the roi or
        /// already has fillValue).
        /// </summary>
        public virtual unsafe int Process(void* imagePointer, int imageStride, Size imageSize, Rectangle roi, Point seed, byte fillValue)
        {
            // Clipping first keeps every read and write inside the image, even when the roi
            // extends past it.
            roi.Intersect(new Rectangle(Point.Empty, imageSize));
            if (!roi.Contains(seed))
            {
                return 0;
            }
            byte* image = (byte*)imagePointer;
            byte target = image[(long)seed.Y * imageStride + seed.X];
            // Without this return the loop would never end, because filled pixels would still
            // match target and be pushed again.
            if (target == fillValue)
            {
                return 0;
            }

            int filled = 0;
            // A heap stack avoids recursion depth; it holds at most four entries per filled pixel,
            // plus the seed.
            var pending = new Stack<Point>();
            pending.Push(seed);
            while (pending.Count > 0)
            {
                Point p = pending.Pop();
                if (!roi.Contains(p))
                {
                    continue;
                }
                byte* pixel = image + (long)p.Y * imageStride + p.X;
                // Since fillValue differs from target, a pixel that is already filled fails this
                // test, so each pixel is counted once; a 2 by 2 block of target gives 4.
                if (*pixel != target)
                {
                    continue;
                }
                *pixel = fillValue;
                filled++;
                pending.Push(new Point(p.X + 1, p.Y));
                pending.Push(new Point(p.X - 1, p.Y));
                pending.Push(new Point(p.X, p.Y + 1));
                pending.Push(new Point(p.X, p.Y - 1));
            }
            return filled;
        }
        public virtual unsafe int Process(nint imagePointer, int imageStride, Size imageSize, Rectangle roi, Point seed, byte fillValue)
        {
            return Process((void*)imagePointer, imageStride, imageSize, roi, seed, fillValue);
        }
    }
}
