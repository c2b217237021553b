/*
 * Abstracts one output: Set drives it for a signal, Reset clears it.
 */
using JalbeNix.Signaling.Interface;

namespace JalbeNix.Signaling.IO
{
    public interface IIOStrategy
    {
        void Set(double percentDone, ISignal signal);

        void Reset();

        IOStrategies StrategyType { get; }
    }
}
