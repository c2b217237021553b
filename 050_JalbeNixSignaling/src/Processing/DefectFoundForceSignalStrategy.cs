/*
 * Force-distance strategy for defect signals whose target, duration and expected stop distances
 * all come from settings. When the machine stops, it consumes at most one signal: the first
 * started one whose types overlap the consumed types.
 */
using JalbeNix.Signaling.Signals;
using TubeContracts.Enums;
using JalbeNix.Signaling.IO;
using JalbeNix.Signaling.Interface;
using NLog;

namespace JalbeNix.Signaling.Processing
{
    /// <summary>
    /// Strategy to forward on PLC a forced Distance Signal that started when defect signals are found.
    /// </summary>
    internal class DefectFoundForceSignalStrategy : ForceDistanceSignalStrategy
    {
        /// <summary>Logging</summary>
        private static Logger log = LogManager.GetCurrentClassLogger();

        public DefectFoundForceSignalStrategy(SignalTypes types, ISignalQueue queue, IIOStrategy pin) : base(types, queue, pin)
        {
        }
        /// <summary>
        /// The base class subtracts one stripe height from this to get TargetDistanceRepeats.
        /// </summary>
        protected internal override double TargetDistance => Settings.DistanceToDefectRepeats;

        public override double ProcessingDistanceRepeats => 0;

        public override double DurationDistance => Settings.SignalDurationRepeats;
        public override double ExpectedMachineStopDistance => Settings.DistanceToTargetRepeats;

        /// <summary>
        /// Only startedSignals is inspected. The loop breaks after the first match, so the result
        /// is 0 or 1.
        /// </summary>
        public override int MachineStopped(double currentPosition, InspectionSignal[] reachedSignals, InspectionSignal[] startedSignals)
        {
            int result = 0;
            foreach (var signal in startedSignals)
            {
                // Any shared flag qualifies, so a signal carrying several types matches if even
                // one of them is consumed here.
                if ((signal.Types & ConsumingSignalTypes) != SignalTypes.None)
                {
                    result++;
                    signal.SetConsumed(ConsumerID);
                    log.Info("Consumed first started {0} for {1} at StrategyTargetPos {2:0.0}", signal, GetType().Name, currentPosition);
                    break;
                }
            }
            return result;
        }

        /// <inheritdoc />
        public override Logger Log => log;
    }
}
