/*
 * Runs a coarse defect check on one registered repeat. It reduces the snapshot to a grid-averaged
 * live colour image and compares that image with the min and max reference buffers from
 * ICoarseInspectionBuffers. Each flagged image/lane cell becomes a typed defect rectangle in the
 * returned step. The per-call arrays are instance fields that are cleared at the start of Inspect,
 * so calls on one instance must not overlap. Saving a debug image, raising ShowLiveAverage and
 * making emergency backups are optional side effects, and exceptions are logged and returned
 * inside the step instead of thrown.
 */
using AuxiliaryFunctions.IO;
using Native;
using NLog;
using JalbeNix.AuxiliaryInspection;
using System;
using System.Collections.Generic;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Buffers;
using TubeContracts.IO;

namespace CoarseInspection
{
    public class CoarseInspection : IInspection
    {
        /// <summary>
        /// Starting with an empty handler lets Inspect raise the event without a null check when
        /// nobody has subscribed.
        /// </summary>
        public event ShowLiveAverageHandler ShowLiveAverage = (aBuffer, aColumnsInUse, aRowsInUse) => { };

        static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        private ICoarseInspectionBuffers m_Buffers;
        private IStorageService m_StorageService;
        /// <summary>
        /// Indexed as [imageIndex, laneIndex] and filled by CalculateDefectImageChannels, where a
        /// nonzero entry marks a defective cell. More than 8 images per lane or a lane index above
        /// 63 throws IndexOutOfRangeException, which the catch turns into an error step.
        /// </summary>
        private int[,] m_InspectionResults = new int[8, 64];
        private bool[] m_ImageLineDefectDetected = new bool[4];

        /// <summary>
        /// Counts the remaining emergency backups. Each repeat with defects uses one while the
        /// count is positive, and zero or less disables saving.
        /// </summary>
        public int EmergencySaveImages { get; set; }

        /// <summary>
        /// episode 105 register image catcher
        /// 
        /// Request to catch the next live average image. It is the catcher who sets to false
        /// </summary>
        public bool CatchNextLiveAverageImage { get; set; }

        public InspectionDefectType InspectionType
        {
            get
            {
                return InspectionDefectType.InspectionDefect;
            }
        }

        public bool Initialize(HashSet<InspectionDefectType> initializedInspections)
        {
            return true;
        }

        public CoarseInspection(ICoarseInspectionBuffers buffers, IStorageService storage)
        {
            m_Buffers = buffers;
            m_StorageService = storage;
        }

