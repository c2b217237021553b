/*
 * Sorts lanes into large, medium and normal defect sizes through LaneType masks, which are set per
 * lane and have a Reset.
 */
using TubeContracts.Enums;

namespace TubeContracts.Inspection
{
    public interface ILaneDefectSizeClassification
    {
        LaneType LargeDefectLanesMask { get; set; }
        LaneType MediumDefectLanesMask { get; set; }
        LaneType NormalDefectLanesMask { get; set; }
        LaneDefectSize GetLaneDefectSize(int lane);
        void Reset();
        void SetLaneMask(int laneID, LaneDefectSize size);
    }
}
