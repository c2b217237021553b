/*
 * Flags defective grid cells by comparing per-cell RGB block values of a live image with per-cell
 * minimum and maximum reference bounds, and paints the result into a byte defect image. A cell
 * counts as defective when, in the square neighbourhood around it, enough samples of at least one
 * channel fall outside their min/max bounds. Only cells marked in the InspectionZonesInfo zone
 * mask are painted and counted. Each counted cell is tallied per image band and lane, using the
 * zone info's Images row starts and LanesColumn2Index. The defect image may be linear or a
 * circular row buffer, which is chosen by CircularRowsMask and TopLine.
 */
using System;
using Native;
using ImagingCore;

namespace JalbeNix.AuxiliaryInspection
{
    /// <summary>
    /// Contains the methods calculating the defects on the web.
    /// </summary>
    public static class DefectDetection
    {
        /// <summary>
        /// Unpacks the three RGB tuples into separate channel buffers and forwards every other
        /// argument unchanged to the per-channel overload.
        /// </summary>
        public static int CalculateDefectImageChannels(int[,] aOutInspectionResults, ExclusiveNativeBuffer aOutDefectBuffer, ExclusiveNativeBufferRGBTuple aInLiveAverageBuffer, InspectionZonesInfo aInspectionZoneInfo,
            ExclusiveNativeBufferRGBTuple aInMinReferenceBuffer, ExclusiveNativeBufferRGBTuple aInMaxReferenceBuffer,
            int aSearchRadius, int aDefectsInRadius, int aYPad, int gridX, int gridY)
        {
            return CalculateDefectImageChannels(aOutInspectionResults, aOutDefectBuffer, aInLiveAverageBuffer.R, aInLiveAverageBuffer.G, aInLiveAverageBuffer.B, aInspectionZoneInfo,
                aInMinReferenceBuffer.R, aInMinReferenceBuffer.G, aInMinReferenceBuffer.B,
                aInMaxReferenceBuffer.R, aInMaxReferenceBuffer.G, aInMaxReferenceBuffer.B, aSearchRadius, aDefectsInRadius, aYPad, gridX, gridY);
        }
        /// <summary>
        /// Works in cell coordinates: each live or reference element is one gridX by gridY block of
        /// output pixels. It clears the border bands the neighbourhood scan cannot reach, then
        /// writes 255 or 0 into every interior block. It adds one to aOutInspectionResults[band,
        /// lane] for each defective in-zone cell and returns the total number of such cells.
        /// </summary>
        public static unsafe int CalculateDefectImageChannels(int[,] aOutInspectionResults, ExclusiveNativeBuffer aOutDefectBuffer,
            ExclusiveNativeBuffer aInLiveAverageRedBuffer, ExclusiveNativeBuffer aInLiveAverageGreenBuffer, ExclusiveNativeBuffer aInLiveAverageBlueBuffer, InspectionZonesInfo aInspectionZoneInfo,
            ExclusiveNativeBuffer aInMinReferenceRedBuffer, ExclusiveNativeBuffer aInMinReferenceGreenBuffer, ExclusiveNativeBuffer aInMinReferenceBlueBuffer,
            ExclusiveNativeBuffer aInMaxReferenceRedBuffer, ExclusiveNativeBuffer aInMaxReferenceGreenBuffer, ExclusiveNativeBuffer aInMaxReferenceBlueBuffer,
            int aSearchRadius, int aDefectsInRadius, int aYPad, int gridX, int gridY)
        {
            int lNoDefectsFound = 0;

            // The scanned area is the smaller of the live and min-reference extents, so both can
            // be read at every scanned cell.
            var redLiveRows = aInLiveAverageRedBuffer.RowsInUse;
            if (aInMinReferenceRedBuffer.RowsInUse < redLiveRows)
                redLiveRows = aInMinReferenceRedBuffer.RowsInUse;
            var redLiveCols = aInLiveAverageRedBuffer.ColumnsInUse;
            if (aInMinReferenceRedBuffer.ColumnsInUse < redLiveCols)
                redLiveCols = aInMinReferenceRedBuffer.ColumnsInUse;
            IntPtr pOutDefectImg = aOutDefectBuffer.MemoryPtr;
            IntPtr pInlivRed = aInLiveAverageRedBuffer.MemoryPtr;
            IntPtr pInlivGreen = aInLiveAverageGreenBuffer.MemoryPtr;
            IntPtr pInlivBlue = aInLiveAverageBlueBuffer.MemoryPtr;
            IntPtr pInMinReferBuffRed = aInMinReferenceRedBuffer.MemoryPtr;
            IntPtr pInMinReferBuffGreen = aInMinReferenceGreenBuffer.MemoryPtr;
            IntPtr pInMinReferBuffBlue = aInMinReferenceBlueBuffer.MemoryPtr;
            IntPtr pInMaxReferBuffRed = aInMaxReferenceRedBuffer.MemoryPtr;
            IntPtr pInMaxReferBuffGreen = aInMaxReferenceGreenBuffer.MemoryPtr;
            IntPtr pInMaxReferBuffBlue = aInMaxReferenceBlueBuffer.MemoryPtr;
            IntPtr pInspectionInfo = aInspectionZoneInfo.InspectionZones.MemoryPtr;
            int* inlivRedPtr = (int*)pInlivRed.ToPointer();
            int* inlivGreenPtr = (int*)pInlivGreen.ToPointer();
            int* inlivBluePtr = (int*)pInlivBlue.ToPointer();
            int* inMinReferPtrRed = (int*)pInMinReferBuffRed.ToPointer();
            int* inMinReferPtrGreen = (int*)pInMinReferBuffGreen.ToPointer();
            int* inMinReferPtrBlue = (int*)pInMinReferBuffBlue.ToPointer();
            int* inMaxReferPtrRed = (int*)pInMaxReferBuffRed.ToPointer();
            int* inMaxReferPtrGreen = (int*)pInMaxReferBuffGreen.ToPointer();
            int* inMaxReferPtrBlue = (int*)pInMaxReferBuffBlue.ToPointer();
            byte* outDefImgPtr = (byte*)pOutDefectImg.ToPointer();

            int* inspInfoPtr = (int*)pInspectionInfo.ToPointer();

            int c_res_r = 0, c_res_g = 0, c_res_b = 0;
            int foundGreen, foundBlue;
            int y, x;
            int dx, dy;
            int alivingWidth, referWidth;
            long wmask;
            int minx, miny;

            // Live and reference buffers are addressed with their own row widths, so their strides
            // may differ while column indexes stay shared.
            alivingWidth = aInLiveAverageRedBuffer.Width;
            referWidth = aInMinReferenceRedBuffer.Width;
            // A mask of -1 means the defect buffer is addressed linearly from row 0; any other
            // value wraps rows as (TopLine + row) & mask.
            wmask = aOutDefectBuffer.CircularRowsMask;

            //clear defect top horizontal buff
            for (var yTop = 0; yTop <= (aSearchRadius + aYPad) * gridY; yTop++)
            {
                // Clears output rows 0 through (radius + pad) * gridY inclusive, which covers the
                // top cell rows the main loop skips. For example, radius 2, pad 1 and gridY 4
                // clear rows 0 to 12.
                var ofs = ((wmask == -1) ? yTop : (aOutDefectBuffer.TopLine + yTop) & aOutDefectBuffer.CircularRowsMask) * aOutDefectBuffer.Stride;
                Memory.memset(outDefImgPtr + ofs, 0, aOutDefectBuffer.Stride);
            }
            //clear defect bottom horizontal buff
            for (var yBottom = (redLiveRows - aSearchRadius - aYPad) * gridY; yBottom < redLiveRows * gridY; yBottom++)
            {
                // Clears the output rows of the last radius + pad cell rows, which the main loop
                // also leaves untouched.
                var ofs = ((wmask == -1) ? yBottom : (aOutDefectBuffer.TopLine + yBottom) & aOutDefectBuffer.CircularRowsMask) * aOutDefectBuffer.Stride;
                Memory.memset(outDefImgPtr + ofs, 0, aOutDefectBuffer.Stride);
            }
            //clear defect vertical edge buff
            for (var yIn = 0; yIn < aOutDefectBuffer.Height; yIn++)
            {
                var ofs = ((wmask == -1) ? yIn : (aOutDefectBuffer.TopLine + yIn) & aOutDefectBuffer.CircularRowsMask) * aOutDefectBuffer.Stride;
                // In every buffer row, zeroes the first radius * gridX pixels, and the same number
                // starting at (cols - radius) * gridX. Together these cover the left and right
                // cell columns the main loop skips.
                var xIn = (redLiveCols - aSearchRadius) * gridX;
                for (int xs = 0; xs < aSearchRadius * gridX; xs++)
                {
                    outDefImgPtr[ofs + xs] = 0;
                    outDefImgPtr[ofs + xIn] = 0;
                    xIn++;
                }
            }

            // Cell rows stay radius + pad away from both ends and cell columns stay radius away
            // from both sides. This keeps every neighbourhood read inside the buffers.
            for (y = aSearchRadius + aYPad; y < redLiveRows - aSearchRadius - aYPad; y++)
            {
                for (x = aSearchRadius; x < redLiveCols - aSearchRadius; x++)
                {
                    c_res_r = c_res_g = c_res_b = 0;
                    // Visits a (2 * radius + 1) square around the cell, for example 25 samples at
                    // radius 2, and counts per channel how many are out of bounds.
                    for (dy = -aSearchRadius; dy <= aSearchRadius; dy++)
                    {
                        for (dx = -aSearchRadius; dx <= aSearchRadius; dx++)
                        {
                            //compare with surrounding refer-bound pixels
                            var xdx = x + dx;
                            var ydy = y + dy;

                            var inCol = xdx;


                            // The same cell column is read from live and reference, so both grids
                            // must be aligned cell for cell.
                            var colourLiveRedValue = *(inlivRedPtr + ydy * alivingWidth + inCol);
                            var colourLiveGreenValue = *(inlivGreenPtr + ydy * alivingWidth + inCol);
                            var colourLiveBlueValue = *(inlivBluePtr + ydy * alivingWidth + inCol);

                            var pMinReferenceRedValue = *(inMinReferPtrRed + ydy * referWidth + inCol);
                            var pMinReferenceGreenValue = *(inMinReferPtrGreen + ydy * referWidth + inCol);
                            var pMinReferenceBlueValue = *(inMinReferPtrBlue + ydy * referWidth + inCol);

                            var pMaxReferenceRedValue = *(inMaxReferPtrRed + ydy * referWidth + inCol);
                            var pMaxReferenceGreenValue = *(inMaxReferPtrGreen + ydy * referWidth + inCol);
                            var pMaxReferenceBlueValue = *(inMaxReferPtrBlue + ydy * referWidth + inCol);

                            // Bounds are inclusive: a value equal to min or max is not counted.
                            if (colourLiveRedValue > pMaxReferenceRedValue || colourLiveRedValue < pMinReferenceRedValue)
                                c_res_r++;
                            if (colourLiveGreenValue > pMaxReferenceGreenValue || colourLiveGreenValue < pMinReferenceGreenValue)
                                c_res_g++;
                            if (colourLiveBlueValue > pMaxReferenceBlueValue || colourLiveBlueValue < pMinReferenceBlueValue)
                                c_res_b++;
                        }
                    }
                    // The channel counts are turned into flags. With radius 2 and aDefectsInRadius
                    // 3, a channel flags the cell when at least 3 of its 25 samples are out of
                    // bounds; any flagged channel makes the cell defective.
                    if (c_res_r >= aDefectsInRadius) c_res_r = 255; else c_res_r = 0;
                    foundGreen = (c_res_g >= aDefectsInRadius ? 1 : 0);
                    foundBlue = (c_res_b >= aDefectsInRadius ? 1 : 0);

                    // The zone mask shares the cell grid and is indexed with its own Width; a
                    // value of 0 means the cell is outside every enabled lane.
                    var beInspected = *(inspInfoPtr + y * aInspectionZoneInfo.InspectionZones.Width + x);
                    minx = x * gridX;
                    miny = y * gridY;
                    if (beInspected > 0)//is(x, y) inside cropped area and approved to inspect?
                    {
                        byte resultVal = (byte)(((c_res_r > 0) || (foundGreen > 0) || (foundBlue > 0)) ? 255 : 0);
                        if (resultVal != 0)
                            resultVal = 255;
                        for (short dyCell = 0; dyCell < gridY; dyCell++)
                        {

                            // Writes the gridY by gridX block at (x * gridX, y * gridY), resolving
                            // each row through the circular mask when one is set.
                            var ofs = (((wmask == -1) ? miny + dyCell : (aOutDefectBuffer.TopLine + miny + dyCell) & aOutDefectBuffer.CircularRowsMask) * aOutDefectBuffer.Stride);
                            byte* outDefImgPtr1 = outDefImgPtr + ofs + minx;
                            for (short dxCell = 0; dxCell < gridX; dxCell++, outDefImgPtr1++)
                            {
                                *outDefImgPtr1 = resultVal;
                            }
                        }

                        if (resultVal > 0)
                        {
                            //find imageLane using lanes 'Image's
                            var laneNo = aInspectionZoneInfo.LanesColumn2Index[x];
                            // Images holds the start row of each band, with the total row count
                            // last. The scan from the end picks the last start at or below y. For
                            // example, with Images = {0, 50, 100} and y = 60, index 2 fails and
                            // index 1 is chosen.
                            var imageLane = 0;
                            for (var idx = aInspectionZoneInfo.Images.Length - 1; idx >= 0; idx--)
                            {
                                if (aInspectionZoneInfo.Images[idx] <= y)
                                {
                                    imageLane = idx;
                                    break;
                                }
                            }
                            // Results are indexed [band, lane], so the array needs at least
                            // Images.Length rows and as many columns as the largest lane index
                            // plus one.
                            aOutInspectionResults[imageLane, laneNo]++;
                            lNoDefectsFound++;
                        }
                    }
                    else
                    {
                        // Cells outside the zone mask are always written as 0, even if their
                        // neighbourhood exceeds the bounds, and they are not counted.
                        for (var dyCell = 0; dyCell < gridY; dyCell++)
                        {
                            var ofs = (((wmask == -1) ? miny + dyCell : (aOutDefectBuffer.TopLine + miny + dyCell) & aOutDefectBuffer.CircularRowsMask) * aOutDefectBuffer.Stride);
                            byte* outDefImgPtr1 = (byte*)((byte*)pOutDefectImg + ofs) + minx;
                            for (var dxCell = 0; dxCell < gridX; dxCell++, outDefImgPtr1++)
                            {
                                *outDefImgPtr1 = 0;
                            }
                        }
                    }

                }
            }
            // The returned count equals the sum of the increments added to aOutInspectionResults
            // during this call.
            return lNoDefectsFound;
        }
    }
}
