/*
 * Provides a WPF window for browsing roll tickets from the configured sources, moving selected
 * rolls between state queues, and loading or unloading a roll. Picking a source through
 * SelectedResource runs ChangeSource, which resets the queue properties and file-watcher
 * subscriptions and then rewires them for the archive, rewinder or press source kind. Each command
 * is gated by CanExecuteProxy together with the m_ButtonsLocked flag. Every load ends in
 * PrepareLoadingRoll, reached through LoadOfflineRoll from LoadRoll and PrepareRollLoad, or
 * directly on the single-lane barcode and lane-selection paths. PrepareLoadingRoll stores the
 * pending lanes and options, may first move the roll to another queue and wait for
 * OnCollectionChanged to see it arrive, and then RequestLoadingRoll raises RollLoadRequested.
 * Closing never destroys the window; Hide only clears UserInteractionEnabled, and a 500 ms timer
 * refreshes the production list while the window is visible.
 */
using NLog;
using JalbeNix;
using JalbeNix.QLink;
using JalbeNix.QLink.RollManagement;
using JalbeNix.QLink.Services;
using JalbeNix.QLink.UI;
using JalbeNix.ServiceRegistry;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Enums.Extensions;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.QLink;
using TubeSystem.Objects.Orders;
using TubeSystem.Workflow.DirectoryQueues;
using TubeWpfControls.Commands;
using TubeWpfControls.Utilities;

namespace JalbeNix.QLink.UI
{
    /// <summary>
    /// Interaction logic for RollManagementWindow.xaml
    /// </summary>
    public partial class RollManagementWindow : System.Windows.Window, INotifyPropertyChanged
    {
        /// <summary>
        /// PropertyChanged starts with an empty anonymous handler that can never be removed, so it
        /// can be invoked here without a null check.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

        static private NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Starts true, is set true by OnFileWatcherChanged and is cleared after each successful
        /// ChangeRollState; CanChangeRollState requires it, so after a move the state-change
        /// commands stay disabled until the file watcher reports a change in the selected queue.
        /// </summary>
        private bool fileListChanged = true;
        /// <summary>
        /// Defaults to RollTicket.Empty so CurrentRoll is never null at start; several methods call
        /// CurrentRoll.IsSameRollAs and CurrentRoll.IsEmpty without checking for null.
        /// </summary>
        public static readonly DependencyProperty CurrentRollProperty = DependencyProperty.Register("CurrentRoll", typeof(IRollTicket), typeof(RollManagementWindow), new PropertyMetadata(RollTicket.Empty));
        /// <summary>
        /// Registered under the name "Final", which is the name bindings see, and backs the Final
        /// property; it is set from the sealed or finished queue of the selected source and stays
        /// null for an archive source.
        /// </summary>
        public static readonly DependencyProperty SealedProperty = DependencyProperty.Register("Final", typeof(WatchingDirectoryQueue), typeof(RollManagementWindow), new PropertyMetadata((PropertyChangedCallback)null));
        /// <summary>
        /// Set only for a press source; the archive and rewinder setups leave it null after
        /// ResetQueueHandling.
        /// </summary>
        public static readonly DependencyProperty SkippedProperty = DependencyProperty.Register("Skipped", typeof(WatchingDirectoryQueue), typeof(RollManagementWindow), new PropertyMetadata((PropertyChangedCallback)null));
        /// <summary>
        /// Registered under the name "Deleted" and backs the Deleted property; ChangeRollState asks
        /// for confirmation before moving rolls into a queue whose LinkedState is Deleted.
        /// </summary>
        public static readonly DependencyProperty RemovedProperty = DependencyProperty.Register("Deleted", typeof(WatchingDirectoryQueue), typeof(RollManagementWindow), new PropertyMetadata((PropertyChangedCallback)null));
        /// <summary>
        /// Registered as "Mode" with a Viewer default; the constructor overwrites it from settings,
        /// and in Viewer mode CanChangeRollState always returns false.
        /// </summary>
        public static readonly DependencyProperty ViewOnlyProperty = DependencyProperty.Register("Mode", typeof(QLinkOperationMode), typeof(RollManagementWindow), new PropertyMetadata(QLinkOperationMode.Viewer));
        /// <summary>
        /// Set true by EnableUserInteraction and false by Hide; this flag, not the window's
        /// Visibility, is what Hide changes.
        /// </summary>
        public static readonly DependencyProperty UserInteractionEnabledProperty = DependencyProperty.Register("UserInteractionEnabled", typeof(bool), typeof(RollManagementWindow), new PropertyMetadata(false));

        public IRollTicket CurrentRoll
        {
            get
            {
                return (IRollTicket)GetValue(RollManagementWindow.CurrentRollProperty);
            }
            set
            {
                SetValue(RollManagementWindow.CurrentRollProperty, value);
            }
        }

        public WatchingDirectoryQueue Final
        {
            get
            {
                return (WatchingDirectoryQueue)GetValue(RollManagementWindow.SealedProperty);
            }
            set
            {
                SetValue(RollManagementWindow.SealedProperty, value);
            }
        }

        public WatchingDirectoryQueue Skipped
        {
            get
            {
                return (WatchingDirectoryQueue)GetValue(RollManagementWindow.SkippedProperty);
            }
            set
            {
                SetValue(RollManagementWindow.SkippedProperty, value);
            }
        }

        public WatchingDirectoryQueue Deleted
        {
            get
            {
                return (WatchingDirectoryQueue)GetValue(RollManagementWindow.RemovedProperty);
            }
            set
            {
                SetValue(RollManagementWindow.RemovedProperty, value);
            }
        }

        public QLinkOperationMode Mode
        {
            get
            {
                return (QLinkOperationMode)GetValue(RollManagementWindow.ViewOnlyProperty);
            }
            set
            {
                SetValue(RollManagementWindow.ViewOnlyProperty, value);
            }
        }

