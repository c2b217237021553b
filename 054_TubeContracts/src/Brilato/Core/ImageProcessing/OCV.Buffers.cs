/*
 * Native-buffer morphology copies the roi into a tightly packed managed array with Read, runs a
 * separable minimum or maximum over it with Morph, and copies the result back with Write. Open and
 * Close chain two Morph passes on that managed copy and call Write once, so the whole roi is read
 * before anything is written. The feature searches first turn the whole image into a gray byte
 * array with Gray. The corner search then takes Sobel gradients and a structure tensor, and the
 * web search takes a column-mean profile and its largest step.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using TubeContracts.Inspection.Buffers;

namespace Brilato.Core.ImageProcessing
{
    /// <summary>
    /// Morphology on native buffers and the feature searches of the image tool.
    /// </summary>
    public static partial class OCV
    {
        /// <summary>
        /// Each byte in <paramref name="roi"/> of <paramref name="destination"/> gets the smallest
        /// value of the (2 radiusX + 1) x (2 radiusY + 1) neighbourhood in <paramref name="source"/>,
        /// per channel; both buffers have the same size and format.
        /// </summary>
        public static void Erode(IExclusiveNativeBuffer source, IExclusiveNativeBuffer destination, int radiusX, int radiusY, Rectangle roi)
        {
            // The window is clipped at the roi edges, not the buffer edges, so pixels outside the
            // roi never take part; with radiusX 2 at the roi's left column only roi columns 0 to 2
            // are read.
            Write(destination, roi, Morph(Read(source, roi), roi.Width, source.BytesPerPixel, radiusX, radiusY, Math.Min));
        }

        public static void Dilate(IExclusiveNativeBuffer source, IExclusiveNativeBuffer destination, int radiusX, int radiusY, Rectangle roi)
        {
            Write(destination, roi, Morph(Read(source, roi), roi.Width, source.BytesPerPixel, radiusX, radiusY, Math.Max));
        }

        /// <summary>
        /// Erosion followed by dilation.
        /// </summary>
        public static void Open(IExclusiveNativeBuffer source, IExclusiveNativeBuffer destination, int radiusX, int radiusY, Rectangle roi)
        {
            // The dilation works on the eroded managed array, so it sees the roi-clipped erosion
            // and never the source pixels again.
            var eroded = Morph(Read(source, roi), roi.Width, source.BytesPerPixel, radiusX, radiusY, Math.Min);
            Write(destination, roi, Morph(eroded, roi.Width, source.BytesPerPixel, radiusX, radiusY, Math.Max));
        }

        /// <summary>
        /// Dilation followed by erosion.
        /// </summary>
        public static void Close(IExclusiveNativeBuffer source, IExclusiveNativeBuffer destination, int radiusX, int radiusY, Rectangle roi)
        {
            var dilated = Morph(Read(source, roi), roi.Width, source.BytesPerPixel, radiusX, radiusY, Math.Max);
            Write(destination, roi, Morph(dilated, roi.Width, source.BytesPerPixel, radiusX, radiusY, Math.Min));
        }

        /// <summary>
        /// The strongest corner in <paramref name="roi"/>: the pixel whose 5 x 5 structure tensor of
        /// the gray gradients has the largest smaller eigenvalue. <paramref name="trace"/> (may be
        /// null) gets the result.
        /// </summary>
        public static Point FindRegisterationFeaturePoint(Action<string> trace, Image image, Rectangle roi)
        {
            // Insetting by one pixel keeps the Sobel neighbours i ± w ± 1 inside the image; for a
            // 100 x 80 image the roi is cut to (1, 1, 98, 78), so x is at most 98.
            roi.Intersect(new Rectangle(1, 1, image.Width - 2, image.Height - 2));
            var gray = Gray(image);
            int w = image.Width;
            // Both arrays use the same index as gray; only entries inside the roi are set and the
            // rest stay zero.
            var gx = new double[gray.Length];
            var gy = new double[gray.Length];
            for (var y = roi.Top; y < roi.Bottom; y++)
                for (var x = roi.Left; x < roi.Right; x++)
                {
                    var i = y * w + x;
                    // Sobel with weights 1, 2, 1: gx is the right column minus the left column, gy
                    // the lower row minus the upper row.
                    gx[i] = gray[i - w + 1] + 2 * gray[i + 1] + gray[i + w + 1] - gray[i - w - 1] - 2 * gray[i - 1] - gray[i + w - 1];
                    gy[i] = gray[i + w - 1] + 2 * gray[i + w] + gray[i + w + 1] - gray[i - w - 1] - 2 * gray[i - w] - gray[i - w + 1];
                }
            // If the roi is under five pixels wide or high, no window fits and the roi's top-left
            // corner is returned.
            var best = new Point(roi.Left, roi.Top);
            var bestResponse = -1.0;
            // The two-pixel margin keeps each 5 x 5 window on gradients computed inside the roi.
            for (var y = roi.Top + 2; y < roi.Bottom - 2; y++)
                for (var x = roi.Left + 2; x < roi.Right - 2; x++)
                {
                    double a = 0, b = 0, c = 0;
                    for (var yy = y - 2; yy <= y + 2; yy++)
                        for (var xx = x - 2; xx <= x + 2; xx++)
                        {
                            var i = yy * w + xx;
                            a += gx[i] * gx[i];
                            b += gx[i] * gy[i];
                            c += gy[i] * gy[i];
                        }
                    // Smaller eigenvalue of [[a, b], [b, c]]; a = c = 10, b = 0 gives 10, while a
                    // = 20, c = 0, b = 0 (a straight edge) gives 0.
                    var response = (a + c) / 2 - Math.Sqrt((a - c) * (a - c) / 4 + b * b);
                    // The strict comparison keeps the first pixel in row-major order when
                    // responses tie.
                    if (response > bestResponse)
                    {
                        bestResponse = response;
                        best = new Point(x, y);
                    }
                }
            trace?.Invoke($"Registration feature point {best.X}, {best.Y}");
            return best;
        }

        /// <summary>
        /// The left and right edge of the web in <paramref name="roi"/>: the columns where the mean
        /// gray value changes most, one in each half. Both are drawn as vertical lines into
        /// <paramref name="drawInto"/> (may be null), black in gray images, red in color ones.
        /// </summary>
        public static unsafe void FindWebBoundary(Action<string> trace, Image image, Rectangle roi, out int left, out int right, Image drawInto)
        {
            roi.Intersect(new Rectangle(0, 0, image.Width, image.Height));
            var gray = Gray(image);
            var profile = new double[roi.Width];
            for (var x = 0; x < roi.Width; x++)
            {
                for (var y = roi.Top; y < roi.Bottom; y++)
                    profile[x] += gray[y * image.Width + roi.Left + x];
                // Max(1, ...) avoids a division by zero when the roi has no height; the profile
                // then stays zero.
                profile[x] /= Math.Max(1, roi.Height);
            }
            // Strongest compares each column with the one before it, so the left search starts at
            // 1; the middle column belongs to both halves, e.g. width 10 gives columns 1..5 and
            // 5..9.
            left = Strongest(profile, 1, roi.Width / 2) + roi.Left;
            right = Strongest(profile, roi.Width / 2, roi.Width - 1) + roi.Left;
            trace?.Invoke($"Web boundary {left} .. {right}");
            if (drawInto == null)
                return;
            var data = drawInto.Lock();
            try
            {
                var bpp = drawInto.IsGray ? 1 : 4;
                // Lines cover only the roi rows, and a column at or past drawInto's width is
                // skipped.
                foreach (var x in new[] { left, right })
                    for (var y = roi.Top; y < roi.Bottom && x < drawInto.Width; y++)
                    {
                        var p = (byte*)data.Scan0 + (long)y * data.Stride + x * bpp;
                        if (bpp == 1)
                            p[0] = 0;
                        else
                            *(int*)p = Color.Red.ToArgb();
                    }
            }
            finally
            {
                drawInto.Unlock(data);
            }
        }

        private static int Strongest(double[] profile, int from, int to)
        {
            // Column x scores the jump from x - 1 to x; without a larger jump, or on ties, the
            // first column in the range wins.
            var best = from;
            for (var x = from; x <= to && x < profile.Length; x++)
                if (Math.Abs(profile[x] - profile[x - 1]) > Math.Abs(profile[best] - profile[best - 1]))
                    best = x;
            return best;
        }

        private static unsafe byte[] Gray(Image image)
        {
            var gray = new byte[image.Width * image.Height];
            // Colour images are read as 4 bytes per pixel and averaged over the first three with
            // integer division, e.g. (255 + 255 + 254) / 3 = 254.
            var bpp = image.IsGray ? 1 : 4;
            var data = image.Lock();
            try
            {
                for (var y = 0; y < image.Height; y++)
                {
                    // Each line starts at Stride, which can be larger than the pixel bytes of a
                    // row.
                    var p = (byte*)data.Scan0 + (long)y * data.Stride;
                    for (var x = 0; x < image.Width; x++)
                        gray[y * image.Width + x] = bpp == 1 ? p[x] : (byte)((p[x * 4] + p[x * 4 + 1] + p[x * 4 + 2]) / 3);
                }
            }
            finally
            {
                image.Unlock(data);
            }
            return gray;
        }

        private static unsafe byte[] Read(IExclusiveNativeBuffer buffer, Rectangle roi)
        {
            var bpp = buffer.BytesPerPixel;
            // Rows are packed without stride padding: row y starts at y * roi.Width * bpp, the
            // layout Morph and Write expect.
            var values = new byte[roi.Width * roi.Height * bpp];
            for (var y = 0; y < roi.Height; y++)
            {
                var row = (byte*)buffer.GetRowPtr(roi.Top + y) + roi.Left * bpp;
                for (var i = 0; i < roi.Width * bpp; i++)
                    values[y * roi.Width * bpp + i] = row[i];
            }
            return values;
        }

        private static unsafe void Write(IExclusiveNativeBuffer buffer, Rectangle roi, byte[] values)
        {
            var bpp = buffer.BytesPerPixel;
            for (var y = 0; y < roi.Height; y++)
            {
                var row = (byte*)buffer.GetRowPtr(roi.Top + y) + roi.Left * bpp;
                for (var i = 0; i < roi.Width * bpp; i++)
                    row[i] = values[y * roi.Width * bpp + i];
            }
        }

        /// <summary>
        /// Separable minimum or maximum over a rectangular window, per channel, inside the values
        /// read from the roi.
        /// </summary>
        private static byte[] Morph(byte[] values, int width, int bpp, int radiusX, int radiusY, Func<int, int, int> pick)
        {
            // The row count is recovered from the array length, as Morph only gets the width.
            var height = values.Length / (width * bpp);
            var rows = new byte[values.Length];
            var result = new byte[values.Length];
            for (var y = 0; y < height; y++)
                for (var x = 0; x < width; x++)
                    for (var c = 0; c < bpp; c++)
                    {
                        // Each value starts from its own pixel and picks over the window, which is
                        // clipped to the array; with radiusX 1, column 0 uses columns 0 and 1
                        // only.
                        int v = values[(y * width + x) * bpp + c];
                        for (var xx = Math.Max(0, x - radiusX); xx <= Math.Min(width - 1, x + radiusX); xx++)
                            v = pick(v, values[(y * width + xx) * bpp + c]);
                        rows[(y * width + x) * bpp + c] = (byte)v;
                    }
            // The vertical pass reads the horizontal result, so the two one-dimensional passes
            // give the full (2 radiusX + 1) x (2 radiusY + 1) rectangle.
            for (var y = 0; y < height; y++)
                for (var x = 0; x < width; x++)
                    for (var c = 0; c < bpp; c++)
                    {
                        int v = rows[(y * width + x) * bpp + c];
                        for (var yy = Math.Max(0, y - radiusY); yy <= Math.Min(height - 1, y + radiusY); yy++)
                            v = pick(v, rows[(yy * width + x) * bpp + c]);
                        result[(y * width + x) * bpp + c] = (byte)v;
                    }
            return result;
        }
    }
}
