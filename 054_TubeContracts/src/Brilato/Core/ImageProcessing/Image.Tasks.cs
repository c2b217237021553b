using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using TubeContracts.Imaging;

namespace Brilato.Core.ImageProcessing
{
    /// <summary>
    /// Cropping, gray conversion, pattern matching and image tasks. In gray images the foreground
    /// is black (0), as ink on paper.
    /// </summary>
    public partial class Image : ICloneable, IImage
    {
        public Image(Bitmap bitmap) : this(bitmap, string.Empty)
        {
        }

        /// <summary>
        /// Without <paramref name="clone"/> the image takes over the bitmap when it is 8 bit gray
        /// or 32 bit BGRA; any other format is copied.
        /// </summary>
        public Image(Bitmap bitmap, bool clone)
        {
            var own = !clone && (bitmap.PixelFormat == PixelFormat.Format32bppArgb
                || bitmap.PixelFormat == PixelFormat.Format8bppIndexed && IsGrayPalette(bitmap));
            m_bitmap = own ? bitmap : Copy(bitmap);
        }

        /// <summary>
        /// Copies the part <paramref name="rectangle"/> of the bitmap.
        /// </summary>
        public Image(Bitmap bitmap, Rectangle rectangle, string name)
        {
            using (var part = bitmap.Clone(rectangle, bitmap.PixelFormat))
            {
                m_bitmap = Copy(part);
            }
            Name = name;
        }

        private static bool IsGrayPalette(Bitmap bitmap)
        {
            foreach (var c in bitmap.Palette.Entries)
                if (c.R != c.G || c.G != c.B)
                    return false;
            return true;
        }

        /// <summary>
        /// The bitmap holding the pixels (not a copy): drawing into it changes the image.
        /// </summary>
        public Bitmap Bitmap => m_bitmap;

        public Size Size => m_bitmap.Size;

        private int BytesPerPixel => IsGray ? 1 : 4;

        public object Clone()
        {
            return new Image(m_bitmap, true);
        }

        IImage IImage.Clone()
        {
            return (Image)Clone();
        }

        /// <summary>
        /// Locks the pixels until <see cref="IImage.UnLock"/>.
        /// </summary>
        IImagePointerData IImage.Lock()
        {
            return new ImagePointer(this);
        }

        void IImage.UnLock(IImagePointerData ip)
        {
            ((ImagePointer)ip).Dispose();
        }

        public Image Crop(Rectangle rectangle, string name = "")
        {
            return new Image(m_bitmap, rectangle, name);
        }

        /// <summary>
        /// Sets every byte of every pixel to <paramref name="value"/>.
        /// </summary>
        public unsafe void Clear(byte value)
        {
            var data = Lock();
            try
            {
                for (var y = 0; y < Height; y++)
                {
                    var line = (byte*)data.Scan0 + (long)y * data.Stride;
                    for (var i = 0; i < Width * BytesPerPixel; i++)
                        line[i] = value;
                }
            }
            finally
            {
                Unlock(data);
            }
        }

        /// <summary>
        /// Number of black (0) pixels of a gray image inside <paramref name="roi"/>.
        /// </summary>
        public unsafe int CountForeground(Rectangle roi)
        {
            roi.Intersect(new Rectangle(Point.Empty, Size));
            var count = 0;
            var data = Lock();
            try
            {
                for (var y = roi.Top; y < roi.Bottom; y++)
                {
                    var line = (byte*)data.Scan0 + (long)y * data.Stride;
                    for (var x = roi.Left; x < roi.Right; x++)
                        if (line[x * BytesPerPixel] == 0)
                            count++;
                }
            }
            finally
            {
                Unlock(data);
            }
            return count;
        }

        /// <summary>
        /// A 32 bit image in which the black (0) pixels of this gray image have
        /// <paramref name="color"/> and all others are transparent; <paramref name="foregroundCount"/>
        /// gives how many pixels were coloured.
        /// </summary>
        public unsafe Image ToColorMask(Color color, out int foregroundCount)
        {
            var result = new Image(Width, Height, false, string.Empty, false, false);
            foregroundCount = 0;
            var source = Lock();
            var target = result.Lock();
            try
            {
                for (var y = 0; y < Height; y++)
                {
                    var s = (byte*)source.Scan0 + (long)y * source.Stride;
                    var t = (int*)((byte*)target.Scan0 + (long)y * target.Stride);
                    for (var x = 0; x < Width; x++)
                    {
                        if (s[x * BytesPerPixel] == 0)
                        {
                            t[x] = color.ToArgb();
                            foregroundCount++;
                        }
                        else
                        {
                            t[x] = 0;
                        }
                    }
                }
            }
            finally
            {
                result.Unlock(target);
                Unlock(source);
            }
            return result;
        }

        public Image ToGray(ImageTask.ColorToGrayConversionMode mode, bool targetIsColorImage)
        {
            return ToGray(new ColorToGrayConversion { Mode = mode, TargetIsColorImage = targetIsColorImage });
        }

        public Image ToGray(ColorToGrayConversion conversion)
        {
            return conversion.Process(this, Width, Height, conversion.TargetIsColorImage);
        }

