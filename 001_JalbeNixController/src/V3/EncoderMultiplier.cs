/*
 * Two-bit field in bits 0–1, giving four settings; the mask is 3.
 */
using System;

namespace JalbeNix.Controller.V3
{
    [Flags]
    enum EncoderMultiplier
    {
        EncRes0 = 1 << 0,
        EncRes1 = 1 << 1,

        MASK = EncRes0 | EncRes1
    }
}
