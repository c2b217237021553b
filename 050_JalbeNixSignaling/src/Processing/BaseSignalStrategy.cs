/*
 * Common base for output strategies that pull signals from the shared signal queue and drive a
 * pin. Each instance registers one consumer bit at construction, and every started or consumed
 * mark it places on a signal uses that bit, so several strategies read the same queue
 * independently. GetSignals shifts the camera position back by the strategy's distance, asks the
 * queue for reached signals and filters them by type. Subclasses act on the result in
 * ProcessSignals, while MachineStopped and Reset handle stops and pin release.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TubeContracts.Enums;
using JalbeNix.Signaling.Interface;
using JalbeNix.Signaling.Signals;
using JalbeNix.Signaling.Queue;
using NLog;
using JalbeNix.ServiceRegistry;
using static JalbeNix.ServiceRegistry.ServiceExtensions;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using JalbeNix.Signaling.IO;

namespace JalbeNix.Signaling.Processing
{
    internal abstract class BaseSignalStrategy : ISignalStrategy
    {
        protected ISignalQueueInternal m_queue;
        private readonly uint m_consumerID;

        /// <summary>
        /// The initializer runs before the constructor body, so the settings service must already
        /// be registered in the service registry when any strategy is constructed.
        /// </summary>
        protected ISignalQueueSettings Settings
        {
            get;
            private set;
        } = (Services[ServiceType.Settings] as ISettingsService)[SettingsType.SignalQueue] as ISignalQueueSettings;

        public SignalTypes ConsumingSignalTypes { get; protected set; }
        protected IIOStrategy Pin { get; private set; }
        public IOStrategies StrategyType { get { return Pin.StrategyType; } }
        public abstract double TargetDistanceRepeats { get; }
        public abstract double ProcessingDistanceRepeats { get; }
        public uint ConsumerID { get { return this.m_consumerID; } }
        public abstract IEnumerable<InspectionSignal> ProcessSignals(double currentPosition, InspectionSignal[] signals);

        public BaseSignalStrategy(SignalTypes types, ISignalQueue queue, IIOStrategy pin)
        {
            this.ConsumingSignalTypes = types;
            // The queue must implement ISignalQueueInternal; otherwise m_queue is null and the
            // RegisterConsumer call below fails.
            this.m_queue = queue as ISignalQueueInternal;
            this.Pin = pin;

            // The ID is one free bit of the queue's 32-bit consumer mask; the queue throws
            // InvalidOperationException once all 32 bits are taken.
            m_consumerID = m_queue.RegisterConsumer();
        }

        /// <summary>
        /// Only the leading run of equal StopPosition values is handled: for stops 10, 10, 10, 12
        /// the second and third signals are consumed, the first is kept and the loop breaks at 12.
        /// Later duplicates are left alone.
        /// </summary>
        internal void ConsumeDuplicates(IEnumerable<InspectionSignal> signals)
        {
            double prevStopPosition = double.MinValue;

            foreach (var signal in signals)
            {
                if (prevStopPosition == double.MinValue)
                {
                    prevStopPosition = signal.StopPosition;
                }
                else if (signal.StopPosition == prevStopPosition)
                {
                    signal.SetConsumed(this.ConsumerID);
                }
                else
                {
                    break;
                }
            }
        }

        public InspectionSignal[] GetSignals(double camPosition, out double currentStrategyPosition, out InspectionSignal next)
        {
            // The strategy looks at where its output sits relative to the camera; e.g. camera at
            // 500, TargetDistanceRepeats 150 and ProcessingDistanceRepeats 20 give position 370.
            currentStrategyPosition = camPosition - (this.TargetDistanceRepeats - ProcessingDistanceRepeats);
            List<InspectionSignal> signals = null;

            foreach (var s in m_queue.GetSignals(currentStrategyPosition, this.ConsumerID, out next))
            {
                // Signals of other types or already skipped are consumed for this consumer so they
                // do not stay in the queue waiting on it, except when DualMarkerDoNotMonitor is
                // among the consumed types, where they are left untouched.
                if ((s.Types & ConsumingSignalTypes) == 0 || s.Skipped)
                {
                    if (!ConsumingSignalTypes.HasFlag(SignalTypes.DualMarkerDoNotMonitor))
                    {
                        s.SetConsumed(this.ConsumerID);    //Do not expect the machine to pass by skipped when only one head is producing the marks. Protect from them getting stuck in queue
                    }
                }
                else
                {
                    if (signals == null)
                    {
                        signals = new List<InspectionSignal>();
                    }

                    signals.Add(s);
                }
            }

            if (signals == null)
            {
                // An empty shared array avoids allocating when nothing matches.
                return Array.Empty<InspectionSignal>();
            }

            return signals.ToArray();
        }

        /// <summary>
        /// Consumes every reached signal whose type overlaps this strategy's types and returns how
        /// many were marked; signals of other types are left as they are.
        /// </summary>
        public virtual int MachineStopped(double currentPosition, InspectionSignal[] reachedSignals, InspectionSignal[] startedSignals)
        {
            int consumedCount = 0;

            foreach (var signal in reachedSignals)
            {
                if ((signal.Types & ConsumingSignalTypes) != 0)
                {
                    consumedCount++;
                    signal.SetConsumed(ConsumerID);
                    Log.Info("Consumed target reached {0} for {1} at StrategyTargetPos {2:0.0}",
                        signal, this.GetType().Name, currentPosition);
                }
            }

            return consumedCount;
        }

        internal void SetConsumed(InspectionSignal s)
        {
            s.SetConsumed(m_consumerID);
        }

        internal bool WasConsumed(InspectionSignal s)
        {
            return s.WasConsumed(m_consumerID);
        }

        /// <summary>
        /// Reset pin to default value.
        /// </summary>
        /// <param name="force">Disables signaling even though some strategies depends on time to reset pin(s).</param>
        public virtual void Reset(bool force)
        {
            Pin.Reset();
        }

        public override string ToString()
        {
            return $"{this.GetType().Name} [{AttributesValues}]";
        }

        public abstract Logger Log { get; }

        /// <summary>
        /// Subclasses prepend their own values and append this string, and ToString wraps the
        /// result in the class name.
        /// </summary>
        internal virtual string AttributesValues
        {
            get
            {
                return $"TargetDistanceRepeats: {TargetDistanceRepeats:0.0}, ProcessingDistanceRepeats: {ProcessingDistanceRepeats:0.0}, Pin: {Pin.GetType().Name}, ConsumingSignalTypes: {ConsumingSignalTypes}";
            }
        }
    }
}
