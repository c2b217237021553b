using System;
using System.Runtime.InteropServices;

namespace TubeSpeedBaseAlgorithms {
    /// <summary>
    /// The kernels the nqBaseAlgorithms wrappers call, written in C# with plain loops. BGRA pixels
    /// are 32-bit words (blue in the lowest byte). Grey values use the luminosity weights 0.299,
    /// 0.587 and 0.114 as 8.8 fixed point (77, 150, 29). Where topLine and rowMask are given, image
    /// row y lies at memory row (y + topLine) &amp; rowMask of a ring buffer (-1 = no wrap). The
    /// "LineUp16" forms keep rows of Int32 values whose pitch is the column count rounded up to 16.
    /// </summary>
    internal static unsafe class NativeMethods {
        // The block start is kept in the word just before the aligned address, so _aligned_free
        // finds what AllocHGlobal returned.
        public static void* _aligned_malloc(ulong size, ulong alignment) {
            if (alignment < (ulong)sizeof(IntPtr))
                alignment = (ulong)sizeof(IntPtr);
            IntPtr block = Marshal.AllocHGlobal((IntPtr)(long)(size + alignment + (ulong)sizeof(IntPtr)));
            ulong aligned = ((ulong)block.ToInt64() + (ulong)sizeof(IntPtr) + alignment - 1) & ~(alignment - 1);
            ((IntPtr*)aligned)[-1] = block;
            return (void*)aligned;
        }

        public static void _aligned_free(void* memblock) {
            if (memblock != null)
                Marshal.FreeHGlobal(((IntPtr*)memblock)[-1]);
        }

        private static int Luminosity(uint bgra) {
            return (int)((77 * ((bgra >> 16) & 0xFF) + 150 * ((bgra >> 8) & 0xFF) + 29 * (bgra & 0xFF) + 128) >> 8);
        }

        private static byte* Row(void* image, long y, long topLine, long rowMask, long stride) {
            return (byte*)image + ((y + topLine) & rowMask) * stride;
        }

        private static int LineUp16(int columns) {
            return (columns + 15) & ~15;
        }

        /// <summary>
        /// Every pixel with any colour (blue, green or red not 0) becomes specificColor; black
        /// pixels are copied as they are.
        /// </summary>
        public static void SafeFastMultiColorToSpecificColor(uint* source, uint* destination, int width, int height, uint specificColor) {
            long count = (long)width * height;
            for (long i = 0; i < count; i++)
                destination[i] = (source[i] & 0x00FFFFFF) != 0 ? specificColor : source[i];
        }

        /// <summary>
        /// Coloured pixels become opaque (alpha 255), black pixels fully transparent (alpha 0).
        /// </summary>
        public static void SafeFastSetAlphaWhereColor(uint* source, uint* destination, int width, int height) {
            long count = (long)width * height;
            for (long i = 0; i < count; i++) {
                uint rgb = source[i] & 0x00FFFFFF;
                destination[i] = rgb != 0 ? rgb | 0xFF000000 : rgb;
            }
        }

        /// <summary>
        /// One Int32 per line: the mean grey ((blue + green + red) / 3) of the columns firstColumn
        /// to firstColumn + numberOfColumns - 1 of the lines firstLine to firstLine + numberOfLines
        /// - 1, where a pixel darker than threshold counts as 0. Rows are width pixels apart.
        /// </summary>
        public static void SafeFastComputePartialLineAverages(uint* source, int* destination, int width, int firstLine, int numberOfLines, int firstColumn, int numberOfColumns, byte threshold) {
            for (int line = 0; line < numberOfLines; line++) {
                uint* row = source + (long)(firstLine + line) * width + firstColumn;
                long sum = 0;
                for (int x = 0; x < numberOfColumns; x++) {
                    uint p = row[x];
                    int grey = (int)((p & 0xFF) + ((p >> 8) & 0xFF) + ((p >> 16) & 0xFF)) / 3;
                    if (grey >= threshold)
                        sum += grey;
                }
                destination[line] = numberOfColumns > 0 ? (int)(sum / numberOfColumns) : 0;
            }
        }

        public static int SafeFastCalculateSumI16(void* live, int xOffset, int yOffset, int xWindow, int yWindow, int width) {
            int sum = 0;
            for (int y = 0; y < yWindow; y++) {
                short* row = (short*)live + (long)(yOffset + y) * width + xOffset;
                for (int x = 0; x < xWindow; x++)
                    sum += row[x];
            }
            return sum;
        }

