using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using AuxiliaryFunctions;
using Brilato.Core.TextInspection;
using Brilato.Core.TextureInspection;
using JalbeNix.AuxiliaryInspection;
using Native;
using TubeContracts.Configuration;
using TubeContracts.Inspection;
using TubeScan;
using TubeSpeedAlgorithms;

namespace TubeAlgorithms
{
    /// <summary>
    /// The fine inspection on signed planes (gray, red, green, blue; in edge tolerant mode gray
    /// and green only; one byte per pixel, stored as value ^ 0x80): the reference gives a minimum
    /// and a maximum plane (the tolerances applied, then eroded and dilated), and a live pixel
    /// inside the inspection zones outside them is a defect.
    /// </summary>
    public class nqFineInspection
    {
        private const uint AllBits = 0xFFFF;
        private const byte Defect = 255;

        #region Min/max creation

        /// <summary>
        /// Gray and green min/max of the whole reference, eroded (min) and dilated (max) by the
        /// given radii.
        /// </summary>
        public void ProfiledGrGCreateMinMaxSigned(IRepeatSettings repeatSettings, TimeProfileCreateMinMax profile, ExclusiveNativeBuffer reference,
            ExclusiveNativeBufferGrRGBTuple min, ExclusiveNativeBufferGrRGBTuple max, ExclusiveNativeBufferGrRGBTuple tmpMin, ExclusiveNativeBufferGrRGBTuple tmpMax,
            int erosionX, int erosionY, int dilationX, int dilationY, double lightGray, double lightGreen, double colorGray, double colorGreen)
        {
            var inspection = (IInspectionSettings)repeatSettings[SettingsType.Inspection];
            nqAlgorithms.fastBGRASplitToGrGMinMaxByteAndSigned(reference, inspection.RGB_to_Grayscale_WeightForRedChannel, inspection.RGB_to_Grayscale_WeightForGreenChannel,
                inspection.RGB_to_Grayscale_WeightForBlueChannel, tmpMin, tmpMax, AllBits, lightGray, lightGreen, colorGray, colorGreen);
            Morph(new[] { tmpMin.Gray, tmpMin.G }, new[] { min.Gray, min.G }, erosionX, erosionY, false, null);
            Morph(new[] { tmpMax.Gray, tmpMax.G }, new[] { max.Gray, max.G }, dilationX, dilationY, true, null);
        }

        /// <summary>
        /// As above within the text zones only, with the text erosion and dilation sizes.
        /// </summary>
        public void ProfiledGrGCreateMinMaxSigned(IRepeatSettings repeatSettings, TimeProfileCreateMinMax profile, ExclusiveNativeBuffer reference,
            ExclusiveNativeBufferGrRGBTuple min, ExclusiveNativeBufferGrRGBTuple max, ExclusiveNativeBufferGrRGBTuple tmpMin, ExclusiveNativeBufferGrRGBTuple tmpMax,
            double lightGray, double lightGreen, double colorGray, double colorGreen)
        {
            var text = TextInspectionControl.Instance;
            ProfiledGrGCreateMinMaxSigned(repeatSettings, reference, min, max, tmpMin, tmpMax, text.Settings, text.GetZones().Select(z => z.FeatureDetection.TextZoneDownsampled).ToList(),
                lightGray, lightGreen, colorGray, colorGreen);
        }

        /// <summary>
        /// As above within the texture zones only, with the texture erosion and dilation sizes.
        /// </summary>
        public void ProfiledGrGCreateMinMaxSigned(IRepeatSettings repeatSettings, TextureInspectionControl texture, TimeProfileCreateMinMax profile, ExclusiveNativeBuffer reference,
            ExclusiveNativeBufferGrRGBTuple min, ExclusiveNativeBufferGrRGBTuple max, ExclusiveNativeBufferGrRGBTuple tmpMin, ExclusiveNativeBufferGrRGBTuple tmpMax,
            double lightGray, double lightGreen, double colorGray, double colorGreen)
        {
            ProfiledGrGCreateMinMaxSigned(repeatSettings, reference, min, max, tmpMin, tmpMax, texture.Settings, texture.GetZones().Select(z => z.TextureInspection.ZoneSubsampled).ToList(),
                lightGray, lightGreen, colorGray, colorGreen);
        }

