/*
 * Drives the pin from defect signals while tracking whether the camera position is moving forward
 * or backward. A strategy-level state moves between waiting, removing and processing. Each signal
 * carries its own progress, stored on the signal under this ConsumerID. Moving backward while
 * waiting consumes queued signals near or beyond the camera until forward motion resumes. A signal
 * is started on one forward call and asserted on the next. It is reported once and then consumed
 * after the configured number of stripes, on a backward step, or when the next signal is reached.
 */
namespace JalbeNix.Signaling.Processing
{
    using System.Collections.Generic;

    using Signals;
    using TubeContracts.Enums;
    using TubeContracts.Hardware;
    using TubeContracts.Infrastructure;
    using JalbeNix.ServiceRegistry;
    using JalbeNix.Signaling.IO;
    using JalbeNix.Signaling.Interface;
    using JalbeNix.Signaling.Queue;
    using System;
    using NLog;

    /// <summary>Strategy to forward on PLC a Defect found signal when camera moves backwards</summary>
    internal class DefectFoundReverseSignalStrategy : BaseSignalStrategy
    {
        /// <summary>Logging</summary>
        private static Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>Last time this strategy was called with new repeats</summary>
        private double m_LastStripe = double.MinValue;
        private enum StrategyState
        {
            WaitingForSignal,
            RemoveUnstarted,
            ProcessingSignal
        }
        /// <summary>
        /// Moves back to WaitingForSignal after reversal ends, after a signal finishes without a
        /// successor, when signals run out, and in MachineStopped.
        /// </summary>
        private StrategyState m_CurrentState = StrategyState.WaitingForSignal;
        /// <summary>
        /// Only RemoveSignals uses this; it is the queue cast to its internal interface.
        /// </summary>
        private ISignalQueueInternal m_Queue;

        private ICameraInfoService m_CameraInfoService = ServiceExtensions.Services[ServiceType.CameraInfo] as ICameraInfoService;

        /// <summary>
        /// Per-signal progress. Done is never assigned by this class; finished signals are consumed
        /// instead.
        /// </summary>
        private enum SignalState
        {
            NotStarted, Started, Asserted, Done
        }
        /// <summary>
        /// Stored on the signal through SetState, so progress survives between calls. StripeCount
        /// starts at 1 on assertion and rises on each later asserted call.
        /// </summary>
        private class State
        {
            public SignalState SignalState { get; set; }
            public int StripeCount { get; set; }
        }

        public DefectFoundReverseSignalStrategy(SignalTypes types, ISignalQueue queue, IIOStrategy pin) : base(types, queue, pin)
        {
            m_Queue = queue as ISignalQueueInternal;
        }

