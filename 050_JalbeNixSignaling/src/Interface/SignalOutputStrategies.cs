/*
 * Lists the output behaviours that RegisterStrategy can attach to a set of signal types.
 */
namespace JalbeNix.Signaling.Interface
{
    public enum SignalOutputStrategies
    {
        Alarm,
        DefectFound,
        DefectFoundReverse,
        FinalStop,
        SlowDown,
        PharmaRewinderControl,
        Immediate,
        Calibration,
        PharmaRewinderForwardControl,
        TogglePin,
        ForcedLengthDefectFound
    }
}
