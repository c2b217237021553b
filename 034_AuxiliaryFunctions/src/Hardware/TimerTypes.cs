/*
 * Holds a timer's minimum and maximum period, plus a one-shot or periodic mode.
 */
namespace AuxiliaryFunctions.Hardware
{
    public struct TimerCaps
    {
        public int periodMin;
        public int periodMax;
    }
    public enum TimerMode { OneShot = 0, Periodic = 1 };
}
