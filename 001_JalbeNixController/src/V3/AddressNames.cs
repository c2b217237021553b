/*
 * Non-flag copy of the register addresses in Addresses, used by ReadRegister to name a register.
 * Each member has the same value as its Addresses counterpart, so casting between the two keeps
 * the register. Reserved2 and MASK share the value 0x7800.
 */
namespace JalbeNix.Controller.V3
{
    public enum AddressNames
    {
        DirectIO = Addresses.DirectIO,
        StripeHeight = Addresses.StripeHeight,
        ControlReg0 = Addresses.ControlReg0,
        ControlReg1 = Addresses.ControlReg1,
        DurationFront = Addresses.DurationFront,
        DurationUV = Addresses.DurationUV,
        DurationBack1 = Addresses.DurationBack1,
        DurationBack2 = Addresses.DurationBack2,
        DurationFrontEV = Addresses.DurationFrontEV,
        DurationUVEV = Addresses.DurationUVEV,
        DurationBack1EV = Addresses.DurationBack1EV,
        DurationBack2EV = Addresses.DurationBack2EV,
        DurationSoftwareTrigger = Addresses.DurationSoftwareTrigger,
        Revision = Addresses.Revision,
        WriteData = Addresses.WriteData,
        Reserved2 = Addresses.Reserved2,
        MASK = Addresses.MASK
    }
}
