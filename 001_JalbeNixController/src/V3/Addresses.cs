/*
 * Register selection field in bits 11–14 (A0–A3), declared as flags so addresses are built by OR.
 * Example: DurationBack1 = A2|A1 = 0x6000. MASK = 0x7800 covers the whole field, and DirectIO is
 * 0.
 */
using System;

namespace JalbeNix.Controller.V3
{
    [Flags]
    public enum Addresses
    {
        A0 = (1 << 11), //!< Stripe height
        A1 = (1 << 12), //!< Control register 0
        A2 = (1 << 13),
        A3 = (1 << 14),


        DirectIO = 0 << 11,
        StripeHeight = A0,
        ControlReg0 = A1,
        ControlReg1 = A1 | A0,

        DurationFront = A2,
        DurationUV = A2 | A0,
        DurationBack1 = A2 | A1,
        DurationBack2 = A2 | A1 | A0,

        DurationFrontEV = A3,
        DurationUVEV = A3 | A0,
        DurationBack1EV = A3 | A1,
        DurationBack2EV = A3 | A1 | A0,

        DurationSoftwareTrigger = A3 | A2,
        Revision = A3 | A2 | A0,
        WriteData = A3 | A2 | A1,
        Reserved2 = A3 | A2 | A1 | A0,

        MASK = A3 | A2 | A1 | A0
    }
}
