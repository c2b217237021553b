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
        ErrorOverload = 3
    }
}
