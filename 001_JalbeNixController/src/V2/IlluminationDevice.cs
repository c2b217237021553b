/*
 * Indices 0–3 of the lights, in TimeRegister's bit order.
 */
using JalbeNix.Controller.Contracts;

namespace JalbeNix.Controller.V2
{
    enum IlluminationDevice
    {
        FrontLight = 0,

        UVLight = 1,

        BackLight1 = 2,

        BackLight2 = 3,
    }
}
