/*
 * Holds the left, right, top and bottom margins that image stabilization keeps as its skip margin,
 * each defaulting to 50.
 */
using TubeContracts.Configuration.EagleView;

namespace JalbeNix.EagleView.Settings.CameraImage
{
    public class nqSkipMargin : ISkipMargin
    {
        public int Left { get; set; } = 50;
        public int Right { get; set; } = 50;
        public int Top { get; set; } = 50;
        public int Bottom { get; set; } = 50;

        protected internal nqSkipMargin() { }
    }
}