        public static int SafeFastCalculateSumSqI16(void* live, int xOffset, int yOffset, int xWindow, int yWindow, int width) {
            int sum = 0;
            for (int y = 0; y < yWindow; y++) {
                short* row = (short*)live + (long)(yOffset + y) * width + xOffset;
                for (int x = 0; x < xWindow; x++)
                    sum += row[x] * row[x];
            }
            return sum;
        }

        /// <summary>
        /// Sum of the products of the live and template windows; both are walked with the row
        /// pitch width.
        /// </summary>
        public static int SafeFastCalculateSumCorrI16(void* live, int xOffset, int yOffset, void* templ, int xTemplOffset, int yTemplOffset, int xWindow, int yWindow, int width) {
            int sum = 0;
            for (int y = 0; y < yWindow; y++) {
                short* row = (short*)live + (long)(yOffset + y) * width + xOffset;
                short* templRow = (short*)templ + (long)(yTemplOffset + y) * width + xTemplOffset;
                for (int x = 0; x < xWindow; x++)
                    sum += row[x] * templRow[x];
            }
            return sum;
        }

        /// <summary>
        /// Grey (0..255) of the window at xOffset, yOffset into Int16 values, dstStride bytes per
        /// row. With weightedAveraging each value is the 1-2-1 weighted mean of its 3x3
        /// neighbourhood inside the window (the window edge is repeated).
        /// </summary>
        public static void SafeFastConvertBgra32ToGray16ByLuminocity(void* src, int topLine, ulong circularRowsMask, int xOffset, int yOffset, void* dst, int xWindow, int yWindow, int srcWidth, int dstStride, bool weightedAveraging) {
            long rowMask = (long)circularRowsMask;
            for (int y = 0; y < yWindow; y++) {
                short* dstRow = (short*)((byte*)dst + (long)y * dstStride);
                for (int x = 0; x < xWindow; x++) {
                    if (!weightedAveraging) {
                        dstRow[x] = (short)Luminosity(((uint*)Row(src, yOffset + y, topLine, rowMask, srcWidth * 4L))[xOffset + x]);
                        continue;
                    }
                    int sum = 0;
                    for (int dy = -1; dy <= 1; dy++) {
                        int yy = Math.Min(Math.Max(y + dy, 0), yWindow - 1);
                        uint* row = (uint*)Row(src, yOffset + yy, topLine, rowMask, srcWidth * 4L);
                        for (int dx = -1; dx <= 1; dx++) {
                            int xx = Math.Min(Math.Max(x + dx, 0), xWindow - 1);
                            sum += (2 - Math.Abs(dy)) * (2 - Math.Abs(dx)) * Luminosity(row[xOffset + xx]);
                        }
                    }
                    dstRow[x] = (short)((sum + 8) >> 4);
                }
            }
        }

        public static void SafeFastConvertBgra32ToGray16ByLuminocity(void* src, int xOffset, int yOffset, void* dst, int xWindow, int yWindow, int srcWidth, int dstStride, bool weightedAveraging) {
            SafeFastConvertBgra32ToGray16ByLuminocity(src, 0, ulong.MaxValue, xOffset, yOffset, dst, xWindow, yWindow, srcWidth, dstStride, weightedAveraging);
        }

        /// <summary>
        /// Grey bytes of the first columns x rows pixels, rows srcStride and dstStride bytes apart.
        /// </summary>
        public static void SafeFastConvertBgra32ToGray8ByLuminocity(void* src, int topLine, ulong circularRowsMask, void* dst, int columns, int rows, int srcStride, int dstStride) {
            for (int y = 0; y < rows; y++) {
                uint* srcRow = (uint*)Row(src, y, topLine, (long)circularRowsMask, srcStride);
                byte* dstRow = (byte*)dst + (long)y * dstStride;
                for (int x = 0; x < columns; x++)
                    dstRow[x] = (byte)Luminosity(srcRow[x]);
            }
        }

        public static void SafeFastConvertBgra32ToGray8ByLuminocity(void* src, void* dst, int columns, int rows, int srcStride, int dstStride) {
            SafeFastConvertBgra32ToGray8ByLuminocity(src, 0, ulong.MaxValue, dst, columns, rows, srcStride, dstStride);
        }

