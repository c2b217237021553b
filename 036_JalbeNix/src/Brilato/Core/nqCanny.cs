using System;
using System.Collections.Generic;
using TubeContracts.Inspection.Buffers;

namespace Brilato.Core
{
    /// <summary>
    /// Canny edge detection: Gaussian blur of the gray values (mean of blue, green and red), Sobel
    /// gradients, thinning to the local maxima across the edge, and hysteresis: edges start above
    /// the upper threshold and continue above the lower one. The edges are dilated once (twice on
    /// request) with a 3 x 3 square.
    /// </summary>
    public class nqCanny
    {
        private readonly int width;
        private readonly int height;
        private readonly float maxHysteresis;
        private readonly float minHysteresis;
        private readonly double[] gaussian;
        private readonly bool performEdgeDilationTwice;

        public nqCanny(int width, int height, float maxHysteresis, float minHysteresis, int gaussianKernelSize, float sigmaForGaussianKernel,
            bool performEdgeDilationTwice, int times)
            : this(width, height, maxHysteresis, minHysteresis, GaussianKernel(gaussianKernelSize, sigmaForGaussianKernel), performEdgeDilationTwice)
        {
        }

        /// <summary>
        /// With the blur kernel given as its weights.
        /// </summary>
        internal nqCanny(int width, int height, float maxHysteresis, float minHysteresis, double[] gaussian, bool performEdgeDilationTwice)
        {
            this.width = width;
            this.height = height;
            this.maxHysteresis = maxHysteresis;
            this.minHysteresis = minHysteresis;
            this.gaussian = gaussian;
            this.performEdgeDilationTwice = performEdgeDilationTwice;
        }

        private static double[] GaussianKernel(int size, float sigma)
        {
            var half = Math.Max(0, size / 2);
            var gaussian = new double[2 * half + 1];
            for (var i = -half; i <= half; i++)
                gaussian[i + half] = Math.Exp(-i * i / (2.0 * sigma * sigma));
            var sum = 0.0;
            Array.ForEach(gaussian, g => sum += g);
            for (var i = 0; i < gaussian.Length; i++)
                gaussian[i] /= sum;
            return gaussian;
        }

        /// <summary>
        /// Writes the edges into both maps: the byte map gets the gradient magnitude (up to 255)
        /// of the edge pixels in every byte, the double word map 0xFFFFFFFF per edge pixel.
        /// </summary>
        public unsafe void DetectCannyEdges(IExclusiveNativeBuffer source, IExclusiveNativeBuffer byteFeatureMap, IExclusiveNativeBuffer dWordFeatureMap)
        {
            var edge = DetectEdges(source, out var magnitude);
            for (var y = 0; y < height; y++)
            {
                var b = (byte*)byteFeatureMap.GetRowPtr(y);
                var d = (uint*)dWordFeatureMap.GetRowPtr(y);
                for (var x = 0; x < width; x++)
                {
                    var value = edge[y * width + x] ? (byte)Math.Max(1, Math.Min(255, magnitude[y * width + x])) : (byte)0;
                    for (var c = 0; c < byteFeatureMap.BytesPerPixel; c++)
                        b[x * byteFeatureMap.BytesPerPixel + c] = value;
                    d[x] = edge[y * width + x] ? 0xFFFFFFFFu : 0u;
                }
            }
        }

