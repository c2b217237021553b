using System;
using System.Runtime.InteropServices;
using ImagingCoreUnmanaged;

namespace ImagingCore
{
    /// <summary>
    /// The image kernels the wrappers call, written in C# with plain loops (the AVX2/SSE/CPU
    /// variants of one operation share one loop). Unless a stride is passed, 8-bit outputs use the
    /// source stride and BGRA images are width * 4 bytes per row. Where topLine and rowMask are
    /// given, image row y lies at physical row (y + topLine) &amp; rowMask of a ring buffer (-1 = no
    /// wrap). The thread counts are accepted and the work runs on the calling thread.
    /// </summary>
    internal static unsafe partial class NativeMethods
    {
        #region Memory and object life cycle

        public static void* New(ulong size)
        {
            return (void*)Marshal.AllocHGlobal((IntPtr)(long)size);
        }

        public static void Delete(void* p)
        {
            Marshal.FreeHGlobal((IntPtr)p);
        }

        public static void* AlignedAlloc(ulong size)
        {
            return (void*)Marshal.AllocHGlobal((IntPtr)(long)size);
        }

        public static void AlignedFree(void* p)
        {
            Marshal.FreeHGlobal((IntPtr)p);
        }

        public static BlurGaussianUnmanaged* BlurGaussianUnmanagedCtor(BlurGaussianUnmanaged* p) { return p; }
        public static void BlurGaussianUnmanagedDtor(BlurGaussianUnmanaged* p) { }
        public static EdgeSobelUnmanaged* EdgeSobelUnmanagedCtor(EdgeSobelUnmanaged* p) { return p; }
        public static void EdgeSobelUnmanagedDtor(EdgeSobelUnmanaged* p) { }
        public static ThresholdOtsuUnmanaged* ThresholdOtsuUnmanagedCtor(ThresholdOtsuUnmanaged* p) { return p; }
        public static void ThresholdOtsuUnmanagedDtor(ThresholdOtsuUnmanaged* p) { }
        public static BinaryMorphologyUnmanaged* BinaryMorphologyUnmanagedCtor(BinaryMorphologyUnmanaged* p) { return p; }
        public static void BinaryMorphologyUnmanagedDtor(BinaryMorphologyUnmanaged* p) { }

        #endregion

        #region Helpers

        public static byte* Row(void* image, long y, long topLine, long rowMask, long stride)
        {
            return (byte*)image + ((y + topLine) & rowMask) * stride;
        }

        private static int Clamp(int v, int min, int max)
        {
            return v < min ? min : (v > max ? max : v);
        }

        private static byte ToByte(float v)
        {
            return v <= 0 ? (byte)0 : (v >= 255 ? (byte)255 : (byte)(v + 0.5f));
        }

        #endregion

        #region Filters

        /// <summary>
        /// 3x3 Gaussian (1 2 1 / 2 4 2 / 1 2 1, divided by 16) of the roi; the image border is
        /// repeated.
        /// </summary>
        public static void BlurGaussianUnmanagedProcess(BlurGaussianUnmanaged* obj, void* src, int stride, int width, int height, int roiX, int roiY, int roiWidth, int roiHeight, void* dst)
        {
            byte* s = (byte*)src;
            byte* d = (byte*)dst;
            for (int y = roiY; y < roiY + roiHeight; y++)
            {
                for (int x = roiX; x < roiX + roiWidth; x++)
                {
                    int sum = 0;
                    for (int j = -1; j <= 1; j++)
                    {
                        byte* row = s + (long)Clamp(y + j, 0, height - 1) * stride;
                        int wy = j == 0 ? 2 : 1;
                        sum += wy * (row[Clamp(x - 1, 0, width - 1)] + 2 * row[x] + row[Clamp(x + 1, 0, width - 1)]);
                    }
                    d[(long)y * stride + x] = (byte)((sum + 8) >> 4);
                }
            }
        }

