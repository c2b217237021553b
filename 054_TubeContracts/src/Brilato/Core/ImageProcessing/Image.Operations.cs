using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using TubeContracts.Inspection.Buffers;

namespace Brilato.Core.ImageProcessing
{
    /// <summary>
    /// Filters, thresholds and copies of the image tool. They work per channel (gray, or blue,
    /// green and red) and give a new image of the same format unless told otherwise; binary
    /// results are 8 bit gray with the foreground black (0) and the background white (255).
    /// </summary>
    public partial class Image
    {
        public enum RankOrderProcessingType
        {
            Median,
            Minimum,
            Maximum,

            /// <summary>Only a pixel that is the darkest or brightest of its window (an impulse) is replaced by the window's median.</summary>
            AdaptiveLog,

            /// <summary>Adaptive median: the window grows from 3 up to the kernel size until its median is no impulse.</summary>
            AdaptiveComplex
        }

        public enum NeighborhoodRelation
        {
            Four,
            Eight
        }

        /// <summary>
        /// Copies the pixels of a native buffer; <paramref name="transparency"/> keeps its alpha.
        /// </summary>
        public Image(IExclusiveNativeBuffer buffer, bool transparency = false)
            : this(buffer.ToBitmap(true, null, null, transparency, true), false)
        {
        }

        public string Name { get; set; }

        /// <summary>
        /// The file the image was loaded from, else null.
        /// </summary>
        public string FileName { get; private set; }

        public Rectangle Domain => new Rectangle(Point.Empty, Size);

        public Image Clone(string name)
        {
            return new Image(m_bitmap, true) { Name = name };
        }

        /// <summary>
        /// Copies <paramref name="rectangle"/> into a bitmap of <paramref name="format"/>.
        /// </summary>
        public Image Crop(Rectangle rectangle, PixelFormat format, string name)
        {
            return new Image(m_bitmap.Clone(rectangle, format), false) { Name = name };
        }

        public Image ToGray(ImageTask.ColorToGrayConversionMode convertMode = ImageTask.ColorToGrayConversionMode.LuminanceLinear)
        {
            var gray = ToGray(convertMode, false);
            gray.Name = Name;
            return gray;
        }

        /// <summary>
        /// Enlarges <paramref name="roi"/> by <paramref name="scale"/>, each pixel repeated
        /// (nearest neighbour), into an 8 bit gray image; color pixels give the mean of their channels.
        /// </summary>
        public Image Upsample(Rectangle roi, Size scale)
        {
            var planes = ToPlanes();
            var result = new Image(roi.Width * scale.Width, roi.Height * scale.Height, true, Name + "_upsampled");
            var target = new byte[result.Width * result.Height];
            for (var y = 0; y < result.Height; y++)
                for (var x = 0; x < result.Width; x++)
                {
                    var i = (roi.Top + y / scale.Height) * Width + roi.Left + x / scale.Width;
                    target[y * result.Width + x] = (byte)(planes.Length == 1 ? planes[0][i] : (planes[0][i] + planes[1][i] + planes[2][i]) / 3);
                }
            result.FromPlanes(new[] { target });
            return result;
        }

        /// <summary>
        /// Mean of the <paramref name="kernelSize"/> x <paramref name="kernelSize"/> window; at the
        /// border only the pixels inside the image count.
        /// </summary>
        public Image CreateSmoothImage(int kernelSize)
        {
            return Filter(kernelSize, (window, centre) => (byte)((window.Sum(v => v) + window.Count / 2) / window.Count));
        }

        public Image CreateRankImage(RankOrderProcessingType type, int kernelSize)
        {
            switch (type)
            {
                case RankOrderProcessingType.Minimum:
                    return Filter(kernelSize, (window, centre) => window.Min());
                case RankOrderProcessingType.Maximum:
                    return Filter(kernelSize, (window, centre) => window.Max());
                case RankOrderProcessingType.AdaptiveLog:
                    return Filter(kernelSize, (window, centre) => centre == window.Min() || centre == window.Max() ? Median(window) : centre);
                case RankOrderProcessingType.AdaptiveComplex:
                    return AdaptiveMedian(kernelSize);
                default:
                    return Filter(kernelSize, (window, centre) => Median(window));
            }
        }

