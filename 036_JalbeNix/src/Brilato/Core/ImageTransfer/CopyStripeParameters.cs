namespace Brilato.Core.ImageTransfer
{
    /// <summary>
    /// How the camera stripes are copied into the ring buffer.
    /// </summary>
    public static class CopyStripeParameters
    {
        /// <summary>
        /// The stripe cameras deliver one grey value per pixel instead of colour.
        /// </summary>
        public static bool IsGrayScaleCamera { get; set; }
    }
}
