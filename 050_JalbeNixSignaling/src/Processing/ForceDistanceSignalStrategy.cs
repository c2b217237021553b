/*
 * Base for strategies that force the pin over a distance window. Subclasses supply TargetDistance,
 * DurationDistance and ExpectedMachineStopDistance. ProcessSignals walks the signals from last to
 * first. It consumes signals whose window has passed, reports newly started signals within one
 * stripe of their stop position, and ramps the pin for the first signal.
 */
using System.Collections.Generic;
using JalbeNix.Signaling.Signals;
using TubeContracts.Enums;
using JalbeNix.Signaling.IO;
using JalbeNix.Signaling.Interface;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;

namespace JalbeNix.Signaling.Processing
{
    /// <summary>
    /// Force the signal whenever there are repeats between start of signal and input correction repeats.
    /// This distance is the maximum time and the longest infrequent signal that can be caught.
    /// This is different from other strategies where the repeat goes through the whole. The reason is that this distances is too long.
    /// </summary>
    internal abstract class ForceDistanceSignalStrategy : BaseSignalStrategy
    {
        public ForceDistanceSignalStrategy(SignalTypes types, ISignalQueue queue, IIOStrategy pin)
            : base(types, queue, pin)
        {
        }

        /// <summary>
        /// Sealed, so subclasses change the target only through TargetDistance. Example: 10 minus a
        /// 0.5 stripe gives 9.5.
        /// </summary>
        public sealed override double TargetDistanceRepeats => TargetDistance - Settings.StripeHeightRepeats;
        protected internal abstract double TargetDistance { get; }
        public abstract double DurationDistance { get; }
        public abstract double ExpectedMachineStopDistance { get; }

        public override IEnumerable<InspectionSignal> ProcessSignals(double currentPosition, InspectionSignal[] signals)
        {
            if (signals.Length == 0)
            {
                Pin.Reset();
                return new InspectionSignal[0];
            }

            ConsumeDuplicates(signals);
            bool pinActive = false;
            double targetDistance = DurationDistance;
            double consumeDistance = targetDistance + Settings.StripeHeightRepeats;
            List<InspectionSignal> result = null;
            // Iterating in reverse handles signals[0] last, and the i == 0 checks decide the pin
            // from it.
            for (int i = signals.Length - 1; i >= 0; i--)
            {
                InspectionSignal s = signals[i];
                // Example: stop 100, duration 2 and stripe 0.5 mean the signal is consumed once
                // currentPosition exceeds 102.5, and the pin is reset in that call.
                if (!WasConsumed(s) && s.StopPosition + consumeDistance < currentPosition)
                {
                    SetConsumed(s);
                    pinActive = true;
                }
                // Covers signals not yet one stripe past their stop position. If the first signal
                // is in this range the pin stays off. A newly started signal other than the first
                // is consumed immediately.
                if (!WasConsumed(s) && s.StopPosition + Settings.StripeHeightRepeats > currentPosition)
                {
                    pinActive |= i == 0;
                    if (!s.HasStarted(ConsumerID))
                    {
                        if (result == null)
                            result = new List<InspectionSignal>(signals.Length);

                        s.SetStarted(ConsumerID);
                        result.Add(s);
                        if (i != 0) SetConsumed(s);
                    }
                }
            }
            if (pinActive) Pin.Reset();
            else
            {
                var s = signals[0];
                // This equals (current minus stop) divided by duration. Example: stop 100, current
                // 101 and duration 2 give 0.5.
                Pin.Set(1 - ((s.StopPosition - currentPosition + targetDistance) / targetDistance), s);
            }
            // When nothing started, the result is an empty array rather than null.
            return (IEnumerable<InspectionSignal>)result ?? new InspectionSignal[0];
        }

        internal override string AttributesValues => $"DurationDistance: {DurationDistance:0.0}, TargetDistance: {TargetDistance:0.0}, {base.AttributesValues}";

    }
}
