namespace TubeHardware
{
    /// <summary>
    /// Strobe mode of the stripe cameras; each mode runs the sensor with its own shutter mode.
    /// </summary>
    public class nqStrobeMode
    {
        public nqStrobeMode(uint shutterMode)
        {
            ShutterMode = shutterMode;
        }

        /// <summary>
        /// The uEye shutter mode (IS_DEVICE_FEATURE_CAP_SHUTTER_MODE_*).
        /// </summary>
        public uint ShutterMode { get; }
    }
}
