/*
 * Describes a signal for one lane and repeat with a signal type and settable Set and Skipped
 * flags.
 */
using TubeContracts.Enums;

namespace TubeContracts.Inspection.Signals
{
    public interface IQLinkSignal
    {
        int Lane { get; }
        LaneType LaneMask { get; }
        int Repeat { get; }
        SignalTypes SignalType { get; }
        bool Set { get; set; }
        bool Skipped { get; set; }
    }
}
