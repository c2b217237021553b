using System;
using System.Collections.Generic;
using TubeContracts.Enums;
using JalbeNix.Signaling.Queue;
using JalbeNix.Signaling.Interface;
using JalbeNix.Signaling.Signals;
using JalbeNix.Signaling.IO;
using System.Linq;

namespace JalbeNix.Signaling.Processing
{
    internal abstract class BaseDistanceSignalStrategy : BaseSignalStrategy
    {
        /// <summary>
        /// Target distance of reactivating the output.
        /// </summary>
        protected internal abstract double TargetDistance { get; }
        public abstract double DurationDistance { get; }

        /// <summary>
        /// If machine is expected to stop at specific position when brake + nip
        /// are activated. 
        /// 
        /// Used for the SW-2868 - Wrong pin activation after manual stop/restart
        /// signal consumption
        /// </summary>
        public abstract double ExpectedMachineStopDistance { get; }

        /// <summary>
        /// Target is moved back by one stripe height so activation begins as the stripe starts, not
        /// where it ends.
        /// </summary>
        public sealed override double TargetDistanceRepeats
        {
            get { return this.TargetDistance - Settings.StripeHeightRepeats; }
        }

        public BaseDistanceSignalStrategy(SignalTypes types, ISignalQueue queue, IIOStrategy pin) : base(types, queue, pin)
        {
        }

        public override IEnumerable<InspectionSignal> ProcessSignals(double currentPosition, InspectionSignal[] signals)
        {
            // No reached signals means the pin must be released.
            if (signals.Length == 0)
            {
                Pin.Reset();
                return Array.Empty<InspectionSignal>();
            }

            // Drop all the duplicates except 1.
            ConsumeDuplicates(signals);

            // 1) Iterate from the end and consume signals already passed. Keep loop
            //    as much as started signals to fill started list.
            // 2) Determine if some should be started.
            // 3) Determine if there are stripes non of which has finished. If machine is stopped do nothing as
            //    signals will be consumed by machine stopped mechanism.

            var activationWasBlocked = false;
            var durationToUse = this.DurationDistance;
            // A signal still unconsumed one duration plus a stripe height after its stop is
            // treated as stale and consumed.
            var watchDogTime = durationToUse + this.Settings.StripeHeightRepeats;
            List<InspectionSignal> pinControlSignals = null;

            // 2020-07-24 Seems that SW-2868 - Wrong pin activation after manual stop/restart
            // caused another behavior: completing marking.
            // The ForwardMachineProcess, holds at least one column marking signal in the list. 
            // This signal is the first signal after manual stop/start of rewiding or stripe marking.
            // Repeat of this signal will be recalculated each time repeat loss occurs and at next repeat is more 
            // than start repeat of the first signal in the list on first iteration of ProcessSignals loop.
            // The consequence is detect of completing column marking, as result EmergencyStop = 0
            // and not recalculation of signal position.
            // So it's better to hold time tracking of signal begin processing inside signal.
            int j = 0, i;
            // Walks from the newest signal back; j records the oldest signal still in progress,
            // and everything older than it is consumed.
            for (i = signals.Length - 1; i >= 0; --i)
            {
                var signal = signals[i];
                // Find if the last stripe has already ended.
                if (!this.WasConsumed(signal))
                {
                    if (signal.StopPosition + watchDogTime < currentPosition)
                    {
                        this.SetConsumed(signal);
                        activationWasBlocked = true;
                    }
                }

                // Find if any unconsumed signals to process / maintain.
                if (!this.WasConsumed(signal))
                {
                    // Inside the stripe window the pin is reset instead of set, and newly entered
                    // signals are reported as started.
                    if (signal.StopPosition + this.Settings.StripeHeightRepeats > currentPosition)
                    {
                        activationWasBlocked = true;
                        j = i;

                        if (!signal.HasStarted(ConsumerID))
                        {
                            if (pinControlSignals == null)
                            {
                                pinControlSignals = new List<InspectionSignal>(signals.Length);
                            }
                            signal.SetStarted(ConsumerID);
                            pinControlSignals.Add(signal);
                        }
                    }
                }

                if (i < j)
                {
                    this.SetConsumed(signal);
                }
            }

            if (activationWasBlocked)
            {
                Pin.Reset();
            }
            else
            {
                var signal = signals[0];
                // Pin fraction grows with travel beyond the stop; e.g. stop 10, position 10.5,
                // duration 2 gives 1-(1.5/2)=0.25.
                var relativeToZero = (signal.StopPosition - currentPosition + durationToUse) / durationToUse;
                Pin.Set(1 - relativeToZero, signal);
            }

            return pinControlSignals ?? Array.Empty<InspectionSignal>() as IEnumerable<InspectionSignal>;
        }

        internal override string AttributesValues
        {
            get
            {
                return $"DurationDistance: {this.DurationDistance:0.0}, TargetDistance: {this.TargetDistance:0.0}, {base.AttributesValues}";
            }
        }
    }

}