        public bool UserInteractionEnabled
        {
            get
            {
                return (bool)GetValue(RollManagementWindow.UserInteractionEnabledProperty);
            }
            set
            {
                SetValue(RollManagementWindow.UserInteractionEnabledProperty, value);
            }
        }

        /// <summary>
        /// Receives the selected queue items; a null or empty list makes LoadRoll use the selected
        /// production roll instead.
        /// </summary>
        public RelayCommand<IList> LoadRollCommand { get; private set; }
        public RelayCommand<RollTicket> UnloadRollCommand { get; private set; }
        public RelayCommand<WatchingDirectoryQueue> ChangeRollStateCommand { get; private set; }
        public ActionCommand EnableBarcodeInputCommand { get; private set; }
        public ActionCommand CommandClose { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        /// <summary>
        /// Raised with the roll and two flags: ChangeRollState passes true, true before moving a
        /// loaded roll, and UnloadRoll passes false, true for a manual unload.
        /// </summary>
        public event Action<IRollTicket, bool, bool> RollUnload = delegate { };
        /// <summary>
        /// The default handler returns false, so with no subscriber every load request resets
        /// CurrentRoll to Empty; with several subscribers the invocation returns the result of the
        /// last one added.
        /// </summary>
        public event RollLoadDelegate RollLoadRequested = delegate { return false; };
        public event Action<RollTicket> SwitchToOnlineEvent = delegate { };

        public delegate bool RollLoadDelegate(RollPreparation rollPreparation);

        /// <summary>
        /// Read once when the window is built; the constructor applies three of its values to
        /// QueueRolls and then follows its PropertyChanged event.
        /// </summary>
        private IRollManagementSettings m_RollManagementSettings = ServiceRegistry.ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.RollManagement] as IRollManagementSettings;

        /// <summary>
        /// Online Interaction Notification Service
        /// </summary>
        private IQLinkConnectNotificationService m_QLinkConnectService = (IQLinkConnectNotificationService)ServiceRegistry.ServiceExtensions.Services[TubeContracts.Infrastructure.ServiceType.QLinkConnect];

        /// <summary>
        /// Used only to show the lane selection view when a multi-lane roll must be split.
        /// </summary>
        private IMVVMService m_MVVMService = ServiceRegistry.ServiceExtensions.Services[ServiceType.MVVM] as ServiceRegistry.IMVVMService;

        /// <summary>
        /// Started by the constructor with a 500 ms interval and never stopped here, since the
        /// window is hidden rather than closed.
        /// </summary>
        private DispatcherTimer updateProductionRollTimer = new DispatcherTimer();

        /// <summary>
        /// The order matters: Mode, config and CurrentRoll are set before SetQueues selects a
        /// source, because source selection reads the settings and fills the queue properties that
        /// bindings will read. DataContext and the commands are set before InitializeComponent; the
        /// command properties raise no change notification, so they must exist when bindings first
        /// evaluate.
        /// </summary>
        public RollManagementWindow(RollManagementConfiguration config)
        {
            this.Mode = this.m_RollManagementSettings.Mode;
            this.m_Config = config;
            this.CurrentOnlineArticle = this.m_Config.JobInfo;
            this.CurrentRoll = config.LoadedRoll;
            this.SetQueues(this.m_Config.RollTicketSources);
            this.DataContext = this;

            // An online roll is loaded when the list is empty and a queue roll otherwise; both
            // checks pass through CanExecuteProxy so a pending delete confirmation disables them.
            this.LoadRollCommand = new RelayCommand<IList>(p => this.LoadRoll(p), p => this.CanExecuteProxy(this.CanLoadRoll(p)));
            this.UnloadRollCommand = new RelayCommand<RollTicket>(p => this.UnloadRoll(), p => this.CanExecuteProxy(this.CanUnloadRoll()));
            this.ChangeRollStateCommand = new RelayCommand<WatchingDirectoryQueue>(p => this.ChangeRollState(p), p => this.CanExecuteProxy(this.CanChangeRollState(p)));
            // Barcode input is offered only when the configuration allows some roll-info input
            // mode.
            this.EnableBarcodeInputCommand = new ActionCommand(this.EnableBarcodeInput, p => this.CanExecuteProxy(this.m_Config.RollInfoInputMode != QLinkExpressionInputMode.None));
            // Close only clears UserInteractionEnabled through Hide; the window object stays
            // alive.
            this.CommandClose = new ActionCommand(p => this.Hide(), p => this.CanExecuteProxy(true));

            // Named controls such as QueueRolls and ProductionRolls exist only after this call, so
            // their event wiring and settings follow it.
            this.InitializeComponent();

            // The two selection handlers keep at most one of the two lists selected, which is what
            // CanLoadRoll relies on to tell an online load from an offline one.
            this.QueueRolls.SelectionChanged += QueueRolls_SelectionChanged;
            this.ProductionRolls.SelectionChanged += ProductionRolls_SelectionChanged;

            if (m_QLinkConnectService != null)
            {
                // Load requests from the connect service always ask for all lanes; PrepareRollLoad
                // marshals to the UI thread, so the service may call from any thread and still
                // gets the bool result back.
                m_QLinkConnectService.LoadRollRequest += (string id, string name) => { return this.PrepareRollLoad(id, name, TubeContracts.Inspection.LaneType.All); };
            }

            updateProductionRollTimer.Interval = TimeSpan.FromMilliseconds(500);
            updateProductionRollTimer.Tick += UpdateProductionRollTimer_Tick;
            updateProductionRollTimer.Start();

            // Applies the current grouping, filter and context-menu settings once; the handler
            // subscribed next keeps them in sync afterwards.
            QueueRolls.GroupingEnabled = this.m_RollManagementSettings.GroupingEnabled;
            QueueRolls.FilterEnabled = this.m_RollManagementSettings.FilterEnabled;
            QueueRolls.ShowContextMenu = this.m_RollManagementSettings.ShowContextMenu;
            this.m_RollManagementSettings.PropertyChanged += RollManagementWindow_PropertyChanged;
        }

