/*
 * Control bits sit at positions 2–5 and 7; MASK 0xBC selects exactly these and leaves bits 0, 1
 * and 6 out.
 */
using System;

namespace JalbeNix.Controller.V3
{
    [Flags]
    public enum ControlRegister
    {
        EncDir = 1 << 2,
        EnableBiDi = 1 << 3,
        EnableCP = 1 << 4,
        EnableEV = 1 << 5,
        CPModeReserved = 1 << 7,

        MASK = EncDir | EnableBiDi | EnableCP | EnableEV | CPModeReserved
    }
}
