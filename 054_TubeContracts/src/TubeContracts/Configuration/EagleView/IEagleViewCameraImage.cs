/*
 * Bundles camera image settings: color, edge, gain, position and buffer values with setters, plus
 * image size and field of view that are get-only and so cannot be written through this contract.
 * Stabilization settings hang off it as a nested IImageStabilization object.
 */
namespace TubeContracts.Configuration.EagleView
{
    public interface IEagleViewCameraImage
    {
        /// <summary>
        /// The BayerFilter config parameter
        /// </summary>
        string BayerFilter { get; set; }
        int ColorSaturationU { get; set; }
        int ColorSaturationV { get; set; }
        string EdgeEnhancement { get; set; }
        double FieldOfViewHeight_mm { get; }
        double FieldOfViewWidth_mm { get; }
        int ImageHeight { get; }
        int ImageWidth { get; }

        /// <summary>
        /// Resolution in mm
        /// </summary>
        double Resolution_mm { get; set; }
        IImageStabilization Stabilization { get; set; }

        int MasterGainFactor { get; set; }

        int ImagePositionCenterX { get; set; }

        int NumberOfDriverImageBuffers { get; set; }

        int NumberOfTubeScanImageBuffers { get; set; }
    }
}