        /// <summary>
        /// Sobel gradient magnitude per channel, limited to 255; the outermost pixels are 0.
        /// </summary>
        public Image CreateEdgeImage()
        {
            var planes = ToPlanes();
            var result = new byte[planes.Length][];
            for (var c = 0; c < planes.Length; c++)
            {
                var p = planes[c];
                var r = result[c] = new byte[p.Length];
                for (var y = 1; y < Height - 1; y++)
                    for (var x = 1; x < Width - 1; x++)
                    {
                        var i = y * Width + x;
                        int gx = p[i - Width + 1] + 2 * p[i + 1] + p[i + Width + 1] - p[i - Width - 1] - 2 * p[i - 1] - p[i + Width - 1];
                        int gy = p[i + Width - 1] + 2 * p[i + Width] + p[i + Width + 1] - p[i - Width - 1] - 2 * p[i - Width] - p[i - Width + 1];
                        r[i] = (byte)Math.Min(255, (int)Math.Sqrt(gx * gx + gy * gy));
                    }
            }
            return NewFromPlanes(result, Name + "_edges");
        }

        /// <summary>
        /// The boundary of the black objects: a black pixel stays black when one of its neighbours
        /// (4 or 8 connected) is white or outside the image; everything else becomes white.
        /// </summary>
        public Image BoundaryTracing(NeighborhoodRelation relation)
        {
            var p = ToPlanes()[0];
            var result = new byte[p.Length];
            int[] dx = { 1, -1, 0, 0, 1, 1, -1, -1 }, dy = { 0, 0, 1, -1, 1, -1, 1, -1 };
            var neighbours = relation == NeighborhoodRelation.Four ? 4 : 8;
            for (var y = 0; y < Height; y++)
                for (var x = 0; x < Width; x++)
                {
                    var boundary = false;
                    if (p[y * Width + x] == 0)
                        for (var n = 0; n < neighbours && !boundary; n++)
                        {
                            int nx = x + dx[n], ny = y + dy[n];
                            boundary = nx < 0 || ny < 0 || nx >= Width || ny >= Height || p[ny * Width + nx] != 0;
                        }
                    result[y * Width + x] = boundary ? (byte)0 : (byte)255;
                }
            return NewFromPlanes(new[] { result }, Name + "_boundary");
        }

        public Image Threshold(byte minimum, byte maximum)
        {
            return Threshold(new ColorThresholds(minimum, maximum));
        }

        /// <summary>
        /// Black where the pixel lies within the thresholds (gray images: the red ones; color
        /// images: all three channels), white elsewhere.
        /// </summary>
        public Image Threshold(ColorThresholds thresholds)
        {
            var inside = Inside(thresholds, Domain);
            return NewFromPlanes(new[] { inside.Select(i => i ? (byte)0 : (byte)255).ToArray() }, Name + "_threshold");
        }

        /// <summary>
        /// Clears <paramref name="overlay"/> (32 bit, the size of the image) to transparent and
        /// paints the pixels of <paramref name="roi"/> within the thresholds in <paramref name="color"/>.
        /// </summary>
        public unsafe void ApplyThresholds(Bitmap overlay, Rectangle roi, ColorThresholds thresholds, Color color)
        {
            roi.Intersect(Domain);
            var inside = Inside(thresholds, roi);
            var data = overlay.LockBits(new Rectangle(Point.Empty, overlay.Size), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                for (var y = 0; y < overlay.Height; y++)
                {
                    var line = (int*)((byte*)data.Scan0 + (long)y * data.Stride);
                    for (var x = 0; x < overlay.Width; x++)
                        line[x] = roi.Contains(x, y) && inside[y * Width + x] ? color.ToArgb() : 0;
                }
            }
            finally
            {
                overlay.UnlockBits(data);
            }
        }

