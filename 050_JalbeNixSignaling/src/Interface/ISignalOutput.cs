/*
 * Strategies are registered per signal type together with an IO choice, and events report signals
 * starting and being reached.
 */
using System;
using JalbeNix.Signaling.IO;
using JalbeNix.Signaling.Processing;

namespace JalbeNix.Signaling.Interface
{
    public interface ISignalOutput
    {
        event Action<ISignal> SignalReached;
        event Action<ISignal, IOStrategies> SignalStarted;

        void ResetAllOutputs();
        ISignalStrategy RegisterStrategy(TubeContracts.Enums.SignalTypes signalsToProcess, SignalOutputStrategies signalStrategy, IOStrategies usedIO);
        void UnregisterAllStrategies();
    }
}
