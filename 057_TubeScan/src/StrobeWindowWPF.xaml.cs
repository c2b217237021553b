/*
 * Displays the live inspection image beside an optional reference image, with a defect gallery and
 * a bar that shows how far the web has moved sideways. Other code enqueues live frames through
 * AddLive and UI work through AddAction. A 40 ms dispatcher timer drains both queues on the UI
 * thread, picks the frame to show and raises UpdateLive with it. Settings and reference-image
 * change events are passed to the dispatcher, where they reapply layout, overlays, zoom and the
 * visibility of the movement bar. ShowWPFImage pushes a view into both image controls, the gallery
 * and the registration bar, and closing the window only hides it.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.Inspection.Buffers;
using TubeContracts.Pattern;
using System.Windows.Controls;
using System.Windows.Threading;
using NLog;
using Brilato.Core;
using JalbeNix.ServiceRegistry;

using System.Drawing;
using ImageUI.WpfControls;
using PerformanceMonitoring;
using Rectangle = System.Windows.Shapes.Rectangle;
using System.ComponentModel;
using TubeWpfControls;
using TubeWpfControls.Extensions;
using ServiceRegistry = JalbeNix.ServiceRegistry.ServiceExtensions;
namespace TubeScan
{
    /// <summary>
    /// Interaction logic for StrobeWindowWpf.xaml
    /// </summary>
    public partial class StrobeWindowWPF : Window
    {
        private static Logger log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Each service and settings reference is looked up once, when the instance is created,
        /// through an as cast, so it is null if the registry holds an object of another type.
        /// </summary>
        private Brilato.Core.SystemSettings.RegistrationSettings m_RegistrationSettings =
            ServiceRegistry.Settings[SettingsType.Registration] as Brilato.Core.SystemSettings.RegistrationSettings;

        private IGlowManagerService m_GlowManagerService =
            ServiceRegistry.Services[ServiceType.GlowManager] as IGlowManagerService;

        private IReferenceImageService m_ReferenceImageService =
            ServiceRegistry.Services[ServiceType.ReferenceImage] as IReferenceImageService;

        private DefectViewSettings m_DefectViewSettings =
                ServiceRegistry.Settings[SettingsType.DefectView] as DefectViewSettings;

        private IUISettings m_UISettings =
            ServiceRegistry.Settings[SettingsType.UI] as IUISettings;

        /// <summary>
        /// Unlike the fields around it, this is a property, so the registry is queried again on
        /// every access.
        /// </summary>
        private IRollMapSettings m_RollMapSettings =>
            ServiceRegistry.Settings[SettingsType.RollMap] as IRollMapSettings;

        private static IPerformanceMonitoringService PerfMonService =>
            ServiceRegistry.Services[ServiceType.PerformanceMonitoring] as IPerformanceMonitoringService;

        private IInspectionSettings m_InspectionSettings =
            ServiceRegistry.Settings[SettingsType.Inspection] as IInspectionSettings;

        private IDefectQueueService m_DefectQueueService =
            ServiceRegistry.Services[ServiceType.DefectQueue] as IDefectQueueService;

        private IStatusMessageService m_StatusMessageService =
            ServiceRegistry.Services[ServiceType.StatusMessage] as IStatusMessageService;

        /// <summary>
        /// The interval also limits how long one tick may run, and OnQueueTimer shrinks it while a
        /// backlog remains.
        /// </summary>
        private DispatcherTimer m_QueueTimer = new DispatcherTimer()
        {
            Interval = TimeSpan.FromMilliseconds(40),
        };

        /// <summary>
        /// Starts with an empty handler, so OnQueueTimer can raise the event without a null check
        /// even when nothing is subscribed.
        /// </summary>
        internal event Action<LiveWindowUpdateInfo> UpdateLive = (a) => { };

        /// <summary>
        /// Concurrent queues let producers enqueue from any thread while only the dispatcher timer
        /// dequeues.
        /// </summary>
        private ConcurrentQueue<Action> m_IntermediateActions = new ConcurrentQueue<Action>();

        private ConcurrentQueue<LiveWindowUpdateInfo> m_ViewQueue = new ConcurrentQueue<LiveWindowUpdateInfo>();

        /// <summary>
        /// Records the count of live frames skipped by OnQueueTimer as a per-second rate.
        /// </summary>
        private IMeasure m_DroppedFrames = PerfMonService.GetMeasure(MeasureType.RateOfCountsPerSecond, "Dropped Live Window Frames", "Frames/s", 1, parent: "Strobe Processing");

        private BitmapImage m_BackgroundLogo;
        private static readonly SolidColorBrush greenSolidColorBrush = new SolidColorBrush(Colors.Green);
        private static readonly SolidColorBrush yellowSolidColorBrush = new SolidColorBrush(Colors.Yellow);
        private static readonly SolidColorBrush redSolidColorBrush = new SolidColorBrush(Colors.Red);
        /// <summary>
        /// Holds the view most recently shown while the window was visible; UpdateOverlays prefers
        /// its reference image over the service's.
        /// </summary>
        private IStrobeView m_LastViewInfo;

        /// <summary>
        /// Default constructor
        /// </summary>
        public StrobeWindowWPF()
        {
            // The logo is loaded before anything else, so it exists before the first SizeChanged
            // reaches ArrangeBackgroundImage.
            m_BackgroundLogo = new BitmapImage();
            m_BackgroundLogo.BeginInit();
            m_BackgroundLogo.UriSource = new Uri("pack://application:,,,/ImageUI;Component/Resources/brilato logo background.png");
            m_BackgroundLogo.EndInit();

            InitializeComponent();

            // These subscriptions stay in place for the life of the window, because closing only
            // hides it.
            m_RollMapSettings.PropertyChanged += OnRollMapSettingsChanged;

            m_ReferenceImageService.ReferenceImageChanged += OnReferenceImageChanged;
            m_ReferenceImageService.PropertyChanged += OnReferenceImageInvalidated;

            m_DefectViewSettings.PropertyChanged += OnDefectViewSettingsChanged;

            m_UISettings.PropertyChanged += OnUISettingsChanged;

            m_InspectionSettings.PropertyChanged += OnInspectionSettingsChanged;

            m_QueueTimer.Tick += OnQueueTimer;

            IsVisibleChanged += OnVisibilityChanged;

            // The constructor runs on the dispatcher thread, so this call passes its CheckAccess
            // test and applies every defect view setting at once, because a null property name
            // matches the "all properties" case.
            OnDefectViewSettingsChanged(m_DefectViewSettings, new PropertyChangedEventArgs(null));

            SetWebMovementVisibility();

            // Ticks start at once, even before the window is first shown; frames queued while it
            // is hidden are still passed to UpdateLive.
            m_QueueTimer.Start();

            // The saved position is restored only in movable mode; otherwise UpdateWindowStyle
            // places the window when it first becomes visible.
            if (m_UISettings.MovableMainWindow)
            {
                this.SetWindowPos(m_UISettings.StrobeWindowPosition);
            }
            ReferenceView.Title = TubeResources.UserMessages.REFERENCE_IMAGE;
            MasterView.Title = TubeResources.UserMessages.LIVE_IMAGE;
        }
        /// <summary>
        /// This handler is attached only after the first UpdateWindowStyle call, so the moves that
        /// call causes are not routed here.
        /// </summary>
        private void OnLocationChanged(object sender, EventArgs e)
        {
            if (m_UISettings.MovableMainWindow)
            {
                m_UISettings.StrobeWindowPosition = this.GetBounds();
            }
        }

        /// <summary>
        /// Only enqueues the frame; which queued frames are shown or dropped is decided later, on
        /// the dispatcher thread, by OnQueueTimer.
        /// </summary>
        internal void AddLive(LiveWindowUpdateInfo viewInfo)
        {
            m_ViewQueue.Enqueue(viewInfo);
        }

        internal void AddAction(Action action)
        {
            m_IntermediateActions.Enqueue(action);
        }

        /// <summary>
        /// Each queue is replaced by a new empty instance rather than drained, so every pending
        /// frame and action is discarded, and the gallery is emptied too.
        /// </summary>
        internal void ClearQueues()
        {
            m_ViewQueue = new ConcurrentQueue<LiveWindowUpdateInfo>();
            m_IntermediateActions = new ConcurrentQueue<Action>();
            Gallery.ClearGallery();
        }

        /// <summary>
        /// Drains the intermediate actions first, then takes at most one live frame per pass. The
        /// loop repeats until both queues are empty or one timer interval has elapsed, so the
        /// dispatcher thread is not held longer than that in a single tick.
        /// </summary>
        private void OnQueueTimer(object sender, EventArgs e)
        {
            // The stopwatch is compared against the current Interval, which may shrink during the
            // tick, so one tick ends sooner once a backlog has built up.
            var tickWatch = Stopwatch.StartNew();
            while (tickWatch.Elapsed < m_QueueTimer.Interval)
            {
                // A single action runs per pass, followed by continue, so queued actions always
                // run before any frame is chosen.
                if (m_IntermediateActions.TryDequeue(out var action))
                {
                    action();
                    continue;
                }

                // missed starts at -1 so that the first frame taken counts as shown, not dropped;
                // if no frame is available it stays at -1 and nothing is recorded.
                var missed = -1;
                LiveWindowUpdateInfo view = null;
                // When more than one repeat is shown, the inner loop takes exactly one frame per
                // pass and never skips any.
                var arrangementShowOne = m_DefectViewSettings.NumberOfRepeatsToShowInLiveView == 1;
                var dropDefects = m_DefectViewSettings.CanDropDefects;

                // In one-repeat mode, frames without a defect keep replacing each other until a
                // defective one arrives. Example with dropping off and the queue [ok, ok, defect,
                // ok]: view becomes ok (missed 0), then ok (1), then the defect (2) and the loop
                // breaks, so the defect is shown, 2 drops are recorded and the last frame waits
                // for the next pass.
                while (m_ViewQueue.TryDequeue(out var peekView))
                {
                    if (view is null)
                    {
                        view = peekView;
                    }

                    if (!arrangementShowOne)
                    {
                        break;
                    }

                    // This checks the frame currently held, not the newly dequeued one; while the
                    // held frame has no defect, the new frame always replaces it.
                    if (view.InspectionWithMask.DefectType == InspectionDefectType.NoDefect)
                    {
                        view = peekView;
                        missed++;
                        // A defective frame taken here is held before any later frame is dequeued.
                        if (!dropDefects && view.InspectionWithMask.DefectType != InspectionDefectType.NoDefect)
                        {
                            break;
                        }
                        continue;
                    }

                    // Once a defective frame is held and dropping is off, later frames are left in
                    // the queue for the next pass and the defective frame is shown.
                    if (!dropDefects)
                    {
                        break;
                    }

                    // With dropping on, a later defective frame replaces the held one and counts
                    // as missed, while a frame without a defect is dequeued and discarded without
                    // being counted. Example: [ok, d1, ok, d2] ends by showing d2 with missed 2.
                    if (peekView.InspectionWithMask.DefectType != InspectionDefectType.NoDefect)
                    {
                        view = peekView;
                        missed++;
                    }
                }

                // Nothing is recorded when only one frame was taken (missed 0) or when no frame
                // was taken (missed -1).
                if (missed > 0)
                {
                    m_DroppedFrames.AddMeasure(missed);
                }

                if (view != null)
                {
                    UpdateLive(view);
                }

                // The loop exits here when both queues are empty, or when one timer interval has
                // elapsed on the dispatcher thread.
                if (m_ViewQueue.IsEmpty && m_IntermediateActions.IsEmpty)
                {
                    return;
                }

                // A backlog remains, so the interval is cut by ten percent with a floor of 5 ms:
                // 40, 36, 32.4 and so on. This shortens both this tick's time budget and the
                // timer's period; nothing in this class raises it again.
                m_QueueTimer.Interval = TimeSpan.FromMilliseconds(Math.Max(5, m_QueueTimer.Interval.TotalMilliseconds * 0.9));
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling the close and hiding instead keeps this instance, its subscriptions and
            // its running timer alive, so the same window can be shown again.
            e.Cancel = true;
            this.Hide();
        }

        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                // The handler removes itself, so the window style and location tracking are set up
                // only the first time the window becomes visible.
                IsVisibleChanged -= OnVisibilityChanged;
                UpdateWindowStyle();
                LocationChanged += OnLocationChanged;
            }
        }

        private void OnUISettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null or empty property name means that all properties changed, so those cases
            // reapply the style as well.
            switch (e.PropertyName)
            {
                case nameof(IUISettings.MovableMainWindow):
                case null:
                case "":
                    // The change event may be raised on another thread, so the style update is
                    // posted to the dispatcher.
                    Dispatcher.InvokeAsync(() =>
                    {
                        UpdateWindowStyle();
                    });
                    break;
            }
        }

        private void OnInspectionSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // The web movement bar depends on this setting and on two roll map settings, so
                // the roll map handler below calls the same method.
                case nameof(IInspectionSettings.UseFineInspection):
                case null:
                case "":
                    Dispatcher.InvokeAsync(() =>
                    {
                        SetWebMovementVisibility();
                    });
                    break;
            }
        }

        private void OnRollMapSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IRollMapSettings.UseDynamicRollMap):
                case nameof(IRollMapSettings.HideWebDisplacementIndicator):
                case null:
                case "":
                    Dispatcher.InvokeAsync(() =>
                    {
                        SetWebMovementVisibility();
                    });
                    break;
            }
        }

        private void UpdateWindowStyle()
        {
            if (m_UISettings.MovableMainWindow)
            {
                WindowStyle = WindowStyle.SingleBorderWindow;
                ResizeMode = ResizeMode.CanResize;
                // In movable mode with a debugger attached and only one screen, the window starts
                // minimized.
                WindowState = Debugger.IsAttached && System.Windows.Forms.Screen.AllScreens.Length == 1 ? WindowState.Minimized : WindowState.Normal;
                return;
            }

            // In fixed mode the window is moved to the top-left corner of the secondary monitor's
            // rectangle and maximized; it gets a border and becomes resizable only when a second
            // monitor is available.
            var screenBounds = nqPresentation.SecondaryMonitorRectangle;
            Left = screenBounds.Left;
            Top = screenBounds.Top;
            if (nqPresentation.SecondMonitorAvailable)
            {
                WindowStyle = WindowStyle.SingleBorderWindow;
                ResizeMode = ResizeMode.CanResize;
            }
            WindowState = WindowState.Maximized;
        }

        private void OnDefectViewSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            // If called from another thread, the handler posts itself with the same arguments to
            // the dispatcher and returns, so the switch always runs on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.InvokeAsync(() => OnDefectViewSettingsChanged(sender, e));
                return;
            }
            // The null and empty case reapplies every setting handled by the named cases, so the
            // constructor can use it to initialize the views.
            switch (e.PropertyName)
            {
                case "":
                case null:
                    MasterView.IsLaneOverlayVisible = m_DefectViewSettings.LaneOverlaysEnabled;
                    Gallery.ClearGallery();
                    UpdateLiveGallery();
                    UpdateOrientation();
                    UpdateOverlays();
                    UpdateZoomMode();
                    break;
                case "LaneOverlaysEnabled":
                    MasterView.IsLaneOverlayVisible = m_DefectViewSettings.LaneOverlaysEnabled;
                    break;
                case nameof(DefectViewSettings.NumberOfRepeatsToShowInLiveView):
                    Gallery.ClearGallery();
                    UpdateOrientation();
                    break;
                case nameof(DefectViewSettings.ScreenSplitting):
                    UpdateOrientation();
                    break;
                case nameof(DefectViewSettings.BackgroundOverlay):
                case nameof(DefectViewSettings.ForegroundOverlay):
                    UpdateOverlays();
                    break;
                case nameof(DefectViewSettings.LiveGalleryDisplay):
                    UpdateLiveGallery();
                    UpdateOrientation();
                    break;
                case nameof(DefectViewSettings.LiveGalleryLength):
                    Gallery.Update();
                    break;
                case nameof(DefectViewSettings.DisplayInspectedAreaOnly):
                case nameof(DefectViewSettings.AutoZoomMode):
                    UpdateZoomMode();
                    break;
            }

            // Both views are invalidated after every change, including property names the switch
            // does not handle.
            MasterView.Invalidate();
            ReferenceView.Invalidate();
        }

        private void UpdateZoomMode()
        {
            // InspectedArea is a flag combined with the auto-zoom flags. Example:
            // DisplayInspectedAreaOnly with Roiwitdh gives InspectedArea | RoiWidth | Simple.
            var inspectZoomMode = ZoomMode.None;

            if (m_DefectViewSettings.DisplayInspectedAreaOnly)
            {
                inspectZoomMode = ZoomMode.InspectedArea;
            }

            // An AutoZoomMode value not listed here leaves both views' ZoomMode as it was.
            switch (m_DefectViewSettings.AutoZoomMode)
            {
                case AutoZoomMode.Simple:
                    MasterView.ZoomMode = inspectZoomMode | ZoomMode.Simple;
                    ReferenceView.ZoomMode = inspectZoomMode | ZoomMode.Simple;
                    break;

                case AutoZoomMode.Roiwitdh:
                    MasterView.ZoomMode = inspectZoomMode | ZoomMode.RoiWidth | ZoomMode.Simple;
                    ReferenceView.ZoomMode = inspectZoomMode | ZoomMode.RoiWidth | ZoomMode.Simple;
                    break;

                case AutoZoomMode.SimpleWithOptimalRatio:
                    MasterView.ZoomMode = inspectZoomMode | ZoomMode.RoiWidth | ZoomMode.OptimalWorldRatioOnly | ZoomMode.Simple;
                    ReferenceView.ZoomMode = inspectZoomMode | ZoomMode.RoiWidth | ZoomMode.OptimalWorldRatioOnly | ZoomMode.Simple;
                    break;
            }
        }

        private void UpdateLiveGallery()
        {
            // Off collapses the gallery and empties it without changing the split orientation. The
            // Vertical gallery setting maps to a Horizontal split and the Horizontal setting to a
            // Vertical split.
            switch (m_DefectViewSettings.LiveGalleryDisplay)
            {
                case GalleryDisplay.Off:
                    Gallery.Visibility = Visibility.Collapsed;
                    Gallery.ClearGallery();
                    break;

                case GalleryDisplay.Vertical:
                    Gallery.Visibility = Visibility.Visible;
                    MainSplitView.SplitOrientation = Orientation.Horizontal;
                    break;

                case GalleryDisplay.Horizontal:
                    Gallery.Visibility = Visibility.Visible;
                    MainSplitView.SplitOrientation = Orientation.Vertical;
                    break;
            }
            MainSplitView.UpdateGridLayout();
        }

        private void OnReferenceImageChanged(bool referenceImagePresent, ulong repeatNumber)
        {
            // Both reference-image events only trigger a relayout on the dispatcher; the arguments
            // are not used.
            Dispatcher.InvokeAsync(() => UpdateOrientation());
        }

        private void OnReferenceImageInvalidated(object sender, PropertyChangedEventArgs e)
        {
            Dispatcher.InvokeAsync(() => UpdateOrientation());
        }

        /// <summary>
        /// Hidden, unlike Collapsed in UpdateOrientation, keeps the reference pane's layout space
        /// while the pane shows nothing.
        /// </summary>
        private void SetReferenceVisibility(bool visible)
        {
            if (visible)
            {
                ReferenceView.Visibility = Visibility.Visible;
                ReferenceView.TitleAlignement = TitleAlignement.Auto;
            }
            else
            {
                ReferenceView.Visibility = Visibility.Hidden;
                ReferenceView.TitleAlignement = TitleAlignement.Hidden;
            }

            if (m_DefectViewSettings.ScreenSplitting == ScreenSplitting.Off)
            {
                MasterView.TitleAlignement = TitleAlignement.Hidden;
            }
            else
            {
                MasterView.TitleAlignement = TitleAlignement.Auto;
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ArrangeBackgroundImage(e.NewSize);
            UpdateOrientation();
        }

        private void UpdateOrientation()
        {
            var imageReference = m_ReferenceImageService.ReferenceImage;

            // A reference counts as available only if the service holds an image and also reports
            // it as present.
            var imageAvalible = imageReference != null && m_ReferenceImageService.ReferenceImagePresent;
            var orientation = MasterReferenceSplitView.ActualSize();

            // When several repeats are shown or splitting is off, the reference pane is collapsed
            // and both titles are hidden, whether or not a reference image exists.
            if (m_DefectViewSettings.NumberOfRepeatsToShowInLiveView > 1 ||
                m_DefectViewSettings.ScreenSplitting == ScreenSplitting.Off)
            {
                ReferenceView.Visibility = Visibility.Collapsed;
                ReferenceView.TitleAlignement = TitleAlignement.Hidden;
                MasterView.TitleAlignement = TitleAlignement.Hidden;
            }
            else
            {
                SetReferenceVisibility(imageAvalible);
            }

            switch (m_DefectViewSettings.ScreenSplitting)
            {
                //auto
                case ScreenSplitting.Auto:
                    // Auto mode chooses the split direction that gives the reference image the
                    // larger scale, meaning the larger value of CalcScale. hSize is a pane of the
                    // side-by-side (Vertical) split and vSize one of the stacked (Horizontal)
                    // split. The size guards keep the ratios away from dividing by zero. Without
                    // a usable reference image, the previous orientation is kept.
                    if (imageAvalible && orientation.Width > 2 && orientation.Height > 2 &&
                                 imageReference.ColumnsInUse > 0 && imageReference.RowsInUse > 0)
                    {
                        var hSize = new System.Windows.Size(orientation.Width / 2, orientation.Height);
                        var vSize = new System.Windows.Size(orientation.Width, orientation.Height / 2);

                        var refSize = new System.Windows.Size(imageReference.ColumnsInUse, imageReference.RowsInUse);

                        // Example: if hSplit is 0.4 and vSplit is 0.2, the side-by-side split
                        // shows the reference larger, so Vertical is chosen; on a tie, Horizontal
                        // wins.
                        double hSplit = CalcScale(hSize, refSize);
                        double vSplit = CalcScale(vSize, refSize);

                        MasterReferenceSplitView.SplitOrientation = hSplit <= vSplit ? Orientation.Horizontal : Orientation.Vertical;
                    }
                    break;
                //veritcal
                case ScreenSplitting.Vertical:
                    MasterReferenceSplitView.SplitOrientation = Orientation.Vertical;
                    break;
                //horizontal
                case ScreenSplitting.Off:
                case ScreenSplitting.Horizontal:
                default:
                    MasterReferenceSplitView.SplitOrientation = Orientation.Horizontal;
                    break;
            }
            MasterReferenceSplitView.UpdateGridLayout();

            // The invalidation is posted to a later dispatcher turn instead of running inside this
            // call.
            Dispatcher.InvokeAsync(() =>
            {
                MasterView.Invalidate();
                ReferenceView.Invalidate();
            });
        }

        /// <summary>
        /// Compares the Ratio values of the two sizes to decide whether width or height limits the
        /// fit, then returns the view's extent divided by the reference's extent along that axis.
        /// </summary>
        public double CalcScale(System.Windows.Size viewSize, System.Windows.Size refSize)
        {
            var viewRatio = viewSize.Ratio();
            var refRatio = refSize.Ratio();

            return viewRatio <= refRatio ? viewSize.Width / refSize.Width : viewSize.Height / refSize.Height;
        }

        public void UpdateOverlays()
        {
            // The reference of the last shown view takes priority, so overlays match the image
            // currently on screen; otherwise the service's reference is used.
            var reference = m_LastViewInfo?.Reference ?? m_ReferenceImageService.ReferenceImage;
            var overlays = TubeScanMain.Instance.GetOverlays(reference);

            // The first element of the returned tuple becomes the background overlay and the
            // second the foreground overlay.
            MasterView.BackgroundOverlay = overlays.toLeft;
            MasterView.ForegroundOverlay = overlays.toRight;

            // The reference view gets overlays only while splitting is on; when splitting is off
            // it keeps whatever overlays it had before.
            if (m_DefectViewSettings.ScreenSplitting != ScreenSplitting.Off)
            {
                ReferenceView.BackgroundOverlay = overlays.toLeft;
                ReferenceView.ForegroundOverlay = overlays.toRight;
                ReferenceView.IsForegroundVisible = overlays.toRight != null;
            }
        }

        private void SetWebMovementVisibility()
        {
            // The movement bar shows only when the indicator is not hidden, the dynamic roll map
            // is on and fine inspection is on.
            if (m_RollMapSettings.HideWebDisplacementIndicator || !m_RollMapSettings.UseDynamicRollMap ||
                !m_InspectionSettings.UseFineInspection)
            {
                Rectangle_WebMovement.Visibility = Visibility.Hidden;
            }
            else
            {
                Rectangle_WebMovement.Visibility = Visibility.Visible;
            }
        }

        public void ShowWPFImage(IStrobeView viewInfo, IStrobeView lastDefectView = null)
        {
            // Invoke is synchronous, so a caller on another thread waits until the view is drawn;
            // on the UI thread it runs inline.
            this.Dispatcher.Invoke(() =>
            {
                // Do nothing if window is hidden.
                if (!IsVisible)
                {
                    return;
                }

                // While the window is hidden the early return above leaves this field unchanged,
                // so UpdateOverlays keeps using the last view that was actually shown.
                m_LastViewInfo = viewInfo;

                MasterView.ShowWPFImage(viewInfo);
                ReferenceView.ShowWPFImage(viewInfo);

                if (Gallery.Visibility == Visibility.Visible)
                {
                    Gallery.AddDefectView(lastDefectView);
                }

                // A view counts as defective when it has a foreground image.
                DrawRegistrationBar(viewInfo.Background.ColumnsInUse, viewInfo.Foreground != null, viewInfo.RegX);
            });
        }

        private void DrawRegistrationBar(int aRightBound, bool defective, int regX)
        {

            // The window border also reflects the defect state: red for a defective view, green
            // otherwise.
            BorderBrush = defective ? redSolidColorBrush : greenSolidColorBrush;

            // The bar spans the image width plus the allowed movement on both sides. Example: 1000
            // columns and WebMovementXMax 100 give a span of 1200; on a 600-pixel-wide bar that is
            // 0.5 screen pixels per image pixel.
            int wholeImageSpanWithLimitsInPixel = aRightBound + 2 * m_RegistrationSettings.WebMovementXMax;
            double pixelSizeInScreenPixels = Rectangle_WebMovement.ActualWidth / wholeImageSpanWithLimitsInPixel;

            int webCenterInImageSpace = m_RegistrationSettings.WebMovementXMax + regX;

            // Continuing the example, regX -40 gives webCenterInImageSpace 60, so the bar's left
            // edge is set to 30 screen pixels.
            Canvas.SetLeft(Rectangle_WebMovement, pixelSizeInScreenPixels * webCenterInImageSpace);
            // the bar center should be located into the image space (including the additional area for limits)
            double ratioOfbar = (double)Math.Abs(regX) / m_RegistrationSettings.WebMovementXMax;
            // The color follows the share of the maximum movement used: -40 of 100 is 0.4, which
            // shows green; from 0.5 it shows yellow and from 0.75 red.
            if (ratioOfbar >= 0.75)
            {
                Rectangle_WebMovement.Fill = redSolidColorBrush;
            }
            else
            {
                Rectangle_WebMovement.Fill = ratioOfbar >= 0.5 ? yellowSolidColorBrush : greenSolidColorBrush;
            }
        }

        private void ArrangeBackgroundImage(System.Windows.Size newSize)
        {
            // A new tiled brush is built on every size change, because the tile size is relative
            // to the window size.
            VisualBrush brush = new VisualBrush(new System.Windows.Controls.Image { Source = m_BackgroundLogo });
            brush.TileMode = TileMode.Tile;
            // The viewport uses the brush's default relative units, so dividing the logo size by
            // the window size keeps each tile at the logo's own size. Example: a 200 by 100 logo
            // in a 1000 by 500 window gives 0.2 by 0.2, which is five tiles across and five down.
            brush.Viewport = new Rect(0, 0,
                m_BackgroundLogo.Width / newSize.Width,
                m_BackgroundLogo.Height / newSize.Height);

            Background = brush;
        }

        private void OnMainControlSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The glow manager is given the master view's actual size, not the window's size.
            m_GlowManagerService.ViewSize = new System.Windows.Size(MasterView.ActualWidth, MasterView.ActualHeight);
        }

        private void GalleryView_ViewSelected(object sender, TypedEventArgs<IStrobeView> eventArgs)
        {
            // Any offline image is stopped first; one is restarted only if the selected view's
            // line is still in the defect queue, and otherwise a message explains that it has left
            // the gallery.
            m_GlowManagerService.StopOfflineImage();
            if (eventArgs.Data != null)
            {
                if (m_DefectQueueService.InDefectQueue(eventArgs.Data.ProcessedLine))
                {
                    m_GlowManagerService.StartOfflineImage(eventArgs.Data.Background, eventArgs.Data.Foreground, eventArgs.Data.RegX, eventArgs.Data.DefectInfo, eventArgs.Data.Reference, eventArgs.Data.ProcessedLine);
                }
                else
                {
                    m_StatusMessageService.PopupMessage(TubeResources.UserMessages.OUT_OF_GALLERY);
                }
            }
            // The glow manager's current view is shown in every case, including when no view was
            // selected. The null second argument passes no view to the gallery.
            ShowWPFImage(m_GlowManagerService.CurrentView, null);
        }

    }
}
