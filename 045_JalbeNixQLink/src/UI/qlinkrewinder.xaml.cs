/*
 * Runs a window that shows a loaded roll's defect map for a rewinder. The operator can load and
 * unload rolls, sync the map to the machine position, step through defects and skip them, and the
 * window follows machine stop/start, waste rewinding and settings changes. A roll arrives through
 * the roll management window's load request: OnRollLoad has m_Client fill m_DefectsData and then
 * sets up rollMap. SyncRollMap pins a repeat as the sync point, moves m_DefectsData there and
 * raises TargetSynced. From then on m_DefectsData events and machine stop/start pick the defect to
 * show. Shared state lives in Synced, m_SelectedDefect, lastReachedSignalPosition and in rollMap
 * markers addressed by string name. OnClosing tears everything down only after ForceClose; any
 * other close just collapses the window.
 */
using AuxiliaryFunctions;
using Brilato.Core;
using Brilato.Core.SystemSettings;
using NLog;
using JalbeNix.QLink;
using JalbeNix.QLink.Resources;
using JalbeNix.QLink.Services;
using JalbeNix.QLink.UI;
using JalbeNix.QLink.UI.Settings.MVVM;
using JalbeNix.RollMap;
using JalbeNix.ServiceRegistry;
using JalbeNix.Signaling.Interface;
using JalbeNix.Utils;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Signals;
using TubeContracts.MVVM;
using TubeContracts.QLink;
using TubeContracts.Rollmap;
using TubeResources;
using TubeSystem;
using TubeSystem.Objects;
using TubeSystem.Objects.Orders;
using TubeSystem.Objects.RollMap;
using TubeSystem.Workflow.DirectoryQueues;
using TubeWpfControls;
using TubeWpfControls.Commands;
using TubeWpfControls.Extensions;
using TubeWpfControls.Utilities;
using CameraStripeInfo = TubeContracts.Hardware.CameraStripeInfo;
using CommandLineParser = AuxiliaryFunctions.CommandLineParser;

namespace JalbeNix.QLink.UI
{
    public partial class QLinkRewinder : CleanWindow, IDefectsPresenter, IQLinkRewinder, IService, INotifyPropertyChanged, IProvideRollInformation
    {
        /// <summary>
        /// Set only by ForceClose. While it is false, OnClosing cancels the close and collapses the
        /// window, so the instance and all its event subscriptions stay alive.
        /// </summary>
        private bool m_ForceClose;

        static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Raised by CollapseWindow after the window is collapsed. Starting with an empty lambda
        /// lets it be raised without a null check; the other events here are set up the same way.
        /// </summary>
        public event System.Action OnHide = () => { };

        /// <summary>
        /// Static, so a listener doesn't need this instance. Raised on every completed sync with
        /// the defects data, roll, sync repeat and orientation flags.
        /// </summary>
        public static event TargetSyncedEventHandler TargetSynced = (d, e) => { };

        /// <summary>
        /// Raised by OnRollLoad before CurrentRoll is assigned. A handler that reads CurrentRoll
        /// still sees RollTicket.Empty, because the previous roll has already been unloaded by
        /// then.
        /// </summary>
        public event Action<IRepeatConfig, bool> RollLoaded = (d, e) => { };
        /// <summary>
        /// Raised at the end of UnloadRoll, after CurrentRoll has been set back to
        /// RollTicket.Empty.
        /// </summary>
        public event Action RollUnloaded = () => { };

        /// <summary>
        /// Message form shown while a roll loads. CloseBusyWindow closes it, disposes it and sets
        /// it to null on every path out of OnRollLoad.
        /// </summary>
        private Form busyWindow;
        private RollManagementWindow rollManagement;
        private RewinderRollTicketSources rollTicketQueues;
        private DefectImageViewController m_ImageViewController;
        /// <summary>
        /// Written only by SyncRollMap. OnUserIOConversionServiceUserFormatChanged reads its
        /// SyncPosition to rebuild the displayed sync text.
        /// </summary>
        private IQLinkRewinderSyncInfo m_SyncInfo;
        /// <summary>
        /// Both view models are registered with the MVVM service in the constructor. The manual
        /// sync model's ManuallySynced event feeds SyncRollMap.
        /// </summary>
        private JalbeNix.QLink.UI.Settings.MVVM.SyncOptionsViewModel m_SyncOptions = new JalbeNix.QLink.UI.Settings.MVVM.SyncOptionsViewModel();
        private JalbeNix.QLink.UI.Settings.MVVM.ManualSyncPositionViewModel m_ManualSync = new Settings.MVVM.ManualSyncPositionViewModel();

        
        /// <summary>
        /// The default is RollTicket.Empty rather than null, so the code tests IsEmpty. The change
        /// callback also raises INotifyPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty CurrentRollProperty = DependencyProperty.Register(
            "CurrentRoll", typeof(IRollTicket), typeof(QLinkRewinder), new PropertyMetadata(RollTicket.Empty, CurrentRollPropertyChanged));

        /// <summary>
        /// Gates most commands and every sync that isn't forced. It is updated on the dispatcher
        /// from the production data stop/start event.
        /// </summary>
        public static readonly DependencyProperty MachineStoppedProperty = DependencyProperty.Register(
            "MachineStopped", typeof(bool), typeof(QLinkRewinder), new PropertyMetadata(false));

        /// <summary>
        /// The callback copies every new value into rollMap.ActiveLanes. The metadata flags make a
        /// change trigger measure, arrange and render.
        /// </summary>
        public static readonly DependencyProperty ActiveLanesProperty = DependencyProperty.Register(
            "ActiveLanes", typeof(int), typeof(QLinkRewinder), new FrameworkPropertyMetadata(1,
            FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange |
            FrameworkPropertyMetadataOptions.AffectsRender, ActiveLanesCallback));

