/*
 * Four camera IO signals: inspection active, defect found, slow down, final stop.
 */
namespace TubeContracts.Enums
{
    public enum CameraIO
    {
        InspectionActive,
        DefectFound,
        SlowDown,
        FinalStop
    }
}
