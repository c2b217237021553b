using System;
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
        private const float UpperThreshold = 60;
        private const float LowerThreshold = 30;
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

        private static bool[] Detect(IExclusiveNativeBuffer source, out double[] magnitude, out int width, out int height)
        {
            width = source.ColumnsInUse > 0 ? source.ColumnsInUse : source.Width;
            height = source.RowsInUse > 0 ? source.RowsInUse : source.Height;
            return new nqCanny(width, height, UpperThreshold, LowerThreshold, s_Gaussian, false).DetectEdges(source, out magnitude);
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
