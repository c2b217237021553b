/*
 * Forward-direction idle state. It waits for the first non-empty batch of signals, records its
 * first signal as the context's StopSignal and switches to WaitForLastDefect. The constructor and
 * EnterState both clear StopSignal, so each cycle starts without one.
 */
using JalbeNix.Signaling.Interface;
using JalbeNix.Signaling.IO;
using JalbeNix.Signaling.Processing.Pharma.Auxiliary;
using JalbeNix.Signaling.Signals;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Inspection;

namespace JalbeNix.Signaling.Processing.Pharma.Forward
{
    class WaitForFirstDefectState : IPharmaStrategyState
    {
        public WaitForFirstDefectState(IPharmaStrategy context)
        {
            m_Context = context;
            m_Context.StopSignal = null;
        }

        private IPharmaStrategy m_Context;

        public void ProcessSignals(double currentPosition, InspectionSignal[] signals)
        {
            if (signals.Length != 0 && m_Context.StopSignal == null)
            {
                m_Context.StopSignal = signals[0];
                // WaitForLastDefect is a public field assigned after construction; if it is left
                // unassigned, this sets CurrentState to null.
                m_Context.CurrentState = WaitForLastDefect;
            }
        }

        public void Reset()
        {
        }

        public int MachineStopped(double targetPos)
        {
            return 0;
        }

        public IPharmaStrategyState WaitForLastDefect;

        public void EnterState()
        {
            m_Context.StopSignal = null;
        }

        public void ExitState()
        {
        }
    }
}
