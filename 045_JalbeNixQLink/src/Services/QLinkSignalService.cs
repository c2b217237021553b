using NLog;
using Brilato.Licensing;
using JalbeNix.QLink.UI;
using JalbeNix.ServiceRegistry;
using JalbeNix.Signaling.Interface;
using System;
using System.Linq;
using System.Windows.Threading;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Signals;

namespace JalbeNix.QLink.Services
{
    public class QLinkSignalService : IInitializableService, IQLinkSignalService
    {
        #region Properties

        public bool Initialized { get => m_IOControlSettings != null && m_RollSettings != null && m_RollCounter != null && m_SignalOutput != null && m_License != null; }

        public ServiceType ServiceType => ServiceType.QLinkSignals;
        private ILicenseService m_License => ServiceExtensions.Services[ServiceType.License] as ILicenseService;

        #endregion Properties

        #region Fields

        private static Logger log = LogManager.GetCurrentClassLogger();

        private QLinkSignalQueue m_Queue;
        private IIOControlSettings m_IOControlSettings;
        private IRollSettings m_RollSettings;
        private IRollCounterReadService m_RollCounter;
        private ISignalOutput m_SignalOutput;

        public event Action ClearSignalsRequested = delegate { };
        public event Action<IQLinkSignal[], int, IRepeatConfig> SignalsCreatedAfterSync = delegate { };

        #endregion Fields

        private Dispatcher m_Dispatcher = Dispatcher.CurrentDispatcher;

        #region Constructor

        public QLinkSignalService()
        {
            ServiceExtensions.Register(this);
        }

        #endregion Constructor

        #region IInitializableService

        public void Initialize()
        {
            m_IOControlSettings = ServiceExtensions.Settings[SettingsType.IOControl] as IIOControlSettings;
            m_RollSettings = ServiceExtensions.Settings[SettingsType.Roll] as IRollSettings;
            m_RollCounter = ServiceExtensions.Services[ServiceType.RollCounter] as IRollCounterReadService;
            m_SignalOutput = ServiceExtensions.Services[ServiceType.SignalOutput] as ISignalOutput;

            if (Initialized)
            {
                // Capacity is sized to the largest repeat count of a roll.
                m_Queue = new QLinkSignalQueue(m_RollSettings.MaxRepeatsPerRoll);

                QLinkRewinder.TargetSynced += OnTargetSynced;
                // Signal-reached tracking is hooked up only for a QLink rewinder licence;
                // otherwise Set is never marked.
                if (ServiceRegistry.LicenseServiceExtensions.IsQLinkRewinder(m_License))
                {
                    m_SignalOutput.SignalReached += OnSignalReached;
                }
            }
        }

        #endregion IInitializableService

        #region Methods

        /// <summary>
        /// Clear signals.
        /// </summary>
        public void Clear()
        {
            m_Queue?.Clear();
            log.Info("Signals cleared.");
        }

        /// <summary>
        /// Is finding out if a signal is due.
        /// </summary>
        /// <param name="position">Current repeat count position.</param>
        public bool HasSignal(double position)
        {
            // Repeats are integers, so a fractional position never matches.
            return m_Queue.FirstOrDefault(p => p.Repeat == position) != null;
        }

        public IQLinkSignal FindNextSignal(double position)
        {
            // The queue enumerates in ascending repeat order, so this returns the nearest pending
            // signal after the position.
            return m_Queue.FirstOrDefault(p => p.Repeat > position && !p.Set && !p.Skipped);
        }

        public void LogSignals()
        {
            m_Queue.LogSignals();
        }

        /// <summary>
        /// Called from the signal output for each signal <b>it</b> sends. Marks the matching signal as set.
        /// </summary>
        private void OnSignalReached(ISignal s)
        {
            // At most one queue signal exists per repeat because the queue merges duplicates.
            var signal = m_Queue.FirstOrDefault(p => p.Repeat == s.Repeat);

            if (signal != null)
            {
                signal.Set = true;
            }
        }

        /// <summary>
        /// Called from <see cref="QLinkRewinder"/> via event when an operator synced a roll, which is used to determine where the next zones and defects are and to make up signals from it.
        /// Then it raises <see cref="SignalsCreatedAfterSync"/> so the next zones and defects/signals can be shown on screen.
        /// </summary>
        private void OnTargetSynced(object sender, TargetSyncedEventArgs args)
        {
            // Invoke runs synchronously on the dispatcher of the thread that created this service.
            // Listeners and the queue are therefore touched on that thread, and the sync caller
            // blocks until the work is done.
            m_Dispatcher.Invoke(new Action(() =>
            {
                // Listeners are told to clear before the rebuild, so they never show old and new
                // signals together.
                ClearSignalsRequested();
                Clear();

                m_Queue.PopulateQueue(args.DefectsData, args.Roll.RepeatConfig.LaneCount); // called to add defects, waste zones and inspection off zones for the next roll
                SignalsCreatedAfterSync(m_Queue.ToArray(), args.SyncPos, args.Roll.RepeatConfig); // send all signals after <c>QLinkSignalQueue.PopulateQueue</c>
            }));
        }

        /// <summary>
        /// Toggles skipping of the signals at the given position.
        /// </summary>
        /// <param name="defectPosition">Repeat position of the signals to toggle.</param>
        public void Skip(double defectPosition)
        {
            foreach (var s in m_Queue.Where(p => p.Repeat == defectPosition))
            {
                // Calling Skip twice on the same position restores the signal.
                s.Skipped = !s.Skipped;
            }
        }

        #endregion Methods
    } // End QLinkSignalService
}
