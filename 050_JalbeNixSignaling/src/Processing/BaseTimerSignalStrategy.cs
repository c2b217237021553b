/*
 * Handles output strategies that hold a pin for a fixed time rather than a distance. Each
 * ProcessSignals call with signals marks them started and consumed, sets the pin, and starts a
 * single-shot timer whose Elapsed handler resets the pin after Duration. m_BusyUntil records the
 * same deadline, so a non-forced Reset before it leaves the pin set.
 */
using System;
using System.Collections.Generic;
using JalbeNix.Signaling.Interface;
using TubeContracts.Enums;
using JalbeNix.Signaling.IO;
using JalbeNix.Signaling.Signals;
using AuxiliaryFunctions;

namespace JalbeNix.Signaling.Processing
{
    internal abstract class BaseTimerSignalStrategy : BaseSignalStrategy
    {
        private ISingleShotTimer m_timer;
        private DateTime m_BusyUntil;

        protected abstract TimeSpan Duration { get; }

        /// <summary>
        /// The timer is subscribed once here; each Fire later re-arms it for one pin reset.
        /// </summary>
        internal BaseTimerSignalStrategy(ISingleShotTimer timer, SignalTypes types, ISignalQueue queue, IIOStrategy pin) : base(types, queue, pin)
        {
            this.m_timer = timer;
            this.m_timer.Elapsed += OnTimer;
        }

        public BaseTimerSignalStrategy(SignalTypes types, ISignalQueue queue, IIOStrategy pin) :
            this(new SingleShotTimer(), types, queue, pin)
        {
        }

        internal void OnTimer(object sender, System.Timers.ElapsedEventArgs e)
        {
            Pin.Reset();
        }

        /// <summary>
        /// Without force, the pin is kept until the busy deadline set by the last ProcessSignals
        /// call has passed.
        /// </summary>
        public override void Reset(bool force)
        {
            if (force || DateTime.Now > this.m_BusyUntil)
            {
                Pin.Reset();
            }
        }

        public override IEnumerable<InspectionSignal> ProcessSignals(double currentPosition, InspectionSignal[] signals)
        {
            if (signals.Length != 0)
            {
                var startedSignals = new List<InspectionSignal>(signals.Length);

                foreach (var signal in signals)
                {
                    if (!signal.HasStarted(ConsumerID))
                    {
                        signal.SetStarted(ConsumerID);
                        startedSignals.Add(signal);
                    }

                    SetConsumed(signal);
                }

                // The deadline and the timer both use Duration, so a new batch extends the active
                // time from now rather than adding to the earlier deadline.
                m_BusyUntil = DateTime.Now.Add(Duration);
                m_timer.Fire(Duration);
                Pin.Set(0, signals[0]);

                // Only signals newly started by this call are returned, although all of them were
                // consumed.
                return startedSignals;
            }

            return Array.Empty<InspectionSignal>();
        }

        internal override string AttributesValues
        {
            get
            {
                return $"Duration: {Duration}, {base.AttributesValues}";
            }
        }
    }
}
