namespace TubeContracts.Configuration.EagleView
{


    public interface IViewWindow
    {
        /// <summary>
        /// The aoi zoom in percent
        /// </summary>
        double AoiZoom { get; set; }
        /// <summary>
        /// Read-only and derived from the current zoom state.
        /// </summary>
        bool CanZoomOut { get; }
        int MaxFps { get; set; }
        bool ViewEnabled { get; set; }
        int ViewLocationX { get; set; }
        int ViewLocationY { get; set; }
        double ViewVsAoiZoom { get; }
        double ViewZoom { get; set; }
        double ZoomCenterX { get; set; }
        double ZoomCenterY { get; set; }

        /// <summary>
        /// Height of the zoomed Image
        /// </summary>
        int ZoomHeight { get; set; }

        /// <summary>
        /// left position of the visualized Image in pixel
        /// </summary>
        int ZoomLeft { get; set; }

        /// <summary>
        /// top position of the visualized Image in pixel
        /// </summary>
        int ZoomTop { get; set; }

        /// <summary>
        /// Width of the zoomed Image
        /// </summary>
        int ZoomWidth { get; set; }
    }
}
