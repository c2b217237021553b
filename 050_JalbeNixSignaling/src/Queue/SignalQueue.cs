/*
 * Holds all inspection signals in one sorted list shared by several output strategies, each
 * identified by one bit of a 32-bit consumer mask. Producers add signals; consumers query reached
 * signals by position, mark them started or consumed with their bit, and RemoveConsumed purges
 * signals that every registered bit has consumed. All access to the list goes through one lock.
 * With a QLink rewinder license and ClearStripeQueue rewind handling, waste start and stop events
 * pull nearby signals out of the list and re-add them shifted by the distance travelled during
 * waste removal.
 */
using Brilato.Licensing;
using NLog;
using JalbeNix.ServiceRegistry;
using JalbeNix.Signaling.Interface;
using JalbeNix.Signaling.Signals;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using System.ComponentModel;
using AuxiliaryFunctions;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace JalbeNix.Signaling.Queue
{
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1651:Do not use placeholder elements", Justification = "Reviewed.")]
    internal class SignalQueue : ISignalQueueInternal, IInitializableService
    {
        private static Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Repeat position of the last waste start, used by OnWasteStop to compute the shift.
        /// </summary>
        private double m_shiftStartRepeat;
        private readonly List<InspectionSignal> m_wasteShiftSignals = new List<InspectionSignal>();

        /// <summary>
        /// Bit mask of the consumer IDs handed out; bit n set means ID 1 &lt;&lt; n is in use.
        /// </summary>
        internal uint m_registeredConsumers = 0;
        internal SortedLinkedList<InspectionSignal> m_set = new SortedLinkedList<InspectionSignal>(new SignalComparer());
        private object m_lock = new object();

        /// <summary>
        /// Latch so the too-fast warning and the recovery message are each issued once per change
        /// of state, not on every Add.
        /// </summary>
        private bool m_TooFastForTargetPositionWarningShown;

        private ISignalQueueSettings m_Settings;
        private IWasteRemovalDetection m_WasteDetection;
        private IIOControlSettings m_IOControlSettings;
        private ILicenseService m_LicenseService;
        private ICameraInfoService m_CameraInfoService;
        private IStatusMessageService m_StatusMessageService;

        public SignalQueue()
        {
            this.Register();
        }

        public uint RegisteredConsumers
        {
            get { return m_registeredConsumers; }
        }

        public int Count
        {
            get { return m_set.Count; }
        }

        public bool IsEmpty
        {
            get { return m_set.Count == 0; }
        }

        public ServiceType ServiceType
        {
            get
            {
                return ServiceType.SignalQueue;
            }
        }

        public bool Initialized { get; private set; }

        /// <summary>
        /// Initialized is only set when all six dependencies resolve; otherwise nothing is
        /// subscribed and a later call retries the lookup.
        /// </summary>
        public void Initialize()
        {
            if (this.Initialized)
            {
                return;
            }

            this.m_Settings = ServiceExtensions.Settings[SettingsType.SignalQueue] as ISignalQueueSettings;
            this.m_WasteDetection = Services[ServiceType.WasteRemovalDetection] as IWasteRemovalDetection;
            this.m_IOControlSettings = ServiceExtensions.Settings[SettingsType.IOControl] as IIOControlSettings;
            this.m_LicenseService = Services[ServiceType.License] as ILicenseService;
            this.m_CameraInfoService = Services[ServiceType.CameraInfo] as ICameraInfoService;
            this.m_StatusMessageService = Services[ServiceType.StatusMessage] as IStatusMessageService;

            if (this.m_WasteDetection != null
                && this.m_LicenseService != null
                && this.m_IOControlSettings != null
                && this.m_Settings != null
                && this.m_CameraInfoService != null
                && this.m_StatusMessageService != null)
            {
                this.WasteDetectionSubscriptions();

                this.m_IOControlSettings.PropertyChanged += this.OnIOControlSettingsChanged;
                this.Initialized = true;
            }
        }

        /// <summary>
        /// Subscriptions are re-evaluated when RewindHandling changes, so switching mode at run
        /// time takes effect.
        /// </summary>
        private void OnIOControlSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IIOControlSettings.RewindHandling))
            {
                this.WasteDetectionSubscriptions();
            }
        }

        private void WasteDetectionSubscriptions()
        {
            // Without the QLink rewinder license, neither branch runs and existing subscriptions
            // stay as they are.
            if (this.m_LicenseService.IsQLinkRewinder())
            {
                if (this.m_IOControlSettings.RewindHandling == RewindHandling.ClearStripeQueue)
                {
                    this.m_WasteDetection.OnWasteStart += OnWasteStart;
                    this.m_WasteDetection.OnWasteStop += OnWasteStop;
                }
                else
                {
                    this.m_WasteDetection.OnWasteStart -= OnWasteStart;
                    this.m_WasteDetection.OnWasteStop -= OnWasteStop;
                }
            }
        }

        private void OnWasteStop(long signalLines)
        {
            // E.g. waste started at repeat 100 and stops at 130: signalDiff is 30, so a held
            // signal at 105 is re-added at 135.
            double signalDiff = m_Settings.SignalLineToRepeat(signalLines) - this.m_shiftStartRepeat;

            lock (this.m_lock)
            {
                foreach (var signal in m_wasteShiftSignals)
                {
                    var newStopPosition = signal.StopPosition + signalDiff;

                    log.Info("Signal waste shifted from {0} to {1}", signal.StopPosition, newStopPosition);

                    signal.StopPosition = newStopPosition;
                    this.AddSignal(signal);
                }

                // Clearing under the lock keeps a later waste cycle from shifting the same signals
                // twice.
                m_wasteShiftSignals.Clear();
            }
        }

        /// <summary>Handles the <see cref="IWasteRemovalDetection.OnWasteStart" /> event.
        /// <para />
        /// Deletes the stripes from queue so that they will go to the waste.</summary>
        /// <param name="signalLines">The signal lines to stop processing.</param>
        private void OnWasteStart(long signalLines)
        {
            // Move processing signals to shift processing signals and apply offset to them.

            this.m_shiftStartRepeat = m_Settings.SignalLineToRepeat(signalLines);
            // Every signal stopping before the waste start plus WasteOffsetRepeats is held back;
            // signals further out stay in the queue unchanged.
            double shiftStop = this.m_shiftStartRepeat + m_Settings.WasteOffsetRepeats;

            lock (this.m_lock)
            {
                // Copy before removal so the held signals survive in m_wasteShiftSignals until
                // OnWasteStop re-adds them.
                m_wasteShiftSignals.AddRange(this.m_set.Where(x => x.StopPosition <= shiftStop));
                this.m_set.RemoveWhere(x => x.StopPosition <= shiftStop);
            }
        }

        public void Add(ISignal signal)
        {
            // Speeds are multiplied by 60 for the messages, giving m/min as their text states; the
            // target distance in mm is DistanceToTargetRepeats times RepeatHeight.
            if (m_CameraInfoService.CurrentSpeed < m_Settings.MaxSpeedForTargetDistance)
            {
                if (m_TooFastForTargetPositionWarningShown)
                {
                    log.Info("Current machine speed lower than max speed again, able to stop at target position. Current Speed {0:0.0}m/min, Max Speed {1:0.0}m/min, Target Distance {2:0.0}mm",
                        this.m_CameraInfoService.CurrentSpeed * 60,
                        this.m_Settings.MaxSpeedForTargetDistance * 60,
                        this.m_Settings.DistanceToTargetRepeats * this.m_Settings.RepeatHeight);
                }

                m_TooFastForTargetPositionWarningShown = false;
            }
            else if (this.m_IOControlSettings.OutputSignalsEnabled
                 && this.m_IOControlSettings.RewinderControlForCurrentModeEnabled
                 && (!m_TooFastForTargetPositionWarningShown))
            {
                this.m_StatusMessageService.SetText(string.Format(Strings.TOO_FAST_FOR_TARGET_WARNING, m_Settings.MaxSpeedForTargetDistance * 60, this.m_CameraInfoService.CurrentSpeed * 60), Alert.ALERT);
                log.Warn("Going too fast to stop at target position. Current Speed {0:0.0}m/min, Max Speed {1:0.0}m/min, Target Distance {2:0.0}mm",
                    this.m_CameraInfoService.CurrentSpeed * 60,
                    this.m_Settings.MaxSpeedForTargetDistance * 60,
                    this.m_Settings.DistanceToTargetRepeats * this.m_Settings.RepeatHeight);

                m_TooFastForTargetPositionWarningShown = true;
            }

            lock (m_lock)
            {
                // The signal is always queued, whatever the speed.
                this.AddSignal(signal as InspectionSignal);
            }
        }

        private void AddSignal(InspectionSignal signal)
        {
            m_set.Add(signal);
            log.Info("Signal added to SignalQueue: {0}", signal);
        }

        /// <summary>
        /// Removal is by SignalPosition, not StopPosition.
        /// </summary>
        public void Remove(double to)
        {
            // Note double is only accurate to 15-digits. At speed of 1000m/min and doing 10000 seconds is 166666 m.
            // This leaves 9 digits precision (nano) for 100,000 seconds worth of travel.

            lock (m_lock)
            {
                this.m_set.RemoveWhere(x => x.SignalPosition <= to);
            }
        }

        public void Remove(SignalTypes types)
        {
            lock (m_lock)
            {
                // HasFlag requires every bit of types to be set on the signal, whereas
                // GetSignals(SignalTypes) matches any shared bit.
                m_set.RemoveWhere(x => x.Types.HasFlag(types));
            }
        }

        public InspectionSignal[] RemoveConsumed()
        {
            lock (m_lock)
            {
                // A signal is removed only when consumed for the full mask of registered
                // consumers, so one strategy lagging keeps it queued for all.
                var removedSignals = m_set.Where(x => x.WasConsumed(this.m_registeredConsumers)).ToArray();
                m_set.RemoveWhere(x => x.WasConsumed(this.m_registeredConsumers));

                return removedSignals;
            }
        }

        public void RemoveAll()
        {
            var immediateRewindSignals = new InspectionSignal[0];

            lock (m_lock)
            {
                IService service;
                // ImmediatelyRewind signals survive the clear only when a QLink rewinder service
                // is registered and synced; otherwise the queue is emptied completely.
                if (Services.TryGet(ServiceType.QLinkRewinder, out service)
                    && service is IQLinkRewinder bqqlr && bqqlr.Synced)
                {
                    // Save ImmediatelyRewind signals
                    immediateRewindSignals = GetSignals(SignalTypes.ImmediatelyRewind);
                }

                this.m_set.Clear();

                foreach (var signal in immediateRewindSignals)
                {
                    this.m_set.Add(signal);
                }
            }
        }

        internal InspectionSignal[] GetSignals(SignalTypes types)
        {
            uint val = (uint)types;
            List<InspectionSignal> signals = new List<InspectionSignal>();
            lock (m_lock)
            {
                foreach (InspectionSignal signal in this.m_set)
                {
                    if ((((uint)signal.Types) & val) > 0)
                    {
                        signals.Add(signal);
                    }
                }
            }

            return signals.ToArray();
        }

        /// <summary>
        /// Among the entries from UpTo, unconsumed signals stopping at or before
        /// currentTargetRepeat are returned, while skipped or disabled ones are consumed when
        /// consumeSkipped is set. The first later signal still pending for this consumer is
        /// reported in next and ends the scan.
        /// </summary>
        public InspectionSignal[] GetSignals(double currentTargetRepeat, uint consumer, out InspectionSignal next, bool consumeSkipped = true)
        {
            next = null;
            List<InspectionSignal> signals = null;

            lock (m_lock)
            {
                var upToSignal = new InspectionSignal(currentTargetRepeat);

                foreach (var signal in this.m_set.UpTo(upToSignal))
                {
                    if (signal.StopPosition <= currentTargetRepeat)
                    {
                        if (!signal.WasConsumed(consumer))
                        {
                            if (signal.Skipped || signal.Disabled)
                            {
                                if (consumeSkipped)
                                {
                                    signal.SetConsumed(consumer);      //Do not expect the machine to pass by skipped signals. Protect from them getting stuck in queue
                                }
                            }
                            else
                            {
                                if (signals == null)
                                {
                                    signals = new List<InspectionSignal>();
                                }

                                signals.Add(signal);
                            }
                        }
                    }
                    else
                    {
                        if (!signal.WasConsumed(consumer)
                            && !signal.Skipped
                            && !signal.Disabled)
                        {
                            next = signal;
                            break;
                        }
                    }
                }
            }

            return signals?.ToArray() ?? Array.Empty<InspectionSignal>();
        }

        public InspectionSignal GetNextSignal(InspectionSignal current, uint consumer)
        {
            lock (m_lock)
            {
                foreach (var signal in m_set.FromTo(current, null))
                {
                    // The strict comparison skips current itself and any entry comparing equal to
                    // it.
                    if (m_set.Comparer.Compare(current, signal) < 0
                        && !signal.WasConsumed(consumer)
                        && !signal.Skipped
                        && !signal.Disabled)
                    {
                        return signal;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The scan stops at the first signal not started for this consumer, so it relies on
        /// started signals forming a prefix of the sorted list.
        /// </summary>
        public InspectionSignal[] GetStartedSignals(uint consumer)
        {
            List<InspectionSignal> signals = new List<InspectionSignal>();
            lock (m_lock)
            {
                foreach (var signal in m_set)
                {
                    if (!signal.HasStarted(consumer))
                    {
                        break;
                    }

                    if (!signal.WasConsumed(consumer)
                        && !signal.Skipped
                        && !signal.Disabled)
                    {
                        signals.Add(signal);
                    }
                }
            }

            return signals.ToArray();
        }

        public ISignal[] GetSignals(int repeat, int count)
        {
            ISignal[] signals;

            lock (m_lock)
            {
                // A positive count selects repeats in [repeat, repeat + count) in ascending order;
                // otherwise (repeat + count, repeat] in descending order. E.g. repeat 10, count -3
                // gives repeats 8, 9, 10 newest first, and count 0 gives none.
                signals = count > 0 ?
                    m_set.Where(x => x.Repeat >= repeat && x.Repeat < repeat + count)
                    .OrderBy(x => x.SignalPosition).ToArray()
                    :
                    m_set.Where(x => x.Repeat > repeat + count && !(x.Repeat > repeat))
                    .OrderByDescending(x => x.SignalPosition).ToArray();
            }

            return signals;
        }

        public uint RegisterConsumer()
        {
            lock (m_lock)
            {
                uint one = 0x1;

                // Takes the lowest free bit; e.g. mask 0b101 returns 0b010 and the mask becomes
                // 0b111.
                for (int i = 0; i < 32; i++)
                {
                    if ((m_registeredConsumers & (one << i)) == 0)
                    {
                        m_registeredConsumers |= one << i;
                        return one << i;
                    }
                }
            }

            throw new System.InvalidOperationException("All outputs already occupied");
        }

        public void UnregisterConsumer(uint flag)
        {
            lock (m_lock)
            {
                // Clearing the bit on every queued signal means a consumer that later receives the
                // same bit does not inherit old consumed marks.
                this.m_registeredConsumers &= ~flag;
                foreach (var signal in m_set)
                {
                    signal.ResetConsumed(flag);
                }
            }
        }

        public ISignal CreateSignal(int repeat, int image, SignalTypes types)
        {
            return SignalFactory.CreateSignal(repeat, image, types);
        }

        public ISignal CreateImmediateSignal(SignalTypes types)
        {
            return SignalFactory.CreateImmediateSignal(types);
        }
    }
}