        /// <summary>
        /// Example: DistanceToDefectRepeats 10 and StripeHeightRepeats 0.5 give 9.5.
        /// </summary>
        public override double TargetDistanceRepeats => Settings.DistanceToDefectRepeats - Settings.StripeHeightRepeats;
        public override double ProcessingDistanceRepeats => 0;
        /// <summary>
        /// Because the body uses yield, none of its state changes happen until the caller
        /// enumerates the result.
        /// </summary>
        public override IEnumerable<InspectionSignal> ProcessSignals(double currentPosition, InspectionSignal[] signals)
        {
            // Forward means strictly greater than the previous call's position, so an unchanged
            // position counts as backward. The first call is always forward because m_LastStripe
            // starts at MinValue.
            double cam = currentPosition + TargetDistanceRepeats;
            bool forward = cam > m_LastStripe;
            m_LastStripe = cam;
            // Forward motion ends removal and falls through to the waiting check in the same call.
            if (m_CurrentState == StrategyState.RemoveUnstarted && forward)
            {
                m_CurrentState = StrategyState.WaitingForSignal;
            }
            if (m_CurrentState == StrategyState.WaitingForSignal)
            {
                if (!forward)
                {
                    m_CurrentState = StrategyState.RemoveUnstarted;
                }
                else
                {
                    // Stays waiting when moving forward with no signals; the sequence ends empty.
                    if (signals.Length == 0) yield break;
                    m_CurrentState = StrategyState.ProcessingSignal;
                }
            }
            if (m_CurrentState == StrategyState.RemoveUnstarted)
            {
                // Consumes signals on every call while the camera keeps moving backward.
                RemoveSignals(cam);
                yield break;
            }
            if (signals.Length == 0)
            {
                m_CurrentState = StrategyState.WaitingForSignal;
            }
            else
            {
                // Yields at most one signal, and only on the call where that signal becomes
                // asserted.
                var started = ProcessingSignal(cam, forward, signals);
                if (started != null) yield return started;
            }
        }
        /// <summary>
        /// Only signals[0] advances, except for the look-ahead into signals[1] while asserted.
        /// </summary>
        private InspectionSignal ProcessingSignal(double cam, bool forward, InspectionSignal[] signals)
        {
            var signal = signals[0];
            var state = GetSignalState(signal);
            if (state.SignalState == SignalState.NotStarted)
            {
                // A backward call leaves the signal NotStarted, so assertion needs two consecutive
                // forward calls.
                Pin.Reset();
                if (forward)
                {
                    state.SignalState = SignalState.Started;
                }
            }
            else if (state.SignalState == SignalState.Started)
            {
                if (forward)
                {
                    Pin.Set(0, signal);
                    state.SignalState = SignalState.Asserted;
                    state.StripeCount = 1;
                    signal.SetStarted(ConsumerID);
                    return signal;
                }
                else
                {
                    // Reversing before assertion sends the signal back to NotStarted.
                    Pin.Reset();
                    state.SignalState = SignalState.NotStarted;
                    m_CurrentState = StrategyState.WaitingForSignal;
                }
            }
            else if (state.SignalState == SignalState.Asserted)
            {
                // The pin is set even on a backward call, then reset below in the same call.
                Pin.Set(0, signal);
                state.StripeCount += 1;
                // Example: duration 2 and stripe 0.5 give 4. Release happens when StripeCount
                // reaches 5, which is the fourth call after assertion. Math.Round uses banker's
                // rounding at midpoints.
                int repeats = (int)System.Math.Round(Settings.SignalDurationRepeats / Settings.StripeHeightRepeats);
                bool somethingNow = false;
                // cam minus TargetDistanceRepeats equals currentPosition, so this asks whether the
                // next signal's stop position has been reached. If so, it becomes Started and
                // skips NotStarted.
                if (signals.Length > 1 && signals[1].StopPosition <= cam - TargetDistanceRepeats)
                {
                    somethingNow = true;
                    GetSignalState(signals[1]).SignalState = SignalState.Started;
                }
                if (state.StripeCount > repeats || !forward || somethingNow)
                {
                    Pin.Reset();
                    signal.SetConsumed(ConsumerID);
                    // When a successor was found, the state stays ProcessingSignal so the
                    // successor is handled on the next call.
                    if (!somethingNow)
                    {
                        m_CurrentState = StrategyState.WaitingForSignal;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Creates and attaches an empty State the first time a signal is seen.
        /// </summary>
        private State GetSignalState(InspectionSignal signal)
        {
            var result = (State)signal.GetState(ConsumerID);
            if (result == null)
            {
                result = new State();
                signal.SetState(ConsumerID, result);
            }
            return result;
        }

        /// <summary>
        /// Consumes every signal returned for this consumer whose stop position is at least cam
        /// minus 1. Example: with cam 50, a signal at 49 is consumed and one at 48.9 is kept.
        /// </summary>
        private void RemoveSignals(double cam)
        {
            InspectionSignal next;
            var signals = m_Queue.GetSignals(double.MaxValue, ConsumerID, out next, true);
            int offSet = 1;
            foreach (var signal in signals)
            {
                if (signal.StopPosition >= cam - offSet)
                {
                    signal.SetConsumed(ConsumerID);
                }
            }
        }
        /// <summary>
        /// Consumes the first started signal with a matching type, as the forward strategies do,
        /// and also resets the strategy state. Per-signal State objects are left on the signals.
        /// </summary>
        public override int MachineStopped(double currentPosition, InspectionSignal[] reachedSignals, InspectionSignal[] startedSignals)
        {
            int result = 0;
            foreach (var signal in startedSignals)
            {
                if ((signal.Types & ConsumingSignalTypes) != SignalTypes.None)
                {
                    result++;
                    signal.SetConsumed(ConsumerID);
                    log.Info("Consumed first started {0} for {1} at StrategyTargetPos {2:0.0}", signal, GetType().Name, currentPosition);
                    break;
                }
            }
            m_CurrentState = StrategyState.WaitingForSignal;
            return result;
        }

        /// <inheritdoc />
        public override Logger Log => log;
    }
}
