/*
 * Describes one queued signal: lane and event masks, identity, position, stop position, repeat,
 * skip and disabled flags, and its types.
 */
using TubeContracts;
using TubeContracts.Inspection;
using TubeContracts.Enums;

namespace JalbeNix.Signaling.Interface
{
    public interface ISignal
    {
        LaneType LaneMask { get; set; }
        uint EventMask { get; set; }
        int ID { get; }
        double SignalPosition { get; }
        int Repeat { get; }
        bool Skipped { get; set; }
        bool Disabled { get; }
        double StopPosition { get; }
        TubeContracts.Enums.SignalTypes Types { get; set; }
    }
}
