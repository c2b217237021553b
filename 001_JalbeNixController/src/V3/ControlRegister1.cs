/*
 * Four flags in bits 0–3 of the second control register; MASK is 0xF.
 */
using System;

namespace JalbeNix.Controller.V3
{
    [Flags]
    public enum ControlRegister1
    {
        Reset = 1,
        BootLoaderMode = 1 << 1,
        IsoGND = 1 << 2,
        Iso24V = 1 << 3,

        MASK = Reset | BootLoaderMode | IsoGND | Iso24V
    }
}
