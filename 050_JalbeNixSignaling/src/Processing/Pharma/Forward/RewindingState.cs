/*
 * Forward-direction state reached from WaitForLastDefect, which holds the reverse and slow-down
 * pins. Each ProcessSignals call requires a StopSignal on the context and moves to the error state
 * without one. Once the position plus PharmaForwardReverseRepeats is below the stop signal's
 * StopPosition, all queued signals are marked consumed and control returns to the first-defect
 * state. Leaving the state resets both pins.
 */
using JalbeNix.Signaling.Interface;
using JalbeNix.Signaling.IO;
using JalbeNix.Signaling.Processing.Pharma.Auxiliary;
using JalbeNix.Signaling.Signals;
using System.Collections.Generic;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Inspection;

namespace JalbeNix.Signaling.Processing.Pharma.Forward
{
    class RewindingState : IPharmaStrategyState
    {
        public RewindingState(IPharmaStrategy context, IPharmaStrategyState waitForFirstDefect, IPharmaStrategyState error)
        {
            m_Context = context;
            // Clears the StopSignal shared on the context, so building this state drops any stop
            // signal set earlier.
            m_Context.StopSignal = null;
            m_WaitForFirstDefect = waitForFirstDefect;
            m_ErrorState = error;
        }

        private IPharmaStrategy m_Context;
        private IPharmaStrategyState m_WaitForFirstDefect;
        private IPharmaStrategyState m_ErrorState;
        private NullSignal m_NullSignal = new NullSignal();
        private IPlacementSettings m_PlacementSettings = ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.Placement] as IPlacementSettings;

        public void ProcessSignals(double currentPosition, InspectionSignal[] signals)
        {
            if (m_Context.StopSignal != null)
            {
                // Both pins get 0.0 progress and the NullSignal, whose LaneMask is None, so
                // lane-mapped pins see no lane bits set.
                m_Context.ReversePin.Set(0.0, m_NullSignal);
                m_Context.SlowDownPin.Set(0.0, m_NullSignal);

                // Example: with a StopPosition of 100 and a setting of 5, position 94 passes (99 <
                // 100), but 95 does not, because the sum equals StopPosition.
                if (currentPosition + m_PlacementSettings.PharmaForwardReverseRepeats < m_Context.StopSignal.StopPosition)
                {
                    InspectionSignal nextSignal;
                    signals = m_Context.Queue.GetSignals(double.MaxValue, m_Context.ConsumerID, out nextSignal);
                    foreach (var s in signals)
                        s.SetConsumed(m_Context.ConsumerID);
                    m_Context.CurrentState = m_WaitForFirstDefect;
                }
            }
            else
            {
                m_Context.CurrentState = m_ErrorState;
            }
        }

        public void Reset()
        {
            m_Context.ReversePin.Reset();
            m_Context.SlowDownPin.Reset();
        }

        public int MachineStopped(double targetPos)
        {
            return 0;
        }

        public void EnterState()
        {
        }

        public void ExitState()
        {
            Reset();
        }
    }
}