        /// <summary>
        /// A 32 bit copy whose transparency is resolved against the given background, so every
        /// pixel is opaque.
        /// </summary>
        public unsafe Bitmap ToBuffer(PdfBackground background)
        {
            var back = background == PdfBackground.WhiteBackground ? 255 : 0;
            var buffer = new Bitmap(Width, Height, PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(buffer))
            {
                g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                g.DrawImage(m_bitmap, new Rectangle(Point.Empty, Size));
            }
            var data = buffer.LockBits(new Rectangle(Point.Empty, buffer.Size), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            try
            {
                for (var y = 0; y < data.Height; y++)
                {
                    var p = (byte*)data.Scan0 + (long)y * data.Stride;
                    for (var x = 0; x < data.Width; x++, p += 4)
                    {
                        var a = p[3];
                        for (var c = 0; c < 3; c++)
                            p[c] = (byte)((p[c] * a + back * (255 - a)) / 255);
                        p[3] = 255;
                    }
                }
            }
            finally
            {
                buffer.UnlockBits(data);
            }
            return buffer;
        }

        /// <summary>
        /// Runs <paramref name="task"/> over the area <paramref name="width"/> x
        /// <paramref name="height"/> from the top left (or the task's Roi, when set). The result is
        /// a new image; with <paramref name="clone"/> it is copied back into this image, which is
        /// then the result. A task that fails gives its exception in the result and no image.
        /// </summary>
        public ImageProcessingResult RunImageTask(ImageTask task, string name, int width, int height, bool targetIsColorImage, bool clone)
        {
            var taskResult = new ImageTaskResult(task.GetType().Name);
            var watch = System.Diagnostics.Stopwatch.StartNew();
            Image result = null;
            try
            {
                result = task.Process(this, width, height, targetIsColorImage);
                if (clone && result != this)
                {
                    CopyPixelsFrom(result);
                    result.Dispose();
                    result = this;
                }
                else
                {
                    result.Name = name;
                }
            }
            catch (Exception ex)
            {
                taskResult.Exception = ex;
            }
            taskResult.ProcessingTimes.Add(watch.Elapsed);
            return new ImageProcessingResult { ProcessingResult = taskResult, ResultImage = result };
        }

        private unsafe void CopyPixelsFrom(Image other)
        {
            if (other.m_bitmap.PixelFormat != m_bitmap.PixelFormat || other.Size != Size)
                throw new InvalidOperationException("The task result differs in size or format from the image");
            var source = other.Lock();
            var target = Lock();
            try
            {
                for (var y = 0; y < Height; y++)
                    Buffer.MemoryCopy((byte*)source.Scan0 + (long)y * source.Stride, (byte*)target.Scan0 + (long)y * target.Stride, target.Stride, Width * BytesPerPixel);
            }
            finally
            {
                Unlock(target);
                other.Unlock(source);
            }
        }

        /// <summary>
        /// Finds where the part <paramref name="roi"/> of this image lies in
        /// <paramref name="searchImage"/> by the least sum of absolute differences of the first
        /// channel. The search starts at <paramref name="patternOffset"/> in the search image and
        /// moves up to <paramref name="searchRange"/> in each direction; the result is the shift
        /// from that start.
        /// </summary>
        public unsafe MatchingResult PatternMatchSAD(Image searchImage, Rectangle roi, Size searchRange, Point patternOffset)
        {
            var best = new MatchingResult();
            var bestSum = long.MaxValue;
            var pattern = Lock();
            var search = searchImage.Lock();
            try
            {
                for (var dy = -searchRange.Height; dy <= searchRange.Height; dy++)
                {
                    for (var dx = -searchRange.Width; dx <= searchRange.Width; dx++)
                    {
                        int left = patternOffset.X + dx, top = patternOffset.Y + dy;
                        if (left < 0 || top < 0 || left + roi.Width > searchImage.Width || top + roi.Height > searchImage.Height)
                            continue;
                        long sum = 0;
                        for (var y = 0; y < roi.Height && sum < bestSum; y++)
                        {
                            var p = (byte*)pattern.Scan0 + (long)(roi.Top + y) * pattern.Stride + roi.Left * BytesPerPixel;
                            var s = (byte*)search.Scan0 + (long)(top + y) * search.Stride + left * searchImage.BytesPerPixel;
                            for (var x = 0; x < roi.Width; x++)
                                sum += Math.Abs(p[x * BytesPerPixel] - s[x * searchImage.BytesPerPixel]);
                        }
                        // Equal sums keep the smaller shift.
                        if (sum < bestSum || sum == bestSum && Math.Abs(dx) + Math.Abs(dy) < Math.Abs(best.OffsetX) + Math.Abs(best.OffsetY))
                        {
                            bestSum = sum;
                            best = new MatchingResult { OffsetX = dx, OffsetY = dy };
                        }
                    }
                }
            }
            finally
            {
                searchImage.Unlock(search);
                Unlock(pattern);
            }
            return best;
        }
    }

    /// <summary>
    /// Name, duration and failure of one run of a task.
    /// </summary>
    public class ImageTaskResult
    {
        public ImageTaskResult(string taskName)
        {
            TaskName = taskName;
        }

        public string TaskName { get; }

        public List<TimeSpan> ProcessingTimes { get; set; } = new List<TimeSpan>();

        public TimeSpan ProcessingTime => TimeSpan.FromTicks(ProcessingTimes.Sum(t => t.Ticks));

        public Exception Exception { get; set; }

        public bool Succeeded => Exception == null;
    }

    /// <summary>
    /// The outcome of a task run on an image and the image it gave.
    /// </summary>
    public class ImageProcessingResult
    {
        public ImageTaskResult ProcessingResult { get; set; }

        public Image ResultImage { get; set; }
    }

    public struct MatchingResult
    {
        public int OffsetX { get; set; }

        public int OffsetY { get; set; }

        /// <summary>
        /// 1 for a perfect match.
        /// </summary>
        public double Quality { get; set; }
    }

    /// <summary>
    /// What transparent pixels become when an image is flattened.
    /// </summary>
    public enum PdfBackground
    {
        BlackBackground,
        WhiteBackground
    }
}
