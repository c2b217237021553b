using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using TubeContracts.Configuration;
using TubeContracts.Enums;

namespace Brilato.Core.GrayValueProfile
{
    /// <summary>
    /// Gray value profile along the lines of a region: one value per column, from the lines of
    /// the region as the evaluation mode says, and the edges (brightness steps) on it.
    /// </summary>
    public class GrayValueProfile1DHorizontal
    {
        private readonly Rectangle m_Region;
        private Edge[] m_Edges = new Edge[0];

        public GrayValueProfile1DHorizontal(Rectangle region)
        {
            m_Region = region;
        }

        /// <summary>
        /// Builds the profile of the region in a 32 bit image and finds its edges: each local
        /// maximum of the gradient magnitude of at least MinimumGradientPerEdgePixel; of two edges
        /// closer than minimumEdgeDistance pixels only the stronger one counts. The profile, when
        /// a list is given, receives the (filtered) profile values.
        /// </summary>
        public void Process(Bitmap image, IEdgeDetectionSettings settings, GrayValueProfileEvaluationMode evaluationMode, int minimumEdgeDistance, List<double> profile)
        {
            var region = Rectangle.Intersect(m_Region, new Rectangle(Point.Empty, image.Size));
            var values = Filter(ReadProfile(image, region, settings.ColorChannel, evaluationMode), settings.FilterType);
            profile?.AddRange(values);

            // gradient[i] lies between profile values i and i + 1.
            var gradient = new double[Math.Max(0, values.Length - 1)];
            for (int i = 0; i < gradient.Length; i++)
            {
                gradient[i] = values[i + 1] - values[i];
            }

            var candidates = new List<Edge>();
            for (int i = 0; i < gradient.Length; i++)
            {
                double magnitude = Math.Abs(gradient[i]);
                bool isPeak = (i == 0 || magnitude > Math.Abs(gradient[i - 1])) && (i == gradient.Length - 1 || magnitude >= Math.Abs(gradient[i + 1]));
                if (isPeak && magnitude >= settings.MinimumGradientPerEdgePixel)
                {
                    candidates.Add(new Edge(i + 0.5 + SubPixelShift(gradient, i, settings.EdgeDetectionMethod), gradient[i]));
                }
            }

            var edges = new List<Edge>();
            foreach (var edge in candidates.OrderByDescending(e => Math.Abs(e.Gradient)))
            {
                if (edges.All(e => Math.Abs(e.Position - edge.Position) >= minimumEdgeDistance))
                {
                    edges.Add(edge);
                }
            }

            m_Edges = edges.OrderBy(e => e.Position).ToArray();
        }

        /// <summary>
        /// The edges of the last <see cref="Process"/>, from left to right.
        /// </summary>
        public Edge[] GetEdges()
        {
            return m_Edges;
        }

        private static double[] ReadProfile(Bitmap image, Rectangle region, GrayValueProfileChannelIndex channel, GrayValueProfileEvaluationMode mode)
        {
            var result = new double[region.Width];
            if (region.Width == 0 || region.Height == 0)
            {
                return result;
            }

            var data = image.LockBits(region, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                var line = new int[region.Width];
                var lines = new double[region.Height][];
                for (int y = 0; y < region.Height; y++)
                {
                    Marshal.Copy(data.Scan0 + y * data.Stride, line, 0, region.Width);
                    lines[y] = line.Select(p => Value(p, channel)).ToArray();
                }

                int center = region.Height / 2;
                int above = Math.Max(0, center - 1);
                int below = Math.Min(region.Height - 1, center + 1);
                for (int x = 0; x < region.Width; x++)
                {
                    switch (mode)
                    {
                        case GrayValueProfileEvaluationMode.CenterOnly:
                            result[x] = lines[center][x];
                            break;
                        case GrayValueProfileEvaluationMode.CenterWithAverageOfNeighbors:
                            result[x] = (lines[center][x] + (lines[above][x] + lines[below][x]) / 2) / 2;
                            break;
                        case GrayValueProfileEvaluationMode.CenterWithMedianOfNeighbors:
                            result[x] = new[] { lines[above][x], lines[center][x], lines[below][x] }.OrderBy(v => v).ElementAt(1);
                            break;
                        default:
                            result[x] = lines.Average(l => l[x]);
                            break;
                    }
                }
            }
            finally
            {
                image.UnlockBits(data);
            }

            return result;
        }

        private static double Value(int argb, GrayValueProfileChannelIndex channel)
        {
            int red = (argb >> 16) & 0xFF, green = (argb >> 8) & 0xFF, blue = argb & 0xFF;
            switch (channel)
            {
                case GrayValueProfileChannelIndex.Red:
                    return red;
                case GrayValueProfileChannelIndex.Green:
                    return green;
                case GrayValueProfileChannelIndex.Blue:
                    return blue;
                default:
                    return (red + green + blue) / 3.0;
            }
        }

        /// <summary>
        /// Gauss [1 2 1] / 4 or average [1 1 1] / 3; the end values are kept.
        /// </summary>
        private static double[] Filter(double[] values, GrayValueProfileFilterType filter)
        {
            if (filter == GrayValueProfileFilterType.None || values.Length < 3)
            {
                return values;
            }

            var result = (double[])values.Clone();
            for (int i = 1; i < values.Length - 1; i++)
            {
                result[i] = filter == GrayValueProfileFilterType.Gauss
                    ? (values[i - 1] + 2 * values[i] + values[i + 1]) / 4
                    : (values[i - 1] + values[i] + values[i + 1]) / 3;
            }
            return result;
        }

        /// <summary>
        /// Position of the edge within the peak of the gradient at i: the vertex of the parabola
        /// through the peak and its neighbours (inflection point), or the centre of mass of the
        /// three gradient magnitudes (centroid).
        /// </summary>
        private static double SubPixelShift(double[] gradient, int i, GrayValueProfilePreciseEdgeDetectionMethod method)
        {
            if (i == 0 || i == gradient.Length - 1)
            {
                return 0;
            }

            double left = Math.Abs(gradient[i - 1]), peak = Math.Abs(gradient[i]), right = Math.Abs(gradient[i + 1]);
            if (method == GrayValueProfilePreciseEdgeDetectionMethod.Centroid)
            {
                return (right - left) / (left + peak + right);
            }

            double denominator = left - 2 * peak + right;
            return denominator == 0 ? 0 : 0.5 * (left - right) / denominator;
        }
    }
}
