/*
 * A brief reverse-direction step between the first defect and StopBackwardsState. EnterState
 * drives SlowDownPin unless PharmaAccelerateOnReverse is set. The next ProcessSignals call then
 * hands control to the StopBackwardsState field.
 */
using JalbeNix.Signaling.IO;
using JalbeNix.Signaling.Signals;
using JalbeNix.Signaling.Processing.Pharma.Auxiliary;
using JalbeNix.ServiceRegistry;
using JalbeNix.Signaling.Interface;
using TubeContracts.Configuration;

namespace JalbeNix.Signaling.Processing.Pharma.Reverse
{
    class SlowingDownState : IPharmaStrategyState
    {
        public SlowingDownState(IPharmaStrategy context)
        {
            m_context = context;
        }
        private double m_startPosition;
        private IPharmaStrategy m_context;
        private NullSignal m_nullSignal = new NullSignal();
        private ISignalQueueSettings m_settings = ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.SignalQueue] as ISignalQueueSettings;
        private IPlacementSettings m_placementSettings = ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.Placement] as IPlacementSettings;

        public void EnterState()
        {
            // m_startPosition is assigned only here, so the check in ProcessSignals passes on the
            // first call after entering and the switch happens at once.
            m_startPosition = double.MinValue;
            if (!m_placementSettings.PharmaAccelerateOnReverse)
            {
                m_context.SlowDownPin.Set(0.0, m_nullSignal);
            }
        }

        public void ExitState()
        {
            Reset();
        }

        public void ProcessSignals(double currentPosition, InspectionSignal[] signals)
        {
            if (m_startPosition == double.MinValue)
                m_context.CurrentState = StopBackwardsState;
        }

        public void Reset() 
        {
            // With PharmaAccelerateOnReverse off, leaving the state keeps SlowDownPin as
            // EnterState set it, and StopBackwardsState keeps driving it in that mode.
            if (m_placementSettings.PharmaAccelerateOnReverse)
            {
                m_context.SlowDownPin.Reset();
            }
        }

        public IPharmaStrategyState StopBackwardsState;

        public int MachineStopped(double targetPos)
        {
            return 0;
        }
    }
}
