/*
 * Maps each light to its duration register in Addresses, with the EV members in the A3 bank. For
 * example, UVLightEV = A3|A0 = 0x4800 and UVLight = A2|A0 = 0x2800.
 */
namespace JalbeNix.Controller.V3
{
    public enum TimeRegisterAddress
    {
        FrontLight = Addresses.DurationFront,
        UVLight = Addresses.DurationUV,
        BackLight1 = Addresses.DurationBack1,
        BackLight2 = Addresses.DurationBack2,
        FrontLightEV = Addresses.DurationFrontEV,
        UVLightEV = Addresses.DurationUVEV,
        BackLight1EV = Addresses.DurationBack1EV,
        BackLight2EV = Addresses.DurationBack2EV
    }
}
