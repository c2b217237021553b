/*
 * Holds the forward cycle until the final-stop consumer has nothing left. ProcessSignals only
 * checks that a StopSignal exists and moves to the error state otherwise. The move to rewinding
 * happens in MachineStopped.
 */
using JalbeNix.Signaling.Signals;
using System.Collections.Generic;

namespace JalbeNix.Signaling.Processing.Pharma.Forward
{
    class WaitForLastDefectState : IPharmaStrategyState
    {
        public WaitForLastDefectState(IPharmaStrategy context, IPharmaStrategyState rewinding, IPharmaStrategyState error)
        {
            m_Context = context;
            m_Context.StopSignal = null;
            m_RewindingState = rewinding;
            m_ErrorState = error;
        }

        private IPharmaStrategy m_Context;
        private IPharmaStrategyState m_RewindingState;
        private IPharmaStrategyState m_ErrorState;

        public void ProcessSignals(double currentPosition, InspectionSignal[] signals)
        {
            if (m_Context.StopSignal == null)
                m_Context.CurrentState = m_ErrorState;
        }

        public void Reset()
        {
        }

        public int MachineStopped(double targetPos)
        {
            InspectionSignal nextSignal;
            // The && skips the queue query when StopSignal is null. Otherwise, an empty result for
            // AssociatedFinalStop's consumer up to double.MaxValue switches to rewinding. The
            // return value is always 0.
            if (m_Context.StopSignal != null && m_Context.Queue.GetSignals(double.MaxValue, m_Context.AssociatedFinalStop.ConsumerID, out nextSignal).Length == 0)
            {
                m_Context.CurrentState = m_RewindingState;
            }
            return 0;
        }

        public void EnterState()
        {
        }

        public void ExitState()
        {
        }
    }
}
