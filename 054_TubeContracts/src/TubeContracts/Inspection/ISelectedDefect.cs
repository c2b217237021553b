/*
 * A selected defect: position, type, storage indices, lane and track, acceptance, the lane error,
 * and flags for an empty or whole-repeat selection.
 */
using TubeContracts.Enums;

namespace TubeContracts.Inspection
{
    public interface ISelectedDefect
    {
        bool Accepted { get; }
        double DefectPosition { get; }
        InspectionDefectType DefectType { get; }
        int DefectStorageIndex { get; }
        bool EntireRepeatSelected { get; }
        int EventStorageIndex { get; }
        bool IsEmpty { get; }
        int Lane { get; }
        ILaneError LaneError { get; }
        int Track { get; }
    }
}