        private void ProfiledGrGCreateMinMaxSigned(IRepeatSettings repeatSettings, ExclusiveNativeBuffer reference, ExclusiveNativeBufferGrRGBTuple min, ExclusiveNativeBufferGrRGBTuple max,
            ExclusiveNativeBufferGrRGBTuple tmpMin, ExclusiveNativeBufferGrRGBTuple tmpMax, TubeContracts.Configuration.Inspection.IZoneInspectionSettingsGeneration0 zoneSettings,
            List<Rectangle> zones, double lightGray, double lightGreen, double colorGray, double colorGreen)
        {
            var inspection = (IInspectionSettings)repeatSettings[SettingsType.Inspection];
            nqAlgorithms.fastBGRASplitToGrGMinMaxByteAndSigned(reference, inspection.RGB_to_Grayscale_WeightForRedChannel, inspection.RGB_to_Grayscale_WeightForGreenChannel,
                inspection.RGB_to_Grayscale_WeightForBlueChannel, tmpMin, tmpMax, AllBits, lightGray, lightGreen, colorGray, colorGreen);
            Morph(new[] { tmpMin.Gray, tmpMin.G }, new[] { min.Gray, min.G }, zoneSettings.ErosionSize, zoneSettings.ErosionSize, false, zones);
            Morph(new[] { tmpMax.Gray, tmpMax.G }, new[] { max.Gray, max.G }, zoneSettings.DilationSize, zoneSettings.DilationSize, true, zones);
        }

        /// <summary>
        /// Gray, red, green and blue min/max of the whole reference, eroded (min) and dilated
        /// (max) by the given radii.
        /// </summary>
        public void ProfiledGrRGBCreateMinMaxSigned(IRepeatSettings repeatSettings, TimeProfileCreateMinMax profile, ExclusiveNativeBuffer reference,
            ExclusiveNativeBufferGrRGBTuple min, ExclusiveNativeBufferGrRGBTuple max, ExclusiveNativeBufferGrRGBTuple tmpMin, ExclusiveNativeBufferGrRGBTuple tmpMax,
            int erosionX, int erosionY, int dilationX, int dilationY, double lightGray, double lightRed, double lightGreen, double lightBlue,
            double colorGray, double colorRed, double colorGreen, double colorBlue)
        {
            var inspection = (IInspectionSettings)repeatSettings[SettingsType.Inspection];
            nqAlgorithms.fastBGRASplitToGrBGRMinMaxByteAndSigned(reference, inspection.RGB_to_Grayscale_WeightForRedChannel, inspection.RGB_to_Grayscale_WeightForGreenChannel,
                inspection.RGB_to_Grayscale_WeightForBlueChannel, tmpMin, tmpMax, AllBits, lightGray, lightRed, lightGreen, lightBlue, colorGray, colorRed, colorGreen, colorBlue);
            Morph(tmpMin.Buffers.ToArray(), min.Buffers.ToArray(), erosionX, erosionY, false, null);
            Morph(tmpMax.Buffers.ToArray(), max.Buffers.ToArray(), dilationX, dilationY, true, null);
        }

        /// <summary>
        /// As above within the text zones only, with the text erosion and dilation sizes.
        /// </summary>
        public void ProfiledGrRGBCreateMinMaxSigned(IRepeatSettings repeatSettings, TimeProfileCreateMinMax profile, ExclusiveNativeBuffer reference,
            ExclusiveNativeBufferGrRGBTuple min, ExclusiveNativeBufferGrRGBTuple max, ExclusiveNativeBufferGrRGBTuple tmpMin, ExclusiveNativeBufferGrRGBTuple tmpMax,
            double lightGray, double lightRed, double lightGreen, double lightBlue, double colorGray, double colorRed, double colorGreen, double colorBlue)
        {
            var text = TextInspectionControl.Instance;
            ProfiledGrRGBCreateMinMaxSigned(repeatSettings, reference, min, max, tmpMin, tmpMax, text.Settings, text.GetZones().Select(z => z.FeatureDetection.TextZoneDownsampled).ToList(),
                new[] { lightGray, lightRed, lightGreen, lightBlue, colorGray, colorRed, colorGreen, colorBlue });
        }

