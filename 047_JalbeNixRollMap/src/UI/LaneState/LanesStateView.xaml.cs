/*
 * Shows one entry per lane of the current roll ticket and lets the user step a lane to its next
 * state. Setting CurrentRoll moves the lane-state subscription from the old ticket to the new one
 * and rebuilds the lane view models on the dispatcher. It also sets visibility and CanEdit from
 * the single lane processing setting and the ticket's state. Ticket events update the matching
 * view model, and a lane's command goes back through OnLaneStateChangeRequested, which writes the
 * next state to the ticket and raises StateChanged if the ticket accepts it.
 */
namespace JalbeNix.RollMap.UI.LaneState {
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using ServiceRegistry;
    using TubeContracts.Configuration;
    using TubeContracts.QLink;
    using TubeSystem.Objects.Orders;
    using TubeWpfControls;

    /// <summary>
    /// Interaction logic for LaneStateView.xaml
    /// </summary>
    public partial class LanesStateView : NotifyingUserControl {
        /// <summary>
        /// Defaults to the empty ticket, for which no lanes are built and the control stays
        /// collapsed.
        /// </summary>
        public static readonly DependencyProperty CurrentRollProperty =
            DependencyProperty.Register("CurrentRoll", typeof(IRollTicket), typeof(LanesStateView), new PropertyMetadata(RollTicket.Empty, OnCurrentRollChanged));

        public static readonly DependencyProperty CanEditProperty =
            DependencyProperty.Register("CanEdit", typeof(bool), typeof(LanesStateView), new PropertyMetadata(false));
        public static readonly DependencyProperty LaneHeightProperty = DependencyProperty.Register("LaneHeight", typeof(double), typeof(LanesStateView), new PropertyMetadata(16.0));
        public static readonly DependencyProperty OffsetProperty = DependencyProperty.Register("Offset", typeof(double), typeof(LanesStateView), new PropertyMetadata(0.0));

        public event LaneStateChangedDelegate StateChanged = b => { /* Nothing */ };

        private IRollTicket m_CurrentRollTicket = RollTicket.Empty;
        private ObservableCollection<LaneStateViewModel> m_Lanes = new ObservableCollection<LaneStateViewModel>();
        private bool m_AllowEditing = true;

        public LanesStateView() {
            // Set before InitializeComponent so bindings in the markup resolve against this
            // control's own properties.
            DataContext = this;
            this.InitializeComponent();
            // Of the roll management settings, only SingleLaneProcessing is acted on, and only to
            // re-evaluate visibility.
            m_RollManagementSettings.PropertyChanged += OnRollManagementSettingsChanged;
        }

        public IRollTicket CurrentRoll {
            get { return (IRollTicket)GetValue(CurrentRollProperty); }
            set { SetValue(CurrentRollProperty, value); }
        }

        public bool CanEdit {
            get { return (bool)GetValue(CanEditProperty); }
            set { SetValue(CanEditProperty, value); }
        }

        public ObservableCollection<LaneStateViewModel> Lanes {
            get { return m_Lanes; }
            set
            {
                if (!ReferenceEquals(value, m_Lanes)) {
                    m_Lanes = value;
                    NotifyPropertyChange("Lanes");
                }
            }
        }

        public double LaneHeight {
            get { return (double)GetValue(LaneHeightProperty); }
            set { SetValue(LaneHeightProperty, value); }
        }

        public double Offset {
            get { return (double)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }

        public bool AllowEditing {
            get {
                return m_AllowEditing;
            }
            set {
                if (value != m_AllowEditing) {
                    m_AllowEditing = value;
                    NotifyPropertyChange("AllowEditing");
                }
            }
        }

        private void OnRollManagementSettingsChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == "SingleLaneProcessing") {
                // Runs through the control's dispatcher, so the Visibility change is made on the
                // UI thread whichever thread raised the setting change.
                Dispatcher.Invoke(() => {
                    EvaluateVisibility();
                });
                return;
            }
        }
        /// <summary>
        /// Only Visibility is changed here; CanEdit keeps the value set at the last roll change.
        /// </summary>
        private void EvaluateVisibility() {
            if (m_RollManagementSettings.SingleLaneProcessing &&
                CurrentRoll != null &&
                !CurrentRoll.IsEmpty) {
                Visibility = Visibility.Visible;
            } else {
                Visibility = Visibility.Collapsed;
            }
        }

