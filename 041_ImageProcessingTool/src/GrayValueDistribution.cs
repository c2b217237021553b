/*
 * Builds per-column and per-row gray-value sums for a region of an 8bpp or 32bpp bitmap. Create
 * clips the region to keep a one-pixel border free and locks the bitmap. It then reads the rows
 * chosen by the evaluation mode through a raw int pointer. For 32bpp images it keeps only the
 * colour channel whose column sums are split most clearly. The result goes into two dictionaries
 * keyed by position inside the region: element 0 holds the columns and element 1 holds the rows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace ImageProcessingTool
{
    public class GrayValueDistribution
    {
        /// <summary>
        /// Only CenterOnly and the two neighbour modes narrow the scanned rows. AverageOfAll, like
        /// any other value, scans every row of the region, and the two neighbour modes are handled
        /// the same way here.
        /// </summary>
        public enum EvaluationMode { CenterOnly, CenterWithAverageOfNeighbors, CenterWithMedianOfNeighbors, AverageOfAll };

        // For each column and row contains the absolute frequency of the measured gray values
        private List<Dictionary<int, int>> elements;

        public EvaluationMode Mode { get; set; }

        public GrayValueDistribution(Bitmap bitmap, EvaluationMode mode)
        {
            Create(bitmap, mode);
        }

        public GrayValueDistribution(Bitmap bitmap, Rectangle roi, EvaluationMode mode)
        {
            Create(bitmap, roi, mode);
        }

        private void Create(Bitmap bitmap, EvaluationMode mode)
        {
            Create(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height), mode);
        }

        private unsafe void Create(Bitmap bitmap, Rectangle roi, EvaluationMode mode)
        {
            if (bitmap.PixelFormat != PixelFormat.Format8bppIndexed && bitmap.PixelFormat != PixelFormat.Format32bppArgb && bitmap.PixelFormat != PixelFormat.Format32bppRgb)
                throw new NotSupportedException("Bitmap pixel format must be 8bpp or 32bpp!");

            // Shrinks the region so that the outermost pixel ring is never read. For example, a
            // 100x80 bitmap allows at most (1,1,98,78), and a region starting at (0,0) starts at
            // (1,1) after clipping.
            roi.Intersect(new Rectangle(1, 1, bitmap.Width - 2, bitmap.Height - 2));

            if (roi.Width < 1 || roi.Height < 1)
                throw new ArgumentOutOfRangeException("The ROI is too small and too close to the image border!");

            bool is256BW = bitmap.PixelFormat == PixelFormat.Format8bppIndexed;
            // Locking only the region makes Scan0 point at its top-left pixel, while Stride is
            // still the byte length of a full bitmap row.
            BitmapData data = bitmap.LockBits(roi, ImageLockMode.ReadOnly, bitmap.PixelFormat);

            // The stride is counted in 32-bit words because the pointer below steps one int at a
            // time. For example, a row of 1024 bytes is 256 ints.
            int stride = data.Stride / 4;

            // Create buffer for gray value frequency of rows and columns
            elements = new List<Dictionary<int, int>>() { CreateElementBuffer(roi.Width), CreateElementBuffer(roi.Height) };
            
            int yStart = 0;
            int yLength = roi.Height;
            switch (mode)
            {
                case EvaluationMode.CenterOnly:
                    // For a region 9 rows high this selects row 4 only, counted from the top of
                    // the region.
                    yStart = (roi.Bottom - roi.Top) / 2;
                    yLength = 1;
                    break;
                case EvaluationMode.CenterWithAverageOfNeighbors:
                case EvaluationMode.CenterWithMedianOfNeighbors:
                    // Up to three rows: the centre row and one neighbour above and below it, as far as the ROI allows.
                    yStart = Math.Max(0, (roi.Bottom - roi.Top) / 2 - 1);
                    yLength = Math.Min(3, roi.Height);
                    break;
                default:
                    break;
            }

            // In an 8bpp image each int covers four one-byte pixels, so a region 40 pixels wide is
            // read as 10 ints.
            int columns = is256BW ? roi.Width / 4 : roi.Width;
            // This is the number of ints between the last one read in a row and the first one of
            // the next row, because each row of the locked region starts one full stride after the
            // previous one.
            int pixelSkip = stride - columns;
            // Scan0 already points at the ROI's top-left pixel, so only the row offset is added.
            int* scanptr = (int*)data.Scan0 + yStart * stride;

            List<int> buffer = CreateGrayValueList(roi.Width);
            List<int> rowAverages = CreateGrayValueList(yLength);

            if (is256BW) // 8 bpp bitmaps
            {
                for (int j = 0; j < yLength; j++)
                {
                    for (int x = 0; x < columns; ++x)
                    {
                        // Destructure pixel
                        // No bit operations for grayscale images are required
                        int bufferIndex = x * 4;
                        // The four bytes are four neighbouring gray pixels; on a little-endian
                        // machine the lowest byte is the leftmost. The names g, b, r and a only
                        // number those bytes.
                        int g = *scanptr & 0xff;
                        // Each pixel is added to its column total and to its row total, so both
                        // lists end up holding sums rather than averages.
                        rowAverages[j] += g; buffer[bufferIndex++] += g;
                        int b = (*scanptr >> 8) & 0xff;
                        rowAverages[j] += b; buffer[bufferIndex++] += b;
                        int r = (*scanptr >> 16) & 0xff;
                        rowAverages[j] += r; buffer[bufferIndex++] += r;
                        int a = (*scanptr >> 24) & 0xff;
                        rowAverages[j] += a; buffer[bufferIndex] += a;

                        scanptr++; // four pixels at once (grayscale)
                    }

                    scanptr += pixelSkip;
                }
            }
            else // 32 bpp bitmaps (ignore alpha channel)
            {
                // Each of these holds three lists, one for each of the three lowest bytes.
                // averageBuffer is indexed by column and averages by row; only the first yLength
                // row entries are filled.
                List<List<int>> averageBuffer = CreateColorValueList(roi.Width);
                List<List<int>> averages = CreateColorValueList(roi.Height);

                for (int j = 0; j < yLength; j++)
                {
                    for (int x = 0; x < columns; ++x)
                    {
                        // Channel 0 is the lowest byte of the pixel and channel 2 the third; the
                        // top byte is not read.
                        int r = (*scanptr) & 0xff; averageBuffer[0][x] += r; averages[0][j] += r;
                        int g = (*scanptr >> 8) & 0xff; averageBuffer[1][x] += g; averages[1][j] += g;
                        int b = (*scanptr >> 16) & 0xff; averageBuffer[2][x] += b; averages[2][j] += b;

                        scanptr++; // one pixel (32bits at once)
                    }

                    scanptr += pixelSkip;
                }

                // The channel is picked from the column sums alone, and that channel's row sums
                // are used as well, so columns and rows always come from the same channel.
                int channel = GetIndexOfBestColorChannel(averageBuffer);
                buffer = averageBuffer[channel];
                rowAverages = averages[channel];
            }

            // Rows outside the scanned range keep their initial 0 in elements[1], and all keys are
            // relative to the clipped region.
            for (int x = 0; x < roi.Width; x++)
                elements[0][x] = buffer[x];
            for (int j = 0; j < yLength; j++)
                elements[1][yStart + j] = rowAverages[j];

            bitmap.UnlockBits(data);
        }

        #region Helper functions

        /// <summary>
        /// Pre-filling every key from 0 to length-1 lets the indexer assignments below update
        /// entries in place.
        /// </summary>
        private Dictionary<int,int> CreateElementBuffer(int length, int initialValue = 0)
        {
            Dictionary<int, int> buffer = new Dictionary<int, int>();
            
            for (int i = 0; i < length; i++)
                buffer.Add(i, initialValue);

            return buffer;
        }

        private List<int> CreateGrayValueList(int length)
        {
            List<int> buffer = new List<int>();

            for (int i = 0; i < length; i++)
                buffer.Add(0);

            return buffer;
        }

        private List<List<int>> CreateColorValueList(int length)
        {
            List<List<int>> buffer = new List<List<int>>() { new List<int>(), new List<int>(), new List<int>() };

            for (int i = 0; i < length; i++)
            {
                buffer[0].Add(0);
                buffer[1].Add(0);
                buffer[2].Add(0);
            }

            return buffer;
        }

        /// <summary>
        /// Returns the channel with the largest gap between the mean of its values above its
        /// rounded mean and the mean of its values at or below it. Ties keep the earlier channel,
        /// and if no gap is positive, channel 0 is returned. For example, [10,10,50,50] has a mean
        /// of 30 and a gap of 50-10=40, while a constant [30,30,30,30] gives 0-30, which is
        /// negative.
        /// </summary>
        private int GetIndexOfBestColorChannel(List<List<int>> listsOfChannels)
        {
            List<int> averages = new List<int>();
            double difference = 0;
            int indexToBeReturned = 0;

            for (int i = 0, count = listsOfChannels.Count; i < count; i++)
            {
                List<int> channel = listsOfChannels[i];
                int average = (int)Math.Round(channel.Average());

                // This set is never empty, because the rounded mean of integers is never below
                // their minimum. A channel with no values cannot occur here, since the region is
                // at least one pixel wide.
                double average_of_smaller_or_equal_values = channel.Where(x => x <= average).Average();
                // Every value in a channel can be at or below its mean, e.g. a constant channel;
                // the empty set then counts as 0, so that channel never wins.
                double average_of_bigger_values = channel.Where(x => x > average).DefaultIfEmpty().Average();

                double gap = average_of_bigger_values - average_of_smaller_or_equal_values;

                if (gap > difference)
                {
                    difference = gap;
                    indexToBeReturned = i;
                }
            }

            return indexToBeReturned;
        }
        #endregion
    }
}
