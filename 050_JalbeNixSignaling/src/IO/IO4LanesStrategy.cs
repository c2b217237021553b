/*
 * Drives four fixed output pins from the first four bits of a signal's LaneMask, without reading
 * lane snapshots or pin settings. Set maps lane 0 to Out1 through lane 3 to Out4 and ignores
 * percentDone. Reset clears all four pins in one call.
 */
using NLog;
using JalbeNix.Controller.Contracts;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using JalbeNix.Signaling.Interface;
using System.Linq;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;

namespace JalbeNix.Signaling.IO
{
    public class IO4LanesStrategy : IIOStrategy
    {
        /// <summary>
        /// IOControlService may present on the other machine from the removed IOControl
        /// </summary>
        private IIOControlService m_IOControlService = ServiceExtensions.Services[ServiceType.IOControl] as IIOControlService;

        /// <summary>
        /// Hardcoded for speed
        /// </summary>
        public void Reset()
        {
            // The pins are flags, so OR-ing them lets a single ResetIO call clear Out1 to Out4
            // together.
            m_IOControlService.ResetIO(IOPins.Out1 | IOPins.Out2 | IOPins.Out3 | IOPins.Out4, false);
        }

        /// <summary>
        /// Hardcoded for speed
        /// </summary>
        public void Set(double percentDone, ISignal signal)
        {
            // Every pin is written on each call, so pins whose lane bit is clear are also written,
            // with false.
            m_IOControlService.SetIO(IOPins.Out1, signal.LaneMask.IsSet(0), false);
            m_IOControlService.SetIO(IOPins.Out2, signal.LaneMask.IsSet(1), false);
            m_IOControlService.SetIO(IOPins.Out3, signal.LaneMask.IsSet(2), false);
            m_IOControlService.SetIO(IOPins.Out4, signal.LaneMask.IsSet(3), false);
        }

        public IOStrategies StrategyType { get { return IOStrategies.FourLanes; } }
    }
}
