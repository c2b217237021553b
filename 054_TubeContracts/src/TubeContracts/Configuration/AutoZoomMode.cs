/*
 * Lists the auto-zoom choices, with Off first so that it is the enum's default.
 */
namespace TubeContracts.Configuration
{
    public enum AutoZoomMode
    {
        Off,
        SmallDefects,
        AllDefects,
        Simple,
        Roiwitdh,
        SimpleWithOptimalRatio,
        AdjustZoomSize,
    }
}