        /// <summary>
        /// Runs <paramref name="task"/> on this 8 bit gray image into a new one that starts as a
        /// copy of it.
        /// </summary>
        public ImageProcessingResult RunBinaryTask(BinaryImageTask task, string name)
        {
            if (!IsGray)
            {
                var failed = new ImageTaskResult(task.TaskName) { Exception = new InvalidOperationException("Binary tasks need an 8 bit gray image.") };
                return new ImageProcessingResult { ProcessingResult = failed };
            }
            var result = Clone(name);
            var source = Lock();
            var target = result.Lock();
            try
            {
                return new ImageProcessingResult { ProcessingResult = task.Run(source.Scan0, target.Scan0, source.Stride, Width, Height), ResultImage = result };
            }
            finally
            {
                result.Unlock(target);
                Unlock(source);
            }
        }

        /// <summary>
        /// Mirrors the image in place left to right.
        /// </summary>
        public void MirrorX()
        {
            Mirror(true);
        }

        /// <summary>
        /// Mirrors the image in place top to bottom.
        /// </summary>
        public void MirrorY()
        {
            Mirror(false);
        }

        /// <summary>
        /// False when size or format differ. Else <paramref name="differences"/> counts the pixels
        /// that differ in any byte and <paramref name="difference"/> shows them black on white.
        /// </summary>
        public unsafe bool Compare(Image other, out int differences, out Image difference)
        {
            differences = 0;
            difference = null;
            if (other.Size != Size || other.m_bitmap.PixelFormat != m_bitmap.PixelFormat)
                return false;
            var map = new byte[Width * Height];
            var a = Lock();
            var b = other.Lock();
            try
            {
                for (var y = 0; y < Height; y++)
                {
                    var pa = (byte*)a.Scan0 + (long)y * a.Stride;
                    var pb = (byte*)b.Scan0 + (long)y * b.Stride;
                    for (var x = 0; x < Width; x++)
                    {
                        var same = true;
                        for (var c = 0; c < BytesPerPixel; c++)
                            same &= pa[x * BytesPerPixel + c] == pb[x * BytesPerPixel + c];
                        map[y * Width + x] = same ? (byte)255 : (byte)0;
                        differences += same ? 0 : 1;
                    }
                }
            }
            finally
            {
                other.Unlock(b);
                Unlock(a);
            }
            difference = NewFromPlanes(new[] { map }, Name + "_difference");
            return true;
        }

        /// <summary>
        /// Copies <paramref name="image"/> into <paramref name="rectangle"/>, cut to both images;
        /// pixels of the same format are copied as they are.
        /// </summary>
        public unsafe void DrawImage(Image image, Rectangle rectangle)
        {
            if (image.m_bitmap.PixelFormat != m_bitmap.PixelFormat)
            {
                using (var g = Graphics.FromImage(m_bitmap))
                {
                    g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                    g.DrawImage(image.Bitmap, rectangle, new Rectangle(Point.Empty, rectangle.Size), GraphicsUnit.Pixel);
                }
                return;
            }
            var area = Rectangle.Intersect(rectangle, Domain);
            area.Width = Math.Min(area.Width, image.Width - (area.Left - rectangle.Left));
            area.Height = Math.Min(area.Height, image.Height - (area.Top - rectangle.Top));
            if (area.Width <= 0 || area.Height <= 0)
                return;
            var source = image.Lock();
            var target = Lock();
            try
            {
                for (var y = area.Top; y < area.Bottom; y++)
                {
                    var s = (byte*)source.Scan0 + (long)(y - rectangle.Top) * source.Stride + (area.Left - rectangle.Left) * BytesPerPixel;
                    var t = (byte*)target.Scan0 + (long)y * target.Stride + area.Left * BytesPerPixel;
                    Buffer.MemoryCopy(s, t, area.Width * BytesPerPixel, area.Width * BytesPerPixel);
                }
            }
            finally
            {
                Unlock(target);
                image.Unlock(source);
            }
        }

        /// <summary>
        /// Draws <paramref name="image"/> over the whole of this color image, blended by its alpha.
        /// </summary>
        public void DrawImage(Image image)
        {
            using (var g = Graphics.FromImage(m_bitmap))
            {
                g.DrawImage(image.Bitmap, Domain);
            }
        }