        /// <summary>
        /// The dilated edges of source, and the gradient magnitude of each pixel.
        /// </summary>
        internal unsafe bool[] DetectEdges(IExclusiveNativeBuffer source, out double[] magnitude)
        {
            var gray = new double[width * height];
            for (var y = 0; y < height; y++)
            {
                var row = (byte*)source.GetRowPtr(y);
                for (var x = 0; x < width; x++)
                {
                    var p = row + x * source.BytesPerPixel;
                    gray[y * width + x] = source.BytesPerPixel < 3 ? p[0] : (p[0] + p[1] + p[2]) / 3.0;
                }
            }
            var blurred = Convolve(Convolve(gray, 1, 0), 0, 1);
            magnitude = new double[gray.Length];
            var direction = new int[gray.Length];
            for (var y = 1; y < height - 1; y++)
                for (var x = 1; x < width - 1; x++)
                {
                    var i = y * width + x;
                    var gx = blurred[i - width + 1] + 2 * blurred[i + 1] + blurred[i + width + 1] - blurred[i - width - 1] - 2 * blurred[i - 1] - blurred[i + width - 1];
                    var gy = blurred[i + width - 1] + 2 * blurred[i + width] + blurred[i + width + 1] - blurred[i - width - 1] - 2 * blurred[i - width] - blurred[i - width + 1];
                    magnitude[i] = Math.Sqrt(gx * gx + gy * gy);
                    var angle = (Math.Atan2(gy, gx) * 180 / Math.PI + 180) % 180;
                    direction[i] = angle < 22.5 || angle >= 157.5 ? 0 : angle < 67.5 ? 1 : angle < 112.5 ? 2 : 3;
                }
            int[] dx = { 1, 1, 0, -1 }, dy = { 0, 1, 1, 1 };
            var edge = new bool[gray.Length];
            var open = new Stack<int>();
            var thin = new bool[gray.Length];
            for (var y = 1; y < height - 1; y++)
                for (var x = 1; x < width - 1; x++)
                {
                    var i = y * width + x;
                    var d = direction[i];
                    thin[i] = magnitude[i] >= magnitude[i + dy[d] * width + dx[d]] && magnitude[i] >= magnitude[i - dy[d] * width - dx[d]];
                    if (thin[i] && magnitude[i] >= maxHysteresis)
                    {
                        edge[i] = true;
                        open.Push(i);
                    }
                }
            while (open.Count > 0)
            {
                var i = open.Pop();
                for (var ny = -1; ny <= 1; ny++)
                    for (var nx = -1; nx <= 1; nx++)
                    {
                        var n = i + ny * width + nx;
                        if (n >= 0 && n < edge.Length && !edge[n] && thin[n] && magnitude[n] >= minHysteresis)
                        {
                            edge[n] = true;
                            open.Push(n);
                        }
                    }
            }
            for (var pass = performEdgeDilationTwice ? 2 : 1; pass > 0; pass--)
                edge = Dilate(edge);
            return edge;
        }

        private double[] Convolve(double[] values, int stepX, int stepY)
        {
            var half = gaussian.Length / 2;
            var result = new double[values.Length];
            for (var y = 0; y < height; y++)
                for (var x = 0; x < width; x++)
                {
                    double sum = 0, weight = 0;
                    for (var k = -half; k <= half; k++)
                    {
                        int xx = x + k * stepX, yy = y + k * stepY;
                        if (xx < 0 || yy < 0 || xx >= width || yy >= height)
                            continue;
                        sum += gaussian[k + half] * values[yy * width + xx];
                        weight += gaussian[k + half];
                    }
                    result[y * width + x] = sum / weight;
                }
            return result;
        }

        private bool[] Dilate(bool[] edge)
        {
            var result = new bool[edge.Length];
            for (var y = 0; y < height; y++)
                for (var x = 0; x < width; x++)
                    for (var yy = Math.Max(0, y - 1); yy <= Math.Min(height - 1, y + 1) && !result[y * width + x]; yy++)
                        for (var xx = Math.Max(0, x - 1); xx <= Math.Min(width - 1, x + 1); xx++)
                            result[y * width + x] |= edge[yy * width + xx];
            return result;
        }
    }

    /// <summary>
    /// The same detection as <see cref="nqCanny"/>, set up with the same parameters.
    /// </summary>
    public class nqCannyOptimized : nqCanny
    {
        public nqCannyOptimized(int width, int height, float maxHysteresis, float minHysteresis, int gaussianKernelSize, float sigmaForGaussianKernel,
            bool performEdgeDilationTwice, int times)
            : base(width, height, maxHysteresis, minHysteresis, gaussianKernelSize, sigmaForGaussianKernel, performEdgeDilationTwice, times)
        {
        }
    }
}