        private static void OnCurrentRollChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            LanesStateView concrete = d as LanesStateView;
            if (concrete != null) {
                bool canEdit = false;
                IRollTicket oldValue = e.OldValue as IRollTicket;
                IRollTicket newValue = e.NewValue as IRollTicket;
                // The old ticket's handler is removed first, so a later event from the old ticket
                // cannot update the lanes built for the new one.
                if (oldValue != null) {
                    oldValue.LaneStateChanged -= concrete.OnRollTicketLaneStateChanged;
                }
                concrete.ClearLanes();
                if (newValue != null && !newValue.IsEmpty) {
                    concrete.Visibility = m_RollManagementSettings.SingleLaneProcessing ? Visibility.Visible : Visibility.Collapsed;
                    concrete.SetupLanes(newValue);
                    newValue.LaneStateChanged += concrete.OnRollTicketLaneStateChanged;
                    canEdit = m_RollManagementSettings.SingleLaneProcessing && newValue.IsEditable();
                } else {
                    concrete.Visibility = Visibility.Collapsed;
                }
                // CanEdit is true only if single lane processing is on, the ticket is Pending,
                // InProduction or Paused, and AllowEditing is set. It is computed only here, when
                // the roll changes.
                concrete.CanEdit = canEdit && concrete.AllowEditing;
            }
        }

        private void OnRollTicketLaneStateChanged(StateChangedEventArgs e) {
            int index = e.Lane;
            // Events for a lane index beyond the built list are dropped, for example while the
            // lanes are empty between two tickets.
            if (Lanes.Count == 0 || index >= Lanes.Count) {
                return;
            }
            Lanes[index].UpdateState(e.New);
        }

        private void SetupLanes(IRollTicket @new) {
            Dispatcher.Invoke(() => {
                // View models are created for indices 0 to LaneCount - 1, so each view model's
                // Lane equals its index in Lanes, which OnRollTicketLaneStateChanged relies on
                // when it indexes by lane.
                for (int lane = 0, laneCount = @new.RepeatConfig.LaneCount; lane < laneCount; lane++) {
                    LaneStateViewModel lvm = new LaneStateViewModel(lane, @new.GetLaneState(lane));
                    lvm.StateChangeRequested += OnLaneStateChangeRequested;
                    Lanes.Add(lvm);
                }
            });
        }
        /// <summary>
        /// Unhooks every view model before clearing, so the removed view models keep no reference
        /// back to this control through the event.
        /// </summary>
        private void ClearLanes() {
            Dispatcher.Invoke(() => {
                foreach (var lsvm in Lanes) {
                    lsvm.StateChangeRequested -= OnLaneStateChangeRequested;
                }
                Lanes.Clear();
            });
        }

        private void OnLaneStateChangeRequested(LaneStateViewModel laneState) {
            int lane = laneState.Lane;
            // The state is read from the ticket rather than from the view model, so the step
            // always starts from what the ticket holds.
            LaneProcessingState current = CurrentRoll.GetLaneState(lane);
            LaneProcessingState next = current.GetNextState();
            // The Overriden (user) flag is added to the stored state, but the event reports next
            // without it. The event is raised only if the ticket accepts the change.
            if (CurrentRoll.ChangeLaneState(lane, current.GetNextState() | LaneProcessingState.Overriden, true)) {
                StateChanged(new StateChangedEventArgs(lane, current, next));
            }
        }
        /// <summary>
        /// Looked up from the settings registry on each access rather than cached.
        /// </summary>
        private static IRollManagementSettings m_RollManagementSettings { get { return ServiceExtensions.Settings[SettingsType.RollManagement] as IRollManagementSettings; } }
    }
    static class IRollTicketExtension {
        /// <summary>
        /// A null ticket counts as not editable. Only the Pending, InProduction and Paused states allow
        /// editing.
        /// </summary>
        public static bool IsEditable(this IRollTicket concrete) {
            if (concrete == null) {
                return false;
            }
            RollState state = concrete.State;
            return state == RollState.InProduction || state == RollState.Paused || state == RollState.Pending;
        }
    }
}
