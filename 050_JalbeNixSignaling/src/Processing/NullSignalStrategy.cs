/*
 * A do-nothing strategy used as a default, for example for FinalStopSignalStrategy's slow-down
 * link. It has ConsumerID 0 and consumes no signal types. It returns empty results, reports no
 * stops and ignores Reset.
 */
namespace JalbeNix.Signaling.Processing
{
    using System.Collections.Generic;

    using Signals;

    using TubeContracts.Enums;
    using JalbeNix.Signaling.Interface;
    using NLog;

    /// <summary>Returns no signals</summary>
    internal class NullSignalStrategy : ISignalStrategy
    {
        /// <inheritdoc />
        public uint ConsumerID => 0u;

        /// <inheritdoc />
        public double TargetDistanceRepeats => 0;

        /// <inheritdoc />
        public double ProcessingDistanceRepeats => 0;

        /// <inheritdoc />
        public SignalTypes ConsumingSignalTypes => SignalTypes.None;
        /// <inheritdoc />
        public Logger Log => LogManager.GetCurrentClassLogger();

        /// <inheritdoc />
        public int MachineStopped(double currentPosition, InspectionSignal[] reachedSignals, InspectionSignal[] startedSignals)  { return 0; }
        /// <inheritdoc />
        public IEnumerable<InspectionSignal> ProcessSignals(double currentPosition, InspectionSignal[] signals) { return new InspectionSignal[0];}

        /// <inheritdoc />
        public InspectionSignal[] GetSignals(double camPosition, out double currentStrategyPosition, out InspectionSignal next)
        {
            // Returns the camera position unchanged as the strategy position, with no next signal
            // and an empty result.
            currentStrategyPosition = camPosition;
            next = null;
            return new InspectionSignal[0];
        }

        /// <inheritdoc />
        public void Reset(bool force) { }

        /// <inheritdoc />
        public IOStrategies StrategyType => IOStrategies.None;
    }
}
