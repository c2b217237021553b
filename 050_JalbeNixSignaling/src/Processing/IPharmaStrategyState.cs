/*
 * One state of a pharma strategy: it processes signals, resets, is entered and exited, and reacts
 * to machine stops.
 */
using JalbeNix.Signaling.Signals;

namespace JalbeNix.Signaling.Processing
{
    internal interface IPharmaStrategyState
    {
        void ProcessSignals(double currentPosition, InspectionSignal[] signals);

        void Reset();

        void EnterState();

        void ExitState();

        int MachineStopped(double targetPos);
    }
}
