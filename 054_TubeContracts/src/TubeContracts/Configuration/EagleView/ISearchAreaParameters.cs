/*
 * Holds the left and right pixel extents of a search area, both measured from a midpoint.
 */
namespace TubeContracts.Configuration.EagleView
{
    public interface ISearchAreaParameters
    {
        int LeftFromMidpointPx { get; set; }
        int RightFromMidpointPx { get; set; }
    }
}
