/*
 * Reduces 32-bit packed pixel images to per-block channel sums on a coarse grid. One path fills
 * three live buffers from a possibly circular input, shifting columns by a register offset. The
 * other builds min and max reference buffers by widening each reference block sum with a relative
 * colour tolerance and an absolute light tolerance. Because both paths sum whole blocks, their
 * values share a scale when the same grid size is used. A skew lookup table gives per-pixel column
 * shifts that ramp linearly across each row.
 */
using System;
using Native;

namespace JalbeNix.AuxiliaryInspection
{
    public static class MinMaxCalculation
    {
        /// <summary>
        /// Calculate average of each grid RGB channels for current live image buffer
        /// </summary>
        public static void CalculateLiveAverageChannels(int aRegX, int aRegY, ExclusiveNativeBuffer aInBuffer, ExclusiveNativeBufferRGBTuple aOutLiveAverageBuffer, int aGridSizeX, int aGridSizeY)
        {
            // Splits the tuple into its three channel buffers and forwards them to the private
            // overload.
            CalculateLiveAverageChannels(aRegX, aRegY, aInBuffer, aOutLiveAverageBuffer.R, aOutLiveAverageBuffer.G, aOutLiveAverageBuffer.B, aGridSizeX, aGridSizeY);
        }

        /// <summary>
        /// Stores raw block sums rather than divided averages. aRegY is overwritten with 0, so only
        /// the horizontal offset takes effect.
        /// </summary>
        private static unsafe void CalculateLiveAverageChannels(int aRegX, int aRegY, ExclusiveNativeBuffer aInBuffer, ExclusiveNativeBuffer aOutLiveAverageRedBuffer, ExclusiveNativeBuffer aOutLiveAverageGreenBuffer, ExclusiveNativeBuffer aOutLiveAverageBlueBuffer, int aGridSizeX, int aGridSizeY)
        {
            aRegY = 0;
            var inWidth = aInBuffer.Width;
            var inRowsInUse = aInBuffer.RowsInUse;
            var outWidth = aOutLiveAverageRedBuffer.Width;
            int y;
            int outCol = 0;
            int outRows = 0;
            IntPtr pIn = aInBuffer.MemoryPtr;
            IntPtr pOutR = aOutLiveAverageRedBuffer.MemoryPtr;
            IntPtr pOutG = aOutLiveAverageGreenBuffer.MemoryPtr;
            IntPtr pOutB = aOutLiveAverageBlueBuffer.MemoryPtr;
            int* ptrIn = (int*)pIn.ToPointer();

            int* ptrOutR = (int*)pOutR.ToPointer();
            int* ptrOutG = (int*)pOutG.ToPointer();
            int* ptrOutB = (int*)pOutB.ToPointer();

            // Input rows are wrapped through the circular mask starting at TopLine.
            int inMask = (int)aInBuffer.CircularRowsMask;
            long inTopLine = aInBuffer.TopLine;
            outRows = 0;
            // Both loops stop one block short of the limit. For example, width 100 and grid 4 run
            // x from 0 to 92, which gives 24 columns.
            for (y = 0; y < inRowsInUse - aGridSizeY; y += aGridSizeY)
            {
                outCol = 0;

                for (var x = 0; x < inWidth - aGridSizeX; x += aGridSizeX)
                {
                    // aRegX shifts the sampled block sideways. A shifted block that falls outside
                    // the width keeps sums of 0 but still takes an output column.
                    var xx = x + aRegX; //x - first position in an average block, xx - actual position at ExclusiveNativeBuffer

                    var sumR = 0; var sumG = 0; var sumB = 0;
                    if (xx >= 0 && xx < inWidth - aGridSizeX)
                    {
                        for (var cr = 0; cr < aGridSizeY; cr++)
                        {
                            for (var cg = 0; cg < aGridSizeX; cg++)
                            {
                                // The row offset is computed in bytes at 4 bytes per pixel, then
                                // the column is added in int units.
                                var pl = (int*)((byte*)ptrIn + (inWidth * ((y + cr + inTopLine) & inMask)) * 4) + xx + cg;

                                var pixel = *pl;
                                // Bits 0 to 7, 8 to 15 and 16 to 23 are summed separately; the top
                                // byte is ignored.
                                sumR += pixel & 0x000000FF;
                                sumG += (pixel & 0x0000FF00) >> 8;
                                sumB += (pixel & 0x00FF0000) >> 16;
                            }
                        }
                    }

                    *(ptrOutR + (outRows * outWidth) + outCol) = sumB;
                    *(ptrOutG + (outRows * outWidth) + outCol) = sumG;
                    *(ptrOutB + (outRows * outWidth) + outCol) = sumR;
                    outCol++;
                }
                outRows++;
            }

            // The in-use extents let the defect scan clamp its loops to the cells that were
            // filled.
            aOutLiveAverageRedBuffer.ColumnsInUse = outCol;
            aOutLiveAverageRedBuffer.RowsInUse = outRows;

            aOutLiveAverageGreenBuffer.ColumnsInUse = outCol;
            aOutLiveAverageGreenBuffer.RowsInUse = outRows;

            aOutLiveAverageBlueBuffer.ColumnsInUse = outCol;
            aOutLiveAverageBlueBuffer.RowsInUse = outRows;
        }
        /// <summary>
        /// Builds min and max reference bounds per block from a linearly addressed reference image.
        /// Each bound is the block sum scaled by one minus or one plus a colour tolerance, with a
        /// light offset subtracted or added.
        /// </summary>
        public static unsafe void CalculateMinMaxOnCurrentBufferChannels(ExclusiveNativeBuffer aBuffer, ExclusiveNativeBufferGrRGBTuple aMinReferenceBuffer, ExclusiveNativeBufferGrRGBTuple aMaxReferenceBuffer, int aGridSizeX, int aGridSizeY, double aLightToleranceRed, double aLightToleranceGreen, double aLightToleranceBlue, bool aUniformLightToleranceScale, double aColorToleranceRed, double aColorToleranceGreen, double aColorToleranceBlue)
        {
            // With uniform scaling the light offset grows with the pixel count. For example,
            // tolerance 0.02 on a 4 by 4 grid gives 0.02 * 255 * 16 = 81.6, truncated to 81.
            double a = aUniformLightToleranceScale ? aGridSizeX * aGridSizeY : 1;
            int width = aBuffer.Width;
            int grWidth = aMinReferenceBuffer.R.Width;

            int dBomMin = (int)(aLightToleranceBlue * 255 * a);
            int dGomMin = (int)(aLightToleranceGreen * 255 * a);
            int dRomMin = (int)(aLightToleranceRed * 255 * a);
            int y = 0, outCol = 0, outRows = 0;
            int max; int min;
            int rows = aBuffer.RowsInUse;
            // Caps rows so the last block stays inside Height. For example, Height 1024 and grid 4
            // cap rows at 1020.
            if (rows >= aBuffer.Height - aGridSizeY)
                rows = aBuffer.Height - aGridSizeY;
            IntPtr pColor = aBuffer.MemoryPtr;
            IntPtr pGrMinRed = aMinReferenceBuffer.R.MemoryPtr;
            IntPtr pGrMinGreen = aMinReferenceBuffer.G.MemoryPtr;
            IntPtr pGrMinBlue = aMinReferenceBuffer.B.MemoryPtr;
            IntPtr pGrMaxRed = aMaxReferenceBuffer.R.MemoryPtr;
            IntPtr pGrMaxGreen = aMaxReferenceBuffer.G.MemoryPtr;
            IntPtr pGrMaxBlue = aMaxReferenceBuffer.B.MemoryPtr;
            int* ptrColor = (int*)pColor.ToPointer();
            int* ptrGrMinRed = (int*)pGrMinRed.ToPointer();
            int* ptrGrMinGreen = (int*)pGrMinGreen.ToPointer();
            int* ptrGrMinBlue = (int*)pGrMinBlue.ToPointer();
            int* ptrGrMaxRed = (int*)pGrMaxRed.ToPointer();
            int* ptrGrMaxGreen = (int*)pGrMaxGreen.ToPointer();
            int* ptrGrMaxBlue = (int*)pGrMaxBlue.ToPointer();

            for (y = 0, outRows = 0; y < rows; y += aGridSizeY, outRows++)
            {
                outCol = 0;
                for (var x = 0; x < aBuffer.Width - aGridSizeX; x += aGridSizeX)
                {
                    var sumR = 0.0; var sumG = 0.0; var sumB = 0.0;
                    for (var cr = 0; cr < aGridSizeY; cr++)
                    {
                        for (var cg = 0; cg < aGridSizeX; cg++)
                        {
                            // Unlike the live path, rows here are not wrapped: the reference
                            // buffer is read from row 0.
                            var pixel = *((int*)((byte*)ptrColor + (width * (y + cr)) * 4) + x + cg);

                            sumR += pixel & 0x000000FF;
                            sumG += (pixel & 0x0000FF00) >> 8;
                            sumB += (pixel & 0x00FF0000) >> 16;
                        }
                    }

                    var sumAbsR = sumR;
                    var sumAbsG = sumG;
                    var sumAbsB = sumB;

                    // For example, a sum of 1600 with colour tolerance 0.1 and light offset 81
                    // gives min 1440 - 81 = 1359 and max 1760 + 81 = 1841.
                    min = (int)(sumAbsR * (1.0 - aColorToleranceBlue)) - dBomMin;
                    max = (int)(sumAbsR * (1.0 + aColorToleranceBlue)) + dBomMin;

                    *((int*)(ptrGrMinBlue + (grWidth * outRows)) + outCol) = min;
                    *((int*)(ptrGrMaxBlue + (grWidth * outRows)) + outCol) = max;

                    min = (int)(sumAbsG * (1.0 - aColorToleranceGreen)) - dGomMin;
                    max = (int)(sumAbsG * (1.0 + aColorToleranceGreen)) + dGomMin;

                    *((int*)(ptrGrMinGreen + (grWidth * outRows)) + outCol) = min;
                    *((int*)(ptrGrMaxGreen + (grWidth * outRows)) + outCol) = max;

                    min = (int)(sumAbsB * (1.0 - aColorToleranceRed)) - dRomMin;
                    max = (int)(sumAbsB * (1.0 + aColorToleranceRed)) + dRomMin;

                    *((int*)(ptrGrMinRed + (grWidth * outRows)) + outCol) = min;
                    *((int*)(ptrGrMaxRed + (grWidth * outRows)) + outCol) = max;

                    outCol++;
                }
            }

            // Both tuples receive the same extents, which the defect scan uses to clamp its cell
            // range.
            aMinReferenceBuffer.RowsInUse = outRows;
            aMaxReferenceBuffer.RowsInUse = outRows;

            aMinReferenceBuffer.ColumnsInUse = outCol;
            aMaxReferenceBuffer.ColumnsInUse = outCol;
        }


