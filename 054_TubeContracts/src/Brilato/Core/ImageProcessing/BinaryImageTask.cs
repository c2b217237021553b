using System;
using System.Diagnostics;
using System.Drawing;

namespace Brilato.Core.ImageProcessing
{
    /// <summary>
    /// A task on raw image memory: it reads the source and writes the target, both
    /// <c>width</c> x <c>height</c> with the given stride (8 bit gray unless the task says
    /// otherwise). In binary images the foreground is black (0) and the background white (255).
    /// </summary>
    public abstract class BinaryImageTask
    {
        /// <summary>
        /// The part the task works on; null means the whole image.
        /// </summary>
        public Rectangle? Roi { get; set; }

        public virtual string TaskName => GetType().Name;

        /// <summary>
        /// Runs the task; an exception it throws is given in the result.
        /// </summary>
        public unsafe ImageTaskResult Run(IntPtr source, IntPtr target, int stride, int width, int height)
        {
            var result = new ImageTaskResult(TaskName);
            var watch = Stopwatch.StartNew();
            try
            {
                var area = Roi ?? new Rectangle(0, 0, width, height);
                area.Intersect(new Rectangle(0, 0, width, height));
                Process((byte*)source, (byte*)target, stride, width, height, area);
            }
            catch (Exception ex)
            {
                result.Exception = ex;
            }
            result.ProcessingTimes.Add(watch.Elapsed);
            return result;
        }

        protected abstract unsafe void Process(byte* source, byte* target, int stride, int width, int height, Rectangle area);

        /// <summary>
        /// Moves each end of the line to the nearest foreground pixel of the 8 bit image at most
        /// <paramref name="maximumDistance"/> away; an end with none stays.
        /// </summary>
        public static unsafe void GetClosestForegroundPixelToLine(ref int x1, ref int y1, ref int x2, ref int y2, int maximumDistance,
            IntPtr image, int stride, int width, int height)
        {
            Snap(ref x1, ref y1, maximumDistance, (byte*)image, stride, width, height);
            Snap(ref x2, ref y2, maximumDistance, (byte*)image, stride, width, height);
        }

        private static unsafe void Snap(ref int x, ref int y, int maximumDistance, byte* image, int stride, int width, int height)
        {
            var best = long.MaxValue;
            int bestX = x, bestY = y;
            for (var yy = Math.Max(0, y - maximumDistance); yy <= Math.Min(height - 1, y + maximumDistance); yy++)
                for (var xx = Math.Max(0, x - maximumDistance); xx <= Math.Min(width - 1, x + maximumDistance); xx++)
                {
                    long distance = (long)(xx - x) * (xx - x) + (long)(yy - y) * (yy - y);
                    if (image[(long)yy * stride + xx] == 0 && distance < best && distance <= (long)maximumDistance * maximumDistance)
                    {
                        best = distance;
                        bestX = xx;
                        bestY = yy;
                    }
                }
            x = bestX;
            y = bestY;
        }
    }
}
