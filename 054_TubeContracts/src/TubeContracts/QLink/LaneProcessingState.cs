/*
 * Flag values can be combined; for example, Defective | UserOverride gives 0x801.
 */
using System;

namespace TubeContracts.QLink
{
    [Flags]
    public enum LaneProcessingState
    {
        None = 0x0,
        Defective = 0x01,
        Waste = 0x02,
        OK = 0x04,
        UserOverride = 0x800
    }
}