        /// <summary>
        /// Computed only by SetSyncValidVisibility: Visible whenever that method has built a
        /// non-empty warning text.
        /// </summary>
        public static readonly DependencyProperty SyncValidVisibilityProperty = DependencyProperty.Register("SyncValidVisibility", typeof(Visibility), typeof(QLinkRewinder), new PropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty SyncValidationTextProperty = DependencyProperty.Register(
            "SyncValidationText", typeof(string), typeof(FrameworkElement), new PropertyMetadata(Translations.SYNC_NOT_VALID));

        /// <summary>
        /// Follows the WasteRewinderEnabled setting through SetWasteRewinderEnabled, at
        /// construction and on each activation.
        /// </summary>
        public static readonly DependencyProperty WasteRewinderVisibilityProperty = DependencyProperty.Register(
            "WasteRewinderVisibility", typeof(Visibility), typeof(QLinkRewinder), new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// True between the waste removal service's start and stop events.
        /// </summary>
        public static readonly DependencyProperty WasteRewinderRunningProperty = DependencyProperty.Register("WasteRewinderRunning", typeof(bool), typeof(QLinkRewinder), new PropertyMetadata(false));

        /// <summary>
        /// Ticks every 50 ms on the UI thread to refresh the signal count and position text.
        /// </summary>
        DispatcherTimer UIUpdateTimer = new DispatcherTimer();
        /// <summary>
        /// Red marker that holds the map position at the moment waste rewinding started.
        /// ShowWasteMarker sets it and ResetWasteMarkers reads it back and resets it.
        /// </summary>
        const string MARKERNAME_POSSTATIC = "POSITION_STATIC";

        /// <summary>
        /// Services and settings are looked up once, when the instance is built, and cast with
        /// 'as'. An entry that is missing or of another type leaves the field null.
        /// </summary>
        private IMVVMService m_MVVMService = ServiceExtensions.Services[ServiceType.MVVM] as IMVVMService;
        private IQLinkRewinderSettings m_QLinkRewinderSettings = ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.QLinkRewinder] as IQLinkRewinderSettings;
        private IWasteRemovalDetection m_WasteRemovalService = ServiceExtensions.Services[ServiceType.WasteRemovalDetection] as IWasteRemovalDetection;
        private IRollLengthVisualizingSettings m_RollLengthVisualizing = ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.RollLengthVisualizing] as IRollLengthVisualizingSettings;
        private IRollCounterReadService m_RollCounterReadService = ServiceExtensions.Services[ServiceType.RollCounter] as IRollCounterReadService;
        private RegistrationSettings m_RegistrationSettings = ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.Registration] as RegistrationSettings;
        private IInspectionService m_InspectionService = ServiceExtensions.Services[ServiceType.Inspection] as IInspectionService;
        private ICameraInfoService m_CameraInfoService = ServiceExtensions.Services[ServiceType.CameraInfo] as ICameraInfoService;
        private ISignalQueueSettings m_SignalQueueSettings = ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.SignalQueue] as ISignalQueueSettings;
        private IRollManagementSettings m_RollManagementSettings = ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.RollManagement] as IRollManagementSettings;
        private IIOControlSettings m_IOControlSettings = ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.IOControl] as IIOControlSettings;

        bool m_Synced;
        /// <summary>
        /// Static fields are initialized before any instance field initializer runs, so the
        /// registrar handed over here already exists even though it is declared below.
        /// </summary>
        protected RewinderDefectsData m_DefectsData = new RewinderDefectsData(defectPresentersRegistrarInstance);
        /// <summary>
        /// Shared by all instances. RollMapSetup makes rollMap its presenter.
        /// </summary>
        protected static DefectPresentersRegistrar defectPresentersRegistrarInstance = new DefectPresentersRegistrar();

        /// <summary>
        /// Repeat of the last signal started on the final stop pin; -1 means none. SyncRollMap
        /// resets it, and MachineStopStart uses it only when it is above 0, so repeat 0 also counts
        /// as none.
        /// </summary>
        int lastReachedSignalPosition = -1;
        /// <summary>
        /// Last defect chosen on the map. OnRollLoad replaces it with a fresh instance, and the
        /// command predicates read its DefectPosition.
        /// </summary>
        private SelectedDefect m_SelectedDefect = new SelectedDefect();
        private ISignalOutput m_SignalOutput = ServiceExtensions.Services[ServiceType.SignalOutput] as ISignalOutput;
        private ISignalQueue m_SignalQueue = ServiceExtensions.Services[ServiceType.SignalQueue] as ISignalQueue;

        private TubeContracts.Configuration.IPlacementSettings m_PlacementSettings = ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.Placement] as TubeContracts.Configuration.IPlacementSettings;

        /// <summary>
        /// Expression-bodied, so the service is looked up again on every access, unlike the fields
        /// above that are captured once.
        /// </summary>
        private IUserIOConversionService m_UserIOConversionService => ServiceExtensions.Services[ServiceType.UserIOConversion] as IUserIOConversionService;

        private IUISettings m_UISettings = ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.UI] as IUISettings;

        /// <summary>
        /// Also looked up on every access. It is read once when the roll management window is set
        /// up.
        /// </summary>
        private IQLinkSettings m_QLinkConfig => ServiceExtensions.Settings[TubeContracts.Configuration.SettingsType.QLink] as IQLinkSettings;

        private IQLinkSignalService m_QLinkSignalService = ServiceExtensions.Services[ServiceType.QLinkSignals] as IQLinkSignalService;

        /// <summary>
        /// Display text for the sync point. "-" means not synced, and the Synced setter puts it
        /// back on unsync.
        /// </summary>
        private string m_SyncPosition = "-";

        private IReferenceImageService m_ReferenceImageService = ServiceExtensions.Services[ServiceType.ReferenceImage] as IReferenceImageService;
        private IStatusMessageService m_StatusMessageService = ServiceExtensions.Services[ServiceType.StatusMessage] as IStatusMessageService;

        /// <summary>
        /// Created at the end of the constructor, after the image view controller exists, because
        /// it is handed that controller. It loads, saves and unloads rolls and shows defect images
        /// and the waste overlay.
        /// </summary>
        JalbeNix.QLink.Services.RollProtocollOfflineClient m_Client;

        public QLinkRewinder(bool machineStopped)
        {
            // XAML bindings resolve against the window's own properties and commands.
            DataContext = this;
            MachineStopped = machineStopped;
            // Commands are created before InitializeComponent. Their properties raise no change
            // notification, so bindings made while the XAML loads must find them already set.
            CommandsSetup();
            InitializeComponent();

            // Without a debugger the window is forced borderless and maximized at the origin. The
            // saved bounds are applied at the end of the constructor either way.
            if (!Debugger.IsAttached)
            {
                Left = 0;
                Top = 0;
                WindowStyle = WindowStyle.None;
                WindowState = WindowState.Maximized;
            }

            SetWasteRewinderEnabled();

            // Needs rollMap, which exists only after InitializeComponent.
            RollMapSetup();
            RollManagementWindowSetup();

            UIUpdateTimerSetup();

            // Must run before m_Client is created, since the client takes m_ImageViewController.
            ImageViewControllerSetup();


            Activated += QLinkRewinder_Activated;
            LocationChanged += OnLocationChanged;

            // Handlers are attached through Invoker casts. OnClosing builds the same casts to
            // detach them when the window is really closed.
            m_DefectsData.DefectReached += (Invoker<int>)new Action<int>(DefectReached);
            m_DefectsData.EndOfRollReached += (Invoker)new Action(defectsDataInstance_EndOfRollReached);
            m_DefectsData.Jumped += (Invoker<(double, double)>)new Action<(double, double)>(defectsDataInstance_Jumped);
            tsProductionData.MachineStoppedStateChanged += (Invoker<bool>)new Action<bool>(Production_MachineStoppedStateChanged);

            m_SignalOutput.SignalStarted += OnSignalOutput_SignalStarted;

            m_PlacementSettings.PropertyChanged += OnPlacementSettingsChanged;

            m_ReferenceImageService.ReferenceImageChanged += ((Invoker<bool, ulong>)new Action<bool, ulong>(OnReferenceImageChanged)).As<ReferenceImageChangedEventHandler>();

            m_RegistrationSettings.PropertyChanged += OnRegistrationSettingsChanged;

            m_QLinkRewinderSettings.PropertyChanged += ((Invoker<object, PropertyChangedEventArgs>)new Action<object, PropertyChangedEventArgs>(OnRewinderSettingsChanged)).As<PropertyChangedEventHandler>();
            m_WasteRemovalService.OnWasteStart += (Invoker<long>)new Action<long>(WasteRemovalService_OnWasteStart);
            m_WasteRemovalService.OnWasteStop += (Invoker<long>)new Action<long>(WasteRemovalService_OnWasteStop);

            m_ManualSync.ManuallySynced += (Invoker<int>)new Action<int>(ManuallySynced);
            m_MVVMService.RegisterViewableContentWithConcreteVM<SyncOptionsView>(m_SyncOptions);
            m_MVVMService.RegisterViewableContentWithConcreteVM<ManualSyncPositionView>(m_ManualSync);
            m_RollCounterReadService.AfterReset += RollCounterService_Reset;
            m_UserIOConversionService.UserFormatChanged += OnUserIOConversionServiceUserFormatChanged;
            m_UISettings.PropertyChanged += OnUISettingsChanged;
            m_Client = new RollProtocollOfflineClient(m_ImageViewController, Dispatcher, "QLinkRewinder", this);
            // Makes the window reachable from the service registry under
            // ServiceType.QLinkRewinder.
            ServiceExtensions.Register(this);
            m_PlacementSettings.SubscribeToRewinder();

            // Restores the last saved bounds; OnLocationChanged keeps them current.
            WindowExtensions.SetWindowPos(this, m_QLinkRewinderSettings.QLinkRewinderWindowBounds);
        }

        private void OnLocationChanged(object sender, EventArgs e)
        {
            // Every move writes the bounds back, so the next start restores the last position.
            m_QLinkRewinderSettings.QLinkRewinderWindowBounds = WindowExtensions.GetBounds(this);
        }

        /// <summary>
        /// A counter reset while synced resyncs at the current map position. approved skips the
        /// confirmation dialog and force skips the stopped and range checks, so this works while
        /// the machine runs.
        /// </summary>
        private void RollCounterService_Reset(int oldCount)
        {
            if (!Synced)
                return;

            log.Info("Roll '{0}' has been automatically resynced due to counter reset at position '{1}'.", CurrentRoll, rollMap.Position);
            SyncRollMap(rollMap.Position, true, true, true);
        }

        /// <summary>
        /// The repeat comes from the manual sync dialog. Because it is not approved, an existing
        /// sync triggers the confirmation dialog. Because it is not forced, the machine must be
        /// stopped and the repeat must be below RepeatCounter.
        /// </summary>
        private void ManuallySynced(int repeatIndex)
        {
            log.Info("Try to manually sync roll {0} at repeat {1}", CurrentRoll, repeatIndex);
            SyncRollMap(repeatIndex, false, true);
        }

        public IQLinkRewinderSyncInfo SyncInfo
        {
            get { return m_SyncInfo; }
            // PropertyChanged is raised only when a different instance is assigned.
            private set
            {
                if (m_SyncInfo != value)
                {
                    m_SyncInfo = value;
                    NotifyPropertyChange(nameof(SyncInfo));
                }
            }
        }

        public ActionCommand SelectNextDefectCommand { get; private set; }

        public ActionCommand SelectPreviousDefectCommand { get; private set; }

        public ActionCommand SyncRollMapCommand { get; private set; }

        public ActionCommand SyncOptionsCommand { get; private set; }

        public ActionCommand SkipSelectedDefectCommand { get; private set; }

        public ActionCommand CommandIncrementSyncPosition { get; private set; }

        public ActionCommand CommandDecrementSyncPosition { get; private set; }

        public ActionCommand CommandManualSyncPosition { get; private set; }

        /// <summary>
        /// Next/previous stepping needs a loaded roll, a stopped machine and a non-negative
        /// selected defect position. Skipping needs a sync, a selected defect ahead of the current
        /// data position, and a defect that is either not accepted or has its whole repeat
        /// selected.
        /// </summary>
        private void CommandsSetup()
        {
            SelectPreviousDefectCommand = new ActionCommand(p => SelectPreviousDefect(),
                p => !CurrentRoll.IsEmpty && MachineStopped && m_SelectedDefect.DefectPosition >= 0);
            SelectNextDefectCommand = new ActionCommand(p => SelectNextDefect(),
                p => !CurrentRoll.IsEmpty && MachineStopped && m_SelectedDefect.DefectPosition >= 0);
            // Syncs to the repeat under the blue SelectedPosition marker; CanSync requires that
            // value to be 0 or more.
            SyncRollMapCommand = new ActionCommand(p => SyncRollMap(rollMap.GetMarkerValue("SelectedPosition")),
                p => CanSync());
            SyncOptionsCommand = new ActionCommand(p => ShowSyncOptions(),
                p => true);
            SkipSelectedDefectCommand = new ActionCommand(p => SkipSelectedDefect(),
                p => Synced && m_SelectedDefect.DefectPosition > m_DefectsData.Position && (!m_SelectedDefect.Accepted || m_SelectedDefect.EntireRepeatSelected));
            CommandIncrementSyncPosition = new ActionCommand(p => IncrementSyncPosition(),
                p => CanIncrementSyncPosition());
            CommandDecrementSyncPosition = new ActionCommand(p => DecrementSyncPosition(),
                p => CanDecrementSyncPosition());
            CommandManualSyncPosition = new ActionCommand(p => SetManualSyncPosition(),
                p => CanSetManualSyncPosition());
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // A normal close, such as Alt+F4 or the system menu, is turned into a collapse. Only
            // ForceClose gets past this check.
            if (!m_ForceClose)
            {
                e.Cancel = true;
                CollapseWindow();
            }
            else
            {
                // The client unloads the roll first. UnloadRoll then runs with isChangingState
                // true, so no finish prompt appears while the window shuts down.
                m_Client.UnloadRoll(CurrentRoll);
                UnloadRoll(CurrentRoll, true, true);
                m_DefectsData.DefectReached -= (Invoker<int>)new Action<int>(DefectReached);
                m_DefectsData.EndOfRollReached -= (Invoker)new Action(defectsDataInstance_EndOfRollReached);
                m_DefectsData.Jumped -= (Invoker<(double, double)>)new Action<(double, double)>(defectsDataInstance_Jumped);
                tsProductionData.MachineStoppedStateChanged -= (Invoker<bool>)new Action<bool>(Production_MachineStoppedStateChanged);
                m_SignalOutput.SignalStarted -= OnSignalOutput_SignalStarted;
                m_PlacementSettings.PropertyChanged -= OnPlacementSettingsChanged;
                m_QLinkRewinderSettings.PropertyChanged -= ((Invoker<object, PropertyChangedEventArgs>)new Action<object, PropertyChangedEventArgs>(OnRewinderSettingsChanged)).As<PropertyChangedEventHandler>();
                m_ReferenceImageService.ReferenceImageChanged -= ((Invoker<bool, ulong>)new Action<bool, ulong>(OnReferenceImageChanged)).As<ReferenceImageChangedEventHandler>();
                m_RegistrationSettings.PropertyChanged -= OnRegistrationSettingsChanged;


                m_WasteRemovalService.OnWasteStart -= (Invoker<long>)new Action<long>(WasteRemovalService_OnWasteStart);
                m_WasteRemovalService.OnWasteStop -= (Invoker<long>)new Action<long>(WasteRemovalService_OnWasteStop);
                // The base close runs only on the forced path, after every external subscription
                // added in the constructor has been detached.
                base.OnClosing(e);
            }
        }
        public void ForceClose()
        {
            // Lets OnClosing go through its teardown branch instead of collapsing.
            m_ForceClose = true;
            Close();
        }

        void QLinkRewinder_Activated(object sender, System.EventArgs e)
        {
            // Topmost only when the main window isn't movable. Under a debugger the "Topmost"
            // command line argument must also be set.
            Topmost = !m_UISettings.MovableMainWindow && (!Debugger.IsAttached || CommandLineParser.Arguments.Instance["Topmost"].IsSet);
            // Re-read on every activation, so settings changed while the window was hidden take
            // effect.
            SetWasteRewinderEnabled();
            SetWasteMarkerVisibility();
        }

        private void SetWasteMarkerVisibility()
        {
            // The marker is kept, only shown or hidden. Its position is kept by ShowWasteMarker
            // and ResetWasteMarkers.
            var marker = "WastePosition";
            if (m_QLinkRewinderSettings.ShowWastePosition)
            {
                rollMap.ShowMarker(marker);
            }
            else
            {
                rollMap.HideMarker(marker);
            }
        }

        private void rollMap_DefectSelected(SelectedDefect defect)
        {
            // A click that hits no defect is ignored, so the previous selection stays.
            if (defect == null)
                return;

            m_SelectedDefect = defect;

            // Shows the image together with the waste mask at that repeat, then moves the blue
            // marker to the defect.
            m_Client.ShowDefectImage(defect, m_DefectsData.GetWasteMask(defect.DefectPosition));
            rollMap.SetMarkerPosition("SelectedPosition", defect.DefectPosition, false);

        }

        private void OnRollMapEventClicked(SelectedDefect entry)
        {
            // Event entries are handled exactly like defect clicks.
            rollMap_DefectSelected(entry);
        }

        private void rollMap_LaneClicked(int selected, int unselected)
        {
            // Forwards only the newly selected lane index to the workflow.
            m_DefectsData.Workflow.SelectLane(selected);
        }

        /// <summary>
        /// Turns off all drag and zone-editing interactions, so the operator can only click and
        /// zoom. Also makes rollMap the presenter for defect data.
        /// </summary>
        private void RollMapSetup()
        {
            rollMap.IsDraggingZoomEnabled = false;
            rollMap.IsDraggingUserWasteZoneEnabled = false;
            rollMap.IsDraggingUserIgnoreZoneEnabled = false;
            rollMap.IsDraggingLaneEnabled = false;
            rollMap.IsCreateWebUserWasteZones = false;

            rollMap.DefectClicked += rollMap_DefectSelected;
            rollMap.EventClicked += OnRollMapEventClicked;
            rollMap.LaneClicked += rollMap_LaneClicked;
            rollMap.PreviewMouseDown += RollMap_PreviewMouseDown;
            rollMap.RetrospectRatio = m_QLinkRewinderSettings.RetroSpectRatio;
            defectPresentersRegistrarInstance.Presenter = rollMap;

            // All four markers start at -1, which the sync predicates treat as unset. The sync,
            // selection and static markers are absolute; the waste marker is relative, and its
            // initial visibility comes from the setting.
            rollMap.AddMarker("SyncPosition", -1, Colors.Green, 2, RollMapMarkerRelation.Absolute);
            rollMap.AddMarker("SelectedPosition", -1, Colors.Blue, 2, RollMapMarkerRelation.Absolute);
            rollMap.AddMarker(MARKERNAME_POSSTATIC, -1, Colors.Red, 2, RollMapMarkerRelation.Absolute);
            rollMap.AddMarker("WastePosition", -1, Colors.MediumVioletRed, 2, RollMapMarkerRelation.Relative, m_QLinkRewinderSettings.ShowWastePosition);
        }

        /// <summary>
        /// The roll management window is built once. It gets the CurrentRoll of construction time,
        /// which is still the default RollTicket.Empty.
        /// </summary>
        private void RollManagementWindowSetup()
        {
            rollTicketQueues = new RewinderRollTicketSources();
            var configuration = new RollManagementConfiguration(rollTicketQueues, new ProductionInfo(), CurrentRoll, m_QLinkConfig);
            rollManagement = new RollManagementWindow(configuration);
            rollManagement.Title = "Roll Management";
            rollManagement.Topmost = true;
            rollManagement.RollLoadRequested += OnRollLoad;
            rollManagement.RollUnload += RollManagenemt_RollUnloaded;
            // Queue events are switched on only after the load and unload handlers are attached.
            rollTicketQueues.EventsEnabled = true;
        }

        void RollMap_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any press on the map freezes it, so live position updates don't scroll away from
            // what the operator is inspecting. Sync, skip and machine stop/start while synced
            // unfreeze it.
            rollMap.Freeze(true);
        }

        private void SelectNextDefect()
        {
            // Searches from the selected defect. The map's selection handler then updates
            // m_SelectedDefect, the image and the marker.
            rollMap.TryFindAndSelectNextDefect(m_SelectedDefect.DefectPosition);
        }

        private void SelectPreviousDefect()
        {
            rollMap.TryFindAndSelectPreviousDefect(m_SelectedDefect.DefectPosition);
        }

        private void EnableInteractionPanel()
        {
            SubControlMainGrid.IsEnabled = true;
        }

        private void DisableInteractionPanel()
        {
            SubControlMainGrid.IsEnabled = false;
        }

        /// <summary>
        /// Unless forced, a sync needs a stopped machine, a position and a repeat below
        /// RepeatCounter. With RepeatCounter 500, repeat 499 is accepted and 500 is rejected; a
        /// rejection just re-enables the panel.
        /// </summary>
        private void SyncRollMap(double? syncPos, bool approved = false, bool manual = false, bool force = false)
        {
            if (!force && (!MachineStopped || syncPos == null || syncPos.Value >= CurrentRoll.RepeatCounter))
            {
                EnableInteractionPanel();
                return;
            }

            // Drops the stop signal seen before this sync, so the next stop cannot select a defect
            // from the old alignment.
            lastReachedSignalPosition = -1;

            // Re-syncing needs confirmation. The dialog shows meters and repeat when lengths are
            // displayed. Confirm re-enters with approved true and the same manual flag; cancel
            // only re-enables the panel.
            if (Synced && !approved)
            {
                var length = m_RollLengthVisualizing.ShowLength ? String.Format("{0}m / Repeat #{1}", rollMap.GetMarkerText(syncPos.Value), syncPos.Value) : syncPos.Value.ToString();
                var interactionWindow = new InteractionWindow(
                    String.Format(UserMessages.ROLL_RESYNC, length),
                    () => SyncRollMap(syncPos, true, manual),
                    () => EnableInteractionPanel(),
                    InteractionWindowStatus.Warning);
                // The panel stays disabled until one of the dialog callbacks enables it again.
                DisableInteractionPanel();
                interactionWindow.ShowDialog();
            }
            else
            {
                EnableInteractionPanel();
                // Synced is false while the new alignment is built, so TargetSynced handlers also
                // see it false. The setter also resets the text to "-".
                Synced = false;
                rollMap.HideSelectedDefectAndEventVisuals();

                var lastCameraStripe = m_CameraInfoService.LastCameraStripe;
                // The signal line of the last camera stripe is converted into a repeat offset and
                // stored with the counter's repeat index.
                var measurementPosition = m_SignalQueueSettings.SignalLineToRepeat(lastCameraStripe.SignalLine);
                // The sync repeat is truncated to int, so 12.7 is stored as 12.
                SyncInfo = new QLinkRewinderSyncInfo(m_RollCounterReadService.RepeatIndex, measurementPosition, (int)syncPos.Value, manual);

                // Moves the defects data to the sync repeat. The green marker below follows the
                // same value.
                m_DefectsData.SetCurrentPosition(true, SyncInfo.SyncPosition);


                rollMap.SetMarkerPosition("SyncPosition", SyncInfo.SyncPosition, true);
                rollMap.HideMarker("SelectedPosition");

                // Shows the sync point as a length in the user's unit when lengths are displayed,
                // otherwise as the raw repeat number.
                SyncPosition = m_RollLengthVisualizing.ShowLength ?
                    m_UserIOConversionService.MToUser(CurrentRoll.ToLength_m(syncPos.Value)) :
                    syncPos.Value.ToString();
                TargetSynced(this, new TargetSyncedEventArgs
                {
                    DefectsData = m_DefectsData,
                    Roll = CurrentRoll,
                    SyncPos = (int)syncPos,
                    Inverted = rollMap.InvertedRoll,
                    ManuallyRotated = m_ImageViewController.Rotated,
                    SingleLaneMode = rollMap.SingleLaneMode
                });
                // Set only after all listeners have run. The map is then unfrozen and the warning
                // text recomputed.
                Synced = true;
                rollMap.UnFreeze(false);
                SetSyncValidVisibility();
                log.Info("Roll {0} synced at position {1}", CurrentRoll, syncPos);
            }
        }

        /// <summary>
        /// Toggles Skipped on the inspection signals queued at the selected repeat, so a second
        /// call on the same repeat undoes the skip. Signals of other types are left alone.
        /// </summary>
        private void SkipSelectedDefect()
        {
            bool somethingChanged = false;
            foreach (var signal in m_SignalQueue.GetSignals((int)m_SelectedDefect.DefectPosition, 1))
            {
                if (signal.Types.HasFlag(SignalTypes.Inspection))
                {
                    signal.Skipped = !signal.Skipped;
                    somethingChanged = true;
                }

            }

            // Only if a signal changed are the QLink service and the defect data told. Presenters
            // are refreshed and the next defect selected only when ToggleDefect reports a change.
            if (somethingChanged)
            {
                m_QLinkSignalService.Skip(m_SelectedDefect.DefectPosition);
                if (m_DefectsData.ToggleDefect(m_SelectedDefect, rollMap.ActiveLanes))
                {
                    m_DefectsData.ExternalUpdateAllPresenters(NotifyAction.Invalidate);
                    SelectNextDefect();
                    rollMap.UnFreeze(false);
                }
            }
        }

        /// <summary>
        /// Seeds the dialog with the current sync state, roll and map position (truncated to int)
        /// before showing it.
        /// </summary>
        private void SetManualSyncPosition()
        {
            m_ManualSync.Synced = Synced;
            m_ManualSync.CurrentRollTicket = CurrentRoll;
            m_ManualSync.Repeat = (int)rollMap.Position;
            m_MVVMService.ShowView(m_ManualSync, false, true);
        }

        private bool CanSetManualSyncPosition()
        {
            return !CurrentRoll.IsEmpty && MachineStopped;
        }
        private bool CanSync()
        {
            // A roll must be loaded, the machine stopped and the blue marker placed at 0 or more.
            if (CurrentRoll.IsEmpty || !MachineStopped)
                return false;

            var value = rollMap.GetMarkerValue("SelectedPosition");
            return value != null && value.Value >= 0;
        }
        private void ShowSyncOptions()
        {
            m_MVVMService.ShowView(m_SyncOptions, true, false);
        }

        /// <summary>
        /// Requires a value above 0, so stepping down never goes below repeat 0.
        /// </summary>
        private bool CanDecrementSyncPosition()
        {
            var value = rollMap.GetMarkerValue("SelectedPosition");
            return !CurrentRoll.IsEmpty && MachineStopped && value != null && value.Value > 0;
        }
        private void DecrementSyncPosition()
        {
            string marker = "SelectedPosition";
            var value = rollMap.GetMarkerValue(marker);
            if (value != null)
            {
                rollMap.SetMarkerPosition(marker, value.Value - 1, true);
            }
        }
        /// <summary>
        /// Allows a step up only for 0 up to Maximum minus one. With Maximum 200, a marker at 200
        /// can't be increased, and an unset marker at -1 can't start here.
        /// </summary>
        private bool CanIncrementSyncPosition()
        {
            var value = rollMap.GetMarkerValue("SelectedPosition");
            return !CurrentRoll.IsEmpty && MachineStopped && value != null && value.Value < rollMap.Maximum && value.Value >= 0;
        }
        private void IncrementSyncPosition()
        {
            string marker = "SelectedPosition";
            var value = rollMap.GetMarkerValue(marker);
            if (value != null)
            {
                rollMap.SetMarkerPosition(marker, value.Value + 1, true);
            }
        }

        private void UIUpdateTimerSetup()
        {
            // The timer is enabled before the Tick handler is attached. Both happen in the
            // constructor, so the handler is in place before the first tick can run on the
            // dispatcher.
            UIUpdateTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
            UIUpdateTimer.IsEnabled = true;
            UIUpdateTimer.Tick += UIUpdateTimer_Tick;
        }

        void UIUpdateTimer_Tick(object sender, EventArgs e)
        {
            // The signal count updates even with no roll loaded. The position text stays as it was
            // while the map is frozen.
            TextBlockSignalCount.Text = m_SignalQueue.Count.ToString();
            if (CurrentRoll.IsEmpty)
                TextBlockPosition.Text = "-";
            else
            {
                if (!rollMap.IsFrozen)
                    TextBlockPosition.Text = rollMap.GetMarkerText(m_DefectsData.Position);
            }
        }

        void defectsDataInstance_EndOfRollReached()
        {
            log.Info("End of roll {0} reached.", CurrentRoll);
            // The literal "{1}" placeholder takes Environment.NewLine, the second argument, and
            // joins the two texts; the first argument is the roll. OK in the popup calls
            // FinishRoll.
            string message = String.Format(Translations.ROLL_END_REACHED + "{1}" + Translations.ROLL_FINISH,
                CurrentRoll, Environment.NewLine);
            m_StatusMessageService.PopupMessage(message, () => FinishRoll(), null, null, MessageButtons.OkCancel, InteractionWindowStatus.Warning);
        }

        /// <summary>
        /// The result of the roll management call is only logged; the roll stays loaded either way.
        /// </summary>
        private void FinishRoll()
        {
            if (rollManagement.Finish(CurrentRoll))
            {
                log.Info("Finished roll {0}", CurrentRoll);
            }
            else
            {
                log.Info("Could not finish roll {0}", CurrentRoll);
            }
        }

        private void ImageViewControllerSetup()
        {
            // The image view is bound to the ZoomMinimap element. Its window size changes are
            // persisted to the rewinder settings.
            m_ImageViewController = new DefectImageViewController(ZoomMinimap);
            m_ImageViewController.ImageViewWindowSizeUpdate += ImageViewController_ImageViewWindowSizeUpdate;
        }

        private void ImageViewController_ImageViewWindowSizeUpdate(System.Windows.Rect bounds)
        {
            m_QLinkRewinderSettings.DefectImageWindowBounds = bounds;
        }

        private void ButtonRollMapZoomOut_Click(object sender, RoutedEventArgs e)
        {
            rollMap.ZoomOut();
        }

        private void ButtonRollMapZoom100_Click(object sender, RoutedEventArgs e)
        {
            rollMap.Zoom100();
        }

        private void ButtonRollMapZoomIn_Click(object sender, RoutedEventArgs e)
        {
            rollMap.ZoomIn();
        }

        private void ButtonLoadWorkflow_Click(object sender, RoutedEventArgs e)
        {
            // Hands the current roll to the roll management window so the operator can load or
            // unload.
            if (rollManagement != null)
                rollManagement.EnableUserInteraction(CurrentRoll);
        }

        private void ButtonFreezeRollMap_Click(object sender, RoutedEventArgs e)
        {
            // Toggles freezing without going through the mouse-down freeze.
            rollMap.FreezeToggle(false);
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            CollapseWindow();
        }

        private void CollapseWindow()
        {
            // The image view is hidden first because it lives separately from this window. OnHide
            // fires after the collapse.
            m_ImageViewController.HideImageView();
            Visibility = Visibility.Collapsed;
            OnHide();
        }

        private void OnPlacementPositionChanged()
        {
            // Any change to placement geometry voids the current alignment.
            DeactivateSync();
        }

        private void DeactivateSync()
        {
            // Only clears the flag and the text. SyncInfo and the marker positions stay, and the
            // warning text is not recomputed here.
            Synced = false;
            log.Info("Syncronisation deactivated of roll {0}", CurrentRoll);
        }

        private void OnPlacementSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Camera distance changes invalidate the sync.
                case "CameraToDefect":
                case "CameraToTarget":
                    OnPlacementPositionChanged();
                    break;
                // The waste marker position and visibility come from the rewinder settings, even
                // though this handler listens to placement settings.
                case "ShowWastePosition":
                    rollMap.SetMarkerPosition("WastePosition", m_QLinkRewinderSettings.WorkflowToWasteOffset_Repeats, m_QLinkRewinderSettings.ShowWastePosition);
                    break;
            }
        }

        private void OnRewinderSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // A new synchronization offset invalidates the sync. RetroSpectRatio is pushed
                // straight to the map; other properties are picked up elsewhere, such as on
                // activation.
                case "SynchronizationOffset":
                    OnPlacementPositionChanged();
                    break;
                case "RetroSpectRatio":
                    rollMap.RetrospectRatio = m_QLinkRewinderSettings.RetroSpectRatio;
                    break;
            }
        }

        /// <summary>
        /// After a waste zone is cut out of the map, the waste marker is placed back at the
        /// configured offset. The tuple gives the start and end of the skipped area.
        /// </summary>
        private void defectsDataInstance_Jumped((double, double) jump)
        {
            rollMap.SetMarkerPosition("WastePosition", m_QLinkRewinderSettings.WorkflowToWasteOffset_Repeats, m_QLinkRewinderSettings.ShowWastePosition);
            log.Info("Skipped rollmap area from {1} to {2} of roll {0} due to cut out waste zone", CurrentRoll, jump.Item1, jump.Item2);
        }

        public ServiceType ServiceType => ServiceType.QLinkRewinder;

        private void SetWasteRewinderEnabled()
        {
            // Controls only the visibility of the waste rewinder UI; the running state is kept
            // separately.
            WasteRewinderVisibility = m_QLinkRewinderSettings.WasteRewinderEnabled ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Clears the running flag and then restores the live position from the static marker.
        /// </summary>
        private void WasteRemovalService_OnWasteStop(long signalLines)
        {
            log.Info("Waste rewinder deactivated at roll position {0} of roll {1}", m_DefectsData.Position, CurrentRoll);

            WasteRewinderRunning = false;

            ResetWasteMarkers();
        }

        /// <summary>
        /// The public overload always sends this window's own defect data; the explicit interface
        /// overload forwards whatever data it is given.
        /// </summary>
        public void NotifyUpdate(NotifyAction notifyAction)
        {
            rollMap.NotifyUpdate(m_DefectsData, notifyAction);
        }

        public void MoveRollMap()
        {
            // Advances the live data position by one step.
            m_DefectsData.LivePositionIncrement();
        }

        void IDefectsPresenter.NotifyUpdate(DefectsData defectsData, NotifyAction notifyAction)
        {
            rollMap.NotifyUpdate(defectsData, notifyAction);
        }

        /// <summary>
        /// The waste marker is shifted by the distance between the frozen static position S and the
        /// current data position P. The data position then becomes S minus 1. Example: waste marker
        /// 30, S 120, P 150 gives delta -30, waste marker 0 and position 119.
        /// </summary>
        private void ResetWasteMarkers()
        {
            var wasteMarkerValue = rollMap.GetMarkerValue("WastePosition").Value;
            var delta = rollMap.GetMarkerValue(MARKERNAME_POSSTATIC).Value - m_DefectsData.Position;
            var position = rollMap.GetMarkerValue(MARKERNAME_POSSTATIC).Value;
            rollMap.SetMarkerPosition("WastePosition", wasteMarkerValue + delta, m_QLinkRewinderSettings.ShowWastePosition);
            m_DefectsData.Position = position - 1;
            // The live marker hidden in ShowWasteMarker comes back, and the static marker returns
            // to its reset state.
            rollMap.ShowMarker("Position");
            rollMap.ResetMarker(true, MARKERNAME_POSSTATIC);
            
        }

        /// <summary>
        /// Flags the rewinder as running and parks the current position in the static marker.
        /// </summary>
        private void WasteRemovalService_OnWasteStart(long signalLines)
        {
            WasteRewinderRunning = true;

            ShowWasteMarker(true);

            log.Info(string.Format("Waste rewinder activated at roll position {0} of roll {1}", m_DefectsData.Position, CurrentRoll));
        }

        /// <summary>
        /// When true, the live "Position" marker is hidden and its value frozen into the static
        /// marker. In both cases the waste marker goes to the configured offset; OnRollLoad passes
        /// false to do only that.
        /// </summary>
        private void ShowWasteMarker(bool wasteRewinderEnabled)
        {
            if (wasteRewinderEnabled)
            {
                var posMarkerPosition = rollMap.Position;

                rollMap.HideMarker("Position");
                rollMap.SetMarkerPosition(MARKERNAME_POSSTATIC, posMarkerPosition);
            }

            rollMap.SetMarkerPosition("WastePosition", m_QLinkRewinderSettings.WorkflowToWasteOffset_Repeats, m_QLinkRewinderSettings.ShowWastePosition);
        }

        public Visibility WasteRewinderVisibility
        {
            get { return (Visibility)GetValue(WasteRewinderVisibilityProperty); }
            set { SetValue(WasteRewinderVisibilityProperty, value); }
        }

        public bool WasteRewinderRunning
        {
            get { return (bool)GetValue(WasteRewinderRunningProperty); }
            set { SetValue(WasteRewinderRunningProperty, value); }
        }

        public IRollTicket CurrentRoll
        {
            get { return (IRollTicket)GetValue(CurrentRollProperty); }
            set { SetValue(CurrentRollProperty, value); }
        }

        /// <summary>
        /// A plain notifying property, not a dependency property. Setting the current value again
        /// raises nothing.
        /// </summary>
        public string SyncPosition
        {
            get { return m_SyncPosition; }
            set
            {
                if (value != m_SyncPosition)
                {
                    m_SyncPosition = value;
                    NotifyPropertyChange(nameof(SyncPosition));
                }
            }
        }

        /// <summary>
        /// Also raises PropertyChanged, so bindings that use INotifyPropertyChanged see roll
        /// changes as well.
        /// </summary>
        private static void CurrentRollPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var owner = sender as QLinkRewinder;
            if (owner != null)
            {
                owner.NotifyPropertyChange(nameof(CurrentRoll));
            }


        }
        public bool MachineStopped
        {
            get { return (bool)GetValue(MachineStoppedProperty); }
            set { SetValue(MachineStoppedProperty, value); }
        }

        public int ActiveLanes
        {
            get { return (int)GetValue(ActiveLanesProperty); }
            set { SetValue(ActiveLanesProperty, value); }
        }

        /// <summary>
        /// Turning it off also resets the displayed sync text to "-". Assigning the current value
        /// raises no notification.
        /// </summary>
        public bool Synced
        {
            get
            {
                return m_Synced;
            }
            set
            {
                if (value != m_Synced)
                {
                    if (!value)
                    {
                        SyncPosition = "-";
                    }
                    m_Synced = value;
                    NotifyPropertyChange(nameof(Synced));
                }
            }
        }

        public Visibility SyncValidVisibility
        {
            get { return (Visibility)GetValue(SyncValidVisibilityProperty); }
            set { SetValue(SyncValidVisibilityProperty, value); }
        }

        public string SyncValidationText
        {
            get { return (string)GetValue(SyncValidationTextProperty); }
            set { SetValue(SyncValidationTextProperty, value); }
        }

        /// <summary>
        /// Keeps the map's lane count equal to the bound property. Values of other sender types are
        /// ignored.
        /// </summary>
        private static void ActiveLanesCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rewinder = d as QLinkRewinder;
            if (rewinder == null)
                return;

            int activeLanes = (int)e.NewValue;
            rewinder.rollMap.ActiveLanes = activeLanes;
        }

        void Production_MachineStoppedStateChanged(bool machineStopped)
        {
            // The event may come from another thread, so the change is queued onto the dispatcher.
            // It is applied later, not before this returns.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action<bool>(MachineStopStart), machineStopped);
        }

        private void MachineStopStart(bool stopped)
        {

            // Stored first, so the commands re-evaluated at the end see the new state.
            MachineStopped = stopped;
            // Defects are selected on stop/start only while synced; otherwise only the selection
            // marker handling below runs.
            if (Synced)
            {
                rollMap.UnFreeze(false);
                if (stopped)
                {
                    // In defect control mode a stop selects the defect nearest the current
                    // position. Otherwise the repeat of the last final-stop signal is used, and
                    // the waste overlay appears when no defect is found there.
                    if (m_IOControlSettings.DefectControlForCurrentModeEnabled)
                    {
                        rollMap.FindAndSelectNearestDefect(rollMap.Position);
                    }
                    else
                    {
                        if (lastReachedSignalPosition > 0)
                        {
                            if (rollMap.FindAndSelectDefect(lastReachedSignalPosition) == null)
                            {
                                ShowWasteOverlay();
                            }


                        }
                    }


                }
                else
                {
                    // On start, defect control mode selects the next defect that is not accepted.
                    // Otherwise the next QLink signal decides between selecting its repeat and
                    // showing the waste overlay.
                    if (m_IOControlSettings.DefectControlForCurrentModeEnabled)
                    {
                        rollMap.TryFindAndSelectNextDefect(rollMap.Position, DefectSearchTypes.NotAccepted);
                    }
                    else
                    {
                        var signal = m_QLinkSignalService.FindNextSignal(rollMap.Position);
                        if (signal != null)
                        {
                            // A signal carrying any one of the listed flags (the shared QLink bit
                            // aside) shows the waste overlay instead of selecting a defect.
                            if ((signal.SignalType & (SignalTypes.QLinkWaste | SignalTypes.InInvalidBlock | SignalTypes.InAdditionalStriper | SignalTypes.InAuxiliaryIgnoreZone) & ~SignalTypes.QLink) == 0)
                            {
                                // Selects the defect at the signal's repeat, not at the map
                                // position.
                                rollMap.FindAndSelectDefect(signal.Repeat);
                            }
                            else
                            {
                                ShowWasteOverlay();
                            }
                        }

                    }
                }

            }

            if (!stopped)
            {
                // The blue selection marker is hidden on every start, synced or not.
                rollMap.HideMarker("SelectedPosition");
            }

            // Commands read MachineStopped in their CanExecute, so WPF is asked to query them
            // again.
            CommandManager.InvalidateRequerySuggested();
        }

        private void ShowWasteOverlay()
        {
            // The client shows the overlay image and the map clears its selection visuals, so no
            // stale defect stays highlighted.
            m_Client.ShowWasteOverlay();
            rollMap.HideSelectedDefectAndEventVisuals();
        }
        /// <summary>
        /// Acts only while the machine runs and does not check Synced. The search starts from the
        /// reached defect position, not the map position, but uses the same waste flag test as
        /// MachineStopStart.
        /// </summary>
        private void DefectReached(int defectPosition)
        {
            if (!MachineStopped)
            {
                if (m_IOControlSettings.DefectControlForCurrentModeEnabled)
                {
                    rollMap.TryFindAndSelectNextDefect(rollMap.Position, DefectSearchTypes.NotAccepted);
                }
                else
                {
                    var signal = m_QLinkSignalService.FindNextSignal(defectPosition);
                    if (signal != null)
                    {
                        if ((signal.SignalType & (SignalTypes.QLinkWaste | SignalTypes.InInvalidBlock | SignalTypes.InAdditionalStriper | SignalTypes.InAuxiliaryIgnoreZone) & ~SignalTypes.QLink) == 0)
                        {
                            rollMap.FindAndSelectDefect(signal.Repeat);
                        }
                        else
                        {
                            ShowWasteOverlay();
                        }
                    }
                }
            }
        }

        void OnSignalOutput_SignalStarted(ISignal signal, IOStrategies ioPin)
        {
            // Only signals on the final stop pin are recorded; MachineStopStart uses them to pick
            // the defect after a stop.
            if (ioPin.HasFlag(IOStrategies.FinalStopPin))
            {
                lastReachedSignalPosition = signal.Repeat;
            }
        }

        /// <summary>
        /// Shows a busy form and unloads the current roll, which may prompt to finish it if synced,
        /// then asks the client to load. When TryLoadRoll fails it returns false with no message;
        /// an exception logs and shows a warning. The busy form is closed in every case.
        /// </summary>
        bool OnRollLoad(RollPreparation rollPreparation)
        {
            IRollTicket roll = rollPreparation.Roll;
            try
            {
                busyWindow = nqTopMostMessageBox.ShowAsync(
                                                         Translations.ROLL_LOAD_IN_PROGRESS,
                                                         Translations.ROLL_LOAD_TITLE);

                UnloadRoll(CurrentRoll, false);

                InspectionDefectType defectType;

                if (m_Client.TryLoadRoll(rollPreparation, m_DefectsData, rollPreparation, out defectType, true))
                {
                    // A new roll always starts unsynced with an empty selection.
                    Synced = false;
                    m_SelectedDefect = new SelectedDefect();

                    var tracks = RollMapTracks.Instance;
                    // The extra map tracks depend on the defect type reported by the load.
                    tracks.Initialize(defectType);

                    rollMap.ActiveRoll = roll;
                    rollMap.InvertedRoll = rollPreparation.LoadInverted;
                    rollMap.ActiveLanes = roll.RepeatConfig.LaneCount;
                    rollMap.SingleLaneMode = rollPreparation.SingleLaneMode;

                    rollMap.ExtraTracks = tracks.NumberOfTracks;
                    rollMap.TrackNames = tracks.TrackNames;

                    // The map range is taken from the freshly loaded defect data.
                    rollMap.Maximum = m_DefectsData.Maximum;

                    RollLoaded(roll.RepeatConfig, rollPreparation.LoadInverted);
                    ShowWasteMarker(false);

                    rollMap.NotifyUpdate(m_DefectsData, NotifyAction.Invalidate);

                    rollMap.Zoom100();
                    m_QLinkRewinderSettings.LoadRollInverted = rollPreparation.LoadInverted;

                    // CurrentRoll is still RollTicket.Empty here, so this call clears the warning.
                    // Show and later events recompute it for the new roll.
                    SetSyncValidVisibility();

                    // Assigned last, so CurrentRoll changes only after the map is fully set up.
                    CurrentRoll = roll;
                    log.Info("Successfully loaded roll {0}.", roll);
                    return true;
                }

            }
            catch (Exception ex)
            {
                log.Error(ex, "Could not load roll: '{0}'", roll);
                InteractionWindow msg = new InteractionWindow(String.Format(Translations.ROLL_LOAD_NOT_SUCCESSFUL, roll), InteractionWindowStatus.Warning);
                msg.ShowDialog();
            }
            finally
            {

                CloseBusyWindow();
            }

            return false;
        }

        private void CloseBusyWindow()
        {
            // Returns at once when no busy form is open, so calling it again is harmless.
            if (busyWindow == null)
                return;
            busyWindow?.Close();
            busyWindow?.Dispose();
            busyWindow = null;
        }

        private void RollManagenemt_RollUnloaded(IRollTicket roll, bool isChangingState, bool finishing)
        {
            // Unloads locally first, then in the client; OnClosing does the reverse.
            UnloadRoll(roll, isChangingState, finishing);
            m_Client.UnloadRoll(roll);
        }

        public void UnloadRoll()
        {
            // Runs as a state change, so no finish prompt is shown.
            UnloadRoll(CurrentRoll, true, true);
        }

        private void UnloadRoll(IRollTicket roll, bool isChangingState = false, bool rollToFinish = true)
        {
            // Null and empty tickets are ignored, so unloading with no roll loaded does nothing.
            if (roll == null || roll.IsEmpty)
                return;
            log.Info("Starting unloading procedure of roll {0}.", roll);

            // The finish prompt appears only when finishing, not changing state, synced and a roll
            // is loaded. The roll is captured in r because CurrentRoll becomes Empty before the
            // operator answers.
            if (rollToFinish)
            {
                if (!isChangingState)
                {
                    if (Synced)
                    {
                        if (!CurrentRoll.IsEmpty)
                        {
                            var r = CurrentRoll;
                            m_StatusMessageService.PopupMessage(string.Format(Translations.ROLL_FINISH, r), () => { rollManagement.Finish(r); }, null, null, MessageButtons.OkCancel, InteractionWindowStatus.Warning);
                        }
                    }
                }
            }

            Synced = false;
            rollMap.ResetMarker(false, "SyncPosition", "SelectedPosition",MARKERNAME_POSSTATIC);
            SyncPosition = "-";
            rollMap.HideSelectedDefectAndEventVisuals();
            // Saves CurrentRoll with its defect data before the data is cleared below. Saving
            // after Clear would store an empty map.
            m_Client.Save(CurrentRoll, m_DefectsData);

            rollMap.Position = 0;
            rollMap.Maximum = 0;

            m_DefectsData.Clear();
            // Setting Empty here also updates bindings through the CurrentRoll callback, and the
            // map drops its roll.
            CurrentRoll = RollTicket.Empty;
            rollMap.ActiveRoll = CurrentRoll;
            RollUnloaded();
            SetSyncValidVisibility();
            log.Info("Unloaded Roll {0}.", roll);
        }

        private void OnUserIOConversionServiceUserFormatChanged()
        {
            // The text is rebuilt only when lengths are shown and a sync exists, converting the
            // stored sync repeat to meters and then to the new user format.
            if (m_RollLengthVisualizing.ShowLength)
            {
                if (Synced)
                {
                    var result = CurrentRoll.ToLength_m(SyncInfo.SyncPosition);
                    SyncPosition = m_UserIOConversionService.MToUser(result).ToString();
                    NotifyPropertyChange(nameof(SyncPosition));
                }
            }
        }

        private void OnUISettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "MovableMainWindow":
                    // A movable main window becomes a normal bordered window. Otherwise it goes
                    // back to maximized without a border, as set in the constructor.
                    if (m_UISettings.MovableMainWindow)
                    {
                        WindowState = WindowState.Normal;
                        WindowStyle = WindowStyle.SingleBorderWindow;
                    }
                    else
                    {
                        WindowState = WindowState.Maximized;
                        WindowStyle = WindowStyle.None;
                    }

                    break;
            }
        }


        private void OnRegistrationSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Enabling or disabling Y synchronization changes the warning list.
                case nameof(RegistrationSettings.DisableYSynchronisation):
                    SetSyncValidVisibility();
                    break;
            }
        }



        private void OnReferenceImageChanged(bool referenceImagePresent, ulong repeatNumber)
        {
            // A reference image appearing or disappearing changes the warning list; the repeat
            // number isn't used here.
            SetSyncValidVisibility();
        }
        private void SetSyncValidVisibility()
        {
            // No roll means no warning.
            if (CurrentRoll.IsEmpty)
            {
                SyncValidationText = string.Empty;
                SyncValidVisibility = Visibility.Collapsed;

                return;
            }

            var stb = new StringBuilder();
            const string LineForm = " - {0}\n";
            // Each missing requirement adds an indented line. Unsynced puts NOPLACEMENT on top and
            // ends with ROLL_NOT_SYNCED. Synced with any line gets SYNC_NOT_VALID on top. Example:
            // synced, with a reference image and Y sync enabled, gives empty text and a collapsed
            // warning.
            if (!m_ReferenceImageService.ReferenceImagePresent)
            {
                stb.AppendFormat(LineForm, Translations.TAKEREFERENCE);
            }

            if (m_RegistrationSettings.DisableYSynchronisation)
            {
                stb.AppendFormat(LineForm, Translations.ACTIVATEYREGISTRATION);
            }


            if (!Synced)
            {
                stb.Insert(0, Translations.NOPLACEMENT + "\n");
                stb.AppendFormat(LineForm, Translations.ROLL_NOT_SYNCED);
            }
            else if (stb.Length > 0)
            {

                stb.Insert(0, Translations.SYNC_NOT_VALID + "\n");
            }


            // Trim removes the trailing newline of the last line. An unsynced roll always produces
            // text, so the warning is then always visible.
            SyncValidationText = stb.ToString().Trim();
            SyncValidVisibility = string.IsNullOrEmpty(SyncValidationText) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Hides Window.Show with new, so the warning is recomputed only when Show is called
        /// through a QLinkRewinder reference; a call through a Window reference runs only the base
        /// Show.
        /// </summary>
        public new void Show()
        {
            base.Show();
            SetSyncValidVisibility();
        }
    }
}
