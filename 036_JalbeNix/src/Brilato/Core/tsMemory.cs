namespace Brilato.Core
{
    using Native;

    /// <summary>
    /// The image memory shared by the camera, inspection and display threads. Created once the
    /// camera sizes are known.
    /// </summary>
    public class tsMemory
    {
        public static tsMemory Instance { get; set; }

        /// <summary>
        /// Ring of the stripes of all cameras side by side, addressed by camera line.
        /// </summary>
        public ExclusiveNativeBuffer StripedBitmapRingBuffer;

        /// <summary>
        /// Per-pixel white balance gains of each stripe camera, and the buffers filled while the
        /// others are in use (see <see cref="tsProductionData.UseWhiteBalanceShadowBuffer"/>).
        /// </summary>
        public ExclusiveNativeBuffer[] WhiteBalanceBuffer;

        public ExclusiveNativeBuffer[] WhiteBalanceShadowBuffer;
    }
}
