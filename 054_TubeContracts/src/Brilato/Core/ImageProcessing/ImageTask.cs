using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading.Tasks;

namespace Brilato.Core.ImageProcessing
{
    /// <summary>
    /// An operation run by <see cref="Image.RunImageTask"/>. Colour tasks give a 32 bit BGRA image;
    /// transparent pixels are read as the white paper they stand for.
    /// </summary>
    public abstract class ImageTask
    {
        public enum ColorToGrayConversionMode
        {
            /// <summary>The brightest of red, green and blue.</summary>
            ByMaxima,

            /// <summary>255 less the distance of the colour from white.</summary>
            ColorDistance,

            /// <summary>The mean of red, green and blue.</summary>
            Average,

            /// <summary>The middle one of red, green and blue.</summary>
            Median,

            /// <summary>The darkest of red, green and blue.</summary>
            Minimum,

            Red,

            Green,

            Blue,

            /// <summary>Luminance 0.2126 R + 0.7152 G + 0.0722 B.</summary>
            LuminanceLinear
        }

        /// <summary>
        /// Sets <paramref name="length"/> bytes from <paramref name="destination"/> on to <paramref name="value"/>.
        /// </summary>
        public static unsafe void FillImageData(IntPtr destination, byte value, int length)
        {
            var p = (byte*)destination;
            for (var i = 0; i < length; i++)
                p[i] = value;
        }

        /// <summary>
        /// The part of the image the task changes; empty means the area given to RunImageTask.
        /// </summary>
        public Rectangle Roi { get; set; }

        /// <summary>
        /// Gives the result as a new image; <paramref name="targetIsColorImage"/> asks a gray or mask
        /// result to be stored as 32 bit.
        /// </summary>
        protected internal abstract Image Process(Image source, int width, int height, bool targetIsColorImage);

        public static unsafe void CopyImageData(IntPtr source, IntPtr destination, int length)
        {
            Buffer.MemoryCopy((void*)source, (void*)destination, length, length);
        }

        /// <summary>
        /// Per channel background * alpha + pixel * transparency, opaque.
        /// </summary>
        public static Color CalculateOverlayPixel(Color pixel, Color background, double alpha, double transparency)
        {
            int Mix(int p, int b) => Math.Max(0, Math.Min(255, (int)(b * alpha + p * transparency)));
            return Color.FromArgb(255, Mix(pixel.R, background.R), Mix(pixel.G, background.G), Mix(pixel.B, background.B));
        }

        protected Rectangle Area(Image source, int width, int height)
        {
            var area = Roi.IsEmpty ? new Rectangle(0, 0, width, height) : Roi;
            area.Intersect(new Rectangle(Point.Empty, source.Size));
            return area;
        }

        /// <summary>
        /// Calls <paramref name="pixel"/> with the BGRA bytes of every pixel of a 32 bit copy of
        /// <paramref name="source"/> inside <paramref name="area"/>, white where transparent in
        /// the source, and gives the copy.
        /// </summary>
        protected static unsafe Image ForEachColorPixel(Image source, Rectangle area, Action<int, int, Color, IntPtr> pixel)
        {
            var result = new Image(source.Width, source.Height, false, string.Empty, false, false);
            using (var g = Graphics.FromImage(result.Bitmap))
            {
                g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                g.DrawImage(source.Bitmap, new Rectangle(Point.Empty, source.Size));
            }
            var data = result.Lock();
            try
            {
                for (var y = area.Top; y < area.Bottom; y++)
                {
                    var p = (byte*)data.Scan0 + (long)y * data.Stride + area.Left * 4;
                    for (var x = area.Left; x < area.Right; x++, p += 4)
                        pixel(x, y, OnWhite(p[3], p[2], p[1], p[0]), (IntPtr)p);
                }
            }
            finally
            {
                result.Unlock(data);
            }
            return result;
        }

        internal static Color OnWhite(int a, int r, int g, int b)
        {
            return Color.FromArgb(255, (r * a + 255 * (255 - a)) / 255, (g * a + 255 * (255 - a)) / 255, (b * a + 255 * (255 - a)) / 255);
        }

