/*
 * A strategy consumes queued inspection signals under its own consumer ID and signal types. It
 * processes signals at a position, returning an enumerable, and reports its target and processing
 * distances in repeats. GetSignals also returns the strategy's own position and the next pending
 * signal through out parameters.
 */
using System.Collections.Generic;
using System.Collections;
using JalbeNix.Signaling.IO;
using JalbeNix.Signaling.Signals;

namespace JalbeNix.Signaling.Processing
{
    public interface ISignalStrategy
    {
        uint ConsumerID { get; }

        double TargetDistanceRepeats { get; }

        double ProcessingDistanceRepeats { get; }

        TubeContracts.Enums.SignalTypes ConsumingSignalTypes { get; }

        IEnumerable<InspectionSignal> ProcessSignals(double currentPosition, InspectionSignal[] signals);

        InspectionSignal[] GetSignals(double camPosition, out double currentStrategyPosition, out InspectionSignal next);

        void Reset(bool force = true);

        JalbeNix.Signaling.Interface.IOStrategies StrategyType { get; }

        NLog.Logger Log { get; }

        int MachineStopped(double currentPosition, InspectionSignal[] reachedSignals, InspectionSignal[] startedSignals);
    }
}
