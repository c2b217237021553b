using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace Brilato.Core.ImageProcessing
{
    /// <summary>
    /// Gray source to binary target: black where the gray value lies within the red thresholds,
    /// white elsewhere.
    /// </summary>
    public class Thresholding : BinaryImageTask
    {
        public ColorThresholds Thresholds { get; set; } = new ColorThresholds();

        protected override unsafe void Process(byte* source, byte* target, int stride, int width, int height, Rectangle area)
        {
            for (var y = area.Top; y < area.Bottom; y++)
                for (var x = area.Left; x < area.Right; x++)
                    target[(long)y * stride + x] = Thresholds.Red.Contains(source[(long)y * stride + x]) ? (byte)0 : (byte)255;
        }
    }

    /// <summary>
    /// 32 bit source (width * 4 bytes a line) to gray target of the given stride: a source pixel
    /// of one of <see cref="ColorsToCheck"/> sets the target to the gray value at the same index;
    /// other target pixels stay.
    /// </summary>
    public class ColorToGray : BinaryImageTask
    {
        public List<Color> ColorsToCheck { get; set; } = new List<Color>();

        public List<byte> GrayValuesToSet { get; set; } = new List<byte>();

        protected override unsafe void Process(byte* source, byte* target, int stride, int width, int height, Rectangle area)
        {
            var colors = ColorsToCheck.Select(c => c.ToArgb()).ToList();
            for (var y = area.Top; y < area.Bottom; y++)
                for (var x = area.Left; x < area.Right; x++)
                {
                    var index = colors.IndexOf(((int*)source)[(long)y * width + x]);
                    if (index >= 0)
                        target[(long)y * stride + x] = GrayValuesToSet[index];
                }
        }
    }

    /// <summary>
    /// A source gray value of <see cref="GrayValuesToCheck"/> sets the target to the value at the
    /// same index of <see cref="GrayValuesToSet"/>; with <see cref="CheckTargetPixelForBackground"/>
    /// only where the target is background (255).
    /// </summary>
    public class GrayToGray : BinaryImageTask
    {
        public bool CheckTargetPixelForBackground { get; set; }

        public List<byte> GrayValuesToCheck { get; set; } = new List<byte>();

        public List<byte> GrayValuesToSet { get; set; } = new List<byte>();

        protected override unsafe void Process(byte* source, byte* target, int stride, int width, int height, Rectangle area)
        {
            for (var y = area.Top; y < area.Bottom; y++)
                for (var x = area.Left; x < area.Right; x++)
                {
                    var i = (long)y * stride + x;
                    var index = GrayValuesToCheck.IndexOf(source[i]);
                    if (index >= 0 && (!CheckTargetPixelForBackground || target[i] == 255))
                        target[i] = GrayValuesToSet[index];
                }
        }
    }

    /// <summary>
    /// Draws the source image (gray or 32 bit, by its stride) opaque into a 32 bit target, tints
    /// the foreground (black) pixels of the gray result image with the first overlay color by
    /// <see cref="OverlayOpaqueness"/> times the transparency, and puts every non-white pixel of
    /// the 32 bit <see cref="PixelMap"/> on top.
    /// </summary>
    public class OverlayFromThreshold : BinaryImageTask
    {
        private readonly byte transparency;

        public OverlayFromThreshold(Color[] overlayColors, byte transparency, double overlayOpaqueness)
        {
            OverlayColors = overlayColors;
            this.transparency = transparency;
            OverlayOpaqueness = overlayOpaqueness;
        }

        public IntPtr ResultImagePointer { get; set; }

        public double OverlayOpaqueness { get; set; }

        public Color[] OverlayColors { get; set; }

        public IntPtr PixelMap { get; set; }

        protected override unsafe void Process(byte* source, byte* target, int stride, int width, int height, Rectangle area)
        {
            var bytesPerPixel = stride >= width * 4 ? 4 : 1;
            var grayStride = (width + 3) & ~3;
            var alpha = OverlayOpaqueness * transparency / 255.0;
            var tint = OverlayColors[0];
            for (var y = area.Top; y < area.Bottom; y++)
                for (var x = area.Left; x < area.Right; x++)
                {
                    var s = source + (long)y * stride + x * bytesPerPixel;
                    var color = bytesPerPixel == 1 ? Color.FromArgb(s[0], s[0], s[0]) : Color.FromArgb(s[2], s[1], s[0]);
                    if (ResultImagePointer != IntPtr.Zero && ((byte*)ResultImagePointer)[(long)y * grayStride + x] == 0)
                        color = ImageTask.CalculateOverlayPixel(color, tint, alpha, 1 - alpha);
                    if (PixelMap != IntPtr.Zero)
                    {
                        var drawn = ((int*)PixelMap)[(long)y * width + x];
                        if (drawn != Color.White.ToArgb())
                            color = Color.FromArgb(drawn);
                    }
                    ((int*)target)[(long)y * width + x] = Color.FromArgb(255, color).ToArgb();
                }
        }
    }

    /// <summary>
    /// Copies the Roi of the source (gray or 32 bit, by its stride) to the target, moved by
    /// <see cref="TargetImageOffset"/> and cut to <see cref="TargetImageSize"/>.
    /// </summary>
    public class CopyImagePart : BinaryImageTask
    {
        public Size TargetImageSize { get; set; }

        public Point TargetImageOffset { get; set; }

        protected override unsafe void Process(byte* source, byte* target, int stride, int width, int height, Rectangle area)
        {
            var bytesPerPixel = stride >= width * 4 ? 4 : 1;
            for (var y = area.Top; y < area.Bottom; y++)
                for (var x = area.Left; x < area.Right; x++)
                {
                    int tx = x + TargetImageOffset.X, ty = y + TargetImageOffset.Y;
                    if (tx < 0 || ty < 0 || tx >= TargetImageSize.Width || ty >= TargetImageSize.Height)
                        continue;
                    for (var c = 0; c < bytesPerPixel; c++)
                        target[(long)ty * stride + tx * bytesPerPixel + c] = source[(long)y * stride + x * bytesPerPixel + c];
                }
        }
    }

    /// <summary>
    /// Timing of one run of a <see cref="ParallelTaskManager{T}"/>.
    /// </summary>
    public class ParallelTaskResult
    {
        public int NumberOfTasks { get; set; }

        public string TaskName { get; set; }

        public double MillisecondsElapsedParallel { get; set; }

        /// <summary>
        /// The sum of the single task times.
        /// </summary>
        public double MillisecondsElapsedSequential { get; set; }
    }

    /// <summary>
    /// Splits the image into tilesX x tilesY tiles, one task each (its Roi), and runs them in
    /// parallel.
    /// </summary>
    public class ParallelTaskManager<T> where T : BinaryImageTask, new()
    {
        public ParallelTaskManager(int tilesX, int tilesY, int width, int height)
        {
            for (var ty = 0; ty < tilesY; ty++)
                for (var tx = 0; tx < tilesX; tx++)
                {
                    int left = width * tx / tilesX, top = height * ty / tilesY;
                    Tasks.Add(new T { Roi = Rectangle.FromLTRB(left, top, width * (tx + 1) / tilesX, height * (ty + 1) / tilesY) });
                }
        }

        public List<T> Tasks { get; } = new List<T>();

        /// <summary>
        /// A failing task's exception is thrown again once all tasks ended.
        /// </summary>
        public ParallelTaskResult Process(IntPtr source, IntPtr target, int stride, int width, int height)
        {
            var watch = Stopwatch.StartNew();
            var results = new ImageTaskResult[Tasks.Count];
            Parallel.For(0, Tasks.Count, i => results[i] = Tasks[i].Run(source, target, stride, width, height));
            watch.Stop();
            var failed = results.FirstOrDefault(r => !r.Succeeded);
            if (failed != null)
                throw new InvalidOperationException($"{failed.TaskName} failed", failed.Exception);
            return new ParallelTaskResult
            {
                NumberOfTasks = Tasks.Count,
                TaskName = typeof(T).Name,
                MillisecondsElapsedParallel = watch.Elapsed.TotalMilliseconds,
                MillisecondsElapsedSequential = results.Sum(r => r.ProcessingTime.TotalMilliseconds)
            };
        }
    }
}
