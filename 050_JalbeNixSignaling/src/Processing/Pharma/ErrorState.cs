/*
 * Every member throws NotSupportedException. Any EnterState, ExitState, ProcessSignals,
 * MachineStopped or Reset call made on this state therefore raises that exception.
 */
using System;
using JalbeNix.Signaling.Signals;
using JalbeNix.Signaling.Interface;
using NLog;

namespace JalbeNix.Signaling.Processing.Pharma
{
    class ErrorState : IPharmaStrategyState
    {
        public void EnterState()
        {
            throw new NotSupportedException();
        }

        public void ExitState()
        {
            throw new NotSupportedException();
        }

        public int MachineStopped(double targetPos)
        {
            throw new NotSupportedException();
        }

        public void ProcessSignals(double currentPosition, InspectionSignal[] signals)
        {
            throw new NotSupportedException();
        }

        public void Reset()
        {
            throw new NotSupportedException();
        }
    }
}
