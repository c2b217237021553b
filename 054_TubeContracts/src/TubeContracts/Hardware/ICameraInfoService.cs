using System;

namespace TubeContracts.Hardware
{
    /// <summary>
    /// Acquisition status and timing, read through events and properties.
    /// </summary>
    public interface ICameraInfoService
    {
        /// <summary>
        /// This event has one argument, unlike the other events, which also pass a sender.
        /// </summary>
        event Action<CameraStripeInfo> AcquiredLine;
        event Action<object, CameraStripeEventArgs> MachineStopped;
        event Action<object, CameraStripeEventArgs> MachineStarted;
        event Action<object, CameraStripeEventArgs> CameraPausing;
        /// <summary>
        /// Fires the camera was paused.
        /// </summary>
        event Action<object, CameraStripeEventArgs> CameraPaused;

        /// <summary>
        /// Fires the camera was resumed. Typically this also makes the <see cref="MachineRunning"/> property true.
        /// </summary>
        event Action<object, CameraStripeEventArgs> CameraResumed;

        /// <summary>
        /// Returns the current speed of the machine in meters per second. Does not consider acceleration or lack of movement.
        /// </summary>
        double CurrentSpeed { get; }

        /// <summary>
        /// Returns the average speed of the machine in meters per second. Does not consider acceleration or lack of movement.
        /// </summary>
        double AverageSpeed { get; }

        /// <summary>
        /// Returns the maximal discovered line of a true signal. The value is maintailed over the lifetime of the program or until some thread calls <see cref="Reset"/>.
        /// </summary>
        /// <remarks>Depricated, better use <see cref="QuerySignalLine" /> to get the signal line for a camera line.</remarks>
        long MaxSignalLine { get; }

        /// <summary>
        /// Returns the maximal discovered signal repeat value. The value is maintailed over the lifetime of the program or until some thread calls <see cref="Reset"/>.
        /// </summary>
        double MaxCameraRepeat { get; }

        /// <summary>
        /// Returns or sets whether the machine is currently running.
        /// </summary>
        bool MachineRunning { get; }

        /// <summary>
        /// Returns the last camera stripe info. In case the camera is idle, includes the information about the state of the machine.
        /// </summary>
        CameraStripeInfo LastCameraStripe { get; }

        /// <summary>
        /// Gets the last machine stop information.
        /// </summary>
        CameraStripeInfo LastMachineStop { get; }

        /// <summary>
        /// Queries the signal line for a given camera line.
        /// </summary>
        /// <param name="cameraLine">Camera line for which to estiamte the time.</param>
        /// <returns>The line the signal was received at.</returns>
        long QuerySignalLine(long cameraLine);

        /// <summary>
        /// Returns the camera stripe information for a contiguous range of camera lines.
        /// </summary>
        /// <param name="start">Line to start at</param>
        /// <param name="length">Number of lines</param>
        /// <returns>The stripe information.</returns>
        StripeInfo[] GetStripeInfos(long start, long length);

        /// <summary>
        /// Resets the machine stop counter, the max camera repeat, the max signal line and the speed counter.
        /// </summary>
        void Reset();

        /// <summary>
        /// Resets the max camera repeats. In Addition the repeat at the given signal line must be set to a kind of initial value.
        /// All detected repeats to a more recent signal line will be discarded (assuming online queues are then flushed, so that latest
        /// signal is always the last valid). If the given signal line is later than the latest signal line, the max camercRepeat is set to repeat.
        /// </summary>
        /// <param name="repeat">The new repeat counter.</param>
        /// <param name="signalLine">The signal line.</param>
        void ResetMaxSignalLine(int repeat, long signalLine);

        /// <summary>
        /// Starting and pausing are paired with the CameraResumed and CameraPaused events.
        /// </summary>
        void StartCamera();
        void PauseCamera();

        /// <summary>
        /// Checks a contiguous line range, given the same way as in GetStripeInfos, for stripe
        /// information of the listed types.
        /// </summary>
        bool HasStripeInfos(long start, long length, params StripeInfoType[] info);
    }
}
