/*
 * A mutable value type that holds a camera stripe's first and last camera line, a signal line and
 * a flash flag. The debugger shows it through ToString.
 */
using System.Diagnostics;

namespace TubeContracts.Hardware
{
    [DebuggerDisplay("{ToString()}")]
    public struct CameraStripeInfo
    {
        public long StartCameraLine;
        public long StopCameraLine;
        public long SignalLine;
        public bool Flashed;

        public override string ToString() => $"CameraLineInfo: FirstCameraLine = {StartCameraLine},  LastCameraLine = {StopCameraLine}, SignalLine = {SignalLine}, Flashed = {Flashed}";
        /// <summary>
        /// Sets every field back to its default so the same instance can be reused in place.
        /// </summary>
        public void Reset()
        {
            StartCameraLine = 0;
            StopCameraLine = 0;
            SignalLine = 0;
            Flashed = false;
        }
    }
}
