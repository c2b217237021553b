/*
 * Output bits of the direct IO register. Signal1 sits at bit 4 and Signal2–Signal4 at bits 1–3, so
 * signal order differs from bit order. MASK 0x3FF covers bits 0–9.
 */
using System;

namespace JalbeNix.Controller.V3
{
    [Flags]
    public enum IORegister
    {
        Signal0 = 1 << 0,
        Signal1 = 1 << 4,
        Signal2 = 1 << 1,
        Signal3 = 1 << 2,

        Signal4 = 1 << 3,
        Signal5 = 1 << 5,
        Signal6 = 1 << 6,
        Signal7 = 1 << 7,
        Signal8 = 1 << 8,
        Signal9 = 1 << 9,

        Signal0_DefectFound = Signal0,
        Signal1_InspectionActive = Signal1,
        Signal2_SlowDown = Signal2,
        Signal3_FinalStop = Signal3,

        MASK = Signal0 | Signal1 | Signal2 | Signal3 | Signal4 | Signal5 | Signal6 | Signal7 | Signal8 | Signal9
    }
}