        public IInspectionStep Inspect(IInspectionResult inspectionResult)
        {
            try
            {
                var res = new CoarseInspectionStep();

                IRegisteredRepeat registeredRepeat = inspectionResult.RegisteredRepeat;
                IRepeatSettings repeatSettings = registeredRepeat.RepeatSettings;
                // The "as" casts give null for a missing or mismatched setting, and the first
                // member access then throws into the catch below.
                IDefectInspectionSetting defectInspectionSetting = repeatSettings[SettingsType.HRDefectInspection] as IDefectInspectionSetting;
                IDefectViewSettings defectViewSettings = repeatSettings[SettingsType.DefectView] as IDefectViewSettings;
                IInspectionSettings inspectionSettings = repeatSettings[SettingsType.Inspection] as IInspectionSettings;
                int repeatIndex = registeredRepeat.RepeatIndex;
                var line = registeredRepeat.Line;

                IExclusiveNativeBuffer inspectionMask = repeatSettings.ReferenceImageInfo.CurrentSelection;
                var snapShot = (ExclusiveNativeSnapshotBuffer)registeredRepeat.Snapshot;
                ExclusiveNativeBuffer subSampledResultMask = (ExclusiveNativeBuffer)inspectionResult.SubSampledResultMask;

                // Registration offsets are divided by the subsampling factors so that they address
                // the subsampled buffers.
                var regX = registeredRepeat.RegistrationInfo.RegX / inspectionSettings.SubsamplingHorizontal;
                var regY = registeredRepeat.RegistrationInfo.RegY / inspectionSettings.SubsamplingVertical;
                var defectAreaSize = inspectionResult.DefectSizes;

                // The results of the previous call stay in these fields, so they must be reset
                // before this repeat is evaluated.
                Array.Clear(m_InspectionResults, 0, m_InspectionResults.Length);
                Array.Clear(m_ImageLineDefectDetected, 0, m_ImageLineDefectDetected.Length);

                // Fills MinLiveGrRGB from the snapshot at the registration offset and grid size,
                // and the next line derives AvgLiveGrRGB from it, so the order matters.
                MinMaxCalculation.CalculateLiveAverageChannels(regX, regY, snapShot, m_Buffers.MinLiveGrRGB, defectInspectionSetting.GridX, defectInspectionSetting.GridY);
                nqMorph.AverageRawChannel(m_Buffers.MinLiveGrRGB, m_Buffers.AvgLiveGrRGB);

                /* episode 105 register image catcher
                 * 
                 * If there is a request to catch the next live average image ,then save the next one.
                 */
                if (CatchNextLiveAverageImage)
                {
                    // The flag is cleared before saving, so a single request yields at most one
                    // image even if the save throws.
                    CatchNextLiveAverageImage = false;
                    // The name records the repeat index, offsets, live buffer size and UTC time of
                    // day.
                    string filename = "live_{0}_" + inspectionResult.RegisteredRepeat.RepeatIndex + "_SX" + regX + "_SY" + regY + "_NX" + m_Buffers.AvgLiveGrRGB.ColumnsInUse + "_NY" + m_Buffers.AvgLiveGrRGB.RowsInUse + "_" + DateTime.UtcNow.ToString("HHmmss") + ".bmp";
                    nqUtilities.SaveMultichannelColorBuffers(m_Buffers.AvgLiveGrRGB, Directories.PathDebug, filename);
                }

                // Only the red channel is passed, and only when the live view shows exactly one
                // repeat.
                if (defectViewSettings.ShowLiveAverageImage && defectViewSettings.NumberOfRepeatsToShowInLiveView == 1)
                {
                    ShowLiveAverage(m_Buffers.AvgLiveGrRGB.R, m_Buffers.AvgLiveGrRGB.R.ColumnsInUse, m_Buffers.AvgLiveGrRGB.R.RowsInUse);
                }

                var minRefDefInsp = m_Buffers.MinRefGrRGB;
                var maxRefDefInsp = m_Buffers.MaxRefGrRGB;
                var resultAreaOffsetX = 1;

                // Returns the number of defects found and marks the defective cells in
                // m_InspectionResults.
                var defects = DefectDetection.CalculateDefectImageChannels(m_InspectionResults, subSampledResultMask, m_Buffers.AvgLiveGrRGB, m_Buffers.ZoneInfo, minRefDefInsp, maxRefDefInsp, defectInspectionSetting.SearchRadius, defectInspectionSetting.DefectsInRadius, resultAreaOffsetX, defectInspectionSetting.GridX, defectInspectionSetting.GridY);

                if (defects > 0)
                {
                    var rollSettings = repeatSettings[SettingsType.Roll] as IRollSettings;
                    var imagesPerLane = rollSettings.ImagesPerLane;
                    // Splits the mask height into one band per image. For example, 1000 rows and 8
                    // images give a scale of 125, so image 2 spans rows 250 to 375. Rounding both
                    // ends from the same formula makes each band end exactly where the next
                    // begins.
                    var scale = (double)inspectionMask.RowsInUse / imagesPerLane;

                    var lanes = repeatSettings.Lanes;
                    for (int laneNo = 0; laneNo < lanes.Length; laneNo++)
                    {
                        var laneIndex = lanes[laneNo].Index;
                        for (int imageIndex = 0; imageIndex < imagesPerLane; imageIndex++)
                        {
                            // Cells without a defect produce no rectangle.
                            if (m_InspectionResults[imageIndex, laneIndex] == 0)
                                continue;

                            int roiYStart = (int)Math.Round(scale * imageIndex);
                            int roiYEnd = (int)Math.Round(scale * (imageIndex + 1));
                            var rect = lanes[laneNo].GetRect(roiYStart, roiYEnd);

                            var newRectangle = new TypedInspectionRect
                            {
                                DefectType = InspectionDefectType.InspectionDefect,
                                SubType = (uint)nqDefectBlobFlags.dbfBlobDefectTypePrimary,
                                Rect = rect,
                                LaneImageMask = new LaneImageMask(laneNo, imageIndex)
                            };
                            // The list is created lazily, so a step without defects keeps it null.
                            if (res.m_TypedDefectAreas == null)
                            {
                                res.m_TypedDefectAreas = new List<TypedInspectionRect>();
                            }
                            res.m_TypedDefectAreas.Add(newRectangle);
                            // Accumulates every defective lane/image cell into one mask.
                            res.DefectMatrix |= newRectangle.LaneImageMask;
                            
                            // The field starts as the shared Empty instance, which is read-only,
                            // so a fresh mask replaces it before the first Or.
                            if (res.m_FlaggedMask.IsReadOnly)
                            {
                                res.m_FlaggedMask = new FlagedMasks<nqDefectBlobFlags>();
                            }
                            res.m_FlaggedMask.Or(nqDefectBlobFlags.dbfBlobDefectTypePrimary, newRectangle.LaneImageMask);
                            res.IsDefective = true;
                        }
                    }


                    // Set whenever the detector reports defects, even if no cell of the configured
                    // lanes was flagged.
                    res.RepeatFlags = (uint)nqDefectBlobFlags.dbfBlobDefectTypePrimary;
                }

                // Backups happen only for defective repeats and consume one unit of the counter
                // per save.
                if (defects > 0 && EmergencySaveImages > 0)
                {
                    EmergencySaveImages--;
                    var aiinfo = nqUtilities.EmergencySaveImages(repeatIndex, line, false, regX, regY, defectInspectionSetting.GridX * defectInspectionSetting.GridY, inspectionMask, subSampledResultMask, snapShot, m_Buffers.AvgLiveGrRGB, minRefDefInsp, maxRefDefInsp, m_Buffers.ZoneInfo.InspectionZones, null, inspectionSettings.UseCoarseInspection, inspectionSettings.UseFineInspection);
                    // The gathered image data is stored under a fixed job name.
                    m_StorageService.Backup(aiinfo, "DEFAULT_JOB");
                }

                return res;
            }
            catch (Exception e)
            {
                // The caller receives a step whose InspectionError is set and whose IsDefective
                // stays false, not an exception.
                log.Warn(e, "Inspection Error");
                return new CoarseInspectionStep() { InspectionError = e };
            }
        }

