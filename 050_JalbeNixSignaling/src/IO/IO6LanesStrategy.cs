/*
 * Serves six lanes with three lane pins, plus Out4, which tells which half is being driven. Below
 * a percentDone of 0.5, Set calls SetIO on Out4 with a single false argument and copies lanes 0 to
 * 2 onto Out1 to Out3. From 0.5 upward it resets Out4 and copies lanes 3 to 5 onto the same three
 * pins. Reset clears all four pins at once.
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
    public class IO6LanesStrategy : IIOStrategy
    {
        /// <summary>
        /// IOControlService may present on the other machine from the removed IOControl
        /// </summary>
        private IIOControlService m_IOControlService = ServiceExtensions.Services[ServiceType.IOControl] as IIOControlService;

        public void Reset()
        {
            m_IOControlService.ResetIO(IOPins.Out1 | IOPins.Out2 | IOPins.Out3 | IOPins.Out4, false);
        }

        // Always load on the first 50%
        public void Set(double percentDone, ISignal signal)
        {
            if (percentDone < 0.5)
            {
                m_IOControlService.SetIO(IOPins.Out4, false);
                SetIO(signal.LaneMask, 0);
            }
            else
            {
                m_IOControlService.ResetIO(IOPins.Out4, false);
                // Example: a percentDone of 0.7 takes this branch, so Out1, Out2 and Out3 carry
                // lane bits 3, 4 and 5.
                SetIO(signal.LaneMask, 3);
            }
        }

        /// <summary>
        /// Reads three consecutive lane bits from startLaneID onward and writes them to Out1, Out2
        /// and Out3 in that order.
        /// </summary>
        private void SetIO(LaneType laneMask, int startLaneID)
        {
            m_IOControlService.SetIO(IOPins.Out1, laneMask.IsSet(startLaneID), false);
            ++startLaneID;
            m_IOControlService.SetIO(IOPins.Out2, laneMask.IsSet(startLaneID), false);
            ++startLaneID;
            m_IOControlService.SetIO(IOPins.Out3, laneMask.IsSet(startLaneID), false);
        }

        public IOStrategies StrategyType { get { return IOStrategies.SixLanes; } }
    }
}
