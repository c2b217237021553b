/*
 * Holds the search area's extent left and right of the midpoint, in pixels, defaulting to 750
 * each.
 */
using TubeContracts.Configuration.EagleView;

namespace JalbeNix.EagleView.Settings.CameraImage
{
    public class nqSearchAreaParameters : ISearchAreaParameters
    {
        public int LeftFromMidpointPx { get; set; } = 750;
        public int RightFromMidpointPx { get; set; } = 750;

        protected internal nqSearchAreaParameters()
        {}
    }
}
