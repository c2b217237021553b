/*
 * Byte-sized packet flags; combinations such as SYN|ACK equal 3.
 */
using System;

namespace JalbeNix.Controller.V4
{
    [Flags]
    enum PackageType : byte
    {
        NONE,
        SYN = 1 << 0,
        ACK = 1 << 1,
        DATA = 1 << 2,
        FIN = 1 << 3
    }
}
