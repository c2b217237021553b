using System;
using TubeContracts.Inspection.Buffers;

namespace Brilato.Core
{
    /// <summary>
    /// Registration by normalized cross correlation of a template of at most 64 x 64 pixels (gray
    /// values, the mean of blue, green and red) within +/- 16 pixels (plus the given extension)
    /// of its place in the live image.
    /// </summary>
    public class nqFastNcc64x64
    {
        private const int MaximumWindow = 64;
        private const int SearchRadius = 16;

        private double[] template;
        private bool weightedAveraging;
        private IExclusiveNativeBuffer live;
        private int liveX;
        private int liveY;

        public int mXWindow;
        public int mYWindow;

        /// <summary>
        /// Takes the template from the buffer; with <paramref name="weightedAveraging"/> the
        /// offset is the score weighted mean of the offsets around the best one.
        /// </summary>
        public void SetupTemplateImage(IExclusiveNativeBuffer reference, int x, int y, int width, int height, bool weightedAveraging)
        {
            mXWindow = Math.Min(MaximumWindow, width);
            mYWindow = Math.Min(MaximumWindow, height);
            this.weightedAveraging = weightedAveraging;
            template = new double[mXWindow * mYWindow];
            for (var r = 0; r < mYWindow; r++)
                for (var c = 0; c < mXWindow; c++)
                    template[r * mXWindow + c] = Gray(reference, x + c, y + r);
        }

        /// <summary>
        /// The live buffer and the place where the template's top left corner is expected.
        /// </summary>
        public void SetupLiveImage(IExclusiveNativeBuffer liveImage, int x, int y)
        {
            live = liveImage;
            liveX = x;
            liveY = y;
        }

        /// <summary>
        /// The best correlation (-1..1) and the offset of its place from the expected one; a
        /// disabled axis is not searched. NaN when no position fits into the live image.
        /// </summary>
        public double Registration(bool disableXSynchronisation, bool disableYSynchronisation, int searchRadiusExtension, out int relativeX, out int relativeY)
        {
            var radiusX = disableXSynchronisation ? 0 : SearchRadius + searchRadiusExtension;
            var radiusY = disableYSynchronisation ? 0 : SearchRadius + searchRadiusExtension;
            var scores = new double[2 * radiusY + 1, 2 * radiusX + 1];
            var best = double.NaN;
            relativeX = relativeY = 0;
            for (var dy = -radiusY; dy <= radiusY; dy++)
                for (var dx = -radiusX; dx <= radiusX; dx++)
                {
                    var score = Correlation(liveX + dx, liveY + dy);
                    scores[dy + radiusY, dx + radiusX] = score;
                    if (!double.IsNaN(score) && (double.IsNaN(best) || score > best))
                    {
                        best = score;
                        relativeX = dx;
                        relativeY = dy;
                    }
                }
            if (weightedAveraging && !double.IsNaN(best))
            {
                double sum = 0, sumX = 0, sumY = 0;
                for (var dy = Math.Max(-radiusY, relativeY - 1); dy <= Math.Min(radiusY, relativeY + 1); dy++)
                    for (var dx = Math.Max(-radiusX, relativeX - 1); dx <= Math.Min(radiusX, relativeX + 1); dx++)
                    {
                        var weight = Math.Max(0, scores[dy + radiusY, dx + radiusX]);
                        sum += weight;
                        sumX += weight * dx;
                        sumY += weight * dy;
                    }
                if (sum > 0)
                {
                    relativeX = (int)Math.Round(sumX / sum);
                    relativeY = (int)Math.Round(sumY / sum);
                }
            }
            return best;
        }

        private double Correlation(int x, int y)
        {
            if (x < 0 || y < 0 || x + mXWindow > live.Width || y + mYWindow > live.Height)
                return double.NaN;
            double meanT = 0, meanL = 0;
            var values = new double[template.Length];
            for (var r = 0; r < mYWindow; r++)
                for (var c = 0; c < mXWindow; c++)
                {
                    values[r * mXWindow + c] = Gray(live, x + c, y + r);
                    meanL += values[r * mXWindow + c];
                    meanT += template[r * mXWindow + c];
                }
            meanL /= values.Length;
            meanT /= values.Length;
            double tl = 0, tt = 0, ll = 0;
            for (var i = 0; i < values.Length; i++)
            {
                tl += (template[i] - meanT) * (values[i] - meanL);
                tt += (template[i] - meanT) * (template[i] - meanT);
                ll += (values[i] - meanL) * (values[i] - meanL);
            }
            return tt == 0 || ll == 0 ? 0 : tl / Math.Sqrt(tt * ll);
        }

        private static unsafe double Gray(IExclusiveNativeBuffer buffer, int x, int y)
        {
            var p = (byte*)buffer.GetRowPtr(y) + x * buffer.BytesPerPixel;
            return buffer.BytesPerPixel < 3 ? p[0] : (p[0] + p[1] + p[2]) / 3.0;
        }
    }
}
