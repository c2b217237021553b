/*
 * Repeat layout: lane count, images per lane, web lanes, repeat size in millimetres and pixels,
 * resolution, web width and centre positions.
 */
namespace TubeContracts.Inspection
{
    public interface IRepeatConfig
    {
        int ImagesPerLane { get; }
        int LaneCount { get; }
        IWebLane[] WebLanes { get; }
        double RepeatHeightMM { get; }
        int RepeatHeightPX { get; }
        double RepeatWidthMM { get; }
        int RepeatWidthPX { get; }
        double RepeatLeftMM { get; }
        double Resolution { get; }
        bool RotateLiveImage { get; }
        double WebWidthMM { get; }
        double DeviceMiddleMM { get; }
        double CameraMiddleMM { get; }
        bool MeasuredFromFront { get; }
        /// <summary>
        /// ScalePixels returns an IRepeatConfig for the given width.
        /// </summary>
        IRepeatConfig ScalePixels(double width);
    }
}
