/*
 * Defect on one lane with position, type, storage indices, track, lane mask and matrix; Toggle
 * takes an optional target value and returns a bool.
 */
using TubeContracts.Enums;

namespace TubeContracts.Inspection
{
    public interface ILaneError
    {
        bool Accepted { get; }
        double DefectPosition { get; }
        InspectionDefectType DefectType { get; }
        int DefectStorageIndex { get; }
        int EventStorageIndex { get; }
        int Lane { get; }
        LaneType LaneMask { get; }
        int Track { get; }
        ILaneImageDefectMatrix DefectMatrix { get; }
        void Invert(double maximum, int lanes);
        bool Toggle(bool? toggleTo = null);
    }
}
