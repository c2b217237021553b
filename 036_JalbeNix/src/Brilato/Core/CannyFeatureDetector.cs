using System;
using System.Collections.Generic;
using System.Drawing;
using TubeContracts.Inspection.Buffers;

namespace Brilato.Core
{
    /// <summary>
    /// The feature maps of the fine inspection: Canny edges (Gaussian blur of the gray values,
    /// Sobel gradients, thinning across the edge, hysteresis between the two thresholds) dilated by
    /// a 3 x 3 square. The byte map gets the gradient magnitude (up to 255) of each edge pixel in
    /// every byte, the double word map 0xFFFFFFFF per edge pixel.
    /// </summary>
    public class CannyFeatureDetector
    {
        private const double UpperThreshold = 60;
        private const double LowerThreshold = 30;
        private static readonly double[] s_Gaussian = { 0.0614, 0.2448, 0.3877, 0.2448, 0.0614 };

        /// <summary>
        /// Writes the edges of source into the maps; map pixel (x, y) shows source pixel
        /// (x + offset.X, y + offset.Y).
        /// </summary>
        public void DetectCannyEdges(IExclusiveNativeBuffer source, IExclusiveNativeBuffer byteMap, IExclusiveNativeBuffer dwordMap, Point offset)
        {
            WriteMaps(Detect(source, out var magnitude, out var width, out var height), magnitude, width, height, byteMap, dwordMap, offset, false);
        }

        /// <summary>
        /// Adds the edges of source to the maps (an edge pixel stays one); the scratch buffer is
        /// cleared and gets the new edges alone.
        /// </summary>
        public void AddDetectedCannyEdges(IExclusiveNativeBuffer source, IExclusiveNativeBuffer byteMap, IExclusiveNativeBuffer dwordMap, IExclusiveNativeBuffer scratch, Point offset)
        {
            var edges = Detect(source, out var magnitude, out var width, out var height);
            WriteMaps(edges, magnitude, width, height, null, scratch, offset, false);
            WriteMaps(edges, magnitude, width, height, byteMap, dwordMap, offset, true);
        }

        private static unsafe bool[] Detect(IExclusiveNativeBuffer source, out double[] magnitude, out int width, out int height)
        {
            width = source.ColumnsInUse > 0 ? source.ColumnsInUse : source.Width;
            height = source.RowsInUse > 0 ? source.RowsInUse : source.Height;
            int w = width, h = height;
            var gray = new double[w * h];
            for (var y = 0; y < h; y++)
            {
                var row = (byte*)source.GetRowPtr(y);
                for (var x = 0; x < w; x++)
                {
                    var p = row + x * source.BytesPerPixel;
                    gray[y * w + x] = source.BytesPerPixel < 3 ? p[0] : (p[0] + p[1] + p[2]) / 3.0;
                }
            }
            var blurred = Convolve(Convolve(gray, w, h, 1, 0), w, h, 0, 1);
            magnitude = new double[gray.Length];
            var direction = new int[gray.Length];
            for (var y = 1; y < h - 1; y++)
                for (var x = 1; x < w - 1; x++)
                {
                    var i = y * w + x;
                    var gx = blurred[i - w + 1] + 2 * blurred[i + 1] + blurred[i + w + 1] - blurred[i - w - 1] - 2 * blurred[i - 1] - blurred[i + w - 1];
                    var gy = blurred[i + w - 1] + 2 * blurred[i + w] + blurred[i + w + 1] - blurred[i - w - 1] - 2 * blurred[i - w] - blurred[i - w + 1];
                    magnitude[i] = Math.Sqrt(gx * gx + gy * gy);
                    var angle = (Math.Atan2(gy, gx) * 180 / Math.PI + 180) % 180;
                    direction[i] = angle < 22.5 || angle >= 157.5 ? 0 : angle < 67.5 ? 1 : angle < 112.5 ? 2 : 3;
                }
            int[] dx = { 1, 1, 0, -1 }, dy = { 0, 1, 1, 1 };
            var thin = new bool[gray.Length];
            var edge = new bool[gray.Length];
            var open = new Stack<int>();
            for (var y = 1; y < h - 1; y++)
                for (var x = 1; x < w - 1; x++)
                {
                    var i = y * w + x;
                    var d = direction[i];
                    thin[i] = magnitude[i] >= magnitude[i + dy[d] * w + dx[d]] && magnitude[i] >= magnitude[i - dy[d] * w - dx[d]];
                    if (thin[i] && magnitude[i] >= UpperThreshold)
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
                        var n = i + ny * w + nx;
                        if (n >= 0 && n < edge.Length && !edge[n] && thin[n] && magnitude[n] >= LowerThreshold)
                        {
                            edge[n] = true;
                            open.Push(n);
                        }
                    }
            }
            var dilated = new bool[edge.Length];
            for (var y = 0; y < h; y++)
                for (var x = 0; x < w; x++)
                    for (var yy = Math.Max(0, y - 1); yy <= Math.Min(h - 1, y + 1); yy++)
                        for (var xx = Math.Max(0, x - 1); xx <= Math.Min(w - 1, x + 1); xx++)
                            dilated[y * w + x] |= edge[yy * w + xx];
            return dilated;
        }

        private static double[] Convolve(double[] values, int w, int h, int stepX, int stepY)
        {
            var half = s_Gaussian.Length / 2;
            var result = new double[values.Length];
            for (var y = 0; y < h; y++)
                for (var x = 0; x < w; x++)
                {
                    double sum = 0, weight = 0;
                    for (var k = -half; k <= half; k++)
                    {
                        int xx = x + k * stepX, yy = y + k * stepY;
                        if (xx < 0 || yy < 0 || xx >= w || yy >= h)
                            continue;
                        sum += s_Gaussian[k + half] * values[yy * w + xx];
                        weight += s_Gaussian[k + half];
                    }
                    result[y * w + x] = sum / weight;
                }
            return result;
        }

        private static unsafe void WriteMaps(bool[] edge, double[] magnitude, int w, int h, IExclusiveNativeBuffer byteMap, IExclusiveNativeBuffer dwordMap, Point offset, bool add)
        {
            foreach (var map in new[] { byteMap, dwordMap })
            {
                if (map == null)
                    continue;
                var rows = map.RowsInUse > 0 ? map.RowsInUse : map.Height;
                for (var y = 0; y < rows; y++)
                {
                    var row = (byte*)map.GetRowPtr(y);
                    var sy = y + offset.Y;
                    for (var x = 0; x < map.Width; x++)
                    {
                        var sx = x + offset.X;
                        var isEdge = sx >= 0 && sy >= 0 && sx < w && sy < h && edge[sy * w + sx];
                        if (add && !isEdge)
                            continue;
                        if (map == dwordMap)
                        {
                            ((uint*)row)[x] = isEdge ? 0xFFFFFFFFu : 0u;
                        }
                        else
                        {
                            var value = isEdge ? (byte)Math.Max(1, Math.Min(255, magnitude[sy * w + sx])) : (byte)0;
                            for (var c = 0; c < map.BytesPerPixel; c++)
                                row[x * map.BytesPerPixel + c] = add ? Math.Max(row[x * map.BytesPerPixel + c], value) : value;
                        }
                    }
                }
            }
        }
    }
}