        /// <summary>
        /// Sobel magnitude |gx| + |gy| of the roi, saturated at 255; the image border is repeated.
        /// </summary>
        public static void EdgeSobelUnmanagedProcess(EdgeSobelUnmanaged* obj, void* src, int stride, int width, int height, int roiX, int roiY, int roiWidth, int roiHeight, void* dst)
        {
            byte* s = (byte*)src;
            byte* d = (byte*)dst;
            for (int y = roiY; y < roiY + roiHeight; y++)
            {
                byte* r0 = s + (long)Clamp(y - 1, 0, height - 1) * stride;
                byte* r1 = s + (long)y * stride;
                byte* r2 = s + (long)Clamp(y + 1, 0, height - 1) * stride;
                for (int x = roiX; x < roiX + roiWidth; x++)
                {
                    int xl = Clamp(x - 1, 0, width - 1);
                    int xr = Clamp(x + 1, 0, width - 1);
                    int gx = (r0[xr] + 2 * r1[xr] + r2[xr]) - (r0[xl] + 2 * r1[xl] + r2[xl]);
                    int gy = (r2[xl] + 2 * r2[x] + r2[xr]) - (r0[xl] + 2 * r0[x] + r0[xr]);
                    int m = Math.Abs(gx) + Math.Abs(gy);
                    d[(long)y * stride + x] = (byte)(m > 255 ? 255 : m);
                }
            }
        }

        /// <summary>
        /// Otsu threshold t of the roi histogram (the first t that maximises the between-class
        /// variance of [0..t] and (t..255]); pixels above t + bias become foreground, the others
        /// background. Returns t + bias truncated.
        /// </summary>
        public static int ThresholdOtsuUnmanagedProcess(ThresholdOtsuUnmanaged* obj, void* src, int stride, int width, int height, int roiX, int roiY, int roiWidth, int roiHeight, byte background, byte foreground, float bias, void* dst)
        {
            byte* s = (byte*)src;
            byte* d = (byte*)dst;
            long[] histogram = new long[256];
            for (int y = roiY; y < roiY + roiHeight; y++)
            {
                byte* row = s + (long)y * stride;
                for (int x = roiX; x < roiX + roiWidth; x++)
                {
                    histogram[row[x]]++;
                }
            }

            double total = (double)roiWidth * roiHeight;
            double sum = 0;
            for (int i = 0; i < 256; i++)
            {
                sum += (double)i * histogram[i];
            }

            double sumBackground = 0, weightBackground = 0, maxVariance = -1;
            int t = 0;
            for (int i = 0; i < 256; i++)
            {
                weightBackground += histogram[i];
                if (weightBackground == 0)
                {
                    continue;
                }
                double weightForeground = total - weightBackground;
                if (weightForeground == 0)
                {
                    break;
                }
                sumBackground += (double)i * histogram[i];
                double meanBackground = sumBackground / weightBackground;
                double meanForeground = (sum - sumBackground) / weightForeground;
                double variance = weightBackground * weightForeground * (meanBackground - meanForeground) * (meanBackground - meanForeground);
                if (variance > maxVariance)
                {
                    maxVariance = variance;
                    t = i;
                }
            }

            float threshold = t + bias;
            for (int y = roiY; y < roiY + roiHeight; y++)
            {
                byte* row = s + (long)y * stride;
                byte* drow = d + (long)y * stride;
                for (int x = roiX; x < roiX + roiWidth; x++)
                {
                    drow[x] = row[x] > threshold ? foreground : background;
                }
            }
            return (int)threshold;
        }

        /// <summary>
        /// Binary erosion of the foreground value with a kernelWidth x kernelHeight rectangle
        /// centred on the pixel: a roi pixel becomes foreground when every image pixel under the
        /// kernel is foreground, else background. Swapping the two values gives the dilation of
        /// the other one.
        /// </summary>
        public static void BinaryMorphologyUnmanagedProcess(BinaryMorphologyUnmanaged* obj, void* src, int stride, int width, int height, int roiX, int roiY, int roiWidth, int roiHeight, void* dst, int kernelWidth, int kernelHeight, byte foreground, byte background)
        {
            byte* s = (byte*)src;
            byte* d = (byte*)dst;
            int top = roiY - kernelHeight / 2;
            int firstRow = Math.Max(0, top);
            int lastRow = Math.Min(height - 1, top + roiHeight - 1 + kernelHeight - 1);
            if (roiWidth <= 0 || lastRow < firstRow)
            {
                return;
            }

            // Horizontal pass: whether the whole row part of the kernel is foreground.
            bool[] rowAll = new bool[(lastRow - firstRow + 1) * roiWidth];
            for (int y = firstRow; y <= lastRow; y++)
            {
                byte* row = s + (long)y * stride;
                for (int x = roiX; x < roiX + roiWidth; x++)
                {
                    int left = x - kernelWidth / 2;
                    int xa = Math.Max(0, left);
                    int xb = Math.Min(width - 1, left + kernelWidth - 1);
                    bool all = true;
                    for (int xx = xa; xx <= xb && all; xx++)
                    {
                        all = row[xx] == foreground;
                    }
                    rowAll[(y - firstRow) * roiWidth + (x - roiX)] = all;
                }
            }

            // Vertical pass over the horizontal results.
            for (int y = roiY; y < roiY + roiHeight; y++)
            {
                int up = y - kernelHeight / 2;
                int ya = Math.Max(0, up);
                int yb = Math.Min(height - 1, up + kernelHeight - 1);
                byte* drow = d + (long)y * stride;
                for (int x = 0; x < roiWidth; x++)
                {
                    bool all = true;
                    for (int yy = ya; yy <= yb && all; yy++)
                    {
                        all = rowAll[(yy - firstRow) * roiWidth + x];
                    }
                    drow[roiX + x] = all ? foreground : background;
                }
            }
        }

