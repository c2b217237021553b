namespace TubeContracts.Hardware
{
    /// <summary>
    /// The camera info provider.
    /// </summary>
    public interface ICameraInfoProvider : ICameraInfoService
    {
        /// <summary>
        /// Sets the camera thread. It is required to get origin when flushing queue.
        /// </summary>
        /// <param name="cameraThread">The camera thread.</param>
        void SetCameraThread(object cameraThread);

        /// <summary>
        /// Fires the camera was paused.
        /// </summary>
        void FireCameraPaused();

        /// <summary>
        /// Fires the camera was resumed.
        /// </summary>
        void FireCameraResumed();

        /// <summary>
        /// Fires the acquired line.
        /// </summary>
        /// <param name="missedTriggers">The missed triggers.</param>
        /// <param name="timeStamp">The time stamp.</param>
        /// <param name="infos">The infos.</param>
        void FireAcquiredLine(int missedTriggers, long timeStamp, StripeInfo[] infos);

        /// <summary>
        /// Fires the machine stopped.
        /// </summary>
        bool FireMachineStopped();

        /// <summary>
        /// Fires the camera pausing.
        /// </summary>
        void FireCameraPausing();

        /// <summary>
        /// Adds the stripe infos.
        /// </summary>
        /// <param name="startLine">The start line.</param>
        /// <param name="lineCount">The line count.</param>
        /// <param name="infos">The infos.</param>
        void AddStripeInfos(long startLine, long lineCount, StripeInfo[] infos);
    }
}
