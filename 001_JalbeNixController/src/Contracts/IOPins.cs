/*
 * Bit flags for the controller's output pins, stored as a uint. Out1–Out4 are hidden from property
 * browsers and are reached through role-named aliases such as Out1_DefectFound. The Signal names
 * are further aliases of the same bits, most of them marked obsolete. Bits do not follow pin
 * order: Out2 is 0x10 while Out3 and Out4 take 0x2 and 0x4, and 0x8 and 0x20 belong to the
 * obsolete encoder-direction and trigger-disable flags.
 */
using System;
using System.ComponentModel;

namespace JalbeNix.Controller.Contracts
{
    [Flags]
    public enum IOPins : uint
    {
        [Browsable(false)]
        None = 0,

        [Browsable(false)]
        Out1 = 0x1,

        [Browsable(false)]
        Out2 = 0x10,

        [Browsable(false)]
        Out3 = 0x2,

        [Browsable(false)]
        Out4 = 0x4,

        /// <summary>
        /// Out5 onward start at 0x40, while IORegister's Signal4 onward start at 0x8, so only
        /// Out1–Out4 share values with that enum.
        /// </summary>
        Out5 = 0x40,

        Out6 = 0x80,

        Out7 = 0x100,

        Out8 = 0x200,

        Out9 = 0x400,

        Out10 = 0x800,

        Out1_DefectFound = Out1,

        Out2_InspectionActive = Out2,

        Out3_SlowDown = Out3,

        Out4_FinalStop = Out4,

        [Browsable(false)]
        [Obsolete]
        Signal0 = Out1,

        [Browsable(false)]
        [Obsolete]
        Signal1 = Out2,

        [Browsable(false)]
        [Obsolete]
        Signal2 = Out3,

        [Browsable(false)]
        [Obsolete]
        Signal3 = Out4,

        [Browsable(false)]
        [Obsolete]
        Signal4 = Out5,

        [Browsable(false)]
        [Obsolete]
        Signal5 = Out6,

        [Browsable(false)]
        [Obsolete]
        Signal6 = Out7,

        [Browsable(false)]
        [Obsolete]
        Signal7 = Out8,

        [Browsable(false)]
        [Obsolete]
        Signal8 = Out9,

        [Browsable(false)]
        [Obsolete]
        Signal9 = Out10,

        [Browsable(false)]
        Signal0_DefectFound = Out1,

        [Browsable(false)]
        Signal1_InspectionActive = Out2,

        [Browsable(false)]
        Signal2_SlowDown = Out3,

        [Browsable(false)]
        Signal3_FinalStop = Out4,

        [Browsable(false)]
        [Obsolete]
        InvertEncoderDirection = 0x8,

        [Browsable(false)]
        [Obsolete]
        GlobalTriggerDisable = 0x20,
    }
}