        /// <summary>
        /// 3x3 gray dilation (maximum). clipToImage true limits the window to the image, false to
        /// the roi.
        /// </summary>
        public static void Dilate3x3Avx2(void* src, int stride, int width, int height, int roiX, int roiY, int roiWidth, int roiHeight, void* dst, bool clipToImage)
        {
            MinMax3x3(src, stride, width, height, roiX, roiY, roiWidth, roiHeight, dst, clipToImage, true);
        }

        /// <summary>
        /// 3x3 gray erosion (minimum), window as in Dilate3x3Avx2.
        /// </summary>
        public static void Erode3x3Avx2(void* src, int stride, int width, int height, int roiX, int roiY, int roiWidth, int roiHeight, void* dst, bool clipToImage)
        {
            MinMax3x3(src, stride, width, height, roiX, roiY, roiWidth, roiHeight, dst, clipToImage, false);
        }

        private static void MinMax3x3(void* src, int stride, int width, int height, int roiX, int roiY, int roiWidth, int roiHeight, void* dst, bool clipToImage, bool max)
        {
            byte* s = (byte*)src;
            byte* d = (byte*)dst;
            int minX = clipToImage ? 0 : roiX, maxX = clipToImage ? width - 1 : roiX + roiWidth - 1;
            int minY = clipToImage ? 0 : roiY, maxY = clipToImage ? height - 1 : roiY + roiHeight - 1;
            for (int y = roiY; y < roiY + roiHeight; y++)
            {
                for (int x = roiX; x < roiX + roiWidth; x++)
                {
                    int v = max ? 0 : 255;
                    for (int yy = Math.Max(minY, y - 1); yy <= Math.Min(maxY, y + 1); yy++)
                    {
                        byte* row = s + (long)yy * stride;
                        for (int xx = Math.Max(minX, x - 1); xx <= Math.Min(maxX, x + 1); xx++)
                        {
                            v = max ? Math.Max(v, row[xx]) : Math.Min(v, row[xx]);
                        }
                    }
                    d[(long)y * stride + x] = (byte)v;
                }
            }
        }

        #endregion

        #region Feature map helpers

        /// <summary>
        /// BGRA source pixel (x + offsetX, y + offsetY) to gray (B+G+R)/3 at (x, y) of dst, for a
        /// width x height area; dst rows are stride bytes apart.
        /// </summary>
        public static void ConvertToGray8(void* src, int stride, int width, int height, int offsetX, int offsetY, long topLine, long rowMask, byte* dst)
        {
            for (int y = 0; y < height; y++)
            {
                byte* s = Row(src, y + offsetY, topLine, rowMask, stride) + (long)offsetX * 4;
                byte* d = dst + (long)y * stride;
                for (int x = 0; x < width; x++, s += 4)
                {
                    d[x] = (byte)((s[0] + s[1] + s[2]) / 3);
                }
            }
        }

        /// <summary>
        /// 8-bit map to opaque BGRA gray; both buffers have rows stride bytes apart.
        /// </summary>
        public static void CopyFeatureMap(void* src, int stride, int width, int height, void* dst)
        {
            for (int y = 0; y < height; y++)
            {
                byte* s = (byte*)src + (long)y * stride;
                uint* d = (uint*)((byte*)dst + (long)y * stride);
                for (int x = 0; x < width; x++)
                {
                    d[x] = s[x] * 0x010101u | 0xFF000000u;
                }
            }
        }

