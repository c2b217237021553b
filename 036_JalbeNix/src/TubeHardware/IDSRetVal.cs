namespace TubeHardware
{
    /// <summary>
    /// Return codes of the uEye driver calls that the grab threads tell apart.
    /// </summary>
    public enum IDSRetVal
    {
        IS_NO_SUCCESS = -1,
        IS_SUCCESS = 0,
        IS_IO_REQUEST_FAILED = 2,
        IS_CAPTURE_STATUS = 3,
        IS_CANT_COMMUNICATE_WITH_DRIVER = 17,
        IS_INVALID_MEMORY_POINTER = 49,
        IS_TIMED_OUT = 122,
        IS_INVALID_PARAMETER = 125
    }

    /// <summary>
    /// Parameter values of the uEye driver calls.
    /// </summary>
    public static class uEyeConstants
    {
        /// <summary>
        /// StopLiveVideo: stops at once, without waiting for the running image.
        /// </summary>
        public const int IS_FORCE_VIDEO_STOP = 0x4000;
    }
}
