/*
 * Builds the per-cell inspection zone mask and lane tables from repeat settings, for use by the
 * defect scan. The constructor clears the supplied buffer and writes 255 into each subsampled cell
 * whose camera column falls inside an enabled lane. It records where each lane starts, maps every
 * column to a lane index, and marks columns near lane boundaries with -1 in a separate mask. It
 * also splits the rows into image bands and sets up per-lane defect accounting. Recurring-defect
 * tracking is created only when enabled in the settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using NLog;
using Native;
using TubeContracts.Inspection;
using TubeContracts.Configuration.Inspection;
using TubeContracts.Configuration;

namespace JalbeNix.AuxiliaryInspection
{
    public class InspectionZonesInfo
    {
        static Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Row k holds lane k's first cell column and its lane index. The extra last row holds
        /// RightMost + 1 as the end limit of the final lane.
        /// </summary>
        public int[,] Lanes;
        /// <summary>
        /// One entry per cell column giving the lane index that owns it. The mask copy sets -1 near
        /// lane boundaries.
        /// </summary>
        public int[] LanesColumn2Index;
        public int[] LanesColumn2IndexMask;
        public int[] Images;
        public LaneDefects LaneDefects;

        public int LeftMost;
        public int RightMost;
        public RecurringDefects RecurringDefects;

        public ExclusiveNativeBuffer InspectionZones;

        /// <summary>
        /// Converts each lane's configured area into a row count, placed by the lane's Index. For
        /// example, area 500 and width 250 give 500 * 100 / 250 = 200, and dividing by resolution 2
        /// gives 100 rows.
        /// </summary>
        public static List<int> GetLaneAreaRows(IWebLane[] lanePositions, ITextureInspectionSettings tex,
            IScanModeInspectionSetting scanmodeInspectionSetting)
        {
            var laneAreaheight = Enumerable.Repeat(0, lanePositions.Length).ToList();
            var lanesAreaMm = tex.LanesArea;
            foreach (IWebLane lanePosition in lanePositions)
                laneAreaheight[lanePosition.Index] = (int)((lanesAreaMm[lanePosition.Index] * 100 / lanePosition.WidthMM) /
                                     scanmodeInspectionSetting.CorrectedStripeCameraResolutionMM);

            return laneAreaheight;
        }
        /// <summary>
        /// Splits the rows into equal bands by start row, with the total row count as the final
        /// entry. For example, 100 rows and 3 images give {0, 33, 66, 100}.
        /// </summary>
        private void InitImages(int aRowsInUse, int aImagesPerLane)
        {
            Images = new int[aImagesPerLane + 1];
            var rowsPerImage = (double)aRowsInUse / aImagesPerLane;
            for (int i = 0; i < aImagesPerLane; i++)
            {
                Images[i] = (int)(i * rowsPerImage);
            }
            Images[aImagesPerLane] = aRowsInUse;
        }
        /// <summary>
        /// The buffer is kept and overwritten in place, so callers share the resulting mask through
        /// InspectionZones.
        /// </summary>
        public unsafe InspectionZonesInfo(IRepeatSettings repeatSettings, ExclusiveNativeBuffer inspectionZonesBuffer)
        {
            const int coarseBorderX = 0;
            const int fineBorderX = 4;
            const int fineBorderY = 3;

            this.InspectionZones = inspectionZonesBuffer;

            var defectInspection = (IDefectInspectionSetting)repeatSettings[SettingsType.HRDefectInspection];
            _ = repeatSettings[SettingsType.CoatingQualityInspection];
            _ = repeatSettings[SettingsType.SizeInspection];
            var rollSettings = (IRollSettings)repeatSettings[SettingsType.Roll];
            var inspectionSettings = (IInspectionSettings)repeatSettings[SettingsType.Inspection];
            var textureInspectionSettings = (ITextureInspectionSettings)repeatSettings[SettingsType.TextureInspection];
            var scanmodeInspectionSetting = (IScanModeInspectionSetting)repeatSettings[SettingsType.ScanModeInspection];

            //create images to show at logviewer and save as DefectImagePerLane	
            var laneImages = rollSettings.ImagesPerLane;
            // Fine inspection maps one cell to one camera column; otherwise each cell spans GridX
            // columns when compared with lane edges.
            var gridX = inspectionSettings.UseFineInspection ? 1 : defectInspection.GridX;

            // Row and column counts are in subsampled cells; integer division drops any remainder.
            var inspectionAreaRowsInUse = repeatSettings.ReferenceImageInfo.RowsInUse / inspectionSettings.SubsamplingVertical;
            var inspectionAreaColumnsInUse = repeatSettings.ReferenceImageInfo.CurrentSelection.Width / inspectionSettings.SubsamplingHorizontal;

            //set base lane columns area
            Lanes = new int[repeatSettings.Lanes.Length + 1, 2];
            // Every start is seeded with the full column count. A lane that matches no column
            // keeps that value.
            for (int i = 0; i < Lanes.GetLength(0); i++)
            {
                Lanes[i, 0] = inspectionAreaColumnsInUse;
                Lanes[i, 1] = i;
            }

            //The InspectionZones buffer must be filled with 0x00 prior to configuring it.
            InspectionZones.Clear();

            LeftMost = -1;
            RightMost = -1;
            var imageStart = 0;

            var inspectionZones = (int*)InspectionZones.MemoryPtr.ToPointer();
            var x = 0;
            var y = 0;
            // The border is cut from both sides and divided by subsampling. For example, fine mode
            // with subsampling 2 gives a border of 2 columns and 1 row.
            if (inspectionSettings.UseCoarseInspection)
            {
                x = coarseBorderX / inspectionSettings.SubsamplingHorizontal;
            }
            else if (inspectionSettings.UseFineInspection)
            {
                x = fineBorderX / inspectionSettings.SubsamplingHorizontal;
                y = fineBorderY / inspectionSettings.SubsamplingVertical;
            }
            this.InitImages(inspectionAreaRowsInUse, laneImages);
            for (int ys = y; ys < inspectionAreaRowsInUse - y; ys++)
            {
                for (int xs = x; xs < inspectionAreaColumnsInUse - x; xs++)
                {
                    for (var k = 0; k < repeatSettings.Lanes.Length; k++)
                    {
                        // The cell's camera column is tested against the lane's half-open
                        // [LeftCam, RightCam) range, with both ends divided by the horizontal
                        // subsampling.
                        var valueX = (int)(((double)xs * gridX) - imageStart);

                        var lane = repeatSettings.Lanes[k];
                        var leftCam = lane.LeftCam / inspectionSettings.SubsamplingHorizontal;
                        var rightCam = lane.RightCam / inspectionSettings.SubsamplingHorizontal;

                        if (valueX >= leftCam && valueX < rightCam && lane.Enabled)
                        {
                            // Rows are scanned top to bottom and columns left to right, so
                            // LeftMost is the first in-lane column found in the first scanned row.
                            if (this.LeftMost == -1)
                            {
                                this.LeftMost = xs;
                            }
                            (inspectionZones + (ys * InspectionZones.Width))[xs] = 255;

                            if (xs > this.RightMost) this.RightMost = xs;
                        }

                        // Lane starts are tracked for disabled lanes too, so column mapping covers
                        // every lane even where the zone mask stays 0.
                        if (valueX >= leftCam && valueX < rightCam && xs < Lanes[k, 0])
                        {
                            Lanes[k, 0] = xs;
                            Lanes[k, 1] = lane.Index;
                        }
                    }
                }
            }

            //Update ExclusiveNativeBuffer InspectionZones
            this.InspectionZones.RowsInUse = inspectionAreaRowsInUse;
            this.InspectionZones.ColumnsInUse = inspectionAreaColumnsInUse;

            //Last lane column limit
            Lanes[repeatSettings.Lanes.Length, 0] = RightMost + 1;

            var defectArea = GetLaneAreaRows(repeatSettings.WebLanes, textureInspectionSettings, scanmodeInspectionSetting);//get from TextureInspectionSettings.LanesArea
            // The whole inspected row count serves as the repeat height when converting each
            // lane's area into a number of repeats.
            this.LaneDefects = new LaneDefects(inspectionAreaRowsInUse, repeatSettings.Lanes.Length);
            for (int k = 0; k < repeatSettings.Lanes.Length; k++)
                this.LaneDefects.SetLaneInfo(k, defectArea[k], textureInspectionSettings.MaximumNumberOfFilledHolesPerLane[k]);

            // Each column from one lane's start up to the next lane's start is given that lane's
            // index; columns before the first start stay 0.
            LanesColumn2Index = new int[inspectionAreaColumnsInUse];
            for (int k = 0; k < repeatSettings.Lanes.Length; k++)
                for (int l = Lanes[k, 0]; l < Lanes[k + 1, 0]; l++)
                    LanesColumn2Index[l] = Lanes[k, 1];

            //mask out transitions between lanes
            LanesColumn2IndexMask = (int[])LanesColumn2Index.Clone();
            // The radius is rounded to the nearest subsampled column. For example, 7 with
            // subsampling 2 gives 3.5 + 0.5, which is 4.
            var laneIntersectionExclusionRegionRadius = (int)((double)inspectionSettings.LaneIntersectionExclusionRegionRadius /
                                                              (double)inspectionSettings.SubsamplingHorizontal + 0.5);
            for (var k = 0; k < repeatSettings.Lanes.Length; k++)
            {
                // Sets up to radius columns after each lane start and before the next start to -1,
                // without going past either bound.
                for (int c = Lanes[k, 0]; c < Math.Min(Lanes[k + 1, 0], Lanes[k, 0] + laneIntersectionExclusionRegionRadius); c++)
                    LanesColumn2IndexMask[c] = -1;
                for (int c = Math.Max(Lanes[k, 0], Lanes[k + 1, 0] - laneIntersectionExclusionRegionRadius); c < Lanes[k + 1, 0]; c++)
                    LanesColumn2IndexMask[c] = -1;
            }

            //Cylinder repeat defects detection
            if (inspectionSettings.RecurringDefectsDetectionEnabled)
                RecurringDefects = new RecurringDefects(
                    new Size(inspectionAreaColumnsInUse * inspectionSettings.SubsamplingHorizontal, inspectionAreaRowsInUse * inspectionSettings.SubsamplingVertical),
                    new Size(inspectionSettings.RecurringDefectsGridSizeWidth, inspectionSettings.RecurringDefectsGridSizeHeight),
                    inspectionSettings.NumberOfCylinderRepeats,
                    inspectionSettings.RecurringDefectsHistory,
                    inspectionSettings.MinNoRecurringDefectsInHistory);
            else
                RecurringDefects = null;
        }

        /// <summary>
        /// Rotates the mask by 180 degrees through a bitmap. The buffer is zeroed before the
        /// rotated image is copied back.
        /// </summary>
        public static void RotateInspectionZones(ExclusiveNativeBuffer inspectionZonesBuffer)
        {
            var inspectionZonesBmp = inspectionZonesBuffer.ToBitmap();
            inspectionZonesBmp.RotateFlip(RotateFlipType.Rotate180FlipNone);
            inspectionZonesBuffer.Fill(0x00);
            inspectionZonesBuffer.FromBitmap(inspectionZonesBmp);
        }
    }
}