        /// <summary>
        /// Holds the result of one Inspect call and is filled directly through its internal fields.
        /// </summary>
        private class CoarseInspectionStep : IInspectionStep
        {
            public bool Inspected { get; set; }
            public bool IsDefective { get; set; }
            public Exception InspectionError { get; set; }

            public InspectionDefectType DefectType
            {
                get
                {
                    return InspectionDefectType.InspectionDefect;
                }
            }

            public DefectMask DefectMatrix { get; set; }
            public FlagedMasksBase FlaggedDefectMatrix
            {
                get { return m_FlaggedMask; }
            }

            /// <summary>
            /// Equals the number of defect rectangles, or 0 when none were added.
            /// </summary>
            public int DefectCount
            {
                get
                {
                    if (m_TypedDefectAreas != null)
                    {
                        return m_TypedDefectAreas.Count;
                    }
                    return 0;
                }
            }

            public uint RepeatFlags { get; set; }
            
            internal List<TypedInspectionRect> m_TypedDefectAreas = null;
            internal FlagedMasks<nqDefectBlobFlags> m_FlaggedMask = FlagedMasks<nqDefectBlobFlags>.Empty;

            /// <summary>
            /// Returns an empty sequence rather than null when there are no defects.
            /// </summary>
            public IEnumerable<TypedInspectionRect> GetTypedDefectAreas()
            {
                if (m_TypedDefectAreas == null)
                {
                    return Array.Empty<TypedInspectionRect>();
                }
                return m_TypedDefectAreas;
            }

            /// <summary>
            /// The coarse check does no asynchronous work, so this returns at once.
            /// </summary>
            public void WaitForAsyncOperationsToBeFinsished()
            {
            }
        }
    }

    public delegate void ShowLiveAverageHandler(ExclusiveNativeBuffer aBuffer, int aColumnsInUse, int aRowsInUse);
}
