/*
 * Kinds of bookmark; each value is written as an int into bookmark files and read back by cast, so
 * the numbers must not change.
 */
using System;
using System.ComponentModel;

namespace TubeSystem.Objects.Bookmarks
{
    public enum CustomizableBookmarkType
    {
        [Obsolete]
        [Description("Machine stopped")]
        MachineStop = 0,
        [Obsolete]
        [Description("Machine started")]
        MachineStart = 1,
        [Description("Reference image taken")]
        ReferenceImage = 2,
        [Description("Teached defect")]
        Teached = 3,
        [Description("Camera event")]
        StripeEvent = 4,
        [Description("Flag")]
        Flag = 5,
        [Description("Registration event")]
        RegistrationMissed = 6,
    }
}