        /// <summary>
        /// As above within the texture zones only, with the texture erosion and dilation sizes.
        /// </summary>
        public void ProfiledGrRGBCreateMinMaxSigned(IRepeatSettings repeatSettings, TextureInspectionControl texture, TimeProfileCreateMinMax profile, ExclusiveNativeBuffer reference,
            ExclusiveNativeBufferGrRGBTuple min, ExclusiveNativeBufferGrRGBTuple max, ExclusiveNativeBufferGrRGBTuple tmpMin, ExclusiveNativeBufferGrRGBTuple tmpMax,
            double lightGray, double lightRed, double lightGreen, double lightBlue, double colorGray, double colorRed, double colorGreen, double colorBlue)
        {
            ProfiledGrRGBCreateMinMaxSigned(repeatSettings, reference, min, max, tmpMin, tmpMax, texture.Settings, texture.GetZones().Select(z => z.TextureInspection.ZoneSubsampled).ToList(),
                new[] { lightGray, lightRed, lightGreen, lightBlue, colorGray, colorRed, colorGreen, colorBlue });
        }

        private void ProfiledGrRGBCreateMinMaxSigned(IRepeatSettings repeatSettings, ExclusiveNativeBuffer reference, ExclusiveNativeBufferGrRGBTuple min, ExclusiveNativeBufferGrRGBTuple max,
            ExclusiveNativeBufferGrRGBTuple tmpMin, ExclusiveNativeBufferGrRGBTuple tmpMax, TubeContracts.Configuration.Inspection.IZoneInspectionSettingsGeneration0 zoneSettings,
            List<Rectangle> zones, double[] t)
        {
            var inspection = (IInspectionSettings)repeatSettings[SettingsType.Inspection];
            nqAlgorithms.fastBGRASplitToGrBGRMinMaxByteAndSigned(reference, inspection.RGB_to_Grayscale_WeightForRedChannel, inspection.RGB_to_Grayscale_WeightForGreenChannel,
                inspection.RGB_to_Grayscale_WeightForBlueChannel, tmpMin, tmpMax, AllBits, t[0], t[1], t[2], t[3], t[4], t[5], t[6], t[7]);
            Morph(tmpMin.Buffers.ToArray(), min.Buffers.ToArray(), zoneSettings.ErosionSize, zoneSettings.ErosionSize, false, zones);
            Morph(tmpMax.Buffers.ToArray(), max.Buffers.ToArray(), zoneSettings.DilationSize, zoneSettings.DilationSize, true, zones);
        }

        /// <summary>
        /// Signed minimum (erosion) or maximum (dilation) over a (2 radiusX + 1) x (2 radiusY + 1)
        /// box, plane by plane; with zones only the pixels inside them are written.
        /// </summary>
        private static unsafe void Morph(ExclusiveNativeBuffer[] sources, ExclusiveNativeBuffer[] targets, int radiusX, int radiusY, bool dilate, List<Rectangle> zones)
        {
            for (var p = 0; p < sources.Length; p++)
            {
                ExclusiveNativeBuffer source = sources[p], target = targets[p];
                int w = source.ColumnsInUse, h = source.RowsInUse;
                var horizontal = new sbyte[w * h];
                for (var y = 0; y < h; y++)
                {
                    var row = (sbyte*)source.GetRowPtr(y);
                    for (var x = 0; x < w; x++)
                    {
                        sbyte v = row[x];
                        for (var xx = Math.Max(0, x - radiusX); xx <= Math.Min(w - 1, x + radiusX); xx++)
                            v = dilate ? Math.Max(v, row[xx]) : Math.Min(v, row[xx]);
                        horizontal[y * w + x] = v;
                    }
                }
                for (var y = 0; y < h; y++)
                {
                    var row = (sbyte*)target.GetRowPtr(y);
                    for (var x = 0; x < w; x++)
                    {
                        if (zones != null && !zones.Any(z => z.Contains(x, y)))
                            continue;
                        sbyte v = horizontal[y * w + x];
                        for (var yy = Math.Max(0, y - radiusY); yy <= Math.Min(h - 1, y + radiusY); yy++)
                            v = dilate ? Math.Max(v, horizontal[yy * w + x]) : Math.Min(v, horizontal[yy * w + x]);
                        row[x] = v;
                    }
                }
                target.ColumnsInUse = w;
                target.RowsInUse = h;
            }
        }