        /// <summary>
        /// Adds the 8-bit map value to B, G and R of the BGRA image, saturated at 255.
        /// </summary>
        public static void AddFeatureMap(void* src, void* addTo, int stride, int width, int height)
        {
            for (int y = 0; y < height; y++)
            {
                byte* s = (byte*)src + (long)y * stride;
                byte* d = (byte*)addTo + (long)y * stride;
                for (int x = 0; x < width; x++, d += 4)
                {
                    for (int c = 0; c < 3; c++)
                    {
                        int v = d[c] + s[x];
                        d[c] = (byte)(v > 255 ? 255 : v);
                    }
                }
            }
        }

        #endregion

        #region Colour conversion and scaling

        /// <summary>
        /// Gray roi to BGRA (B = G = R = gray, A = alpha) at the top left of dst, dstWidth pixels
        /// per row.
        /// </summary>
        public static void Gray2BgraAvx2(void* src, int stride, int roiX, int roiY, int roiWidth, int roiHeight, void* dst, int dstWidth, long topLine, long rowMask, byte alpha, int numThreads)
        {
            for (int y = 0; y < roiHeight; y++)
            {
                byte* s = Row(src, roiY + y, topLine, rowMask, stride) + roiX;
                uint* d = (uint*)dst + (long)y * dstWidth;
                for (int x = 0; x < roiWidth; x++)
                {
                    d[x] = s[x] * 0x010101u | (uint)alpha << 24;
                }
            }
        }

        /// <summary>
        /// As above with white balance: each channel is gray * gain >> whiteBalanceShiftDivider,
        /// saturated, with the gain taken from the BGRA white-balance image (whiteBalanceWidth
        /// pixels per row) at the same image position as the source pixel.
        /// </summary>
        public static void Gray2BgraAvx2(void* src, int stride, int roiX, int roiY, int roiWidth, int roiHeight, void* dst, int dstWidth, long topLine, long rowMask, byte alpha, int numThreads,
            void* whiteBalance, int whiteBalanceWidth, int whiteBalanceShiftDivider)
        {
            for (int y = 0; y < roiHeight; y++)
            {
                byte* s = Row(src, roiY + y, topLine, rowMask, stride) + roiX;
                byte* wb = (byte*)whiteBalance + ((long)(roiY + y) * whiteBalanceWidth + roiX) * 4;
                byte* d = (byte*)dst + (long)y * dstWidth * 4;
                for (int x = 0; x < roiWidth; x++, wb += 4, d += 4)
                {
                    for (int c = 0; c < 3; c++)
                    {
                        int v = (s[x] * wb[c]) >> whiteBalanceShiftDivider;
                        d[c] = (byte)(v > 255 ? 255 : v);
                    }
                    d[3] = alpha;
                }
            }
        }

        /// <summary>
        /// Nearest-neighbour enlargement: dst(x, y) = src(roiX + x / scaleX, roiY + y / scaleY)
        /// for a roiWidth * scaleX by roiHeight * scaleY destination.
        /// </summary>
        public static void Gray2GrayNearestNeighbor(void* src, int stride, int roiX, int roiY, int roiWidth, int roiHeight, void* dst, int dstStride, int scaleX, int scaleY)
        {
            for (int y = 0; y < roiHeight * scaleY; y++)
            {
                byte* s = (byte*)src + (long)(roiY + y / scaleY) * stride + roiX;
                byte* d = (byte*)dst + (long)y * dstStride;
                for (int x = 0; x < roiWidth * scaleX; x++)
                {
                    d[x] = s[x / scaleX];
                }
            }
        }

        /// <summary>
        /// Per-channel maximum of the BGRA roi, packed as BGRA (blue in the low byte).
        /// </summary>
        public static uint BgraMaxAvx2(void* src, int width, int height, int roiX, int roiY, int roiWidth, int roiHeight, long topLine, long rowMask)
        {
            byte b = 0, g = 0, r = 0, a = 0;
            for (int y = roiY; y < roiY + roiHeight; y++)
            {
                byte* s = Row(src, y, topLine, rowMask, (long)width * 4) + (long)roiX * 4;
                for (int x = 0; x < roiWidth; x++, s += 4)
                {
                    if (s[0] > b) b = s[0];
                    if (s[1] > g) g = s[1];
                    if (s[2] > r) r = s[2];
                    if (s[3] > a) a = s[3];
                }
            }
            return b | (uint)g << 8 | (uint)r << 16 | (uint)a << 24;
        }

