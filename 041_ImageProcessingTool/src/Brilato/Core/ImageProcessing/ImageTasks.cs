using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using Native;

namespace Brilato.Core.ImageProcessing
{
    /// <summary>
    /// Combines every byte of the image (blue, green, red or gray) with the byte at the same place
    /// of a second image of the same size and format (<see cref="SourceImagePointer2"/>, read with
    /// the first image's stride), adds <see cref="Bias"/> and limits to 0..255. The result keeps
    /// the format; alpha becomes opaque.
    /// </summary>
    public abstract class ArithmeticalTask : ImageTask
    {
        public IntPtr SourceImagePointer2 { get; set; }

        public byte Bias { get; set; }

        protected abstract int Combine(int first, int second);

        protected override unsafe Image Process(Image source, int width, int height, bool targetIsColorImage)
        {
            var result = source.Clone(GetType().Name);
            var data = result.Lock();
            try
            {
                var bytesPerPixel = source.IsGray ? 1 : 4;
                for (var y = 0; y < source.Height; y++)
                {
                    var p = (byte*)data.Scan0 + (long)y * data.Stride;
                    var q = (byte*)SourceImagePointer2 + (long)y * data.Stride;
                    for (var x = 0; x < source.Width; x++)
                        for (var c = 0; c < bytesPerPixel; c++)
                        {
                            var i = x * bytesPerPixel + c;
                            p[i] = c == 3 ? (byte)255 : (byte)Math.Max(0, Math.Min(255, Combine(p[i], q[i]) + Bias));
                        }
                }
            }
            finally
            {
                result.Unlock(data);
            }
            return result;
        }
    }

    public class Add : ArithmeticalTask
    {
        protected override int Combine(int first, int second) => first + second;
    }

    public class Subtract : ArithmeticalTask
    {
        protected override int Combine(int first, int second) => first - second;
    }

    /// <summary>
    /// first * second / 255.
    /// </summary>
    public class Multiply : ArithmeticalTask
    {
        protected override int Combine(int first, int second) => first * second / 255;
    }

    /// <summary>
    /// first / second, 255 where second is 0.
    /// </summary>
    public class Divide : ArithmeticalTask
    {
        protected override int Combine(int first, int second) => second == 0 ? 255 : first / second;
    }

    public class And : ArithmeticalTask
    {
        protected override int Combine(int first, int second) => first & second;
    }

    public class Or : ArithmeticalTask
    {
        protected override int Combine(int first, int second) => first | second;
    }

    public class Xor : ArithmeticalTask
    {
        protected override int Combine(int first, int second) => first ^ second;
    }

    /// <summary>
    /// 255 - first; the second image is not used.
    /// </summary>
    public class Complement : ArithmeticalTask
    {
        protected override int Combine(int first, int second) => 255 - first;
    }

    public class AbsOfDifference : ArithmeticalTask
    {
        protected override int Combine(int first, int second) => Math.Abs(first - second);
    }

    /// <summary>
    /// The signed difference around 128: equal bytes give 128.
    /// </summary>
    public class AbsOfDifference128 : ArithmeticalTask
    {
        protected override int Combine(int first, int second) => first - second + 128;
    }

    /// <summary>
    /// Shrinks by <see cref="DivX"/> x <see cref="DivY"/>: each result pixel is the mean of its
    /// block (edge blocks of the pixels they have). The result keeps the format.
    /// </summary>
    public class DownScale : ImageTask
    {
        public int DivX { get; set; } = 1;

        public int DivY { get; set; } = 1;

        protected override unsafe Image Process(Image source, int width, int height, bool targetIsColorImage)
        {
            var result = new Image(width, height, source.IsGray, source.Name + "_downscaled");
            var bytesPerPixel = source.IsGray ? 1 : 4;
            var s = source.Lock();
            var t = result.Lock();
            try
            {
                for (var y = 0; y < height; y++)
                    for (var x = 0; x < width; x++)
                        for (var c = 0; c < bytesPerPixel; c++)
                        {
                            int sum = 0, count = 0;
                            for (var yy = y * DivY; yy < Math.Min(source.Height, (y + 1) * DivY); yy++)
                                for (var xx = x * DivX; xx < Math.Min(source.Width, (x + 1) * DivX); xx++, count++)
                                    sum += ((byte*)s.Scan0)[(long)yy * s.Stride + xx * bytesPerPixel + c];
                            ((byte*)t.Scan0)[(long)y * t.Stride + x * bytesPerPixel + c] = (byte)(count == 0 ? 0 : sum / count);
                        }
            }
            finally
            {
                result.Unlock(t);
                source.Unlock(s);
            }
            return result;
        }
    }