        /// <summary>
        /// Mirrors the three settings onto QueueRolls as they change; changes to any other setting
        /// name are ignored.
        /// </summary>
        private void RollManagementWindow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IRollManagementSettings.GroupingEnabled):
                    this.QueueRolls.GroupingEnabled = this.m_RollManagementSettings.GroupingEnabled;
                    break;
                case nameof(IRollManagementSettings.FilterEnabled):
                    this.QueueRolls.FilterEnabled = this.m_RollManagementSettings.FilterEnabled;
                    break;
                case nameof(IRollManagementSettings.ShowContextMenu):
                    this.QueueRolls.ShowContextMenu = this.m_RollManagementSettings.ShowContextMenu;
                    break;
            }
        }

        /// <summary>
        /// Refreshes the queue list each time the window is activated, so the operator sees the
        /// current directory contents on return.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            this.QueueRolls.RefreshItemsSource();
            base.OnActivated(e);
        }

        /// <summary>
        /// A null roll, or one that is the same as the current roll, leaves CurrentRoll untouched;
        /// only a different roll replaces it, and interaction is then enabled and the window
        /// brought to the front.
        /// </summary>
        public void EnableUserInteraction(IRollTicket currentRoll)
        {
            /* update the selection, but don't always set the current roll
            to the loaded roll or the selected Roll.
            Some one who hit the button twice will get a empty roll!
            */

            if (currentRoll != null && !this.CurrentRoll.IsSameRollAs(currentRoll))
                this.CurrentRoll = currentRoll;

            this.UserInteractionEnabled = true;
            Activate();
        }

        /// <summary>
        /// Moves the given roll into the Final queue by searching all configured sources for it;
        /// returns false when no non-archive source contains the roll or the move fails.
        /// </summary>
        public bool Finish(IRollTicket roll)
        {
            return this.ChangeRollState(this.Final, roll);
        }

        /// <summary>
        /// Refreshing runs only while the window is visible and the online article reports tube
        /// scan in production, so the production list is not redrawn while it cannot be seen.
        /// </summary>
        private void UpdateProductionRollTimer_Tick(object sender, EventArgs e)
        {
            if ((this.Visibility == System.Windows.Visibility.Visible) && this.CurrentOnlineArticle.IsTubeScanInProduction)
            {
                // Weird behaviour of the WPF data control requires use of the hacky NotifyOnTargetUpdated
                this.ProductionRolls.GetBindingExpression(ItemsControl.ItemsSourceProperty)?.UpdateTarget();
                // Forces the view to re-read the items after the binding target has been updated.
                this.ProductionRolls.Items.Refresh();
            }
        }

        /// <summary>
        /// Returns true when the roll was found, whether or not it needed loading, and false after
        /// reporting that it was not found. Lookup first tries the selected queue by ID and then
        /// all sources with the machine name and Mode; any exception during lookup or loading is
        /// swallowed and ends in the same not-found message.
        /// </summary>
        private bool PrepareRollLoad(string rollID, string inspectionMachineName, LaneType lanesToLoad)
        {
            // Called from the connect service off the UI thread; Invoke blocks until the UI thread
            // has run the method and captured its result, so the caller still gets a real answer.
            if (!Dispatcher.CheckAccess())
            {
                bool result = false;
                Dispatcher.Invoke(new Func<bool>(() => result = this.PrepareRollLoad(rollID, inspectionMachineName, lanesToLoad)));
                return result;
            }

            IRollTicket ticket = null;
            try
            {
                // With no selected queue this yields null and the lookup falls through to the full
                // source search.
                ticket = this.SelectedRollTicketQueue?[rollID];
                if (ticket == null)
                {
                    ticket = this.m_QLinkRollTicketQueues.GetRollTicket(rollID, inspectionMachineName, Mode);
                }

                // We found someone)
                if (ticket != null)
                {
                    // A roll that is already current is not loaded again, but the method still
                    // reports success.
                    if (!ticket.IsSameRollAs(this.CurrentRoll))
                    {
                        this.LoadOfflineRoll(ticket, lanesToLoad);
                    }
                    return true;
                }
            }
            catch { }
            new InteractionWindow(string.Format(JalbeNix.QLink.Resources.Translations.ROLL_NOT_FOUND, rollID)).Show();
            // The machine part is appended only when a name was given, so a barcode lookup with an
            // empty name logs just the roll ID.
            log.Warn("Roll {0}{1} could not be found.", rollID, string.IsNullOrWhiteSpace(inspectionMachineName) ? string.Empty : " from machine '" + inspectionMachineName + "'");
            return false;
        }

        /// <summary>
        /// Two barcode paths: with single-lane processing a modal window returns a ticket and lanes
        /// that go straight to PrepareLoadingRoll in single-lane mode; otherwise the production
        /// service reads the barcode and the roll goes through PrepareRollLoad with no machine
        /// name.
        /// </summary>
        private void EnableBarcodeInput(object obj)
        {
            if (this.m_RollManagementSettings.SingleLaneProcessing)
            {
                var laneSelectionWindow = new QLinkLaneBarcodeWindow(this.m_QLinkRollTicketQueues);

                // Having the barcode window not as modal causes conflicts between preparegloating and the search.
                if (laneSelectionWindow.ShowDialog() is true)
                {
                    // Result carries both the chosen ticket and the lane value that LaneType.Get
                    // turns into the lanes to load.
                    var (rollTicket, lanes) = laneSelectionWindow.Result;

                    this.PrepareLoadingRoll(LaneType.Get(lanes), rollTicket, true);
                }
            }
            else
            {
                // The last argument is true only in NormalBarcodes mode; when no roll is
                // recognised nothing happens and no message is shown.
                if (this.m_QLinkProductionService.TryGetRollAndLanesByBarcode(out string productionRollID,
                                                                              out int lanes,
                                                                              this.Mode == QLinkOperationMode.NormalBarcodes))
                {
                    this.PrepareRollLoad(productionRollID, string.Empty, LaneType.Get(lanes));
                }
            }
        }
        /// <summary>
        /// The backing field is set directly, without a change notification, before
        /// SelectedResource is assigned, because the SelectedResource setter reads Queues when it
        /// has to fall back to the first source.
        /// </summary>
        private void SetQueues(IRollTicketSources rollTicketQueues)
        {
            this.m_QLinkRollTicketQueues = rollTicketQueues;
            this.SelectedResource = this.GetLastSelectedSource(rollTicketQueues.Sources);
        }

        /// <summary>
        /// Returns null only for an empty list. A saved name is matched ignoring case, and the last
        /// source is used when no name is saved or none matches; for sources A and B, a saved "a"
        /// gives A and a saved "c" gives B.
        /// </summary>
        private RollTicketSource GetLastSelectedSource(IList<RollTicketSource> sources)
        {
            if (sources.Count == 0)
                return null;

            if (!string.IsNullOrEmpty(this.m_RollManagementSettings.LastSelectedRollTicketSource))
            {
                var lastSelectedSource = sources.FirstOrDefault(s => s.Name.Equals(this.m_RollManagementSettings.LastSelectedRollTicketSource, StringComparison.InvariantCultureIgnoreCase));
                if (lastSelectedSource != null)
                    return lastSelectedSource;
            }

            return sources.Last();
        }

        /// <summary>
        /// ResetQueueHandling runs first so no handler stays on the previous source's queues; a
        /// SourceKind not handled below leaves the queue properties reset. The chosen name is saved
        /// so GetLastSelectedSource can restore it next time.
        /// </summary>
        private void ChangeSource(RollTicketSource source)
        {
            this.ResetQueueHandling();

            switch (source.Info.SourceKind)
            {
                case SourceKind.Archive:
                    {
                        this.SetUpStandAloneQueue(source);
                        break;
                    }
                case SourceKind.Rewinder:
                    {
                        this.SetUpRewinderTicketSystem(source);
                        break;
                    }
                case SourceKind.Press:
                    {
                        this.SetUpMailFileSystem(source);
                        break;
                    }
            }

            this.m_RollManagementSettings.LastSelectedRollTicketSource = source.Name;
        }

        /// <summary>
        /// For a press source the pending queue is the one shown, the file-watcher subscription
        /// sits on the composite queue object, and the production, sealed, skipped and deleted
        /// queues are all exposed.
        /// </summary>
        private void SetUpMailFileSystem(RollTicketSource source)
        {
            EditorRollTicketQueues queue = (EditorRollTicketQueues)source.Queue;

            queue.FileWatcherChanged += this.OnFileWatcherChanged;
            this.SelectedRollTicketQueue = queue.Pending;
            this.SelectedBrowsableQueues = queue.BrowsableQueues;
            this.LocalProductionQueue = queue.Production;
            this.Final = queue.Sealed;
            this.Skipped = queue.Skipped;
            this.Deleted = queue.Deleted;
            this.CurrentRollTicketQueues = (WatchingRollTicketQueues)source.Queue;
        }

        /// <summary>
        /// For a rewinder source the sealed queue is the one shown and carries the file-watcher
        /// subscription; Skipped and LocalProductionQueue are not set.
        /// </summary>
        private void SetUpRewinderTicketSystem(RollTicketSource source)
        {
            RewinderRollTicketQueues queue = (RewinderRollTicketQueues)source.Queue;

            this.SelectedRollTicketQueue = queue.Sealed;
            this.SelectedRollTicketQueue.FileWatcherChanged += this.OnFileWatcherChanged;
            this.SelectedBrowsableQueues = queue.BrowsableQueues;
            this.Final = queue.Finished;
            this.Deleted = queue.Deleted;
            this.CurrentRollTicketQueues = (WatchingRollTicketQueues)source.Queue;
        }

        /// <summary>
        /// An archive source is a single directory queue with no composite object, so
        /// CurrentRollTicketQueues is null and the Final, Skipped and Deleted targets stay null.
        /// </summary>
        private void SetUpStandAloneQueue(RollTicketSource source)
        {
            this.SelectedRollTicketQueue = ((WatchingDirectoryQueue)source.Queue);
            this.SelectedRollTicketQueue.FileWatcherChanged += this.OnFileWatcherChanged;
            this.CurrentRollTicketQueues = null;
        }

        /// <summary>
        /// Removes the file-watcher handler from both the composite queues and the selected queue,
        /// since either may carry it depending on the source kind. The SelectedRollTicketQueue
        /// setter ignores null, so the previous queue stays selected, with its content handler
        /// attached, until ChangeSource assigns a new one.
        /// </summary>
        private void ResetQueueHandling()
        {
            // FileWatcher get disposed on this event
            if (this.CurrentRollTicketQueues != null)
            {
                this.CurrentRollTicketQueues.FileWatcherChanged -= this.OnFileWatcherChanged;
                this.CurrentRollTicketQueues = null;
            }
            if (this.SelectedRollTicketQueue != null)
            {
                this.SelectedRollTicketQueue.FileWatcherChanged -= this.OnFileWatcherChanged;
                this.SelectedRollTicketQueue = null;
            }

            this.SelectedBrowsableQueues = null;
            this.Final = null;
            this.Skipped = null;
            this.Deleted = null;
        }

        /// <summary>
        /// Null or empty tickets are ignored. Lanes are chosen only in NormalBarcodes mode with
        /// single-lane processing and a roll with more than one lane; for example, a one-lane roll
        /// in that mode goes straight to the all-lanes branch.
        /// </summary>
        private void LoadOfflineRoll(IRollTicket roll, LaneType lanesToLoad)
        {
            if (roll == null || roll.IsEmpty)
                return;

            if (this.Mode == QLinkOperationMode.NormalBarcodes && this.m_RollManagementSettings.SingleLaneProcessing && roll.RepeatConfig.LaneCount > 1)
            {
                // A specific lane set skips the dialog; None or All opens the lane selection view,
                // and loading continues asynchronously in OnLanesConfirmed.
                if (lanesToLoad != LaneType.None && lanesToLoad != LaneType.All)
                {
                    this.PrepareLoadingRoll(lanesToLoad, roll, true);
                }
                else
                {
                    var viewModel = new QLinkLaneSelectionViewModel(roll);
                    viewModel.Confirmed += this.OnLanesConfirmed;
                    this.m_MVVMService.OneTimeShow<QLinkLaneSelectionView>(viewModel, true);
                }
            }
            else
            {
                // Every bit of the lane value is set and single-lane mode is off when the roll is
                // loaded without lane selection.
                this.PrepareLoadingRoll((LaneType)uint.MaxValue, roll, false);
            }
        }

        /// <summary>
        /// Unsubscribes first so each dialog completes at most one load; single-lane mode is on
        /// unless the operator chose all lanes.
        /// </summary>
        private void OnLanesConfirmed(QLinkLaneSelectionViewModel vm)
        {
            vm.Confirmed -= this.OnLanesConfirmed;

            this.PrepareLoadingRoll((LaneType)vm.LanesToLoad, vm.Roll, vm.LanesToLoad != LaneType.All);
        }

        /// <summary>
        /// LaneType.None aborts without hiding the window. The pending fields are written before
        /// any move because RequestLoadingRoll reads them, including when it is called later from
        /// OnCollectionChanged; a newer request overwrites them.
        /// </summary>
        private void PrepareLoadingRoll(LaneType lanesToLoad, IRollTicket roll, bool singleLaneMode)
        {
            if (lanesToLoad == LaneType.None)
                return;

            this.m_PendingLanesToLoad = lanesToLoad;
            // The inverted flag is read from the rewinder settings at this moment, not when the
            // roll actually loads.
            this.m_PendingInverted = QLinkRewinderSettings.LoadRollInverted;
            this.m_PendingRollTicket = roll;
            this.m_PendingSingleLaneMode = singleLaneMode;

            // In Normal mode a roll that is neither in production nor pending is, after a yes from
            // the operator, moved to Pending first; in NormalBarcodes mode a roll in production is
            // moved to Sealed without a question.
            bool moveRequested = false;
            if (this.Mode == QLinkOperationMode.Normal &&
                !roll.IsInProduction &&
                roll.State != RollState.Pending)
            {
                moveRequested = this.MoveRollToQueue(roll, RollState.Pending, string.Format(JalbeNix.QLink.Resources.Translations.ROLL_LOAD_NOTFROMPENDING, roll.RollID));
            }
            else if (this.Mode == QLinkOperationMode.NormalBarcodes && roll.State == RollState.InProduction)
            {
                moveRequested = this.MoveRollToQueue(roll, RollState.Sealed);
            }

            // When no move was started, because none was needed, the operator said no, there was
            // no target queue or the move failed, the roll is loaded immediately; otherwise
            // loading waits for the roll to appear in the target queue.
            if (!moveRequested)
            {
                this.RequestLoadingRoll(roll);
            }

            this.Hide();
        }

        /// <summary>
        /// RollLoadRequested decides whether the load succeeded: false resets CurrentRoll to Empty
        /// and true makes the roll current.
        /// </summary>
        private void RequestLoadingRoll(IRollTicket roll)
        {
            // Make sure the Call shows it => always a new object.
            if (!this.RollLoadRequested.Invoke(new RollPreparation(roll,
                                                                                      this.m_PendingLanesToLoad,
                                                                                      this.m_PendingInverted,
                                                                                      this.m_PendingSingleLaneMode)))
            {
                this.CurrentRoll = RollTicket.Empty;
                return;
            }

            this.CurrentRoll = roll;
        }

        /// <summary>
        /// The target queue comes from the selected source's queue when it can look up a queue by
        /// state; without one the method returns false. A null question skips the prompt.
        /// </summary>
        private bool MoveRollToQueue(IRollTicket roll, RollState destState, string question = null)
        {
            WatchingDirectoryQueue destQueue = (this.m_SelectedResource.Queue as IGetContainingQueue)?.GetQueue(destState);

            if (destQueue != null)
            {
                if (question == null || Brilato.Core.nqMessageBox.Show(question, Brilato.Core.nqMessageBox.nqMessageBoxButton.YesNo, true) == System.Windows.Forms.DialogResult.Yes)
                {
                    // Subscribes before the move so the arrival event of the moved roll cannot be
                    // missed, and removes the handler again if the move fails.
                    destQueue.CollectionChanged += this.OnCollectionChanged;
                    if (!this.CurrentRollTicketQueues.ChangeRollState(destQueue, roll))
                    {
                        destQueue.CollectionChanged -= this.OnCollectionChanged;
                        return false;
                    }
                    // On success the target queue becomes the displayed queue, which also moves
                    // the content subscription and recomputes the space figures.
                    this.SelectedRollTicketQueue = destQueue;

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only added items matter; an event with no new items, such as a pure removal, is ignored.
        /// The first added ticket matching the pending roll is loaded as the new object from the
        /// target queue, and the handler then detaches from that queue.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems == null)
                return;

            foreach (var item in e.NewItems)
            {
                if (item is IRollTicket newRoll && newRoll.IsSameRollAs(this.m_PendingRollTicket))
                {
                    this.RequestLoadingRoll(newRoll);
                    this.Hide();
                    ((WatchingDirectoryQueue)sender).CollectionChanged -= this.OnCollectionChanged;
                }
            }
        }

        /// <summary>
        /// Raises the online switch only for a different roll and makes it current; the window is
        /// hidden in either case.
        /// </summary>
        private void RaiseGoOnlineEvents(RollTicket roll)
        {
            if (!this.CurrentRoll.IsSameRollAs(roll))
            {
                this.SwitchToOnlineEvent(roll);
                this.CurrentRoll = roll;
            }
            Hide();
        }

        /// <summary>
        /// The hash identifies which queue's watcher fired, and only a change in the currently
        /// selected queue counts. InvalidateRequerySuggested makes WPF re-query CanExecute so the
        /// state-change commands can re-enable.
        /// </summary>
        private void OnFileWatcherChanged(int hash, int count)
        {
            if (this.m_SelectedRollTicketQueue.GetHashCode() == hash)
            {
                this.fileListChanged = true;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Lets the operator drag the window by holding the left mouse button anywhere on it.
        /// </summary>
        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// A negative index means the selection was cleared, often by the other handler, and must
        /// not clear the production list in turn.
        /// </summary>
        private void QueueRolls_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.QueueRolls.SelectedIndex < 0)
                return;
            this.ProductionRolls.SelectedIndex = -1;
        }

        private void ProductionRolls_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.ProductionRolls.SelectedIndex < 0)
                return;
            this.QueueRolls.SelectedIndex = -1;
        }

        /// <summary>
        /// Locking makes CanExecuteProxy return false for every command until UnlockButtons runs.
        /// </summary>
        private void LockButtons()
        {
            this.m_ButtonsLocked = true;
        }

        private void UnlockButtons()
        {
            this.m_ButtonsLocked = false;
        }

        /// <summary>
        /// The selection is copied first because moving rolls changes the queue and its selection.
        /// A delete asks for confirmation and locks the buttons until the confirm callback, through
        /// ChangeMultipleRollsState, or the cancel callback unlocks them; for example, three
        /// selected rolls show the multiple-roll text with 3, and one roll shows the single text
        /// with that roll.
        /// </summary>
        private void ChangeRollState(WatchingDirectoryQueue target)
        {
            ArrayList rolls = new ArrayList(this.QueueRolls.SelectedItems);

            if (target.LinkedState == RollState.Deleted)
            {
                int nofRolls = this.QueueRolls.SelectedItems.Count;
                (new InteractionWindow(nofRolls > 1 ? string.Format(JalbeNix.QLink.Resources.Translations.DELETEMULTIPLEROLL, nofRolls) : string.Format(JalbeNix.QLink.Resources.Translations.DELETEROLL, rolls[0]), () => this.ChangeMultipleRollsState(target, rolls), this.UnlockButtons)).Show();
                this.LockButtons();
            }
            else
            {
                this.ChangeMultipleRollsState(target, rolls);
            }
        }

        /// <summary>
        /// Each roll is moved through the current composite queues; a failed move shows its own
        /// message and the loop goes on with the next roll. The buttons are unlocked once all rolls
        /// have been tried.
        /// </summary>
        private void ChangeMultipleRollsState(WatchingDirectoryQueue target, ArrayList rolls)
        {
            foreach (RollTicket roll in rolls)
            {
                this.ChangeRollState(this.m_CurrentWatchingTicketQueues, target, roll);
            }
            this.UnlockButtons();
        }

        /// <summary>
        /// Searches every configured source except archives for the first one that holds the roll
        /// and can change roll states; returns false when no such source is found.
        /// </summary>
        private bool ChangeRollState(WatchingDirectoryQueue target, IRollTicket roll)
        {
            foreach (RollTicketSource source in this.m_Config.RollTicketSources.Sources)
            {
                if (source.Info.SourceKind != SourceKind.Archive && source.Queue.Contains(roll))
                {
                    WatchingRollTicketQueues queue = source.Queue as WatchingRollTicketQueues;
                    if (queue != null)
                    {
                        return this.ChangeRollState(queue, target, roll);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A loaded roll is unloaded before the move is tried, so it stays unloaded even if the
        /// move then fails. A failed move shows a modal message and returns false.
        /// </summary>
        private bool ChangeRollState(WatchingRollTicketQueues source, WatchingDirectoryQueue target, IRollTicket roll)
        {
            int oldIndex = this.QueueRolls.SelectedIndex;
            RollState oldState = roll.State;

            // Make sure the roll is not loaded
            if (this.CurrentRoll.IsSameRollAs(roll))
            {
                this.RollUnload?.Invoke(roll, true, true);
                this.CurrentRoll = RollTicket.Empty;
            }

            if (!source.ChangeRollState(target, roll))
            {
                new InteractionWindow(string.Format("Could not change roll state '{0}' to '{1}' of roll '{2}'", oldState.GetDescription(), target.LinkedState.GetDescription(), roll)).ShowDialog();
                return false;
            }

            // Keeps the old list position when it is still in range, otherwise selects the first
            // item; for example, index 4 in a list that shrinks to 4 items fails 4 < 4, so index 0
            // is selected.
            if (oldIndex < this.QueueRolls.Items.Count && this.QueueRolls.Items.Count > 0)
            {
                this.QueueRolls.SelectedIndex = oldIndex;
            }
            else if (this.QueueRolls.Items.Count > 0)
            {
                this.QueueRolls.SelectedIndex = 0;
            }

            // Disables further state changes until the file watcher confirms the directory
            // changed.
            this.fileListChanged = false;

            return true;
        }

        /// <summary>
        /// All of these must hold: a target, a non-archive source, an accessible selected queue, at
        /// least one selected roll, a target different from the current queue, a current queue that
        /// is not InProduction, a file-list change since the last move, and a mode other than
        /// Viewer.
        /// </summary>
        private bool CanChangeRollState(WatchingDirectoryQueue target)
        {
            bool active = (target != null &&
                           this.m_SelectedResource != null &&
                           this.m_SelectedResource.Info.SourceKind != SourceKind.Archive &&
                           this.m_SelectedRollTicketQueue.Accessible &&
                           this.QueueRolls.SelectedItems.Count > 0 &&
                           target.LinkedState != this.m_SelectedRollTicketQueue.LinkedState &&   // Target is not where we came from
                           this.m_SelectedRollTicketQueue.LinkedState != RollState.InProduction &&
                           this.fileListChanged &&
                           this.Mode != QLinkOperationMode.Viewer);

            if (active)
            {
                // Sealing also needs the CanSeal setting and exactly one selected roll; for
                // example, two rolls with target Sealed give false even when CanSeal is true,
                // while two rolls with target Deleted give true.
                if (target.LinkedState != RollState.Sealed || this.m_RollManagementSettings.CanSeal)
                {
                    active = (this.QueueRolls.SelectedItems.Count == 1 && target.LinkedState == RollState.Sealed) || target.LinkedState != RollState.Sealed;
                }
                else
                {
                    active = false;
                }
            }

            return active;
        }

        /// <summary>
        /// With no queue items the selected production roll goes online; otherwise only the first
        /// item is loaded, always requesting all lanes.
        /// </summary>
        private void LoadRoll(IList p)
        {
            if (p == null || p.Count == 0)
            {
                if (this.ProductionRolls.SelectedItem is RollTicket roll)
                {
                    this.RaiseGoOnlineEvents(roll);
                }
            }
            else
            {
                this.LoadOfflineRoll(p[0] as RollTicket, TubeContracts.Inspection.LaneType.All);
            }
        }

        /// <summary>
        /// With no production selection, loading needs exactly one queue roll and an accessible
        /// queue. With a production selection, it needs that roll's unique ID to equal the online
        /// article's unique roll ID.
        /// </summary>
        private bool CanLoadRoll(IList rolls)
        {
            if (this.ProductionRolls.SelectedIndex < 0)
                return (rolls != null && rolls.Count == 1 && this.m_SelectedRollTicketQueue.Accessible && this.ProductionRolls.SelectedIndex < 0);

            if (this.ProductionRolls.SelectedIndex >= 0)
            {
                var roll = (RollTicket)this.ProductionRolls.SelectedItem;
                return (this.ProductionRolls.SelectedIndex >= 0 && roll.RollUniqueID == this.CurrentOnlineArticle.UniqueRollID);
            }
            return false;
        }

        /// <summary>
        /// Notifies subscribers with the current roll, logs the manual unload and clears
        /// CurrentRoll, which in turn disables the unload command.
        /// </summary>
        private void UnloadRoll()
        {
            this.RollUnload?.Invoke(this.CurrentRoll, false, true);
            log.Info(string.Format("Roll {0} manually unloaded", this.CurrentRoll));
            this.CurrentRoll = RollTicket.Empty;
        }

        private bool CanUnloadRoll()
        {
            return !this.CurrentRoll.IsEmpty;
        }

        /// <summary>
        /// Every command's CanExecute goes through here, so m_ButtonsLocked overrides whatever the
        /// specific check returned.
        /// </summary>
        private bool CanExecuteProxy(bool context = true)
        {
            return (!this.m_ButtonsLocked & context);
        }

        /// <summary>
        /// Declared without override, so it hides Window.Hide: calls through this class only clear
        /// UserInteractionEnabled and leave Visibility alone, while calls through a plain Window
        /// reference still reach Window.Hide.
        /// </summary>
        public void Hide()
        {
            this.UserInteractionEnabled = false;
        }

        /// <summary>
        /// Closing is always cancelled so the same window, its timer and its subscriptions stay
        /// alive for reuse.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }

        /// <summary>
        /// Same as OnPropertyChanged except for the empty-string default; used by the space
        /// properties below.
        /// </summary>
        private void NotifyPropertyChange([CallerMemberName] string propertyName = "") => this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Set in the constructor; Finish and ChangeRollState search its sources regardless of
        /// which source is selected.
        /// </summary>
        private RollManagementConfiguration m_Config;

        /// <summary>
        /// Online production Service
        /// </summary>
        private IQLinkProductionService m_QLinkProductionService => ServiceRegistry.ServiceExtensions.Services[ServiceType.QLinkProduction] as IQLinkProductionService;

        /// <summary>
        /// Looked up from the registry on each access; PrepareLoadingRoll reads LoadRollInverted
        /// from it.
        /// </summary>
        public static IQLinkRewinderSettings QLinkRewinderSettings => ServiceRegistry.ServiceExtensions.Settings[SettingsType.QLinkRewinder] as IQLinkRewinderSettings;

        /// <summary>
        /// Set once in the constructor from the configuration's job info; the timer and CanLoadRoll
        /// read it.
        /// </summary>
        public ProductionInfo CurrentOnlineArticle { get; }

        private WatchingRollTicketQueues m_CurrentWatchingTicketQueues;
        /// <summary>
        /// The composite queues of a press or rewinder source, or null for an archive source;
        /// ChangeMultipleRollsState reads the backing field directly.
        /// </summary>
        public WatchingRollTicketQueues CurrentRollTicketQueues
        {
            get => this.m_CurrentWatchingTicketQueues;
            private set
            {
                if (this.m_CurrentWatchingTicketQueues != value)
                {
                    this.m_CurrentWatchingTicketQueues = value;
                    OnPropertyChanged();
                }
            }
        }

        private WatchingDirectoryQueue[] m_SelectedBrowsableQueues;
        public WatchingDirectoryQueue[] SelectedBrowsableQueues
        {
            get => this.m_SelectedBrowsableQueues;
            private set
            {
                if (this.m_SelectedBrowsableQueues != value)
                {
                    this.m_SelectedBrowsableQueues = value;
                    OnPropertyChanged();
                }
            }
        }

        private WatchingDirectoryQueue m_SelectedRollTicketQueue;
        /// <summary>
        /// Assigning null is ignored. A new queue takes over the content-change handler from the
        /// old one, raises the change notification and recomputes the disk space figures.
        /// </summary>
        public WatchingDirectoryQueue SelectedRollTicketQueue
        {
            get => this.m_SelectedRollTicketQueue;
            set
            {
                if (value is null)
                {
                    return;
                }
                if (this.m_SelectedRollTicketQueue != value)
                {
                    if (this.m_SelectedRollTicketQueue != null)
                    {
                        this.m_SelectedRollTicketQueue.CollectionChanged -= OnQueueContentChanged;
                    }
                    this.m_SelectedRollTicketQueue = value;
                    this.m_SelectedRollTicketQueue.CollectionChanged += OnQueueContentChanged;
                    OnPropertyChanged();
                    this.UpdateSpace();
                }
            }
        }

        /// <summary>
        /// Recomputes only Occupied on each content change; Total and Available are refreshed only
        /// when a new queue is selected.
        /// </summary>
        private void OnQueueContentChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.UpdateOccupied(this.SelectedRollTicketQueue);
        }

        private WatchingDirectoryQueue m_LocalProductionQueue;
        public WatchingDirectoryQueue LocalProductionQueue
        {
            get => this.m_LocalProductionQueue;
            private set
            {
                if (this.m_LocalProductionQueue != value)
                {
                    this.m_LocalProductionQueue = value;
                    OnPropertyChanged();
                }
            }
        }

        private RollTicketSource m_SelectedResource;
        /// <summary>
        /// Null with no sources only clears SelectedSourceIsBrowsable and keeps the old value; null
        /// with sources falls back to the first source. A new value rewires the queues through
        /// ChangeSource, and only a non-archive source counts as browsable.
        /// </summary>
        public RollTicketSource SelectedResource
        {
            get => this.m_SelectedResource;
            set
            {
                if (this.m_SelectedResource != value)
                {
                    if (value == null && this.Queues.Sources.Count == 0)
                    {
                        this.SelectedSourceIsBrowsable = false;
                        return;
                    }
                    if (value == null)
                    {
                        value = this.Queues.Sources[0];
                    }
                    this.m_SelectedResource = value;
                    this.ChangeSource(value);
                    this.SelectedSourceIsBrowsable = value.Info.SourceKind != SourceKind.Archive;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Registered as "SelectedSourceIsBrowsable"; the field name is spelled as shown and must
        /// be used as is.
        /// </summary>
        public static readonly DependencyProperty SelectedSourceIsBrowasbleProperty = DependencyProperty.Register("SelectedSourceIsBrowsable", typeof(bool), typeof(RollManagementWindow), new PropertyMetadata(false));

        public bool SelectedSourceIsBrowsable
        {
            get => (bool)GetValue(SelectedSourceIsBrowasbleProperty);
            set => SetValue(SelectedSourceIsBrowasbleProperty, value);
        }

        private IRollTicketSources m_QLinkRollTicketQueues;
        /// <summary>
        /// Setting this does not select a new source; only SetQueues does that through
        /// SelectedResource.
        /// </summary>
        public IRollTicketSources Queues
        {
            get => this.m_QLinkRollTicketQueues;
            set
            {
                if (this.m_QLinkRollTicketQueues != value)
                {
                    this.m_QLinkRollTicketQueues = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Total and Available change only when the free-space query succeeds, otherwise the
        /// previous figures stay; Occupied is always recomputed for the selected queue.
        /// </summary>
        public void UpdateSpace()
        {
            WatchingDirectoryQueue queue = this.SelectedRollTicketQueue;

            if (queue != null)
            {
                if (AuxiliaryFunctions.IO.Directories.GetDirectoryFree(queue.Folder, out string drive, out long free, out long total))
                {
                    this.Total = total;
                    this.Available = free;
                }
                this.UpdateOccupied(queue);
            }
        }

        /// <summary>
        /// Sums RollSize over every ticket in the queue; for example, rolls of size 100, 200 and
        /// 300 give 600. An empty queue gives 0, and a null queue leaves Occupied unchanged.
        /// </summary>
        private void UpdateOccupied(WatchingDirectoryQueue queue)
        {
            if (queue != null)
            {
                long oc = 0;
                foreach (var rt in queue)
                {
                    oc += rt.RollSize;
                }
                this.Occupied = oc;
            }
        }

        /// <summary>
        /// Backing fields for the space figures; the setters raise a notification only when the
        /// value actually changes.
        /// </summary>
        long m_Occupied;
        long m_Available;
        long m_Total;

        public long Occupied
        {
            get { return m_Occupied; }
            set { if (value != this.m_Occupied) { this.m_Occupied = value; this.NotifyPropertyChange("Occupied"); } }
        }

        public long Available
        {
            get { return m_Available; }
            set { if (value != this.m_Available) { this.m_Available = value; this.NotifyPropertyChange("Available"); } }
        }

        public long Total
        {
            get { return m_Total; }
            set { if (value != this.m_Total) { this.m_Total = value; this.NotifyPropertyChange("Total"); } }
        }

        /// <summary>
        /// State of the last load request, written by PrepareLoadingRoll and read by
        /// RequestLoadingRoll; OnCollectionChanged matches arriving tickets against
        /// m_PendingRollTicket.
        /// </summary>
        LaneType m_PendingLanesToLoad;
        bool m_PendingInverted;
        IRollTicket m_PendingRollTicket;
        bool m_PendingSingleLaneMode;

        /// <summary>
        /// If true, buttons should be made unaccesable to the user to prevent simultaneous access to dataset.
        /// </summary>
        private bool m_ButtonsLocked;
    }
}
