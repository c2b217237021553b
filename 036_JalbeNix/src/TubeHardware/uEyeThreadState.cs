namespace TubeHardware
{
    /// <summary>
    /// State of a camera grab thread, as requested by the caller and as reached by the thread.
    /// </summary>
    public enum uEyeThreadState
    {
        UNINITIALIZED,
        STOPPED,
        STARTED,
        PAUSED,
        PULSE,
        ERROR
    }
}
