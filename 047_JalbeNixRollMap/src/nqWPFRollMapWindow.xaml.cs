/*
 * Hosts the roll map control `rollMap` in a WPF tool window and forwards its clicks, freeze
 * changes and waste-zone edits to the owner as this window's own events. Many properties pass
 * straight through to the control. The constructor subscribes to services for roll loads, ticket
 * changes, production state, reference images, lane counts, counter resets and roll map settings.
 * OnClosing detaches those handlers only when CloseAction is DrawIconized and cancels the close
 * for any other value. VisualMinimize shrinks the window to a fixed icon rectangle by scaling the
 * map, and a later click on the map calls VisualRestore. Height is recomputed during arrange
 * whenever the map reports a size change, and several handlers move onto the Dispatcher before
 * touching controls.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using AuxiliaryFunctions;
using Brilato.Core;
using Brilato.Licensing;
using JalbeNix.RollMap.UI.Settings;
using JalbeNix.RollMap.UI.Settings.Filter;
using JalbeNix.ServiceRegistry;
using JalbeNix.UI.Settings.Colors;
using JalbeNix.Utils;
using TubeContracts.Configuration;
using TubeContracts.Enums.QLink;
using TubeContracts.Infrastructure;
using TubeContracts.IO;
using TubeContracts.QLink;
using TubeContracts.QLink.Production;
using TubeContracts.Rollmap;
using TubeResources;
using TubeSystem.Objects;
using TubeSystem.Objects.Orders;
using TubeSystem.Objects.RollMap;
using TubeSystem.Objects.Storage;
using TubeSystem.Workflow;
using TubeWpfControls.Utilities;
using static JalbeNix.ServiceRegistry.ServiceExtensions;
using CommandLineParser = AuxiliaryFunctions.CommandLineParser;

namespace JalbeNix.RollMap
{
    public partial class nqWPFRollMapWindow : Window, IDefectsPresenter, INotifyPropertyChanged
    {
        /// <summary>
        /// Win32 style accessors; the SourceInitialized handler uses them to rewrite the window
        /// style once a native handle exists.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int value);

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        /// <summary>
        /// Index for GetWindowLong/SetWindowLong that selects the window's style word, as opposed
        /// to the extended style.
        /// </summary>
        private const int GWL_STYLE = -16;
        /// <summary>
        /// Style bit for the caption's system menu; masking it out removes the system menu and
        /// close box from the tool window caption.
        /// </summary>
        private const int WS_SYSMENU = 0x80000;
        private const int MaximizeIcon = 0x10000;
        private const int MinimizeIcon = 0x20000;

        /// <summary>
        /// The owner assigns this. ResetRoll calls it on a thread-pool task with
        /// stateChangeRequested false and the caller's confirmation flag, and it ignores the
        /// returned bool.
        /// </summary>
        public delegate bool NullResetClickedDelegate(bool stateChangeRequested, bool askForConfirmation);
        public NullResetClickedDelegate NullResetClicked;

        /// <summary>
        /// occurs when a defect is selected
        /// </summary>
        public event Action<SelectedDefect> DefectSelected = delegate { };
        /// <summary>
        /// Raised by the teach button with the last selected entry, after that entry has been
        /// reselected on the map. Each event starts with an empty handler, so the code below raises
        /// them without a null check.
        /// </summary>
        public event Action<SelectedDefect> DefectTeach = delegate { };
        /// <summary>
        /// occurs when an event is selected
        /// </summary>
        public event Action<SelectedDefect> EventSelected = delegate { };
        /// <summary>
        /// occurs when a lane has been selected
        /// </summary>
        public event Action<int, int> LaneSelected = delegate { };
        /// <summary>
        /// occurs when the roll has been cleared
        /// </summary>
        public event Action Released = delegate { };

        /// <summary>
        /// occurs when when the freeze/unfreeze button has been used
        /// </summary>
        public event FreezeEventHandler FreezeClicked = delegate { };
        /// <summary>
        /// occurs when the internal state has changed
        /// </summary>
        public event FreezeEventHandler FreezeChanged = delegate { };

        /// <summary>
        /// occurs after the waste zone has been defined
        /// </summary>
        public event UserWasteZoneDefinitionEventHandler UserWasteZoneDefined = delegate { };
        /// <summary>
        /// occurs when the waste zone has been changed by a move operation
        /// </summary>
        public event UserWasteZoneDefinitionEventHandler UserWasteZoneChanged = delegate { };

        /// <summary>
        /// Read in OnClosing. DrawIconized lets the close proceed and detaches service handlers,
        /// and any other value cancels the close. The field is volatile, so a value written from
        /// another thread is seen by the UI thread.
        /// </summary>
        public volatile CloseAction CloseAction = CloseAction.DrawIconized;
        /// <summary>
        /// Holds the last defect or event entry picked by a click. Previous/next navigation and
        /// teaching start from its DefectPosition, and it starts as an empty instance so those
        /// buttons never see null.
        /// </summary>
        private SelectedDefect m_SelectedDefect = new SelectedDefect();

        /// <summary>
        /// These field initializers resolve services once, when the window is built. The `as` casts
        /// give null if the registry holds an object of another type.
        /// </summary>
        private readonly ILicenseService s_licenseService =
            ServiceExtensions.Services[ServiceType.License] as ILicenseService;

        private readonly IQLinkSettings m_QLinkConfig =
            ServiceExtensions.Settings[SettingsType.QLink] as IQLinkSettings;

        private readonly IMVVMService m_MVVMService =
            ServiceExtensions.Services[ServiceType.MVVM] as IMVVMService;

        private readonly IRollManagementSettings m_RollManagementSettings = ServiceExtensions.Settings[SettingsType.RollManagement] as IRollManagementSettings;
        /// <summary>
        /// Unlike the fields above, this property and the others written with `=&gt;` query the
        /// registry again on every access.
        /// </summary>
        private IOrderService OrderService => ServiceExtensions.Services[ServiceType.Order] as IOrderService;

        private readonly IQLinkProductionService m_QLinkProductionService =
            ServiceExtensions.Services[ServiceType.QLinkProduction] as IQLinkProductionService;

        private readonly IReferenceImageService m_ReferenceImageService =
            ServiceExtensions.Services[ServiceType.ReferenceImage] as IReferenceImageService;

        private readonly IRollCounterReadService m_RollCounterService =
            ServiceExtensions.Services[ServiceType.RollCounter] as IRollCounterReadService;

        private readonly INextRollService m_NextRollService =
            ServiceExtensions.Services[ServiceType.NextRollTicket] as INextRollService;

        private static IStorageService StorageService => ServiceExtensions.Services[ServiceType.Storage] as IStorageService;

        private ZoneProcessingSettings ZoneProcessingSettings =>
            ServiceExtensions.Settings[SettingsType.ZoneProcessing] as ZoneProcessingSettings;

        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        private IRollMapSettings m_RollMapSettings => ServiceExtensions.Settings[SettingsType.RollMap] as IRollMapSettings;

        /// <summary>
        /// Returned by RegisterViewableContent in the constructor; btnSettings_Click passes it back
        /// to show the settings dialog.
        /// </summary>
        private WindowHandle m_SettingsWindowHandle;

        #region Interface ...
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the IsInProduction setter
        /// raises "IsInProduction". The DataContext is this window, so XAML bindings listen to
        /// these notifications.
        /// </summary>
        public void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The minimized icon geometry is set before layout runs because SetCalculatedHeight and
        /// VisualMinimize read it. SourceInitialized is hooked before InitializeComponent so the
        /// style change happens when the native handle is created.
        /// </summary>
        public nqWPFRollMapWindow()
        {
            DataContext = this;
            minimizedWindowIconLeft = 143;
            minimizedWindowIconTop = nqConst.MinimizedWindowIconTop;
            minimizedWindowIconWidth = 128;
            minimizedWindowIconHeight = 64;
            SourceInitialized += nqWPFRollMapWindow_SourceInitialized;
            InitializeComponent();
            // Because && binds tighter than ||, this reads (neither rewinder license enabled) or
            // (QLink rewinder). In either case the production panel and rename button are hidden
            // unless UseProductionWithoutQLink is set.
            if (!s_licenseService.IsLicenseFeatureEnabled(Licenses.RewinderQLink) &&
                !s_licenseService.IsLicenseFeatureEnabled(Licenses.RewinderOffline) ||
                s_licenseService.IsQLinkRewinder())
            {
                if (!m_QLinkConfig.UseProductionWithoutQLink)
                {
                    PanelProductionState.Visibility = Visibility.Collapsed;
                    ButtonRenameRoll.Visibility = Visibility.Collapsed;
                }
            }
            rollMap.RollMapPropertyChanged += defectControl__PropertyChanged;
            rollMap.UserWasteZoneDefined += defectControl_UserWasteZoneDefined;
            rollMap.UserWasteZoneChanged += defectControl_UserWasteZoneChanged;
            rollMap.PreviewMouseDown += defectControl_PreviewMouseDown;
            rollMap.DefectClicked += defectControl_DefectClicked;
            rollMap.EventClicked += defectControl_ExtraTrackClicked;
            rollMap.LaneClicked += defectControl_LaneClicked;
            rollMap.FreezeChanged += DefectControl_FreezeChanged;
            m_ReferenceImageService.ReferenceImageChanged += OnReferenceImageChanged;
            StorageService.RollLoad += OnRollChanged;
            // The handler is wrapped through Invoker before subscribing; OnClosing builds the same
            // wrapping to detach it.
            RollTicket.RollTicketChanged += (Action<RollTicket, string>)(Invoker<RollTicket, string>)new Action<RollTicket, string>(OnTicketChanged);
            m_QLinkProductionService.StateChanged += OnProductionStateChanged;

            // The lane service is optional. Without it, ActiveLanes keeps the map's own value and
            // lane changes are never observed.
            if (ServiceExtensions.Services[ServiceType.Lane] is ILaneService laneService)
            {
                laneService.LanesChanged += OnLanesChanged;
                ActiveLanes = laneService.LaneCount;
            }

            rollMap.TrackNames = RollMapTracks.Instance.TrackNames;
            rollMap.ExtraTracks = RollMapTracks.Instance.NumberOfTracks;

            // The settings view is registered as showable content. The colors and category filter
            // views are only mapped to their view models here.
            m_SettingsWindowHandle =
                m_MVVMService
                    .RegisterViewableContent<RollMapSettingsView, RollMapSettingsViewModel>();
            m_MVVMService
                .RegisterTypeMapping<RollMapColorsView, RollMapColorsViewModel>();
            m_MVVMService
                .RegisterTypeMapping<DefectCategoryFilterView, DefectCategoryFilterViewModel>();

            m_RollCounterService.AfterReset += OnRollCounterReset;
            m_RollMapSettings.PropertyChanged += OnRollMapSettingsChanged;

            // These assignments run after the map is set up; Minimum, Maximum and Position are
            // forwarded to rollMap, giving a 0..5 range at position 0.
            Title = "Dynamic Roll Map";
            WindowStyle = WindowStyle.ToolWindow;
            Minimum = 0;
            Maximum = 5;
            Position = 0;
            // The window is topmost unless a debugger is attached; with a debugger it is topmost
            // only when the "Topmost" command-line argument is set.
            Topmost = (!Debugger.IsAttached || CommandLineParser.Arguments.Instance["Topmost"].IsSet);
            Left = 0;
            Top = 54;
            Width = 1024;

            // The button is enabled when a reference image exists or production is running, the
            // same rule OnReferenceImageChanged reapplies later.
            ActiveRoll = OrderService.CurrentRollTicket;
            btnProductionState.IsEnabled = m_ReferenceImageService.ReferenceImagePresent
                || m_QLinkProductionService.IsInProduction;
        }

        /// <summary>
        /// After a roll counter reset, the selection marker on the map is hidden; the counter value
        /// passed in is not used.
        /// </summary>
        private void OnRollCounterReset(int obj)
        {
            rollMap.HideSelectedDefectAndEventVisuals();
        }

        /// <summary>
        /// Only a ShowFeaturesOnDefectLanes change matters here; it reloads the extra-track count.
        /// When the setting is turned off, a minimize/restore pair recomputes the window height.
        /// That pair also unfreezes a frozen map, and it leaves an already minimized window
        /// restored.
        /// </summary>
        private void OnRollMapSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IRollMapSettings.ShowFeaturesOnDefectLanes))
            {
                rollMap.ExtraTracks = RollMapTracks.Instance.NumberOfTracks;
                if (!m_RollMapSettings.ShowFeaturesOnDefectLanes)
                {
                    VisualMinimize();
                    VisualRestore();
                }
            }
        }
        // is production running
        private bool m_IsInProduction;
        /// <summary>
        /// The setter raises PropertyChanged only when the value really changes;
        /// OnProductionStateChanged sets it on the UI thread.
        /// </summary>
        public bool IsInProduction
        {
            get => m_IsInProduction;
            set
            {
                if (value != m_IsInProduction)
                {
                    m_IsInProduction = value;
                    NotifyPropertyChanged();
                }
            }
        }
        private bool m_DebugMode;
        /// <summary>
        /// Same change-only notification pattern as IsInProduction.
        /// </summary>
        public bool DebugMode
        {
            get => m_DebugMode;
            set
            {
                if (value != m_DebugMode)
                {
                    m_DebugMode = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// On the DrawIconized path every handler attached in the constructor is removed before the
        /// base close runs, so the services no longer hold this window.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (CloseAction == CloseAction.DrawIconized)
            {
                StorageService.JobLoad -= OnRollChanged;
                StorageService.RollLoad -= OnRollChanged;
                RollTicket.RollTicketChanged -= (Action<RollTicket, string>)(Invoker<RollTicket, string>)new Action<RollTicket, string>(OnTicketChanged);
                m_QLinkProductionService.StateChanged -= OnProductionStateChanged;
                m_ReferenceImageService.ReferenceImageChanged -= OnReferenceImageChanged;

                m_RollCounterService.AfterReset -= OnRollCounterReset;
                m_RollMapSettings.PropertyChanged -= OnRollMapSettingsChanged;

                if (ServiceExtensions.Services[ServiceType.Lane] is ILaneService laneService)
                {
                    laneService.LanesChanged -= OnLanesChanged;
                }
                base.OnClosing(e);
            }
            else
            {
                // Cancelling keeps the window open with all subscriptions still attached.
                e.Cancel = true;
            }
        }
        #endregion

        /// <summary>
        /// Only a change that affects all lanes refreshes the lane count; partial changes
        /// (allChanged false) are ignored.
        /// </summary>
        private void OnLanesChanged(object sender, bool allChanged)
        {
            if (allChanged && ServiceExtensions.Services[ServiceType.Lane] is ILaneService laneService)
            {
                ActiveLanes = laneService.LaneCount;
            }
        }

        /// <summary>
        /// On unfreeze, the selection marker, navigation panel and repeat ID text are cleared
        /// before the change is forwarded. A freeze is forwarded without touching them.
        /// </summary>
        private void DefectControl_FreezeChanged(bool isFrozen)
        {
            if (!isFrozen)
            {
                rollMap.HideSelectedDefectAndEventVisuals();
                SetDefectNavigationEnabled(false);
                SelectedRepeatID.Text = string.Empty;
            }
            FreezeChanged?.Invoke(isFrozen);
        }

        /// <summary>
        /// Re-entered on the UI thread when called from elsewhere. The panel follows the flag, but
        /// both arrow buttons are always re-enabled, which undoes a previous or next click that
        /// disabled one after finding no further defect.
        /// </summary>
        private void SetDefectNavigationEnabled(bool enabled)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke((Action)(() => SetDefectNavigationEnabled(enabled)));
                return;
            }
            PanelDefectNavigation.IsEnabled = enabled;
            ButtonNextDefect.IsEnabled = true;
            ButtonPreviousDefect.IsEnabled = true;
        }

        /// <summary>
        /// This may be raised off the UI thread, so it is re-invoked synchronously on the
        /// Dispatcher before it touches the button.
        /// </summary>
        private void OnReferenceImageChanged(bool referenceImagePresent, ulong repeatNumber)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(
                    (Action)(() => OnReferenceImageChanged(referenceImagePresent, repeatNumber)));
                return;
            }
            btnProductionState.IsEnabled = referenceImagePresent || m_QLinkProductionService.IsInProduction;
        }

        /// <summary>
        /// The ticket and property name are ignored; the texts are rebuilt from ActiveRoll,
        /// whichever ticket changed.
        /// </summary>
        private void OnTicketChanged(IRollTicket ticket, string propertyName)
        {
            UpdateRollInfo();
        }

        /// <summary>
        /// The storage info is cast on the caller's thread. The roll switch and text update then
        /// run synchronously on the Dispatcher, so the caller waits until the UI reflects the new
        /// roll.
        /// </summary>
        private void OnRollChanged(IStorage rollStorage)
        {
            var rollInfo = rollStorage.Info as RollStorageEventArgs;

            Dispatcher.Invoke((Action)(() =>
            {
                ActiveRoll = rollInfo.RollTicket;
                UpdateRollInfo();
            }));
        }

        /// <summary>
        /// A roll in production shows the "production of roll" text followed by its ID. Otherwise
        /// the generic production text appears and the ID box is emptied.
        /// </summary>
        private void UpdateRollInfo()
        {
            if (ActiveRoll.IsInProduction)
            {
                textProduction.Text = $"{UserMessages.PRODUCTION_OF_ROLL} ";
                textRollID.Text = ActiveRoll.RollID;
            }
            else
            {
                textProduction.Text = $"{UserMessages.PRODUCTION}";
                textRollID.Text = string.Empty;
            }
        }

        /// <summary>
        /// The handler detaches itself so the style is rewritten only once. It reads the current
        /// style and writes it back with the system menu bit cleared, keeping every other bit.
        /// </summary>
        private void nqWPFRollMapWindow_SourceInitialized(object sender, EventArgs e)
        {
            SourceInitialized -= nqWPFRollMapWindow_SourceInitialized;
            var wih = new WindowInteropHelper(this);
            var mHandle = wih.Handle;
            int mWindowAttributes = GetWindowLong(mHandle, GWL_STYLE);
            SetWindowLong(mHandle, GWL_STYLE, mWindowAttributes & ~WS_SYSMENU);
        }

        /// <summary>
        /// The flag records that the map's size changed, for ArrangeOverride to act on. An arrange
        /// pass is requested for every map property change, with or without a size change.
        /// </summary>
        private void defectControl__PropertyChanged(bool _sizeChanged)
        {
            if (_sizeChanged)
            {
                sizeChanged = true;
            }
            InvalidateArrange();
        }

        /// <summary>
        /// The height is computed after the base arrange, so the ActualHeight values it reads come
        /// from this layout pass. Setting Height here can trigger another layout pass.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            var s = base.ArrangeOverride(arrangeBounds);
            if (sizeChanged)
            {
                SetCalculatedHeight();
            }
            return s;
        }

        /// <summary>
        /// When restored, the height is the map plus rw_1 plus caption, both borders, the grid
        /// margins and 4. For example, map 300, rw_1 40, caption 27, border 4 and margins 5+5 give
        /// 300+40+27+8+10+4 = 389. MinHeight, MaxHeight and Height are all pinned to that value, so
        /// the user cannot resize vertically.
        /// </summary>
        private void SetCalculatedHeight()
        {
            var captionHeight = SystemParameters.ResizeFrameVerticalBorderWidth + SystemParameters.WindowCaptionHeight;
            var borderWidth = SystemParameters.ResizeFrameHorizontalBorderHeight;
            var useHeight = 0.0;
            if (!VisualMinimized)
            {
                useHeight = rollMap.ActualHeight + rw_1.ActualHeight + captionHeight
                            + 2 * borderWidth + MainGrid.Margin.Bottom + MainGrid.Margin.Top + 4;
            }
            else
            {
                // The scale fits the map into the icon rectangle: a 1000×320 map with a 128×64
                // icon gives 0.128 and 0.2.
                var scaleX = (double)minimizedWindowIconWidth / rollMap.ActualWidth;
                var scaleY = (double)minimizedWindowIconHeight / rollMap.ActualHeight;
                // Comparing against the current M22 tells whether the icon scale is already
                // applied. If it is, no new height is set and the pending size change is dropped.
                if (scaleY != rollMap.LayoutTransform.Value.M22)
                {
                    rollMap.LayoutTransform = Transform.Identity;
                    rollMap.LayoutTransform = new ScaleTransform(scaleX, scaleY);
                    useHeight = minimizedWindowIconHeight;
                    sizeChanged = false;
                }
                else
                {
                    sizeChanged = false;
                    return;
                }
            }
            MinHeight = useHeight;
            MaxHeight = useHeight;
            Height = useHeight;
        }

        /// <summary>
        /// Calling this when already minimized does nothing. A frozen map is unfrozen first, which
        /// also raises FreezeClicked(true). The flag is set before SetCalculatedHeight so the icon
        /// branch runs, and width, style and position are saved for VisualRestore.
        /// </summary>
        public void VisualMinimize()
        {
            if (VisualMinimized)
            {
                return;
            }
            if (rollMap.IsFrozen)
            {
                UnFreeze();
            }
            VisualMinimized = true;
            windowWidth = Width;
            windowStyle = WindowStyle;
            ButtonGrid.Visibility = Visibility.Collapsed;
            buttonFullScale.Visibility = Visibility.Collapsed;
            SetCalculatedHeight();
            // Width is pinned through MinWidth and MaxWidth; removing the window style drops the
            // caption, and the window moves to the fixed icon spot.
            var newWidth = MinWidth = MaxWidth = minimizedWindowIconWidth;
            Width = newWidth;
            WindowStyle = WindowStyle.None;
            lastTop = Top;
            lastLeft = Left;
            Left = minimizedWindowIconLeft;
            Top = minimizedWindowIconTop;
        }

        /// <summary>
        /// While VisualMinimized or CurrentlyRestored is true, defect, event and lane clicks are
        /// ignored. The preview mouse handler clears CurrentlyRestored after restoring.
        /// </summary>
        private bool sizeChanged;
        private bool VisualMinimized;
        private bool CurrentlyRestored;
        private double lastLeft;
        private double lastTop;
        private double windowWidth;
        private WindowStyle windowStyle;
        private int minimizedWindowIconLeft;
        private int minimizedWindowIconTop;
        private int minimizedWindowIconWidth;
        private int minimizedWindowIconHeight;

        /// <summary>
        /// Calling this when not minimized does nothing. The flag is cleared before
        /// SetCalculatedHeight so the full-height branch runs. The icon scale is removed and the
        /// saved width, style and position are put back.
        /// </summary>
        public void VisualRestore()
        {
            if (!VisualMinimized)
            {
                return;
            }
            VisualMinimized = false;
            var newWidth = MinWidth = MaxWidth = windowWidth;
            Width = newWidth;
            rollMap.LayoutTransform = Transform.Identity;
            ButtonGrid.Visibility = Visibility.Visible;
            buttonFullScale.Visibility = Visibility.Visible;
            WindowStyle = windowStyle;
            SetCalculatedHeight();
            Top = lastTop;
            Left = lastLeft;
        }

        public Brush AcceptedDefectBrush
        {
            get => rollMap.AcceptedDefectBrush;
            set => rollMap.AcceptedDefectBrush = value;
        }

        /// <summary>
        /// The attribute only informs designers and serializers; it does not set the value, which
        /// comes from rollMap.
        /// </summary>
        [System.ComponentModel.DefaultValue(4)]
        public double AcceptedDefectHeight
        {
            get => rollMap.AcceptedDefectHeight;
            set => rollMap.AcceptedDefectHeight = value;
        }

        /// <summary>
        /// Exposes the map's own marker collection, so changes made through it act on the control
        /// directly.
        /// </summary>
        public nqRollMapMarkerCollection Markers => rollMap.mMarkers;

        protected override void OnPreviewMouseDoubleClick(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDoubleClick(e);
        }

        /// <summary>
        /// These properties keep no state of their own; each reads and writes the matching rollMap
        /// property.
        /// </summary>
        public double InnerMargin { get => rollMap.InnerMargin; set => rollMap.InnerMargin = value; }
        public double Maximum { get => rollMap.Maximum; set => rollMap.Maximum = value; }
        public double Minimum { get => rollMap.Minimum; set => rollMap.Minimum = value; }
        public double Position { get => rollMap.Position; set => rollMap.Position = value; }
        public int ActiveLanes { get => rollMap.ActiveLanes; set => rollMap.ActiveLanes = value; }
        public IRollTicket ActiveRoll { get => rollMap.ActiveRoll; set => rollMap.ActiveRoll = value; }
        public int ExtraTracks { get => rollMap.ExtraTracks; set => rollMap.ExtraTracks = value; }
        public bool IsDraggingZoomEnabled { get => rollMap.IsDraggingZoomEnabled; set => rollMap.IsDraggingZoomEnabled = value; }
        public bool IsDraggingUserWasteZoneEnabled { get => rollMap.IsDraggingUserWasteZoneEnabled; set => rollMap.IsDraggingUserWasteZoneEnabled = value; }
        public bool IsDraggingUserIgnoreZoneEnabled { get => rollMap.IsDraggingUserIgnoreZoneEnabled; set => rollMap.IsDraggingUserIgnoreZoneEnabled = value; }
        public bool IsDraggingLaneEnabled { get => rollMap.IsDraggingLaneEnabled; set => rollMap.IsDraggingLaneEnabled = value; }
        /// <summary>
        /// A null error does nothing. Otherwise DefectSelected is raised and the marker is placed
        /// at the error's lane and position. Unlike a click, this leaves m_SelectedDefect and the
        /// navigation buttons unchanged.
        /// </summary>
        public void NavigateToLastPosition(LaneError error)
        {
            if (error is null)
            {
                return;
            }
            SelectedDefect selectedDefect = new SelectedDefect(error, true);
            DefectSelected(selectedDefect);
            rollMap.ShowAndReplaceSelectedDefectAndEventVisuals(error.Lane, error.DefectPosition);
        }

        /// <summary>
        /// Owners are notified through Released before the selection marker is hidden and
        /// navigation is disabled.
        /// </summary>
        public void Release()
        {
            // callable from any thread
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke((Action)(Release));
                return;
            }
            Released();
            rollMap.HideSelectedDefectAndEventVisuals();
            SetDefectNavigationEnabled(false);
        }

        /// <summary>
        /// Marshalled to the UI thread. IsInProduction becomes true only for the InProduction
        /// state, and the previous ticket info is not used.
        /// </summary>
        public void OnProductionStateChanged(IProductionState state, IRollTicketInfo prev)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke((Action)(() => OnProductionStateChanged(state, prev)));
                return;
            }
            IsInProduction = state.Id == ProductionStateID.InProduction;
        }

        // ------ user operations from ui buttons ------
        private void btnZoomIn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            rollMap.ZoomIn();
        }

        private void btnZoomOut_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            rollMap.ZoomOut();
        }

        /// <summary>
        /// Resets the zoom and then moves the view to the Maximum end of the map.
        /// </summary>
        private void btnZoom100_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            rollMap.Zoom100();
            rollMap.NavigateViewToMaximum();
        }

        /// <summary>
        /// Clicks are ignored while minimized or just restored, and a null entry is ignored. The
        /// owner sees DefectSelected before the local selection state is updated.
        /// </summary>
        private void defectControl_DefectClicked(SelectedDefect selectedEntry)
        {
            if (VisualMinimized || CurrentlyRestored)
            {
                return;
            }
            if (selectedEntry == null)
            {
                return;
            }

            DefectSelected(selectedEntry);
            OnRollMapEntrySelected(selectedEntry);
        }

        /// <summary>
        /// Handles clicks on extra tracks the same way as defect clicks, but raises EventSelected.
        /// </summary>
        private void defectControl_ExtraTrackClicked(SelectedDefect eventEntry)
        {
            if (VisualMinimized || CurrentlyRestored)
            {
                return;
            }
            if (eventEntry == null)
            {
                return;
            }

            EventSelected(eventEntry);
            OnRollMapEntrySelected(eventEntry);
        }

        /// <summary>
        /// The stored entry becomes the starting point for navigation and teaching. The position is
        /// truncated toward zero for display, so 1234.9 shows as "1234".
        /// </summary>
        private void OnRollMapEntrySelected(SelectedDefect entry)
        {
            m_SelectedDefect = entry;
            SetDefectNavigationEnabled(true);
            SelectedRepeatID.Text = $"{(int)entry.DefectPosition}";
        }

        private void defectControl_LaneClicked(int selected, int unselected)
        {
            if (VisualMinimized || CurrentlyRestored)
            {
                return;
            }
            LaneSelected(selected, unselected);
        }

        /// <summary>
        /// Clicks inside the LanesState area are left to the lane handling; if the hit test throws,
        /// the click counts as outside. Otherwise a click freezes a normal window and shows the
        /// 100% zoom button, or restores a minimized one. This freeze does not raise FreezeClicked.
        /// </summary>
        private void defectControl_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            bool inLanesState;
            try
            {
                var rect = new Rect(0, 0, rollMap.LanesState.ActualWidth, rollMap.LanesState.ActualHeight);
                var localPosition = e.GetPosition(rollMap.LanesState);
                inLanesState = rect.Contains(localPosition);
            }
            catch
            {
                inLanesState = false;
            }

            if (inLanesState)
            {
                return;
            }

            if (!VisualMinimized && !CurrentlyRestored)
            {
                rollMap.Freeze(true, false);
                btnZoom100.Visibility = Visibility.Visible;
            }
            else
            {
                VisualRestore();
                CurrentlyRestored = false;
            }
        }

        private void defectControl_UserWasteZoneDefined(UserWasteZoneDefinitionEventArgs e)
        {
            UserWasteZoneDefined(e);
        }

        private void defectControl_UserWasteZoneChanged(UserWasteZoneDefinitionEventArgs e)
        {
            UserWasteZoneChanged(e);
        }

        /// <summary>
        /// The button toggles the frozen state; FreezeClicked gets true after an unfreeze and false
        /// after a freeze.
        /// </summary>
        private void btnFreeze_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (rollMap.IsFrozen)
            {
                UnFreeze();
            }
            else
            {
                Freeze();
            }
        }

        private void UnFreeze()
        {
            rollMap.Freeze(false, true);
            FreezeClicked(true);
        }

        private void Freeze()
        {
            rollMap.Freeze(true, true);
            btnZoom100.Visibility = Visibility.Visible;
            FreezeClicked(false);
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            VisualMinimize();
        }

        /// <summary>
        /// A warning appears instead of a reset only when all of these hold: no prenamed next roll
        /// ID, prenaming is required, the active roll is in production (a null roll counts as not),
        /// and RollID is one of the input groups. Accepting the warning opens the rename dialog,
        /// and no reset happens on that path.
        /// </summary>
        private void btnNul_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(m_NextRollService.RollID)
                && m_QLinkConfig.PrenameRolls
                && ActiveRoll?.IsInProduction == true
                && !OrderIDOnly)
            {
                var window = new InteractionWindow(UserMessages.ROLL_WARN_ENTER_NAME_FIRST,
                    action: () => { RenameRoll(); });
                window.ShowDialog();
            }
            else
            {
                ResetRoll(true);
            }
        }

        /// <summary>
        /// While a QLink rewinder service exists and reports Synced, a reset is refused with a
        /// message.
        /// </summary>
        private void ResetRoll(bool askForConfirmation = true)
        {
            if (ServiceExtensions.Services.TryGet(ServiceType.QLinkRewinder, out IService s1))
            {
                if (s1 is IQLinkRewinder service && service.Synced)
                {
                    var window = new InteractionWindow(UserMessages.ROLL_RESET_FORBIDDEN);
                    window.ShowDialog();
                    return;
                }
            }
            _ = ServiceExtensions.Services[ServiceType.RollCounter];
            // The reset delegate runs on a thread-pool task and is not awaited, so the click
            // handler returns at once.
            Task.Run(() => NullResetClicked(false, askForConfirmation));
        }

        /// <summary>
        /// True when no configured input group name matches "RollID", ignoring case. For example
        /// ["OrderID","ArticleID"] gives true and ["rollid"] gives false.
        /// </summary>
        private bool OrderIDOnly
        {
            get
            {
                return !m_QLinkConfig.InputGroupNames
                    .Any(x => x.Equals(nameof(QLinkRollInfoSelectionFlags.RollID), StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Posted asynchronously to the Dispatcher so the producer is not blocked; updates posted
        /// at the same priority run in the order posted.
        /// </summary>
        void IDefectsPresenter.NotifyUpdate(DefectsData aDefectsData, NotifyAction aNotifyAction)
        {
            Dispatcher.InvokeAsync(() => rollMap.NotifyUpdate(aDefectsData, aNotifyAction));
        }

        private void btnProductionState_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ChangeProductionState();
        }

        /// <summary>
        /// The production state change request is raised on a thread-pool task with true.
        /// </summary>
        private void ChangeProductionState()
        {
            Task.Run(() => SystemProvider.Instance.RaiseRequestProductionStateChangeEvent(true));
        }
        private void ButtonRenameRoll_Click(object sender, RoutedEventArgs e)
        {
            RenameRoll();
        }

        /// <summary>
        /// When the order may change, any field can be edited; otherwise only the roll ID can be.
        /// </summary>
        private void RenameRoll()
        {
            var info = GetNextRollInfo();
            var selectionFlags = CanChangeOrder ? QLinkRollInfoSelectionFlags.Any : QLinkRollInfoSelectionFlags.RollID;
            m_QLinkProductionService.RenameRoll(info, selectionFlags);
        }

        private IRollInfoInput GetNextRollInfo()
        {
            // In production, the proposed number is the counter parsed from the active roll ID,
            // falling back to RollNumber when parsing fails. Out of production, it is the
            // position's roll count plus one, so 7 rolls propose "8". With no order, the order and
            // article IDs are empty.
            var rollnumber = m_NextRollService.TryParseRollInfoFromRollID(ActiveRoll.RollID, out var rollinfo) ? rollinfo.counter : ActiveRoll.RollNumber; 
            
            var info =
                new RollInfoInput(
                    CanChangeOrder,
                    OrderService.Current.IsNoOrder ? string.Empty : OrderService.Current.OrderID,
                    OrderService.Current.IsNoOrder ? string.Empty : OrderService.Current.CurrentPosition.ArticleID,
                    m_QLinkProductionService.IsInProduction 
                        ? rollnumber.ToString() 
                        : (OrderService.Current.CurrentPosition.CurrentRollCount + 1).ToString());

            // A prenamed roll ID replaces the proposed number but keeps the order and article.
            if (m_QLinkConfig.PrenameRolls && !string.IsNullOrEmpty(m_NextRollService.RollID))
            {
                info = new RollInfoInput(CanChangeOrder,
                    info.OrderID,
                    info.ArticleID,
                    m_NextRollService.RollID);
            }

            return info;
        }

        /// <summary>
        /// Switching orders is allowed outside production, or during production when the
        /// configuration permits it on renaming.
        /// </summary>
        private bool CanChangeOrder
        {
            get
            {
                return !m_QLinkProductionService.IsInProduction ||
                       m_QLinkConfig.AllowOrderSwitchOnRollRenaming;
            }
        }

        /// <summary>
        /// After toggling full scale, a frozen map is unfrozen, which raises FreezeClicked(true).
        /// </summary>
        private void buttonFullScale_Click(object sender, RoutedEventArgs e)
        {
            rollMap.ToggleFullScale();
            if (rollMap.IsFrozen)
            {
                UnFreeze();
            }
        }

        /// <summary>
        /// The search starts at the last selected position and covers all defect types. When
        /// nothing earlier is found the button is disabled until SetDefectNavigationEnabled turns
        /// it back on.
        /// </summary>
        private void ButtonPreviousDefect_Click(object sender, RoutedEventArgs e)
        {
            if (!rollMap.TryFindAndSelectPreviousDefect(m_SelectedDefect.DefectPosition,
                    DefectSearchTypes.All))
            {
                ButtonPreviousDefect.IsEnabled = false;
            }
        }

        /// <summary>
        /// Mirrors the previous-defect search in the forward direction, with the same
        /// disable-on-miss rule.
        /// </summary>
        private void ButtonNextDefect_Click(object sender, RoutedEventArgs e)
        {
            if (!rollMap.TryFindAndSelectNextDefect(m_SelectedDefect.DefectPosition,
                    DefectSearchTypes.All))
            {
                ButtonNextDefect.IsEnabled = false;
            }
        }

        /// <summary>
        /// Before any click this uses the initial empty entry; otherwise the last clicked entry is
        /// reselected on the map and passed to DefectTeach.
        /// </summary>
        private void ButtonTeachDefect_Click(object sender, RoutedEventArgs e)
        {
            rollMap.SelectDefect(m_SelectedDefect);
            DefectTeach(m_SelectedDefect);
        }

        /// <summary>
        /// Visibility is refreshed on every activation, so a change to the teaching setting takes
        /// effect the next time the window is activated.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            ButtonTeachDefect.Visibility = ZoneProcessingSettings.TeachingEnabled ? Visibility.Visible : Visibility.Collapsed;
        }

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            m_MVVMService.ShowDialog(m_SettingsWindowHandle);
        }
    }
}
