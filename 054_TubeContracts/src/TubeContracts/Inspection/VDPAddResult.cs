/*
 * Outcome bits for adding a code, where Success (0) means no flag is set.
 */
using System;

namespace TubeContracts.Inspection
{
    [Flags]
    public enum  VDPAddResult : UInt16
    {
        Success = 0,
        UnknownCode = 1 << 0,
        ReadTooOften = 1 << 1,
        EmptyCode = 1 << 2,
        NotIdentical = 1 << 3,
    }
}
