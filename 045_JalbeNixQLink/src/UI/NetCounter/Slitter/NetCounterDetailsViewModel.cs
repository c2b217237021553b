/*
 * Computes per-lane net counter figures and quality states for a slitter roll.
 * NetCounterDetailsViewModel creates one LaneNetCounterViewModel per lane counter and, on each
 * EvaluateLaneCounters call, passes the roll's total repeat count and the slitter net-counter
 * settings to every lane. Each lane reads its net label count, derives defects and a defect rate,
 * classifies them against the good and waste limits, and writes a changed state back to the roll
 * ticket, which also stores the lane names. The shared Empty instance is disabled and skips
 * evaluation.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;

using JalbeNix.ServiceRegistry;

using TubeContracts.Configuration;
using TubeContracts.Configuration.QLink;
using TubeContracts.Infrastructure;
using TubeContracts.Pattern;
using TubeContracts.QLink;

using TubeSystem.Workflow.NetCounters;


namespace JalbeNix.QLink.UI.NetCounter.Slitter
{
    public class LaneNetCounterViewModel : NotifyPropertyChanged
    {
        private IRollTicket m_Roll;
        private LaneLabelCounter m_Counter;

        public LaneNetCounterViewModel(LaneLabelCounter item, int i, IRollTicket roll)
        {
            Lane = i;
            m_Roll = roll;

            m_Counter = item;
            // Name is read from the roll, so an empty lane ID is replaced by RollID and the
            // one-based lane number. For example, roll R7 at lane index 2 becomes R7_3, and the
            // setter writes it back to the roll.
            if (string.IsNullOrWhiteSpace(Name))
            {
                Name = string.Format("{0}_{1}", roll.RollID, Lane + 1); //Set default name
            }

            this.CommandNextState = new Microsoft.Xaml.Behaviors.Core.ActionCommand(this.NextState);
        }
        public string Name
        {
            get
            {
                return this.m_Roll.GetLaneID(this.Lane);
            }
            set
            {
                m_Roll.ChangeLaneID(Lane, value, true);
                NotifyPropertyChange(nameof(Name));
            }
        }
        public int Lane { get; }

        public long DefectCount { get; private set; }

        public long NetCount { get; private set; }
        public double DefectRate { get; private set; }

        public LaneProcessingState State => m_Roll.GetLaneState(Lane);

        /// <summary>
        /// NetCount times the repeat height in millimetres, divided by 1000, gives metres; for
        /// example, 950 repeats of 120 mm give 114 m.
        /// </summary>
        public double GoodLength => NetCount * m_Roll.RepeatConfig.RepeatHeightMM / 1000d;

        public bool IsInProduction => m_Roll.IsInProduction;

        public Microsoft.Xaml.Behaviors.Core.ActionCommand CommandNextState { get; set; }

        /// <summary>
        /// Raises change notification for the counter values only; State and IsInProduction have
        /// their own notifiers below.
        /// </summary>
        public void NotifyChanged()
        {
            NotifyPropertyChange("NetCount");
            NotifyPropertyChange("DefectRate");
            NotifyPropertyChange("DefectCount");
            NotifyPropertyChange("GoodLength");
        }

        /// <summary>
        /// NetCount, DefectCount and DefectRate are set here without notification; callers use
        /// NotifyChanged when the UI must refresh.
        /// </summary>
        public void EvaluateCounter(int totalRepeats, ISlitterNetCounterSettings settings)
        {
            NetCount = m_Counter.NettoLabelCount;

            // For example, 1020 net against 1000 repeats raises the total to 1020, so defects and
            // rate come out as 0 instead of negative.
            if (NetCount > totalRepeats)
            {
                totalRepeats = (int)NetCount; //Fix percent calculation when resync is not performed at all  
            }

            DefectCount = totalRepeats - NetCount;
            // Example: 1000 repeats, 950 net gives 50 defects and a 5% rate. With 0 repeats the
            // rate is 0, as no defect has been counted yet.
            DefectRate = totalRepeats == 0 ? 0 : (1.0 - ((double)NetCount / (double)totalRepeats)) * 100;

            // Waste is checked first, so a value at or above the waste limit wins even if the
            // limits overlap; at or below the good limit is OK and anything between is Defective.
            // With relative limits 2 and 5, a rate of 1.5% is OK, 3% is Defective and 5% is Waste.
            LaneProcessingState GetState(double valueToCheck, double goodLimit, double wasteLimit)
            {
                LaneProcessingState newState;
                if (valueToCheck >= wasteLimit)
                {
                    newState = LaneProcessingState.Waste; //reached defect counter limit,  setting to failed
                }
                else if (valueToCheck <= goodLimit)
                {
                    newState = LaneProcessingState.OK;
                }
                else
                {
                    newState = LaneProcessingState.Defective;
                }
                return newState;
            }
            //Check mode
            var counterState = LaneProcessingState.Defective;
            // Any mode other than Absolute or Relative leaves the state Defective.
            switch (settings.CountMode)
            {
                case NetCounterMode.Absolute:
                    counterState = GetState(DefectCount, settings.GoodLimitAbsolute, settings.WasteLimitAbsolute);

                    break;
                case NetCounterMode.Relative:
                    counterState = GetState(DefectRate, settings.GoodLimitRelative, settings.WasteLimitRelative);
                    break;
            }
            // Only a differing state is written, so an unchanged lane causes no roll update and no
            // notification.
            if (counterState != State)
            {
                ChangeState(counterState);
            }
        }

        internal void FireNotifyRollStateChanged()
        {
            NotifyPropertyChange(nameof(IsInProduction));
        }

        internal void FireNotifyLaneStateChanged()
        {
            NotifyPropertyChange(nameof(State));
        }

        private void NextState()
        {
            // Steps the lane to its next state and adds the Overriden flag, marking a manual
            // change made through the command.
            var next = State.GetNextState() | LaneProcessingState.Overriden;
            ChangeState(next);
        }

        private void ChangeState(LaneProcessingState state)
        {
            // When the roll rejects the change, no notification is raised and State still reads
            // the old value.
            if (!m_Roll.ChangeLaneState(Lane, state, true))
                return;

            NotifyPropertyChange(nameof(State));
        }
    }

    public class NetCounterDetailsViewModel : NotifyPropertyChanged
    {
        public ObservableCollection<LaneNetCounterViewModel> Lanes { get; } = new ObservableCollection<LaneNetCounterViewModel>();

        /// <summary>
        /// Kept apart from the Visibility getter, which reports Collapsed whenever the model is
        /// disabled.
        /// </summary>
        private Visibility m_DetailsVisibility = Visibility.Collapsed;
        /// <summary>
        /// Last total passed to EvaluateLaneCounters, reused when the visibility changes.
        /// </summary>
        private int m_TotalRepeats;
        private ISlitterNetCounterSettings m_QLinkNetCounterSettings = ((ServiceExtensions.Settings[SettingsType.QLinkNetCounter] as IQLinkNetCounterSettings)).Slitter;
        private ISettingsLogger m_SettingsLoggerService = ServiceExtensions.Services[ServiceType.SettingsLogger] as ISettingsLogger;

        /// <summary>
        /// Private; only the Empty instance is built disabled, and the public constructor always
        /// passes true.
        /// </summary>
        NetCounterDetailsViewModel(bool enabled)
        {
            Enabled = enabled;
            CommandToggleVisibility = new Microsoft.Xaml.Behaviors.Core.ActionCommand(
            () =>
             {
                 ToggleVisibility();
             }
            );
        }

        public NetCounterDetailsViewModel(IRollTicket roll, IList<LaneLabelCounter> lanes) : this(true)
        {
            // One counter is expected per lane of the roll's repeat configuration; in release
            // builds the list count alone decides how many lanes are created.
            Debug.Assert(lanes.Count == roll.RepeatConfig.LaneCount);
            for (int i = 0, c = lanes.Count; i < c; ++i) //Create label lanes
            {
                Lanes.Add(new LaneNetCounterViewModel(lanes[i], i, roll));
            }
        }

        public Microsoft.Xaml.Behaviors.Core.ActionCommand CommandToggleVisibility { get; private set; }

        public bool Enabled { get; }


        public Visibility Visibility
        {
            get
            {
                return Enabled ? m_DetailsVisibility : Visibility.Collapsed;
            }
            set
            {
                if (value == m_DetailsVisibility) return;

                m_DetailsVisibility = value;
                NotifyPropertyChange(nameof(Visibility));

                // Re-evaluates with notification, so a panel that has just been shown displays
                // current figures.
                EvaluateLaneCounters(m_TotalRepeats, true);
            }
        }

        public static readonly NetCounterDetailsViewModel Empty = new NetCounterDetailsViewModel(false);
        public void EvaluateLaneCounters(int totalRepeats, bool notify = false)
        {
            // The total is stored even when disabled, so a later visibility change reuses the
            // latest value.
            m_TotalRepeats = totalRepeats;
            if (!Enabled)
                return;

            // Takes a settings-logger snapshot of the net-counter settings before each evaluation
            // pass over the lanes.
            m_SettingsLoggerService.GetSnapshot(SettingsType.QLinkNetCounter);
            foreach (var item in Lanes)
            {
                item.EvaluateCounter(totalRepeats, m_QLinkNetCounterSettings);
                if (notify)
                {
                    item.NotifyChanged();
                }
            }
        }

        public void FireNotifyLaneStateChanged()
        {
            foreach (var item in Lanes)
            {
                item.FireNotifyLaneStateChanged();
            }
        }

        public void FireNotifyRollStateChanged()
        {
            foreach (var item in Lanes)
            {
                item.FireNotifyRollStateChanged();
            }
        }

        private void ToggleVisibility()
        {
            // A disabled model is set to Collapsed whatever its current value.
            if (Enabled)
                Visibility = Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
            else
                Visibility = Visibility.Collapsed;
        }
    }
}
