/*
 * Extends the I2C writer contract with the acquisition device it belongs to and a step that
 * configures GPIO for I2C use.
 */
using JalbeNix.Controller.Contracts;

namespace JalbeNix.Vision.Contracts
{
    public interface II2C: II2CWriter
    {
        IAcquisitionDevice Camera { get; }

        void ConfigureGPIOForI2C();
    }
}
