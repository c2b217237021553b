/*
 * Handles one latched final-stop signal at a time. It takes the first queued signal and raises the
 * pin with a rising fraction, one stripe per call, until SignalDurationRepeats is covered. It then
 * consumes the signal and releases the pin. The signal is also consumed under the linked slow-down
 * strategy's ConsumerID, and that strategy is reset so it stops acting on the signal. The latch
 * clears once a consumed signal lies far enough behind the current position, or on machine stop or
 * Reset. The processing distance is frozen at latch time.
 */
using System;
using System.Collections.Generic;
using JalbeNix.Signaling.Signals;
using TubeContracts.Enums;
using JalbeNix.Signaling.IO;
using JalbeNix.Signaling.Interface;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using NLog;

namespace JalbeNix.Signaling.Processing
{
    internal class FinalStopSignalStrategy : BaseSignalStrategy
    {
        /// <summary>Logging</summary>
        private static Logger log = LogManager.GetCurrentClassLogger();

        IPlacementSettings m_PlacementSettings = ServiceExtensions.Settings[SettingsType.Placement] as IPlacementSettings;
        IInspectionSettings m_InspectionSettings = ServiceExtensions.Settings[SettingsType.Inspection] as IInspectionSettings;
        /// <summary>
        /// The default has ConsumerID 0 and a no-op Reset, so the slow-down handling below works
        /// even when no slow-down strategy is linked.
        /// </summary>
        internal ISignalStrategy SlowDownStrategy { get; set; } = new NullSignalStrategy();

        /// <summary>The Signal that is signaling currently</summary>
        internal InspectionSignal LastFinalStop { get; set; }

        /// <summary>
        /// Snapshot of the processing distance taken when a signal is latched, so the value
        /// reported does not change mid-signal.
        /// </summary>
        private double m_CurrentProcessingDistance;
        /// <summary>
        /// Number of calls on which the pin has been set for the latched signal.
        /// </summary>
        private int m_StripeCounter;

        public FinalStopSignalStrategy(SignalTypes types, ISignalQueue queue, IIOStrategy pin)
            : base(types, queue, pin)
        {
        }
        public override double ProcessingDistanceRepeats
        {
            get
            {
                // Example: FinalStopDistanceRepeats 30, target 40, duration 5 and reference
                // repeats 10 give min(30, 25), which is 25.
                if (LastFinalStop == null) return Math.Min(Math.Abs(Settings.FinalStopDistanceRepeats),
                        Math.Abs(TargetDistanceRepeats) - Settings.SignalDurationRepeats - m_InspectionSettings.RepeatsInReferenceImage);
                return m_CurrentProcessingDistance;
            }
        }

        public override double TargetDistanceRepeats => Settings.DistanceToTargetRepeats;