        protected static unsafe void Write(IntPtr pixel, Color color)
        {
            *(int*)pixel = color.ToArgb();
        }
    }

    /// <summary>
    /// Replaces exact colours (alpha included) by others.
    /// </summary>
    public class ColorReplace : ImageTask
    {
        private readonly Dictionary<int, Color> m_Colors = new Dictionary<int, Color>();

        public void AddColor(Color from, Color to)
        {
            m_Colors[from.ToArgb()] = to;
        }

        protected internal override unsafe Image Process(Image source, int width, int height, bool targetIsColorImage)
        {
            return ForEachColorPixel(source, Area(source, width, height), (x, y, c, p) =>
            {
                if (m_Colors.TryGetValue(*(int*)p, out var to))
                    Write(p, to);
            });
        }
    }

    /// <summary>
    /// Sets every pixel to the nearest (in RGB) of the given colours.
    /// </summary>
    public class ColorDither : ImageTask
    {
        private readonly List<Color> m_Colors = new List<Color>();

        public void AddColor(Color color)
        {
            m_Colors.Add(color);
        }

        public void AddColors(IEnumerable<Color> colors)
        {
            m_Colors.AddRange(colors);
        }

        protected internal override Image Process(Image source, int width, int height, bool targetIsColorImage)
        {
            return ForEachColorPixel(source, Area(source, width, height), (x, y, c, p) =>
                Write(p, m_Colors.OrderBy(k => (k.R - c.R) * (k.R - c.R) + (k.G - c.G) * (k.G - c.G) + (k.B - c.B) * (k.B - c.B)).First()));
        }
    }

    /// <summary>
    /// Colours a gray image: each pixel takes the colour of the nearest of the listed gray values.
    /// </summary>
    public class GrayToColor : ImageTask
    {
        public List<Color> ColorsToSet { get; set; } = new List<Color>();

        public List<byte> GrayValuesToCheck { get; set; } = new List<byte>();

        protected internal override Image Process(Image source, int width, int height, bool targetIsColorImage)
        {
            return ForEachColorPixel(source, Area(source, width, height), (x, y, c, p) =>
            {
                var gray = Math.Max(c.R, Math.Max(c.G, c.B));
                var nearest = Enumerable.Range(0, GrayValuesToCheck.Count).OrderBy(i => Math.Abs(GrayValuesToCheck[i] - gray)).First();
                Write(p, ColorsToSet[nearest]);
            });
        }
    }

    /// <summary>
    /// Gray conversion. Black input gives <see cref="Foreground"/>, white gives
    /// <see cref="Background"/>, levels between are spread linearly; the defaults keep the gray
    /// level as it is.
    /// </summary>
    public class ColorToGrayConversion : ImageTask
    {
        internal static double Level(ColorToGrayConversionMode mode, Color c)
        {
            int max = Math.Max(c.R, Math.Max(c.G, c.B)), min = Math.Min(c.R, Math.Min(c.G, c.B));
            switch (mode)
            {
                case ColorToGrayConversionMode.ByMaxima: return max;
                case ColorToGrayConversionMode.Average: return (c.R + c.G + c.B) / 3;
                case ColorToGrayConversionMode.Median: return c.R + c.G + c.B - max - min;
                case ColorToGrayConversionMode.Minimum: return min;
                case ColorToGrayConversionMode.Red: return c.R;
                case ColorToGrayConversionMode.Green: return c.G;
                case ColorToGrayConversionMode.Blue: return c.B;
                case ColorToGrayConversionMode.LuminanceLinear: return 0.2126 * c.R + 0.7152 * c.G + 0.0722 * c.B;
                default: return 255 - Math.Sqrt(((255 - c.R) * (255 - c.R) + (255 - c.G) * (255 - c.G) + (255 - c.B) * (255 - c.B)) / 3.0);
            }
        }

        public ColorToGrayConversionMode Mode { get; set; }

        public byte Foreground { get; set; } = 0;

        public byte Background { get; set; } = 255;

        public bool TargetIsColorImage { get; set; }

