/*
 * Provides Small, Medium and Large as a single array, leaving out None.
 */
namespace TubeContracts.Enums
{
    public static class LaneDefectSizeExtensions
    {
        public static readonly LaneDefectSize[] SizesWithoutNone = {LaneDefectSize.Small, LaneDefectSize.Medium, LaneDefectSize.Large};
    }
}