        public override IEnumerable<InspectionSignal> ProcessSignals(double currentPosition, InspectionSignal[] signals)
        {
            if (signals.Length == 0)
            {
                Pin.Reset();
                return new InspectionSignal[0];
            }
            ConsumeDuplicates(signals);
            // The millimetre limit is divided by RepeatHeight to convert it to repeats. Example:
            // 500 mm with RepeatHeight 100 gives 5 repeats past the stop position.
            if (LastFinalStop != null && WasConsumed(LastFinalStop)
                && (LastFinalStop.Types & ConsumingSignalTypes) != SignalTypes.None &&
                LastFinalStop.StopPosition + m_PlacementSettings.NewStopSignalOnlyAfterMachineStopDistanceLimit_mm /
                Settings.RepeatHeight < currentPosition)
            {
                ConsumeOverrunSignal(currentPosition, LastFinalStop);
                ResetLastFinalStop();
            }

            if (LastFinalStop == null)
            {
                // This must run before LastFinalStop is assigned, because the getter only uses the
                // formula while the latch is empty.
                m_CurrentProcessingDistance = ProcessingDistanceRepeats;
                LastFinalStop = signals[0];
                m_StripeCounter = 0;
            }
            // Example: stripe 0.5 after 3 calls gives an offset of 1.5.
            double currentOffset = m_StripeCounter * Settings.StripeHeightRepeats;

            if (!WasConsumed(LastFinalStop))
            {
                if (currentOffset < Settings.SignalDurationRepeats)
                {
                    m_StripeCounter++;
                    // Example: duration 2 and offset 1.5 give 0.75; the first call sets 0.
                    Pin.Set(currentOffset / Settings.SignalDurationRepeats, LastFinalStop);
                    // With ClearSlowDownOnRisingFinalStop the slow-down is cleared on the first
                    // rising call; otherwise this happens when the duration ends.
                    if (!LastFinalStop.WasConsumed(SlowDownStrategy.ConsumerID) && Settings.ClearSlowDownOnRisingFinalStop)
                    {
                        LastFinalStop.SetConsumed(SlowDownStrategy.ConsumerID);
                        SlowDownStrategy.Reset(true);
                    }
                }
                else
                {
                    // The signal stays latched after consumption, so no new signal is taken until
                    // the overrun check or a stop clears it.
                    LastFinalStop.SetConsumed(ConsumerID);
                    if (!LastFinalStop.WasConsumed(SlowDownStrategy.ConsumerID))
                    {
                        LastFinalStop.SetConsumed(SlowDownStrategy.ConsumerID);
                        SlowDownStrategy.Reset(true);
                    }
                    Pin.Reset();
                }
            }

            // Reports the latched signal as started only once.
            if (LastFinalStop != null && !LastFinalStop.HasStarted(ConsumerID))
            {
                LastFinalStop.SetStarted(ConsumerID);
                return new[] { LastFinalStop };
            }
            return new InspectionSignal[0];
        }

        /// <summary>
        /// Counts the latched signal plus any newly consumed overrun signals among reachedSignals.
        /// </summary>
        public override int MachineStopped(double currentPosition, InspectionSignal[] reachedSignals, InspectionSignal[] startedSignals)
        {
            int result = 0;
            if (LastFinalStop != null)
            {
                result++;
                LastFinalStop.SetConsumed(ConsumerID);
                LastFinalStop.SetConsumed(SlowDownStrategy.ConsumerID);
                log.Info("Consumed first started {0} for {1} at StrategyTargetPos {2:0.0}", LastFinalStop, GetType().Name, currentPosition);
                ResetLastFinalStop();
            }
            result = ConsumeOverrunSignals(currentPosition, reachedSignals, result);

            return result;
        }
        /// <summary>
        /// The latch is cleared before the base reset runs.
        /// </summary>
        public override void Reset(bool force)
        {
            ResetLastFinalStop();
            base.Reset(force);
        }

        private void ResetLastFinalStop()
        {
            LastFinalStop = null;
            m_CurrentProcessingDistance = 0;
            m_StripeCounter = 0;
        }

        /// <summary>
        /// Consume old signals that another signal overtook
        /// </summary>
        private int ConsumeOverrunSignals(double currentPosition, InspectionSignal[] reachedSignals, int result)
        {
            foreach (var signal in reachedSignals)
            {
                // Uses the same millimetre-to-repeats threshold as the check in ProcessSignals.
                if ((signal.Types & ConsumingSignalTypes) != SignalTypes.None && signal.StopPosition + m_PlacementSettings.NewStopSignalOnlyAfterMachineStopDistanceLimit_mm / Settings.RepeatHeight < currentPosition)
                {
                    result += ConsumeOverrunSignal(currentPosition, signal);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns 1 only when the signal was not already consumed by this strategy.
        /// </summary>
        private int ConsumeOverrunSignal(double currentPosition, InspectionSignal s)
        {
            if (!WasConsumed(s))
            {
                s.SetConsumed(ConsumerID);
                s.SetConsumed(SlowDownStrategy.ConsumerID);
                log.Info("Removed overrun signal {0} for {1} at StrategyTargetPos {2:0.0}", s, GetType().Name, currentPosition);
                return 1;
            }
            return 0;
        }

        /// <inheritdoc />
        public override Logger Log => log;
    }
}
