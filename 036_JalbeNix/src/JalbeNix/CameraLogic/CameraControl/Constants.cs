#nullable enable
namespace JalbeNix.CameraLogic.CameraControl
{   
    /// <summary>
    /// Range limits for matrix-based colour saturation, applied on every write.
    /// </summary>
    internal static class Constants
    {
        public const double MinimumColorSaturationByMatrixValue = 0.0;
        public const double MaximumColorSaturationByMatrixValue = 4.0;
    }
}