        /// <summary>
        /// The mean gray value of each colour channel (one value for a gray image).
        /// </summary>
        public unsafe double[] CalculateAverageGrayValue()
        {
            var channels = Math.Min(3, BytesPerPixel);
            var sums = new double[channels];
            var data = Lock();
            try
            {
                for (var y = 0; y < Height; y++)
                {
                    var line = (byte*)data.Scan0 + (long)y * data.Stride;
                    for (var x = 0; x < Width; x++)
                        for (var c = 0; c < channels; c++)
                            sums[c] += line[x * BytesPerPixel + c];
                }
            }
            finally
            {
                Unlock(data);
            }
            return sums.Select(s => s / ((double)Width * Height)).ToArray();
        }

        /// <summary>
        /// Turns signed bytes (-128..127) into unsigned ones (0..255) in place; alpha stays.
        /// </summary>
        public unsafe void ToUnsigned()
        {
            var data = Lock();
            try
            {
                for (var y = 0; y < Height; y++)
                {
                    var line = (byte*)data.Scan0 + (long)y * data.Stride;
                    for (var x = 0; x < Width; x++)
                        for (var c = 0; c < Math.Min(3, BytesPerPixel); c++)
                            line[x * BytesPerPixel + c] ^= 0x80;
                }
            }
            finally
            {
                Unlock(data);
            }
        }

        private bool[] Inside(ColorThresholds thresholds, Rectangle roi)
        {
            var planes = ToPlanes();
            var inside = new bool[Width * Height];
            for (var y = roi.Top; y < roi.Bottom; y++)
                for (var x = roi.Left; x < roi.Right; x++)
                {
                    var i = y * Width + x;
                    inside[i] = planes.Length == 1
                        ? thresholds.Red.Contains(planes[0][i])
                        : thresholds.Red.Contains(planes[2][i]) && thresholds.Green.Contains(planes[1][i]) && thresholds.Blue.Contains(planes[0][i]);
                }
            return inside;
        }

        private unsafe void Mirror(bool leftToRight)
        {
            var data = Lock();
            try
            {
                var line = new byte[Width * BytesPerPixel];
                var other = new byte[line.Length];
                var count = leftToRight ? Height : Height / 2;
                for (var y = 0; y < count; y++)
                {
                    var p = (byte*)data.Scan0 + (long)y * data.Stride;
                    if (leftToRight)
                    {
                        for (var x = 0; x < Width / 2; x++)
                            for (var c = 0; c < BytesPerPixel; c++)
                            {
                                var l = x * BytesPerPixel + c;
                                var r = (Width - 1 - x) * BytesPerPixel + c;
                                var v = p[l];
                                p[l] = p[r];
                                p[r] = v;
                            }
                        continue;
                    }
                    var q = (byte*)data.Scan0 + (long)(Height - 1 - y) * data.Stride;
                    System.Runtime.InteropServices.Marshal.Copy((IntPtr)p, line, 0, line.Length);
                    System.Runtime.InteropServices.Marshal.Copy((IntPtr)q, other, 0, other.Length);
                    System.Runtime.InteropServices.Marshal.Copy(other, 0, (IntPtr)p, other.Length);
                    System.Runtime.InteropServices.Marshal.Copy(line, 0, (IntPtr)q, line.Length);
                }
            }
            finally
            {
                Unlock(data);
            }
        }

        private Image Filter(int kernelSize, Func<List<byte>, byte, byte> reduce)
        {
            var planes = ToPlanes();
            var result = new byte[planes.Length][];
            var half = kernelSize / 2;
            var window = new List<byte>(kernelSize * kernelSize);
            for (var c = 0; c < planes.Length; c++)
            {
                result[c] = new byte[planes[c].Length];
                for (var y = 0; y < Height; y++)
                    for (var x = 0; x < Width; x++)
                    {
                        Window(planes[c], x, y, half, window);
                        result[c][y * Width + x] = reduce(window, planes[c][y * Width + x]);
                    }
            }
            return NewFromPlanes(result, Name);
        }