        protected internal override unsafe Image Process(Image source, int width, int height, bool targetIsColorImage)
        {
            var result = new Image(source.Width, source.Height, !targetIsColorImage, string.Empty, false, false);
            var bpp = targetIsColorImage ? 4 : 1;
            var data = result.Lock();
            try
            {
                ForEachColorPixel(source, new Rectangle(Point.Empty, source.Size), (x, y, c, p) =>
                {
                    var level = Level(Mode, c);
                    var value = (byte)Math.Round(Foreground + (Background - Foreground) * level / 255.0);
                    var t = (byte*)data.Scan0 + (long)y * data.Stride + x * bpp;
                    t[0] = value;
                    if (targetIsColorImage)
                    {
                        t[1] = value;
                        t[2] = value;
                        t[3] = 255;
                    }
                }).Dispose();
            }
            finally
            {
                result.Unlock(data);
            }
            return result;
        }
    }

    /// <summary>
    /// Marks the 4-connected area around <see cref="Seed"/> whose channels differ from the seed's
    /// by at most <see cref="Threshold"/>. The result is a mask: filled pixels 255 (opaque white
    /// when 32 bit), all others 0.
    /// </summary>
    public class FloodFillOptimized : ImageTask
    {
        public FloodFillOptimized(Point seed, int threshold)
        {
            Seed = seed;
            Threshold = threshold;
        }

        public Point Seed { get; set; }

        public int Threshold { get; set; }

        protected internal override Image Process(Image source, int width, int height, bool targetIsColorImage)
        {
            var area = Area(source, width, height);
            return ToMask(Fill(source, area, false), source.Size, area, targetIsColorImage);
        }

        internal bool[] Fill(Image source, Rectangle area, bool transparencyAsBackground)
        {
            var colors = new int[area.Width * area.Height];
            using (ForEachColorPixel(source, area, (x, y, c, p) =>
            {
                unsafe
                {
                    var raw = *(int*)p;
                    colors[(y - area.Top) * area.Width + x - area.Left] = transparencyAsBackground || (raw >> 24 & 0xFF) == 255 ? c.ToArgb() : raw;
                }
            }))
            {
            }
            var filled = new bool[colors.Length];
            if (!area.Contains(Seed))
                return filled;
            var seed = Color.FromArgb(colors[(Seed.Y - area.Top) * area.Width + Seed.X - area.Left]);
            var open = new Stack<int>();
            open.Push((Seed.Y - area.Top) * area.Width + Seed.X - area.Left);
            while (open.Count > 0)
            {
                var i = open.Pop();
                if (filled[i])
                    continue;
                var c = Color.FromArgb(colors[i]);
                if (Math.Abs(c.R - seed.R) > Threshold || Math.Abs(c.G - seed.G) > Threshold || Math.Abs(c.B - seed.B) > Threshold || Math.Abs(c.A - seed.A) > Threshold)
                    continue;
                filled[i] = true;
                int x = i % area.Width, y = i / area.Width;
                if (x > 0) open.Push(i - 1);
                if (x < area.Width - 1) open.Push(i + 1);
                if (y > 0) open.Push(i - area.Width);
                if (y < area.Height - 1) open.Push(i + area.Width);
            }
            return filled;
        }

        internal static unsafe Image ToMask(bool[] filled, Size size, Rectangle area, bool targetIsColorImage)
        {
            var result = new Image(size.Width, size.Height, !targetIsColorImage, string.Empty, false, false);
            var bpp = targetIsColorImage ? 4 : 1;
            var data = result.Lock();
            try
            {
                for (var y = 0; y < area.Height; y++)
                {
                    var t = (byte*)data.Scan0 + (long)(area.Top + y) * data.Stride + area.Left * bpp;
                    for (var x = 0; x < area.Width; x++)
                        for (var b = 0; b < bpp; b++)
                            t[x * bpp + b] = filled[y * area.Width + x] ? (byte)255 : (byte)0;
                }
            }
            finally
            {
                result.Unlock(data);
            }
            return result;
        }
    }

