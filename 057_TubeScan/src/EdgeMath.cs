using System;
using TubeContracts.Inspection.Buffers;

namespace nqEdgeDetect
{
    /// <summary>
    /// Working buffers and weights for finding the traversing camera's registration columns: set
    /// up once per image size and search area.
    /// </summary>
    public class nqEdgeMathTemplate
    {
        public static nqEdgeMathTemplate Instance { get; } = new nqEdgeMathTemplate();

        /// <summary>
        /// Natural logarithm of each gray value plus one.
        /// </summary>
        public static readonly double[] Lookup = CreateLookup();

        /// <summary>
        /// The image shrunk by two in each direction, as logarithms.
        /// </summary>
        public double[] MorphBuffers { get; private set; } = new double[0];

        /// <summary>
        /// Horizontal differences of the shrunk logarithm image.
        /// </summary>
        public double[] ChannelBuffers { get; private set; } = new double[0];

        /// <summary>
        /// Sums of the windows tried.
        /// </summary>
        public double[] TempBuffer { get; private set; } = new double[0];

        public double[] Ysums { get; private set; } = new double[0];
        public double[] Xsums { get; private set; } = new double[0];
        public double[] Weight_x { get; private set; } = new double[0];
        public double[] Weight_y { get; private set; } = new double[0];

        private static double[] CreateLookup()
        {
            var lookup = new double[256];
            for (var i = 0; i < lookup.Length; i++)
                lookup[i] = Math.Log(i + 1);
            return lookup;
        }

        /// <summary>
        /// Sizes the buffers for an image and the weights: columns inside the margins count fully,
        /// rows only between the fractions rowFrom and rowTo of the height between the margins.
        /// </summary>
        public void SetParams(int width, int height, int columns, int marginLeft, int marginTop, int marginRight, int marginBottom, double rowFrom, double rowTo)
        {
            int w = width / 2, h = height / 2;
            if (MorphBuffers.Length != w * h)
            {
                MorphBuffers = new double[w * h];
                ChannelBuffers = new double[w * h];
                TempBuffer = new double[w];
                Xsums = new double[w];
                Ysums = new double[h];
            }
            Weight_x = new double[w];
            for (var x = 0; x < w; x++)
                Weight_x[x] = x * 2 >= marginLeft && x * 2 < width - marginRight ? 1 : 0;
            Weight_y = new double[h];
            int top = marginTop / 2, bottom = h - marginBottom / 2;
            for (var y = 0; y < h; y++)
            {
                var fraction = bottom > top ? (double)(y - top) / (bottom - top) : 0;
                Weight_y[y] = y >= top && y < bottom && fraction >= rowFrom && fraction <= rowTo ? 1 : 0;
            }
        }
    }

    /// <summary>
    /// Edge measures on gray images.
    /// </summary>
    public static class EdgeMath
    {
        /// <summary>
        /// Finds the window of the given number of columns with the most edges: the image is shrunk
        /// by two, turned into logarithms and differenced horizontally; the weighted column sums are
        /// slid over with the window. Returns the first column (full resolution) in resultPos, its
        /// width in resultWidth and the mean edge strength in the window in result.
        /// </summary>
        public static unsafe void MakeLogFromGrayscale2SSE2_DiffOfLogOfShrink_double(IExclusiveNativeBuffer image, double[] morph, double[] channel, double[] temp,
            int columns, int marginLeft, int marginRight, int marginTop, int marginBottom, ref double result, double[] ysums, double[] xsums, double[] lookup,
            double[] weightX, double[] weightY, ref int resultPos, ref int resultWidth)
        {
            int w = xsums.Length, h = ysums.Length;
            for (var y = 0; y < h; y++)
            {
                byte* r0 = (byte*)image.GetRowPtr(2 * y), r1 = (byte*)image.GetRowPtr(2 * y + 1);
                for (var x = 0; x < w; x++)
                    morph[y * w + x] = lookup[(r0[2 * x] + r0[2 * x + 1] + r1[2 * x] + r1[2 * x + 1]) >> 2];
            }
            Array.Clear(xsums, 0, w);
            for (var y = 0; y < h; y++)
            {
                ysums[y] = 0;
                for (var x = 0; x < w - 1; x++)
                {
                    var d = Math.Abs(morph[y * w + x + 1] - morph[y * w + x]);
                    channel[y * w + x] = d;
                    ysums[y] += d * weightX[x];
                    xsums[x] += d * weightY[y];
                }
            }
            var window = Math.Max(1, Math.Min(w, columns / 2));
            var best = -1.0;
            for (var start = 0; start + window <= w; start++)
            {
                double sum = 0;
                for (var x = start; x < start + window; x++)
                    sum += xsums[x] * weightX[x];
                temp[start] = sum;
                if (sum > best)
                {
                    best = sum;
                    resultPos = start * 2;
                }
            }
            resultWidth = window * 2;
            result = best / window;
        }
    }
}
