/*
 * One flag bit per light, so several lights combine into one value.
 */
using System;

namespace JalbeNix.Controller.Contracts
{
    [Flags]
    public enum TimeRegister
    {
        FrontLight = 1,
        UVLight = 2,
        BackLight1 = 4,
        BackLight2 = 8
    }
}