    /// <summary>
    /// Flood fill for the magic wand: also fills enclosed holes no larger than
    /// <see cref="FillingHoleSize"/> in either direction and then widens the area by
    /// <see cref="ExpansionSize"/> pixels.
    /// </summary>
    public class FloodFillWithHistory : FloodFillOptimized
    {
        public FloodFillWithHistory() : base(Point.Empty, 0)
        {
        }

        public int ExpansionSize { get; set; }

        public int FillingHoleSize { get; set; }

        /// <summary>
        /// Transparent pixels count as the white paper behind them.
        /// </summary>
        public bool HandleTransparencyAsBackground { get; set; }

        /// <summary>
        /// Scratch memory of at least one byte per pixel for the widening; none allocates its own.
        /// </summary>
        public IntPtr PostProcessingBuffer { get; set; }

        protected internal override Image Process(Image source, int width, int height, bool targetIsColorImage)
        {
            var area = Area(source, width, height);
            var filled = Fill(source, area, HandleTransparencyAsBackground);
            FillHoles(filled, area.Width, area.Height);
            Expand(filled, area.Width, area.Height);
            return ToMask(filled, source.Size, area, targetIsColorImage);
        }

        private void FillHoles(bool[] filled, int width, int height)
        {
            if (FillingHoleSize <= 0)
                return;
            var seen = new bool[filled.Length];
            var component = new List<int>();
            for (var start = 0; start < filled.Length; start++)
            {
                if (filled[start] || seen[start])
                    continue;
                component.Clear();
                var touchesBorder = false;
                int left = int.MaxValue, right = -1, top = int.MaxValue, bottom = -1;
                var open = new Stack<int>();
                open.Push(start);
                seen[start] = true;
                while (open.Count > 0)
                {
                    var i = open.Pop();
                    component.Add(i);
                    int x = i % width, y = i / width;
                    touchesBorder |= x == 0 || y == 0 || x == width - 1 || y == height - 1;
                    left = Math.Min(left, x); right = Math.Max(right, x);
                    top = Math.Min(top, y); bottom = Math.Max(bottom, y);
                    foreach (var n in new[] { x > 0 ? i - 1 : -1, x < width - 1 ? i + 1 : -1, y > 0 ? i - width : -1, y < height - 1 ? i + width : -1 })
                    {
                        if (n >= 0 && !filled[n] && !seen[n])
                        {
                            seen[n] = true;
                            open.Push(n);
                        }
                    }
                }
                if (!touchesBorder && right - left + 1 <= FillingHoleSize && bottom - top + 1 <= FillingHoleSize)
                    foreach (var i in component)
                        filled[i] = true;
            }
        }

        private unsafe void Expand(bool[] filled, int width, int height)
        {
            if (ExpansionSize <= 0)
                return;
            var own = PostProcessingBuffer == IntPtr.Zero ? new byte[filled.Length] : null;
            fixed (byte* ownBuffer = own)
            {
                var rows = own != null ? ownBuffer : (byte*)PostProcessingBuffer;
                // Horizontal pass into the scratch rows, then a vertical pass back.
                for (var y = 0; y < height; y++)
                    for (var x = 0; x < width; x++)
                    {
                        var hit = false;
                        for (var dx = Math.Max(0, x - ExpansionSize); dx <= Math.Min(width - 1, x + ExpansionSize) && !hit; dx++)
                            hit = filled[y * width + dx];
                        rows[y * width + x] = hit ? (byte)1 : (byte)0;
                    }
                for (var y = 0; y < height; y++)
                    for (var x = 0; x < width; x++)
                    {
                        var hit = false;
                        for (var dy = Math.Max(0, y - ExpansionSize); dy <= Math.Min(height - 1, y + ExpansionSize) && !hit; dy++)
                            hit = rows[dy * width + x] != 0;
                        filled[y * width + x] = hit;
                    }
            }
        }
    }

    /// <summary>
    /// Paints <see cref="FillColor"/> where a 32 bit mask (at <see cref="MaskImagePtr"/>, lines
    /// <see cref="MaskStride"/> bytes apart, same size as the image) is not transparent.
    /// </summary>
    public class ColorFillMask : ImageTask
    {
        public IntPtr MaskImagePtr { get; set; }

