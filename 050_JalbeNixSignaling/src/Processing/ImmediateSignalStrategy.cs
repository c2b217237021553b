using System.Collections.Generic;
using JalbeNix.Signaling.Signals;
using TubeContracts.Enums;
using JalbeNix.Signaling.IO;
using JalbeNix.Signaling.Interface;
using NLog;

namespace JalbeNix.Signaling.Processing
{
    /// <summary>
    /// Force the signal whenever there are repeats between start of signal and input correction repeats.
    /// This distance is the maximum time and the longest infrequent signal that can be caught.
    /// This is different from other strategies where the repeat goes through the whole. The reason is that this distances is too long.
    /// </summary>
    internal class ImmediateSignalStrategy : BaseDistanceSignalStrategy
    {
        /// <summary>Logging</summary>
        private static Logger log = LogManager.GetCurrentClassLogger();

        public ImmediateSignalStrategy(SignalTypes types, ISignalQueue queue, IIOStrategy pin)
            : base(types, queue, pin)
        {
        }
        protected internal override double TargetDistance => 0;

        public override double ProcessingDistanceRepeats => 0;

        public override double DurationDistance => Settings.SignalDurationRepeats;
        public override double ExpectedMachineStopDistance => 0;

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
            int startingIndex = 0;
            for (int i = signals.Length - 1; i >= 0; i--)
            {
                InspectionSignal s = signals[i];
                // Only signals this strategy already started are consumed by distance, so a new
                // signal always starts first.
                if (!WasConsumed(s) && s.StopPosition + consumeDistance < currentPosition && s.HasStarted(ConsumerID))
                {
                    SetConsumed(s);
                    pinActive = true;
                }
                if (!WasConsumed(s) && !s.HasStarted(ConsumerID))
                {
                    // Starting a new signal holds the pin reset for this call, so each new signal
                    // begins with a fresh edge.
                    pinActive = true;
                    startingIndex = i;
                    if (!s.HasStarted(ConsumerID))
                    {
                        if (result == null)
                            result = new List<InspectionSignal>(signals.Length);

                        s.SetStarted(ConsumerID);
                        result.Add(s);
                    }
                }
                // Signals older than the newest one started here are consumed so only it goes on
                // signalling.
                if (i < startingIndex) SetConsumed(s);
            }
            if (pinActive) Pin.Reset();
            else
            {
                var s = signals[0];
                Pin.Set(1 - ((s.StopPosition - currentPosition + targetDistance) / targetDistance), s);
            }
            return (IEnumerable<InspectionSignal>)result ?? new InspectionSignal[0];
        }

        /// <inheritdoc />
        public override Logger Log => log;
    }
}