        /// <summary>
        /// Calculate the Skew Lookup table. The skewLUT is used primarily to correct the position of each
        /// RGB channel when performing color inspection in the presence of CA.
        /// </summary>
        /// <param name="aWidth">The imaging width in pixels.</param>
        /// <param name="aHeight">The imaging height in pixels.</param>
        /// <param name="aLeftPerc">The left side CA distortion of the lens.</param>
        /// <param name="aRightPerc">The right side CA distortion of the lens.</param>
        public static int[,] CalculateSkewLUT(int aWidth, int aHeight, int aLeftPerc, int aRightPerc)
        {
            // The table is indexed [row, column] and holds the column shift to add at each pixel.
            var skewLUT = new int[aHeight, aWidth];

            var skewLeftMax = aLeftPerc / 100f;
            var skewRightMax = aRightPerc / 100f;
            for (var y = 0; y < aHeight; y++)
            {
                int skewCoefficientLeft, skewCoefficientRight;
                // Positive percentages make the shift largest at the top row and shrink it with y;
                // negative ones grow it with y. The left shift is non-negative and the right shift
                // is non-positive.
                if (skewLeftMax > 0)
                    skewCoefficientLeft = Math.Abs((int)((aHeight - y) * skewLeftMax));
                else
                    skewCoefficientLeft = Math.Abs((int)(y * skewLeftMax));

                if (skewRightMax > 0)
                    skewCoefficientRight = -Math.Abs((int)((aHeight - y) * skewRightMax));
                else
                    skewCoefficientRight = -Math.Abs((int)(y * skewRightMax));


                int width = (int)(aWidth - skewCoefficientLeft + skewCoefficientRight);

                for (int x = 0; x < aWidth; x++)
                {
                    // Interpolates linearly from the left shift to the right shift across the row.
                    // For example, width 100, height 10 and left 10% give a left shift of 1 at y =
                    // 0 and an effective width of 99. Then x = 0 yields 1 and x = 99 yields 0.
                    skewLUT[y, x] = (int)(((((float)x - skewCoefficientLeft + 0.5f) / (float)width) *
                                           (skewCoefficientRight - skewCoefficientLeft) + skewCoefficientLeft));

                    // Any shift that would move a pixel outside 0 to width - 1 is replaced by 0.
                    if (x + skewLUT[y, x] < 0) skewLUT[y, x] = 0;
                    if (x + skewLUT[y, x] > aWidth - 1) skewLUT[y, x] = 0;
                }
            }

            return skewLUT;
        }
    }
}