        #endregion

        /// <summary>
        /// Compresses the 32 bit zone colours into one byte per pixel: 0 not inspected, 1 lane
        /// zone, 2 secondary zone, 3 matrix zone; rotate180 writes the result turned by 180
        /// degrees.
        /// </summary>
        public unsafe void ColorToByteCompression(ExclusiveNativeBuffer zones, ExclusiveNativeBuffer zonesByte, int columns, int rows, bool rotate180)
        {
            for (var y = 0; y < rows; y++)
            {
                var source = (int*)zones.GetRowPtr(y);
                var target = (byte*)zonesByte.GetRowPtr(rotate180 ? rows - 1 - y : y);
                for (var x = 0; x < columns; x++)
                {
                    var zone = source[x] & 0xFFFFFF;
                    target[rotate180 ? columns - 1 - x : x] = (byte)(zone == 0 ? 0
                        : zone == nqConst.BitMaskColorInspectionZoneMatrix ? 3
                        : zone == nqConst.BitMaskColorInspectionZoneSecondary ? 2 : 1);
                }
            }
            zonesByte.ColumnsInUse = columns;
            zonesByte.RowsInUse = rows;
        }

        /// <summary>
        /// Inspects one registered repeat: the live snapshot (moved by regX) is split into signed
        /// planes at inspection resolution; inside the zones (between the zone info's LeftMost and RightMost) a pixel is a defect when a live plane
        /// lies outside the reference min/max (compareLiveToRef) or the reference average lies
        /// outside the same band mirrored around the live value (compareRefToLive; not on the
        /// reference's edges). combinedAnalyze checks the colour planes as well as gray. Defect
        /// pixels are set to 255 in the result mask, the blob filter (if enabled) keeps the blobs
        /// that count, and each is booked in inspectionResults[image, lane]. With fastAutoWaste the
        /// first defect pixel ends the inspection. Returns whether a defect was found.
        /// </summary>
        public unsafe bool Signed_FineInspection(IRepeatSettings repeatSettings, int[,] lanes, int[] images, InspectionZonesInfo zoneInfo,
            ExclusiveNativeBuffer zonesByte, ExclusiveNativeBuffer featureMapDownsampled, ExclusiveNativeBuffer featureMapDWord,
            ExclusiveNativeBufferGrRGBTuple minRef, ExclusiveNativeBufferGrRGBTuple maxRef, ExclusiveNativeBufferGrRGBTuple avgRef,
            ExclusiveNativeSnapshotBuffer snapshot, ExclusiveNativeBuffer resultMask, int regX, nqBlobFilter blobFilter, bool combinedAnalyze,
            bool compareLiveToRef, bool compareRefToLive, int[,] inspectionResults, TimeProfileCreateMinMax profileMinMax,
            TimeProfileDefectDetect profileDefectDetect, bool fastAutoWaste)
        {
            var inspection = (IInspectionSettings)repeatSettings[SettingsType.Inspection];
            int sx = inspection.SubsamplingHorizontal, sy = inspection.SubsamplingVertical;
            short wr = (short)(inspection.RGB_to_Grayscale_WeightForRedChannel * 256 + 0.5), wg = (short)(inspection.RGB_to_Grayscale_WeightForGreenChannel * 256 + 0.5),
                  wb = (short)(inspection.RGB_to_Grayscale_WeightForBlueChannel * 256 + 0.5);
            var planes = inspection.EdgeTolerantMode ? new[] { 0, 2 } : combinedAnalyze ? new[] { 0, 1, 2, 3 } : new[] { 0 };
            var featureMap = inspection.SubsamplingIsEnabled ? featureMapDownsampled : featureMapDWord;
            int columns = minRef.ColumnsInUse, rows = minRef.RowsInUse;
            var mins = minRef.Buffers;
            var maxs = maxRef.Buffers;
            var avgs = avgRef.Buffers;
            var live = new int[4];
            var found = false;

            for (var y = 0; y < rows; y++)
            {
                var zoneRow = (byte*)zonesByte.GetRowPtr(y);
                var maskRow = (byte*)resultMask.GetRowPtr(y);
                var source = (uint*)snapshot.GetRowPtr(y * sy);
                var featureRow = (byte*)featureMap.GetRowPtr(y);
                for (var x = 0; x < columns; x++)
                {
                    maskRow[x] = 0;
                    if (x < zoneInfo.LeftMost || x > zoneInfo.RightMost)
                        continue;
                    var sourceX = (x + regX) * sx;
                    if (zoneRow[x] == 0 || sourceX < 0 || sourceX >= snapshot.ColumnsInUse)
                        continue;
                    var pixel = source[sourceX];
                    int b = (int)(pixel & 0xFF), g = (int)(pixel >> 8) & 0xFF, r = (int)(pixel >> 16) & 0xFF;
                    live[0] = Math.Min(255, (wr * r + wg * g + wb * b + 128) >> 8) - 128;
                    live[1] = r - 128;
                    live[2] = g - 128;
                    live[3] = b - 128;
                    var onEdge = featureRow[x * featureMap.BytesPerPixel] != 0;
                    var defect = false;
                    foreach (var p in planes)
                    {
                        int min = ((sbyte*)mins[p].GetRowPtr(y))[x], max = ((sbyte*)maxs[p].GetRowPtr(y))[x], avg = ((sbyte*)avgs[p].GetRowPtr(y))[x];
                        if (compareLiveToRef && (live[p] < min || live[p] > max))
                            defect = true;
                        else if (compareRefToLive && !onEdge && (avg < live[p] - (max - avg) || avg > live[p] + (avg - min)))
                            defect = true;
                    }
                    if (!defect)
                        continue;
                    maskRow[x] = Defect;
                    found = true;
                    if (fastAutoWaste)
                    {
                        Book(inspectionResults, lanes, images, x, y);
                        return true;
                    }
                }
            }
            resultMask.ColumnsInUse = columns;
            resultMask.RowsInUse = rows;
            if (!found)
                return false;

            if (blobFilter != null && blobFilter.BlobFilterEnabled)
            {
                blobFilter.ApplyInPlace(resultMask);
                if (!blobFilter.HasDefects)
                    return false;
                for (var blob = 0; blob < blobFilter.GetBlobCount(); blob++)
                    if (blobFilter.GetBlobsBounds(blob, out var left, out var top, out var right, out var bottom))
                        Book(inspectionResults, lanes, images, (left + right) / 2, (top + bottom) / 2);
                return true;
            }
            for (var y = 0; y < rows; y++)
            {
                var maskRow = (byte*)resultMask.GetRowPtr(y);
                for (var x = 0; x < columns; x++)
                    if (maskRow[x] == Defect)
                        Book(inspectionResults, lanes, images, x, y);
            }
            return true;
        }

        // Counts a defect at (x, y) for its lane (the lane starting nearest left of x; the
        // lanes table holds first column and lane index, closed by a sentinel row) and the image
        // section it lies in.
        private static void Book(int[,] inspectionResults, int[,] lanes, int[] images, int x, int y)
        {
            int lane = lanes[0, 1], start = int.MinValue;
            for (var i = 0; i < lanes.GetLength(0) - 1; i++)
                if (lanes[i, 0] <= x && lanes[i, 0] > start)
                {
                    start = lanes[i, 0];
                    lane = lanes[i, 1];
                }
            var image = 0;
            for (var i = images.Length - 1; i >= 0; i--)
                if (images[i] <= y)
                {
                    image = i;
                    break;
                }
            inspectionResults[Math.Min(image, inspectionResults.GetLength(0) - 1), lane]++;
        }
    }
}
