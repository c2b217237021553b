/*
 * Combines IIOConfig and IControllerConfiguration with the last I2C status and a settable
 * controller.
 */
using JalbeNix.Controller.Contracts;
using TubeContracts.Enums;

namespace TubeContracts.Hardware
{
    public interface IIOControlService : IIOConfig, IControllerConfiguration
    {
        I2cStatus LastI2CStatus { get; set; }

        void SetController(ICachedFPGACommunication controller);
    }
}