        public int MaskStride { get; set; }

        public Color FillColor { get; set; }

        protected internal override unsafe Image Process(Image source, int width, int height, bool targetIsColorImage)
        {
            var mask = (byte*)MaskImagePtr;
            var stride = MaskStride;
            return ForEachColorPixel(source, Area(source, width, height), (x, y, c, p) =>
            {
                if (mask[(long)y * stride + x * 4 + 3] != 0)
                    Write(p, FillColor);
            });
        }
    }

    /// <summary>
    /// Gray-level morphology on 32 bit bitmaps, per channel with a rectangular kernel.
    /// </summary>
    public static partial class OCV
    {
        /// <summary>
        /// Each pixel in <paramref name="roi"/> of <paramref name="destination"/> gets the darkest
        /// value of its kernel neighbourhood in <paramref name="source"/>.
        /// </summary>
        public static void Erode(Bitmap source, Bitmap destination, int kernelWidth, int kernelHeight, Rectangle roi, bool parallel)
        {
            Morph(source, destination, kernelWidth, kernelHeight, roi, parallel, Math.Min);
        }

        /// <summary>
        /// As <see cref="Erode"/>, with the brightest value.
        /// </summary>
        public static void Dilate(Bitmap source, Bitmap destination, int kernelWidth, int kernelHeight, Rectangle roi, bool parallel)
        {
            Morph(source, destination, kernelWidth, kernelHeight, roi, parallel, Math.Max);
        }

        private static unsafe void Morph(Bitmap source, Bitmap destination, int kernelWidth, int kernelHeight, Rectangle roi, bool parallel, Func<int, int, int> pick)
        {
            int width = source.Width, height = source.Height;
            roi.Intersect(new Rectangle(0, 0, width, height));
            var src = source.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            var dst = destination.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            try
            {
                // Horizontal pass over all lines the vertical pass reads, then the vertical pass.
                var rows = new byte[height * roi.Width * 4];
                var s0 = (byte*)src.Scan0;
                var d0 = (byte*)dst.Scan0;
                int sStride = src.Stride, dStride = dst.Stride;
                Action<int> horizontal = y =>
                {
                    for (var x = roi.Left; x < roi.Right; x++)
                        for (var c = 0; c < 4; c++)
                        {
                            var left = x - kernelWidth / 2;
                            var v = -1;
                            for (var xx = Math.Max(0, left); xx <= Math.Min(width - 1, left + kernelWidth - 1); xx++)
                            {
                                var s = s0[(long)y * sStride + xx * 4 + c];
                                v = v < 0 ? s : pick(v, s);
                            }
                            rows[(y * roi.Width + x - roi.Left) * 4 + c] = (byte)v;
                        }
                };
                Action<int> vertical = y =>
                {
                    for (var x = 0; x < roi.Width; x++)
                        for (var c = 0; c < 4; c++)
                        {
                            var up = y - kernelHeight / 2;
                            var v = -1;
                            for (var yy = Math.Max(0, up); yy <= Math.Min(height - 1, up + kernelHeight - 1); yy++)
                            {
                                var s = rows[(yy * roi.Width + x) * 4 + c];
                                v = v < 0 ? s : pick(v, s);
                            }
                            d0[(long)y * dStride + (roi.Left + x) * 4 + c] = (byte)v;
                        }
                };
                if (parallel)
                {
                    Parallel.For(0, height, horizontal);
                    Parallel.For(roi.Top, roi.Bottom, vertical);
                }
                else
                {
                    for (var y = 0; y < height; y++)
                        horizontal(y);
                    for (var y = roi.Top; y < roi.Bottom; y++)
                        vertical(y);
                }
            }
            finally
            {
                destination.UnlockBits(dst);
                source.UnlockBits(src);
            }
        }
    }

    public static class WinApi
    {
        public static unsafe void memcpy(IntPtr destination, IntPtr source, int count)
        {
            Buffer.MemoryCopy((void*)source, (void*)destination, count, count);
        }
    }
}
