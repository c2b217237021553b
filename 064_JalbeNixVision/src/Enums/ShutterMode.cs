namespace JalbeNix.Vision.Enums
{
    /// <summary>
    /// Rolling shutter global start is not supported by every camera but 
    /// it is helpful to limit exposure time range in frame based triggered
    /// mode.
    /// </summary>
    public enum ShutterMode : int
    {
        /// <summary>
        /// Numeric values are fixed; they may be stored as indices in settings files.
        /// </summary>
        GlobalShutter = 0,
        /// <summary>
        /// Not every camera supports this mode.
        /// </summary>
        RollingShutterGlobalStart = 1
    }
}