        private Image AdaptiveMedian(int kernelSize)
        {
            var planes = ToPlanes();
            var result = new byte[planes.Length][];
            var window = new List<byte>(kernelSize * kernelSize);
            for (var c = 0; c < planes.Length; c++)
            {
                result[c] = (byte[])planes[c].Clone();
                for (var y = 0; y < Height; y++)
                    for (var x = 0; x < Width; x++)
                        for (var half = 1; half <= Math.Max(1, kernelSize / 2); half++)
                        {
                            Window(planes[c], x, y, half, window);
                            byte median = Median(window), min = window.Min(), max = window.Max();
                            if (median > min && median < max)
                            {
                                var v = planes[c][y * Width + x];
                                result[c][y * Width + x] = v > min && v < max ? v : median;
                                break;
                            }
                            if (half >= kernelSize / 2)
                                result[c][y * Width + x] = median;
                        }
            }
            return NewFromPlanes(result, Name);
        }

        private void Window(byte[] plane, int x, int y, int half, List<byte> window)
        {
            window.Clear();
            for (var yy = Math.Max(0, y - half); yy <= Math.Min(Height - 1, y + half); yy++)
                for (var xx = Math.Max(0, x - half); xx <= Math.Min(Width - 1, x + half); xx++)
                    window.Add(plane[yy * Width + xx]);
        }

        private static byte Median(List<byte> window)
        {
            var sorted = window.OrderBy(v => v).ToList();
            return sorted[sorted.Count / 2];
        }

        /// <summary>
        /// The gray plane, or the blue, green and red planes of a color image.
        /// </summary>
        private unsafe byte[][] ToPlanes()
        {
            var count = IsGray ? 1 : 3;
            var planes = Enumerable.Range(0, count).Select(_ => new byte[Width * Height]).ToArray();
            var data = Lock();
            try
            {
                for (var y = 0; y < Height; y++)
                {
                    var line = (byte*)data.Scan0 + (long)y * data.Stride;
                    for (var x = 0; x < Width; x++)
                        for (var c = 0; c < count; c++)
                            planes[c][y * Width + x] = line[x * BytesPerPixel + c];
                }
            }
            finally
            {
                Unlock(data);
            }
            return planes;
        }

        /// <summary>
        /// Writes planes back; a single plane into a color image sets blue, green and red. Alpha
        /// becomes opaque.
        /// </summary>
        private unsafe void FromPlanes(byte[][] planes)
        {
            var data = Lock();
            try
            {
                for (var y = 0; y < Height; y++)
                {
                    var line = (byte*)data.Scan0 + (long)y * data.Stride;
                    for (var x = 0; x < Width; x++)
                    {
                        if (IsGray)
                        {
                            line[x] = planes[0][y * Width + x];
                            continue;
                        }
                        for (var c = 0; c < 3; c++)
                            line[x * 4 + c] = planes[Math.Min(c, planes.Length - 1)][y * Width + x];
                        line[x * 4 + 3] = 255;
                    }
                }
            }
            finally
            {
                Unlock(data);
            }
        }

        private Image NewFromPlanes(byte[][] planes, string name)
        {
            var result = new Image(Width, Height, planes.Length == 1, name);
            result.FromPlanes(planes);
            return result;
        }
    }

    /// <summary>
    /// Inclusive range of one channel.
    /// </summary>
    public class ColorThreshold
    {
        public byte Minimum { get; set; }

        public byte Maximum { get; set; } = 255;

        public bool Contains(byte value)
        {
            return value >= Minimum && value <= Maximum;
        }
    }

    /// <summary>
    /// Ranges of red, green and blue; gray images use <see cref="Red"/>.
    /// </summary>
    public class ColorThresholds
    {
        public ColorThresholds()
        {
        }

        public ColorThresholds(byte minimum, byte maximum)
        {
            Red = new ColorThreshold { Minimum = minimum, Maximum = maximum };
            Green = new ColorThreshold { Minimum = minimum, Maximum = maximum };
            Blue = new ColorThreshold { Minimum = minimum, Maximum = maximum };
        }

        public ColorThreshold Red { get; set; } = new ColorThreshold();

        public ColorThreshold Green { get; set; } = new ColorThreshold();

        public ColorThreshold Blue { get; set; } = new ColorThreshold();
    }
}
