using System;
using System.Drawing;
using System.Linq;

namespace Brilato.Core.ImageProcessing
{
    /// <summary>
    /// Finds the area of a stripe best suited for averaging: the search area (image less the
    /// margins) is split into grid elements, and the element with the most structure (highest
    /// standard deviation of the gray values) wins. With <see cref="DoOptimizeXPosition"/> the area
    /// then moves, within <see cref="SearchWidthForXPositionImprovement"/> around it, to the
    /// position nearest the image middle that keeps at least (1 - AllowedQualityLossPercentage) of
    /// its quality.
    /// </summary>
    public class AreaDetectAveraging : ImageTask
    {
        private Rectangle searchArea;
        private Size gridSize;
        private int bytesPerPixel = 4;
        private double[] referenceProfile;

        public bool DoOptimizeXPosition { get; set; }

        public int SearchWidthForXPositionImprovement { get; set; } = 256;

        /// <summary>
        /// A fraction: 0.05 allows 5 % less quality.
        /// </summary>
        public double AllowedQualityLossPercentage { get; set; }

        public AreaDetectAveragingResult Result { get; } = new AreaDetectAveragingResult();

        public void Initialize(int marginLeft, int marginTop, int marginRight, int marginBottom, Size gridElementSize, int imageWidth, int imageHeight, bool isGray)
        {
            searchArea = Rectangle.FromLTRB(marginLeft, marginTop, imageWidth - marginRight, imageHeight - marginBottom);
            gridSize = gridElementSize;
            bytesPerPixel = isGray ? 1 : 4;
        }

        /// <summary>
        /// Searches the image memory (<see cref="Initialize"/> gave its format).
        /// </summary>
        public unsafe void Run(IntPtr image, int stride, int width, int height)
        {
            var area = Rectangle.Intersect(searchArea, new Rectangle(0, 0, width, height));
            var best = Rectangle.Empty;
            var bestQuality = -1.0;
            for (var y = area.Top; y + gridSize.Height <= area.Bottom; y += gridSize.Height)
                for (var x = area.Left; x + gridSize.Width <= area.Right; x += gridSize.Width)
                {
                    var element = new Rectangle(x, y, gridSize.Width, gridSize.Height);
                    var quality = Quality(image, stride, element);
                    if (quality > bestQuality)
                    {
                        bestQuality = quality;
                        best = element;
                    }
                }
            if (DoOptimizeXPosition && !best.IsEmpty)
            {
                var middle = width / 2 - best.Width / 2;
                var from = Math.Max(area.Left, best.X - SearchWidthForXPositionImprovement / 2);
                var to = Math.Min(area.Right - best.Width, best.X + SearchWidthForXPositionImprovement / 2);
                foreach (var x in Enumerable.Range(from, Math.Max(0, to - from + 1)).OrderBy(x => Math.Abs(x - middle)))
                {
                    var moved = new Rectangle(x, best.Y, best.Width, best.Height);
                    var quality = Quality(image, stride, moved);
                    if (quality >= bestQuality * (1 - AllowedQualityLossPercentage))
                    {
                        best = moved;
                        bestQuality = quality;
                        break;
                    }
                }
            }
            Result.BestMatchingArea = best;
            Result.Quality = bestQuality;
            referenceProfile = best.IsEmpty ? null : Profile(image, stride, best, best.Height);
        }

        /// <summary>
        /// Correlation (0..1) of the row means of the best area in this image, over its first
        /// <paramref name="lines"/> lines at most, with those of the image searched last; NaN when
        /// there is no area or a profile is flat.
        /// </summary>
        public double CheckSimilarity(IntPtr image, int stride, int width, int lines)
        {
            if (referenceProfile == null)
                return double.NaN;
            var count = Math.Min(lines, referenceProfile.Length);
            var current = Profile(image, stride, Result.BestMatchingArea, count);
            var reference = referenceProfile.Take(count).ToArray();
            double meanA = current.Average(), meanB = reference.Average();
            double ab = 0, aa = 0, bb = 0;
            for (var i = 0; i < count; i++)
            {
                ab += (current[i] - meanA) * (reference[i] - meanB);
                aa += (current[i] - meanA) * (current[i] - meanA);
                bb += (reference[i] - meanB) * (reference[i] - meanB);
            }
            return aa == 0 || bb == 0 ? double.NaN : Math.Max(0, ab / Math.Sqrt(aa * bb));
        }

        protected override Image Process(Image source, int width, int height, bool targetIsColorImage)
        {
            var data = source.Lock();
            try
            {
                Run(data.Scan0, data.Stride, source.Width, source.Height);
            }
            finally
            {
                source.Unlock(data);
            }
            return source.Clone(source.Name);
        }

        private unsafe double Gray(IntPtr image, int stride, int x, int y)
        {
            var p = (byte*)image + (long)y * stride + x * bytesPerPixel;
            return bytesPerPixel == 1 ? p[0] : (p[0] + p[1] + p[2]) / 3.0;
        }

        private double Quality(IntPtr image, int stride, Rectangle element)
        {
            double sum = 0, squares = 0;
            for (var y = element.Top; y < element.Bottom; y++)
                for (var x = element.Left; x < element.Right; x++)
                {
                    var g = Gray(image, stride, x, y);
                    sum += g;
                    squares += g * g;
                }
            var n = element.Width * element.Height;
            return Math.Sqrt(Math.Max(0, squares / n - sum / n * (sum / n)));
        }

        private double[] Profile(IntPtr image, int stride, Rectangle area, int lines)
        {
            return Enumerable.Range(area.Top, Math.Max(0, lines)).Select(y => Enumerable.Range(area.Left, area.Width).Average(x => Gray(image, stride, x, y))).ToArray();
        }
    }

    public class AreaDetectAveragingResult
    {
        public Rectangle BestMatchingArea { get; set; }

        /// <summary>
        /// Standard deviation of the gray values of the area.
        /// </summary>
        public double Quality { get; set; }
    }
}
