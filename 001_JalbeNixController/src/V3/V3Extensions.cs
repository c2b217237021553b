/*
 * Translates contract-level values into V3 register values and back. A logical time register maps
 * to one of two address sets, depending on whether the EagleView variant is in use. Output pin
 * flags map bit by bit to register signal flags. ToRegister and ToPins mirror each other over
 * Out1..Out10 and Signal0..Signal9, so a round trip keeps only those ten flags.
 */
using JalbeNix.Controller.Contracts;
using System;

namespace JalbeNix.Controller.V3
{
    public static class V3Extensions
    {
        /// <summary>
        /// Returns the EV address when eagleView is true, else the standard address for the same
        /// light.
        /// </summary>
        public static TimeRegisterAddress ToAddress(this TimeRegister me, bool eagleView)
        {
            switch (me)
            {
                case TimeRegister.FrontLight:
                    return eagleView ? TimeRegisterAddress.FrontLightEV : TimeRegisterAddress.FrontLight;
                case TimeRegister.UVLight:
                    return eagleView ? TimeRegisterAddress.UVLightEV : TimeRegisterAddress.UVLight;
                case TimeRegister.BackLight1:
                    return eagleView ? TimeRegisterAddress.BackLight1EV : TimeRegisterAddress.BackLight1;
                case TimeRegister.BackLight2:
                    return eagleView ? TimeRegisterAddress.BackLight2EV : TimeRegisterAddress.BackLight2;
                // Any value other than the four lights, including combined or cast values, throws
                // instead of yielding a default address.
                default:
                    throw new InvalidOperationException("Unknown register");
            }
        }

        /// <summary>
        /// Builds the register by OR-ing one Signal flag per set pin, with OutN mapping to
        /// Signal(N-1); for example, Out1|Out3 gives Signal0|Signal2. Pin bits outside these ten
        /// are dropped.
        /// </summary>
        public static IORegister ToRegister(this IOPins me)
        {
            return (IORegister)0 |
                ((me & IOPins.Out1) == IOPins.Out1 ? IORegister.Signal0 : 0) |
                ((me & IOPins.Out2) == IOPins.Out2 ? IORegister.Signal1 : 0) |
                ((me & IOPins.Out3) == IOPins.Out3 ? IORegister.Signal2 : 0) |
                ((me & IOPins.Out4) == IOPins.Out4 ? IORegister.Signal3 : 0) |
                ((me & IOPins.Out5) == IOPins.Out5 ? IORegister.Signal4 : 0) |
                ((me & IOPins.Out6) == IOPins.Out6 ? IORegister.Signal5 : 0) |
                ((me & IOPins.Out7) == IOPins.Out7 ? IORegister.Signal6 : 0) |
                ((me & IOPins.Out8) == IOPins.Out8 ? IORegister.Signal7 : 0) |
                ((me & IOPins.Out9) == IOPins.Out9 ? IORegister.Signal8 : 0) |
                ((me & IOPins.Out10) == IOPins.Out10 ? IORegister.Signal9 : 0);
        }

        /// <summary>
        /// Reverse of ToRegister: Signal(N-1) becomes OutN, so Signal9 gives Out10. Register bits
        /// outside the ten signals are ignored.
        /// </summary>
        public static IOPins ToPins(this IORegister me)
        {
            return (IOPins)0 |
               ((me & IORegister.Signal0) == IORegister.Signal0 ? IOPins.Out1 : 0) |
               ((me & IORegister.Signal1) == IORegister.Signal1 ? IOPins.Out2 : 0) |
               ((me & IORegister.Signal2) == IORegister.Signal2 ? IOPins.Out3 : 0) |
               ((me & IORegister.Signal3) == IORegister.Signal3 ? IOPins.Out4 : 0) |
               ((me & IORegister.Signal4) == IORegister.Signal4 ? IOPins.Out5 : 0) |
               ((me & IORegister.Signal5) == IORegister.Signal5 ? IOPins.Out6 : 0) |
               ((me & IORegister.Signal6) == IORegister.Signal6 ? IOPins.Out7 : 0) |
               ((me & IORegister.Signal7) == IORegister.Signal7 ? IOPins.Out8 : 0) |
               ((me & IORegister.Signal8) == IORegister.Signal8 ? IOPins.Out9 : 0) |
               ((me & IORegister.Signal9) == IORegister.Signal9 ? IOPins.Out10 : 0);
        }
    }
}
