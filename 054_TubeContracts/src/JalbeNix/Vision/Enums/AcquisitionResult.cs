namespace JalbeNix.Vision.Enums
{
    /// <summary>
    /// Result of waiting for an image. Only Success gives a usable stripe.
    /// </summary>
    public enum AcquisitionResult
    {
        Success = 0,
        TimeOut = 1,
        ErrorNeedsCameraRestart = 2,
        ErrorOverload = 3,
        /// <summary>
        /// The frame was dropped (the overload handler skipped it or its request failed).
        /// </summary>
        Skipped = 4
    }
}