        /// <summary>
        /// BGRA roi (image width pixels per row) to 8-bit: channel 0-3 = B, G, R or A, anything
        /// else the average (B+G+R)/3. rotation 0, 90 (clockwise), 180 or 270; at 90 and 270 the
        /// destination is roiHeight wide and roiWidth high.
        /// </summary>
        public static void BGRA2Gray(void* src, int width, int height, int roiX, int roiY, int roiWidth, int roiHeight, void* dst, int dstStride, long topLine, long rowMask, int channel, int rotation)
        {
            byte* d = (byte*)dst;
            for (int y = 0; y < roiHeight; y++)
            {
                byte* s = Row(src, roiY + y, topLine, rowMask, (long)width * 4) + (long)roiX * 4;
                for (int x = 0; x < roiWidth; x++, s += 4)
                {
                    byte v = channel >= 0 && channel <= 3 ? s[channel] : (byte)((s[0] + s[1] + s[2]) / 3);
                    long dx, dy;
                    switch (rotation)
                    {
                        case 90: dx = roiHeight - 1 - y; dy = x; break;
                        case 180: dx = roiWidth - 1 - x; dy = roiHeight - 1 - y; break;
                        case 270: dx = y; dy = roiWidth - 1 - x; break;
                        default: dx = x; dy = y; break;
                    }
                    d[dy * dstStride + dx] = v;
                }
            }
        }

        /// <summary>
        /// Block-average downsampling of BGRA by factorX x factorY from (roiX, roiY) into a
        /// dstWidth x dstHeight destination; gray output is the block's (B+G+R)/3, BGRA output
        /// averages every channel.
        /// </summary>
        public static void DownSample(void* src, int stride, int roiX, int roiY, void* dst, int dstStride, int dstWidth, int dstHeight, long topLine, long rowMask, int factorX, int factorY, bool toGray)
        {
            int n = factorX * factorY;
            int* sum = stackalloc int[4];
            for (int dy = 0; dy < dstHeight; dy++)
            {
                byte* d = (byte*)dst + (long)dy * dstStride;
                for (int dx = 0; dx < dstWidth; dx++)
                {
                    sum[0] = sum[1] = sum[2] = sum[3] = 0;
                    for (int j = 0; j < factorY; j++)
                    {
                        byte* s = Row(src, roiY + (long)dy * factorY + j, topLine, rowMask, stride) + ((long)roiX + (long)dx * factorX) * 4;
                        for (int i = 0; i < factorX; i++, s += 4)
                        {
                            sum[0] += s[0]; sum[1] += s[1]; sum[2] += s[2]; sum[3] += s[3];
                        }
                    }
                    if (toGray)
                    {
                        d[dx] = (byte)((sum[0] + sum[1] + sum[2] + (3 * n) / 2) / (3 * n));
                    }
                    else
                    {
                        for (int c = 0; c < 4; c++)
                        {
                            d[dx * 4 + c] = (byte)((sum[c] + n / 2) / n);
                        }
                    }
                }
            }
        }

        #endregion

        #region Bayer demosaicing

        public const int BayerLabel = 0;
        public const int BayerBilinearCross = 1;
        public const int BayerBilinearDiagonal = 2;