    /// <summary>
    /// Marks the corners of a square (chessboard) pattern: Harris responses of the gray values
    /// that are the largest in their 7 x 7 neighbourhood and above a hundredth of the strongest
    /// are drawn as small crosses (red, or black in gray images) into a copy.
    /// </summary>
    public class FindSquarePatternCorners : ImageTask
    {
        protected override unsafe Image Process(Image source, int width, int height, bool targetIsColorImage)
        {
            int w = source.Width, h = source.Height;
            var gray = new double[w * h];
            var bytesPerPixel = source.IsGray ? 1 : 4;
            var data = source.Lock();
            try
            {
                for (var y = 0; y < h; y++)
                    for (var x = 0; x < w; x++)
                    {
                        var p = (byte*)data.Scan0 + (long)y * data.Stride + x * bytesPerPixel;
                        gray[y * w + x] = bytesPerPixel == 1 ? p[0] : (p[0] + p[1] + p[2]) / 3.0;
                    }
            }
            finally
            {
                source.Unlock(data);
            }
            var response = new double[w * h];
            for (var y = 2; y < h - 2; y++)
                for (var x = 2; x < w - 2; x++)
                {
                    double a = 0, b = 0, c = 0;
                    for (var yy = y - 1; yy <= y + 1; yy++)
                        for (var xx = x - 1; xx <= x + 1; xx++)
                        {
                            var gx = gray[yy * w + xx + 1] - gray[yy * w + xx - 1];
                            var gy = gray[(yy + 1) * w + xx] - gray[(yy - 1) * w + xx];
                            a += gx * gx;
                            b += gx * gy;
                            c += gy * gy;
                        }
                    response[y * w + x] = a * c - b * b - 0.04 * (a + c) * (a + c);
                }
            var limit = response.Max() / 100;
            var result = source.Clone(source.Name + "_corners");
            var mark = result.Lock();
            try
            {
                for (var y = 3; y < h - 3; y++)
                    for (var x = 3; x < w - 3; x++)
                    {
                        var r = response[y * w + x];
                        if (r <= limit || r <= 0)
                            continue;
                        var isMaximum = true;
                        for (var yy = y - 3; yy <= y + 3 && isMaximum; yy++)
                            for (var xx = x - 3; xx <= x + 3; xx++)
                                isMaximum &= response[yy * w + xx] <= r && (response[yy * w + xx] < r || yy * w + xx <= y * w + x);
                        if (!isMaximum)
                            continue;
                        for (var d = -2; d <= 2; d++)
                            foreach (var point in new[] { new Point(x + d, y), new Point(x, y + d) })
                            {
                                var p = (byte*)mark.Scan0 + (long)point.Y * mark.Stride + point.X * bytesPerPixel;
                                if (bytesPerPixel == 1)
                                    p[0] = 0;
                                else
                                    *(int*)p = Color.Red.ToArgb();
                            }
                    }
            }
            finally
            {
                result.Unlock(mark);
            }
            return result;
        }
    }

    /// <summary>
    /// Frequencies of the gray values (one channel) or of red, green and blue (three) in a region.
    /// </summary>
    public class Histogram
    {
        public unsafe Histogram(Bitmap bitmap, Rectangle roi)
        {
            roi.Intersect(new Rectangle(Point.Empty, bitmap.Size));
            var gray = bitmap.PixelFormat == PixelFormat.Format8bppIndexed;
            var channels = gray ? 1 : 3;
            for (var c = 0; c < channels; c++)
                Elements.Add(Enumerable.Repeat(0, 256).ToList());
            if (roi.Width <= 0 || roi.Height <= 0)
                return;
            var data = bitmap.LockBits(roi, ImageLockMode.ReadOnly, gray ? PixelFormat.Format8bppIndexed : PixelFormat.Format32bppArgb);
            try
            {
                for (var y = 0; y < roi.Height; y++)
                {
                    var p = (byte*)data.Scan0 + (long)y * data.Stride;
                    for (var x = 0; x < roi.Width; x++)
                    {
                        if (gray)
                        {
                            Elements[0][p[x]]++;
                            continue;
                        }
                        Elements[0][p[x * 4 + 2]]++;
                        Elements[1][p[x * 4 + 1]]++;
                        Elements[2][p[x * 4]]++;
                    }
                }
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }

        /// <summary>
        /// Per channel (red, green, blue or gray) the count of each value 0..255.
        /// </summary>
        public List<List<int>> Elements { get; } = new List<List<int>>();

        /// <summary>
        /// The counts of the channel as fractions of all pixels counted; null for a channel the
        /// histogram does not have.
        /// </summary>
        public double[] ToRelative(int channel)
        {
            if (channel < 0 || channel >= Elements.Count)
                return null;
            var total = Math.Max(1, Elements[channel].Sum());
            return Elements[channel].Select(count => (double)count / total).ToArray();
        }
    }

    /// <summary>
    /// Native buffers of an image.
    /// </summary>
    public static class ImageBufferExtensions
    {
        /// <summary>
        /// A 32 bit buffer holding the image; with <paramref name="alignment"/> above 0 its width is
        /// rounded up to a multiple of it (the extra columns are black).
        /// </summary>
        public static ExclusiveNativeBuffer ToBuffer(this Image image, int alignment = 0)
        {
            var width = alignment > 0 ? (image.Width + alignment - 1) / alignment * alignment : image.Width;
            var buffer = new ExclusiveNativeBuffer(image.Name ?? nameof(ToBuffer), width, image.Height);
            buffer.FromBitmap(image.Bitmap, true);
            return buffer;
        }

        /// <summary>
        /// A buffer of 1 byte per pixel for gray images, else of 4.
        /// </summary>
        public static ExclusiveNativeBuffer ToBufferUsePixelFormat(this Image image)
        {
            var buffer = new ExclusiveNativeBuffer(image.Name ?? nameof(ToBufferUsePixelFormat), image.Width, image.Height, image.IsGray ? 1 : 4);
            buffer.FromBitmap(image.Bitmap, true);
            return buffer;
        }
    }
}
