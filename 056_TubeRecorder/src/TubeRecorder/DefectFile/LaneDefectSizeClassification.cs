using System.Runtime.CompilerServices;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.Enums;
using TubeSpeedAlgorithms;
using JalbeNix.ServiceRegistry;

namespace TubeRecorder.DefectFile
{
    /// <summary>
    /// This class provides classification for defect lanes. Lanes are classified into 
    /// 3 categories:
    /// Normal - default category
    /// Medium - defects that are MediumPixels size
    /// Large - defects that are LargePixels size
    /// The corresponding lane is marked by adding the index of the lane in the
    /// corresponding lane index array
    /// </summary>
    public class LaneDefectSizeClassification : ILaneDefectSizeClassification
    {
        public LaneDefectSize GetLaneDefectSize(int lane)
        {
            return Lanes[lane];
        }

        /// <summary>
        /// This indicates the lanes containing errors marked as normal size
        /// </summary>
        public LaneType NormalDefectLanesMask { get; set; } = LaneType.NO_LANES;

        /// <summary>
        /// This indicates the lanes containing errors marked as medium size
        /// </summary>
        public LaneType MediumDefectLanesMask { get; set; } = LaneType.NO_LANES;
        /// <summary>
        /// This indicates the lanes containing errors marked as large size
        /// </summary>
        public LaneType LargeDefectLanesMask { get; set; } = LaneType.NO_LANES;

        /// <summary>
        /// A flat array indicating the classification
        /// </summary>
        public LaneDefectSize[] Lanes = new LaneDefectSize[64];

        /// <summary>
        /// The ILane Service
        /// </summary>
        private static ILaneService m_LaneService = ServiceExtensions.Services[ServiceType.Lane] as ILaneService;

        /// <summary>
        /// Access to the rollmap settings
        /// </summary>
        private IRollMapSettings rollMapSettings = ServiceExtensions.Settings[SettingsType.RollMap] as IRollMapSettings;

        /// <summary>
        /// Access to the inspection settings
        /// </summary>
        private IInspectionSettings m_InspectionSettings = ServiceExtensions.Settings[SettingsType.Inspection] as IInspectionSettings;

        /// <summary>
        /// Resets the whole classification
        /// </summary>
        public void Reset()
        {
            NormalDefectLanesMask = LaneType.NO_LANES;
            MediumDefectLanesMask = LaneType.NO_LANES;
            LargeDefectLanesMask = LaneType.NO_LANES;
            System.Array.Clear(Lanes, 0, Lanes.Length);
        }

        /// <summary>
        /// Performs the classification based on blob size
        /// </summary>
        /// <param name="blobFilters">Blob results</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Classificate(nqBlobFilter blobFilters, ILane[] lanes)
        {
            if (blobFilters.HasDefects)
            {
                int blobCount = blobFilters.GetBlobCount();

                // blob numbering starts at 1
                for (int blobNumber = 1; blobNumber <= blobCount; blobNumber++)
                    LaneErrorSizeClassification(lanes, blobFilters, blobNumber);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void ClassificateCoarse(int[,] inspectionResults, ILane[] lanes, int imagesPerLane)
        {
            for (int i = 0; i < lanes.Length; i++)
            {
                int laneIndex = lanes[i].Index;
                for (int j = 0; j < imagesPerLane; j++)
                {
                    if (inspectionResults[j, laneIndex] != 0)
                    {
                        Lanes[laneIndex] = LaneDefectSize.Large;
                        // When an image has a non-zero result the lane is forced to LARGE, without
                        // looking at blob size.
                        LargeDefectLanesMask |= LaneType.Get(laneIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Classifies a blob to actually some lane. If the blob is located in some particular lane than this specific lane error size
        /// is set according to the relative or absolute blob sizes thresholds. If the blob belongs to several lanes, than the defect size is
        /// set for each blob
        /// </summary>
        /// <param name="blobFilter">The instance of blob filter</param>
        /// <param name="blobNumber">Blob number</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void LaneErrorSizeClassification(ILane[] lanes, nqBlobFilter blobFilter, int blobNumber)
        {
            // relative
            int mediumDefectPixels, largeDefectPixels;
            if (m_InspectionSettings.UseRelativeDefectSizeClassification)
            {
                // this section determines the minimum pixels that the blob should contain
                int minimumPixelsInBlob = blobFilter.get_MinBlobHotPixels(blobFilter.GetBlobZoneFilter(blobNumber));

                // as this is per 1024x1024, we need to calculate back to pixels
                minimumPixelsInBlob *= blobFilter.DownsamplingHorizontal * blobFilter.DownsamplingVertical;

                // calculate the MediumPixels and ClassificationRelativeLargePixels value
                mediumDefectPixels = minimumPixelsInBlob * m_InspectionSettings.MediumSizeFactor;
                // The int products can overflow for large settings or downsampling factors.
                largeDefectPixels = minimumPixelsInBlob * m_InspectionSettings.LargeSizeFactor;
            }
            else
            {
                // absolute
                mediumDefectPixels = m_InspectionSettings.MediumSizeAbsolutePX;
                largeDefectPixels = m_InspectionSettings.LargeSizeAbsolutePX;
            }
            LaneErrorSizeClassificationAbsolute(lanes, mediumDefectPixels, largeDefectPixels, blobFilter, blobNumber);

        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void LaneErrorSizeClassificationAbsolute(ILane[] lanes, int mediumDefectPixels, int largeDefectPixels, nqBlobFilter blobFilter, int blobNumber)
        {
            // we need to know how many pixels are in the blob
            int pixelCount = blobFilter.GetBlobsPixelCount(blobNumber);
            if (pixelCount <= 0)
                return;

            // setting limit
            if (largeDefectPixels < 0)
                largeDefectPixels = int.MaxValue;
            if (mediumDefectPixels < 0)
                mediumDefectPixels = int.MaxValue;

            // setting lane size
            LaneDefectSize laneDefectSize = LaneDefectSize.Small;
            // LARGE is checked first, so when the medium threshold is above the large one the blob
            // is still classed as LARGE.
            if (pixelCount >= largeDefectPixels)
                laneDefectSize = LaneDefectSize.Large;
            else if (pixelCount >= mediumDefectPixels)
                laneDefectSize = LaneDefectSize.Medium;

            // determine which laneindex should be used
            int left, top, right, bottom;
            blobFilter.GetBlobsBounds(blobNumber, out left, out top, out right, out bottom);

            int firstLane, lastLane;
            lanes.GetLaneRange(left, right, out firstLane, out lastLane);

            // step through the relevant lanes
            for (int lane = firstLane; lane <= lastLane; lane++)
            {
                // Marks the lane with the appropriate mask
                SetLaneMask(lane, laneDefectSize);
            }
        }

        public void SetLaneMask(int laneID, LaneDefectSize size)
        {
            // The per-lane table only moves upward, so LARGE is never lowered to MEDIUM. The
            // masks, however, collect every size that was ever seen, so a lane can be in more than
            // one mask.
            if (size > Lanes[laneID])
                Lanes[laneID] = size;

            switch (size)
            {
                case LaneDefectSize.Medium:
                    MediumDefectLanesMask |= LaneType.Get(laneID);
                    break;
                case LaneDefectSize.Large:
                    LargeDefectLanesMask |= LaneType.Get(laneID);
                    break;
                default:
                    NormalDefectLanesMask |= LaneType.Get(laneID);
                    break;
            }

        }
    }
}