        /// <summary>
        /// Bayer raw roi to BGRA. The destination (dstWidth pixels per row) gets roiWidth - 2 by
        /// roiHeight - 2 pixels; destination (x, y) is source (roiX + 1 + x, roiY + 1 + y). Red sits
        /// where the source column and row have the parity of firstRedX and firstRedY, blue where
        /// both differ, green elsewhere.
        /// method 0 (label): only the pixel's own channel is set.
        /// method 1 (bilinear cross): missing green from the four direct neighbours, red/blue from
        /// the diagonals (at red/blue sites) or the two neighbours in the row or column (at green
        /// sites).
        /// method 2 (bilinear diagonal): red, blue and the mean of the two diagonal greens of the
        /// 2x2 cell starting at the pixel.
        /// factorB/G/R scale the channels (gain times colour correction); K, unless 1, moves each
        /// channel away from (K &gt; 1) or towards (K &lt; 1) the pixel's mean (B+G+R)/3.
        /// </summary>
        public static void Bayer(int method, byte* src, int stride, int roiX, int roiY, int roiWidth, int roiHeight, void* dst, int dstWidth, long topLine, long rowMask,
            int firstRedX, int firstRedY, byte alpha, float factorB, float factorG, float factorR, float K)
        {
            bool scale = factorB != 1 || factorG != 1 || factorR != 1;
            for (int y = 0; y < roiHeight - 2; y++)
            {
                long sy = roiY + 1 + y;
                byte* r0 = Row(src, sy - 1, topLine, rowMask, stride);
                byte* r1 = Row(src, sy, topLine, rowMask, stride);
                byte* r2 = Row(src, sy + 1, topLine, rowMask, stride);
                bool redRow = ((sy - firstRedY) & 1) == 0;
                byte* d = (byte*)dst + (long)y * dstWidth * 4;
                for (int x = 0; x < roiWidth - 2; x++, d += 4)
                {
                    int sx = roiX + 1 + x;
                    bool redColumn = ((sx - firstRedX) & 1) == 0;
                    int r = 0, g = 0, b = 0;
                    if (method == BayerLabel)
                    {
                        int c = r1[sx];
                        if (redRow && redColumn) r = c;
                        else if (!redRow && !redColumn) b = c;
                        else g = c;
                    }
                    else if (method == BayerBilinearCross)
                    {
                        int c = r1[sx];
                        int cross = (r0[sx] + r2[sx] + r1[sx - 1] + r1[sx + 1] + 2) >> 2;
                        int diagonal = (r0[sx - 1] + r0[sx + 1] + r2[sx - 1] + r2[sx + 1] + 2) >> 2;
                        int horizontal = (r1[sx - 1] + r1[sx + 1] + 1) >> 1;
                        int vertical = (r0[sx] + r2[sx] + 1) >> 1;
                        if (redRow && redColumn) { r = c; g = cross; b = diagonal; }
                        else if (!redRow && !redColumn) { b = c; g = cross; r = diagonal; }
                        else if (redRow) { g = c; r = horizontal; b = vertical; }
                        else { g = c; b = horizontal; r = vertical; }
                    }
                    else
                    {
                        int greenSum = 0;
                        for (int j = 0; j < 2; j++)
                        {
                            byte* row = j == 0 ? r1 : r2;
                            bool isRedRow = redRow == (j == 0);
                            for (int i = 0; i < 2; i++)
                            {
                                bool isRedColumn = redColumn == (i == 0);
                                int c = row[sx + i];
                                if (isRedRow && isRedColumn) r = c;
                                else if (!isRedRow && !isRedColumn) b = c;
                                else greenSum += c;
                            }
                        }
                        g = (greenSum + 1) >> 1;
                    }

                    float fb = b, fg = g, fr = r;
                    if (scale)
                    {
                        fb *= factorB; fg *= factorG; fr *= factorR;
                    }
                    if (K != 1)
                    {
                        float mean = (fb + fg + fr) / 3;
                        fb = mean + K * (fb - mean);
                        fg = mean + K * (fg - mean);
                        fr = mean + K * (fr - mean);
                    }
                    d[0] = ToByte(fb);
                    d[1] = ToByte(fg);
                    d[2] = ToByte(fr);
                    d[3] = alpha;
                }
            }
        }

        #endregion

        #region Area average

        /// <summary>
        /// Rounded mean colour of the BGRA roi (image width pixels per row), packed 0xRRGGBB.
        /// </summary>
        public static int GetAreaAverage(int width, int height, long topLine, long rowMask, byte* image, int roiX, int roiY, int roiWidth, int roiHeight)
        {
            long b = 0, g = 0, r = 0;
            for (int y = roiY; y < roiY + roiHeight; y++)
            {
                byte* s = Row(image, y, topLine, rowMask, (long)width * 4) + (long)roiX * 4;
                for (int x = 0; x < roiWidth; x++, s += 4)
                {
                    b += s[0]; g += s[1]; r += s[2];
                }
            }
            long n = (long)roiWidth * roiHeight;
            if (n == 0)
            {
                return 0;
            }
            return (int)((r + n / 2) / n) << 16 | (int)((g + n / 2) / n) << 8 | (int)((b + n / 2) / n);
        }

        #endregion
    }
}
