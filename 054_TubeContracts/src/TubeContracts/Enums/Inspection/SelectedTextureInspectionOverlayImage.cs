namespace TubeContracts.Enums.Inspection
{
    /// <summary>
    /// Defines which feature-change overlay image is displayed when texture inspection overlay display is enabled.
    /// </summary>
    public enum SelectedTextureInspectionOverlayImage
    {
        /// <summary>
        /// No overlay image is displayed.
        /// </summary>
        None = 0,

        /// <summary>
        /// Source image after the configured Gaussian blur.
        /// </summary>
        Blurred = 1,

        /// <summary>
        /// Intermediate primary morphology image.
        /// </summary>
        FirstErosionOrDilation = 2,

        /// <summary>
        /// Intermediate secondary morphology image.
        /// </summary>
        SecondDilationOrErosion = 3,

        /// <summary>
        /// Image after edge extraction, before overlap filtering.
        /// </summary>
        Edges = 4,

        /// <summary>
        /// Image after alpha-mask overlap filtering. This is the production edge image.
        /// </summary>
        Diff = 5,
    }
}