        /// <summary>
        /// Grey bytes of the window at xOffset, yOffset; source rows are srcWidth pixels apart.
        /// </summary>
        public static void SafeFastConvertBgra32ToGray8ByLuminocity(void* src, int xOffset, int yOffset, void* dst, int xWindow, int yWindow, int srcWidth, int dstStride) {
            for (int y = 0; y < yWindow; y++) {
                uint* srcRow = (uint*)src + (long)(yOffset + y) * srcWidth + xOffset;
                byte* dstRow = (byte*)dst + (long)y * dstStride;
                for (int x = 0; x < xWindow; x++)
                    dstRow[x] = (byte)Luminosity(srcRow[x]);
            }
        }

        /// <summary>
        /// Each Int32 is the sum of its row's values from column 0 up to and including its own
        /// column. Rows are width values apart.
        /// </summary>
        public static void SafeFastCalculateRunningHSumFromI16ToI32(int width, int height, void* src, void* dst) {
            for (int y = 0; y < height; y++) {
                short* srcRow = (short*)src + (long)y * width;
                int* dstRow = (int*)dst + (long)y * width;
                int sum = 0;
                for (int x = 0; x < width; x++)
                    dstRow[x] = sum += srcRow[x];
            }
        }

        /// <summary>
        /// Running row sums of bytes; source and destination use the LineUp16 pitch, so the result
        /// feeds the LineUp16 vertical sum.
        /// </summary>
        public static void SafeFastCalculateRunningHSumFromU8ToI32(int columns, int rows, void* src, void* dst) {
            int pitch = LineUp16(columns);
            for (int y = 0; y < rows; y++) {
                byte* srcRow = (byte*)src + (long)y * pitch;
                int* dstRow = (int*)dst + (long)y * pitch;
                int sum = 0;
                for (int x = 0; x < columns; x++)
                    dstRow[x] = sum += srcRow[x];
            }
        }

        public static void SafeFastCalculateRunningHSumSumSqFromI16ToI32(int width, int height, void* src, void* dstSum, void* dstSumSq) {
            for (int y = 0; y < height; y++) {
                short* srcRow = (short*)src + (long)y * width;
                int* sumRow = (int*)dstSum + (long)y * width;
                int* sumSqRow = (int*)dstSumSq + (long)y * width;
                int sum = 0, sumSq = 0;
                for (int x = 0; x < width; x++) {
                    sumRow[x] = sum += srcRow[x];
                    sumSqRow[x] = sumSq += srcRow[x] * srcRow[x];
                }
            }
        }

        /// <summary>
        /// Each Int32 is the sum of its column's values from row 0 down to and including its own
        /// row.
        /// </summary>
        public static void SafeFastCalculateRunningVSumFromI32ToI32(int width, int height, void* src, void* dst) {
            for (int x = 0; x < width; x++) {
                int sum = 0;
                for (int y = 0; y < height; y++)
                    ((int*)dst)[(long)y * width + x] = sum += ((int*)src)[(long)y * width + x];
            }
        }

        public static void SafeFastCalculateInPlaceRunningVSumFromI32ToI32(int width, int height, void* srcDst) {
            SafeFastCalculateRunningVSumFromI32ToI32(width, height, srcDst, srcDst);
        }

        public static void SafeFastCalculateLineUp16InPlaceRunningVSumFromI32ToI32(int columns, int rows, void* srcDst) {
            int pitch = LineUp16(columns);
            for (int y = 1; y < rows; y++) {
                int* row = (int*)srcDst + (long)y * pitch;
                for (int x = 0; x < columns; x++)
                    row[x] += row[x - pitch];
            }
        }

        /// <summary>
        /// src is a LineUp16 integral image (running sums in both directions). True when some
        /// windowWidth x windowHeight window inside columns x rows sums to at least minPixels.
        /// </summary>
        public static bool SafeFastCheckLineUp16MinPixelsFromI32(int columns, int rows, int windowWidth, int windowHeight, int minPixels, void* src) {
            int pitch = LineUp16(columns);
            int* s = (int*)src;
            for (int y = windowHeight - 1; y < rows; y++) {
                for (int x = windowWidth - 1; x < columns; x++) {
                    int top = y - windowHeight, left = x - windowWidth;
                    long sum = s[(long)y * pitch + x];
                    if (top >= 0)
                        sum -= s[(long)top * pitch + x];
                    if (left >= 0)
                        sum -= s[(long)y * pitch + left];
                    if (top >= 0 && left >= 0)
                        sum += s[(long)top * pitch + left];
                    if (sum >= minPixels)
                        return true;
                }
            }
            return false;
        }
    }
}
