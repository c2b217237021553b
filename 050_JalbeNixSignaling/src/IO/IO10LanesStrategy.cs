using NLog;
using JalbeNix.Controller.Contracts;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using JalbeNix.Signaling.Interface;
using System;
using System.Linq;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;

namespace JalbeNix.Signaling.IO
{
    /// <summary>
    /// Maps lane bits onto the configured lane pins for up to as many lanes as both the snapshot
    /// and the pin list hold.
    /// </summary>
    public class IO10LanesStrategy : IIOStrategy
    {
        /// <summary>
        /// IOControlService may present on the other machine from the removed IOControl
        /// </summary>
        private IIOControlService m_IOControlService = ServiceExtensions.Services[ServiceType.IOControl] as IIOControlService;
        ISnapshotLaneService m_LaneSnapshotService = ServiceExtensions.Services[ServiceType.SnapshotLane] as ISnapshotLaneService;
        IIOControlSettings m_IOControlSettings = ServiceExtensions.Settings[SettingsType.IOControl] as IIOControlSettings;

        /// <summary>
        /// The IO services works from config names only
        /// </summary>
        public void Reset()
        {
            var lanes = m_LaneSnapshotService.SnapshotInspectionLanes;
            IOPins[] iOAvailablePins = m_IOControlSettings.AvailableLaneIOPins;
            // Resets the pins chosen by the Index of the first N lanes, where N is the smaller of
            // the lane count and the pin count.
            for (int i = 0, endPoint = Math.Min(lanes.Length, iOAvailablePins.Length); i < endPoint; ++i)
            {
                m_IOControlService.ResetIO(iOAvailablePins[lanes[i].Index], false);
            }
        }

        public void Set(double percentDone, ISignal signal)
        {
            SetIO(signal.LaneMask);
        }

        private void SetIO(LaneType laneMask)
        {
            IOPins[] availablePins = m_IOControlSettings.AvailableLaneIOPins;
            ILane[] lanes = m_LaneSnapshotService.SnapshotInspectionLanes;


            for (int i = 0, endPoint = Math.Min(lanes.Length, availablePins.Length); i < endPoint; ++i)
            {
                // Pins are chosen by the lane's Index, not by the loop position. An Index at or
                // beyond the pin count throws IndexOutOfRangeException.
                int laneIndex = lanes[i].Index;
                bool set = laneMask.IsSet(laneIndex);
                m_IOControlService.SetIO(availablePins[laneIndex], set, false);
            }
        }

        public IOStrategies StrategyType { get { return IOStrategies.TenLanes; } }
    }
}
