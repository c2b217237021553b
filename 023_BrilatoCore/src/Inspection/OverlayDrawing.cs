/*
 * Both public methods paint a WPF overlay by handing a per-pixel callback to Write. Write locks
 * the writeable bitmap, visits every pixel row by row through the back buffer, marks the whole
 * overlay dirty and unlocks in a finally block, so a throwing callback still releases the bitmap.
 * Show fills each pixel with a value sampled from the plane, while Mark first builds the set of
 * cross pixels and then colours only the pixels found in that set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using Brilato.Core.ImageProcessing;

namespace Brilato.Core.Inspection
{
    /// <summary>
    /// Writing into the WPF overlays of the zone inspections (Gray8 or Bgra32).
    /// </summary>
    public static class OverlayDrawing
    {
        /// <summary>
        /// Shows <paramref name="plane"/> stretched over the whole overlay (nearest pixel).
        /// </summary>
        public static unsafe void Show(WpfImage overlay, GrayPlane plane)
        {
            if (overlay == null)
                return;
            Write(overlay, (x, y, p, bytesPerPixel) =>
            {
                // Integer scaling truncates, e.g. an overlay 200 wide over a plane 100 wide maps x
                // = 150 to 150 * 100 / 200 = 75; the Min keeps the index inside the plane.
                var value = plane[Math.Min(plane.Width - 1, x * plane.Width / overlay.Width), Math.Min(plane.Height - 1, y * plane.Height / overlay.Height)];
                for (var c = 0; c < Math.Min(3, bytesPerPixel); c++)
                    p[c] = value;
                if (bytesPerPixel == 4)
                    p[3] = 255;
            });
        }

        /// <summary>
        /// Marks the points with small red crosses.
        /// </summary>
        public static unsafe void Mark(WpfImage overlay, IEnumerable<System.Drawing.Point> points)
        {
            if (overlay == null)
                return;
            // A set, so pixels shared by overlapping crosses are stored once; each cross spans 5
            // pixels per arm, and points off the overlay are simply never visited by Write.
            var marked = new HashSet<System.Drawing.Point>();
            foreach (var point in points)
                for (var d = -2; d <= 2; d++)
                {
                    marked.Add(new System.Drawing.Point(point.X + d, point.Y));
                    marked.Add(new System.Drawing.Point(point.X, point.Y + d));
                }
            Write(overlay, (x, y, p, bytesPerPixel) =>
            {
                if (!marked.Contains(new System.Drawing.Point(x, y)))
                    return;
                if (bytesPerPixel == 1)
                {
                    p[0] = 255;
                    return;
                }
                // Bgra32 keeps blue, green, red, alpha in memory order, so this writes opaque red.
                p[0] = 0;
                p[1] = 0;
                p[2] = 255;
                p[3] = 255;
            });
        }

        private unsafe delegate void PixelWriter(int x, int y, byte* pixel, int bytesPerPixel);

        private static unsafe void Write(WpfImage overlay, PixelWriter write)
        {
            var bitmap = overlay.Writeable;
            // Any format other than Gray8 is handled as 4 bytes per pixel.
            var bytesPerPixel = bitmap.Format == PixelFormats.Gray8 ? 1 : 4;
            bitmap.Lock();
            try
            {
                for (var y = 0; y < overlay.Height; y++)
                {
                    var line = (byte*)bitmap.BackBuffer + (long)y * bitmap.BackBufferStride;
                    for (var x = 0; x < overlay.Width; x++)
                        write(x, y, line + x * bytesPerPixel, bytesPerPixel);
                }
                // Added while still locked so WPF redraws the whole overlay after Unlock.
                bitmap.AddDirtyRect(new Int32Rect(0, 0, overlay.Width, overlay.Height));
            }
            finally
            {
                bitmap.Unlock();
            }
        }
    }
}
