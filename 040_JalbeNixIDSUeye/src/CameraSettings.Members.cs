using JalbeNix.Vision.Contracts;

namespace JalbeNix.IDS.Ueye
{
    /// <summary>
    /// The other half of the partial class (not shipped): the camera and the parts the constructor assigns.
    /// </summary>
    public partial class CameraSettings
    {
        private readonly Camera camera;

        public override AoiCalculator AoiCalculator { get; }

        /// <summary>
        /// Set by UeyeAoiCalculator, then replaced by the caller's acquisition settings.
        /// </summary>
        public override IAoiSettings AoiSettings { get; set; }

        public override IBlackLevelSettings BlackLevelSettings { get; }

        public override IGainSettings GainSettings { get; }
    }
}
