/*
 * Drives the final-stop pin through the IO control service; Set ignores percentDone and signal, so
 * every call acts the same way.
 */
using TubeContracts;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using JalbeNix.Controller.Contracts;
using JalbeNix.ServiceRegistry;
using JalbeNix.Signaling.Interface;

namespace JalbeNix.Signaling.IO
{
    public class IOFinalStopStrategy : IIOStrategy
    {
        public void Reset()
        {
            m_IOControlService.ResetIO(IOPins.Out4_FinalStop, false);
        }

        public void Set(double percentDone, ISignal signal)
        {
            m_IOControlService.SetIO(IOPins.Out4_FinalStop, false);
        }

        public IOStrategies StrategyType { get { return IOStrategies.FinalStopPin; } }

        /// <summary>
        /// Resolved from the service registry at construction, so the IOControl entry must be
        /// registered before this class is created.
        /// </summary>
        private readonly IIOControlService m_IOControlService = ServiceExtensions.Services[ServiceType.IOControl] as IIOControlService;
    }
}
