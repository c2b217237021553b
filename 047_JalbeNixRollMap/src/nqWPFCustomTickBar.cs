/*
 * Draws a roll map as a WPF element and turns mouse input on it into selections. The drawing
 * covers a repeat scale with tick labels, defect strokes per lane, event strokes on extra tracks,
 * inspection-off spans, user waste and ignore zones, markers and bookmark symbols. Drawing
 * normally runs off the UI thread: OnRender shows the last bitmap and triggers a background
 * worker. The worker draws through InternalOnRender into a RenderTargetBitmap and copies the
 * pixels into a shared byte buffer, then a ready flag makes the next OnRender copy that buffer to
 * the screen. After layout or size changes an emergency flag makes the next OnRender draw
 * directly, and both paths share one Interlocked render lock. Layout settings come from the
 * nearest ancestor implementing IWpfRollMapControlConfiguration, found in OnInitialized. Roll
 * state (Minimum, Maximum, defect data) comes from the object passed to SetParentAsControlState,
 * which has to be set before the element renders or takes clicks.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeResources;
using TubeSystem;
using TubeSystem.Objects;
using TubeSystem.Objects.Bookmarks;
using TubeWpfControls;
using System.Reflection;
using System.Collections.Generic;
using System.Text;
using TubeRecorder;
using JalbeNix.RollMap.Resources;
using AuxiliaryFunctions.Extensions;
using TubeContracts.QLink;
using JalbeNix.ServiceRegistry;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace JalbeNix.RollMap
{
    /// <summary>
    /// Hosts one visual child, the defect selection overlay, and draws everything else itself.
    /// Repeat positions become x coordinates as (repeat - leftValues) * logicalToPhysical for
    /// LeftRight, or (rightValues - repeat) * logicalToPhysical for RightLeft.
    /// </summary>
    public class nqWPFCustomTickBar : FrameworkElement
    {
        /// <summary>
        /// Registered without metadata, so changes only reach this class through OnPropertyChanged,
        /// which rescales the parent's width. The CLR setter also copies the value into
        /// mVirtualWidth so the background render can read it without touching the dependency
        /// property.
        /// </summary>
        private static DependencyProperty VirtualWidthProperty =
            DependencyProperty.Register("VirtualWidth", typeof (double), typeof (nqWPFCustomTickBar));

        /// <summary>
        /// Its CLR setter mirrors the value into m_TicksPlacement, and RenderScale reads that plain
        /// field, so setting the property through SetValue alone leaves the labels unchanged.
        /// </summary>
        private static DependencyProperty TicksPlacementProperty =
            DependencyProperty.Register("TicksPlacement", typeof (nqWPFTicksPlacement), typeof (nqWPFCustomTickBar));

        /// <summary>
        /// SetZoom's lower bound on how many repeats fit across the virtual width. Example:
        /// VirtualWidthAsync 1000 and a zoom that would make the size 30 gives 33.3 repeats, below
        /// 50, so the size becomes 1000 / 50 = 20.
        /// </summary>
        private const double minimumVisualDefects = 50.0;
        // Don't let defects go below x% of virtual width

        protected static double SiteGripRadius = 6.0;
        /// <summary>
        /// The inner and outer drag rings are drawn around the grip the mouse holds while
        /// IsMouseDown is set on a zone.
        /// </summary>
        protected static double DragGripInnerRadius = 12.0;
        protected static double DragGripOuterRadius = 16.0;
        /// <summary>
        /// When set, the next OnRender draws directly with the UI-side instruments instead of
        /// showing the background bitmap, which may have the old size. ArrangeOverride,
        /// OnRenderSizeChanged and InvalidateVisualEmergency set it, and OnRender clears it after
        /// that one direct draw.
        /// </summary>
        private bool emergencyInvalidate = false;

        protected internal double leftSpace;
        protected internal double rightSpace;
        protected internal const double defaultDefectSize = 10.0;
        protected volatile bool leaveBgWorker;
        /// <summary>
        /// Gives Minimum, Maximum and IsDraggingUserWasteZoneEnabled, and GetDPInstance casts it to
        /// get the defect data. It stays null until SetParentAsControlState runs, and most input
        /// and render paths read it directly.
        /// </summary>
        private IWpfRollMapControlState ParentAsControlState;
        /// <summary>
        /// UI-thread bitmap that receives the worker's pixels. DrawReadyImage recreates it whenever
        /// the element's pixel size changes, and OnRender's default branch redraws it as it is.
        /// </summary>
        private WriteableBitmap writeableBitmap;
        /// <summary>
        /// Volatile because the worker callbacks set it and OnRender reads and clears it, so each
        /// finished background render is shown once.
        /// </summary>
        private volatile bool m_NewImageReady;
        /// <summary>
        /// Reused by the worker across renders until ActualWidth or ActualHeight changes, so each
        /// frame avoids allocating a new render target.
        /// </summary>
        private RenderTargetBitmap m_renderedBitmapThread;
        private nqWPFTicksPlacement m_TicksPlacement;
        /// <summary>
        /// Shared renderer for the lane defects. Its FilterChanged event schedules a redraw of this
        /// element.
        /// </summary>
        private readonly LaneObjectsRenderer m_LaneObjectsRenderer;
        /// <summary>
        /// Render lock: 0 is free and 1 is held. InternalOnRender takes it with
        /// Interlocked.CompareExchange and releases it in its finally block, so the UI and worker
        /// paths never draw at the same time.
        /// </summary>
        private int m_RenderLock;
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        #region Background worker paint functionality implementation

        /// <summary>
        /// Stops the worker from starting new background renders until ResumeBackgroundDrawing;
        /// Unloaded does the same through OnUnloaded.
        /// </summary>
        public void PauseBackgroundDrawing()
        {
            m_DrawingWorker.Pause();
        }

        public void ResumeBackgroundDrawing()
        {
            m_DrawingWorker.Resume();
        }
        
        /// <summary>
        /// Rectangle that GetSelectionPoint clamps the mouse into; for this element it is its own
        /// bounds at the origin, ActualWidth by ActualHeight.
        /// </summary>
        public Rect ViewRect
        {
            get
            {
                var control = this as FrameworkElement;
                if (control is ScrollViewer)
                {
                    var scrollControl = control as ScrollViewer;
                    if (scrollControl != null)
                    {
                        return new Rect(scrollControl.HorizontalOffset, scrollControl.VerticalOffset,
                                        scrollControl.ViewportWidth, scrollControl.ViewportHeight);
                    }
                }
                return new Rect(0, 0, control.ActualWidth, control.ActualHeight);
            }
        }
        #endregion Background worker paint functionality implementation 

        /// <summary>
        /// Created on first access through Children, which the constructor triggers by adding the
        /// selection overlay. Until then VisualChildrenCount reports zero.
        /// </summary>
        private VisualCollection m_Children;
        public VisualCollection Children
        {
            get
            {
                if (m_Children == null)
                {
                    m_Children = new VisualCollection(this);
                }
                return m_Children;
            }
        }

        protected override int VisualChildrenCount
        {
            get { return (m_Children == null) ? 0 : m_Children.Count; }
        }

        /// <summary>
        /// WPF only asks for indices below VisualChildrenCount, so m_Children is already created
        /// whenever this is called.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= m_Children.Count)
            {
                throw new ArgumentOutOfRangeException();
            }

            return m_Children[index];
        }

        /// <summary>
        /// Returns null rather than an empty enumerator when there are no children.
        /// </summary>
        protected override System.Collections.IEnumerator LogicalChildren
        {
            get { return VisualChildrenCount == 0 ? null : m_Children.GetEnumerator(); }
        }

        /// <summary>
        /// Children are measured with unlimited space so they report their natural size. The
        /// element's own desired size comes from the base FrameworkElement, so the parent decides
        /// how large it is.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            var infinity = new Size(double.PositiveInfinity, double.PositiveInfinity);
            foreach (FrameworkElement f in m_Children)
            {
                f.Measure(infinity);
            }
            return base.MeasureOverride(availableSize);
        }

        /// <summary>
        /// Each child is placed at the origin with its desired size. The emergency flag then makes
        /// the render after this layout pass draw directly, so the first frame at a new size
        /// doesn't show a bitmap from the old size.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (FrameworkElement f in m_Children)
            {
                f.Arrange(new Rect(0, 0, f.DesiredSize.Width, f.DesiredSize.Height));
            }
            emergencyInvalidate = true;
            return base.ArrangeOverride(finalSize);
        }

        /// <summary>
        /// Clamps each axis separately to ViewRect, so a drag that leaves the element still gives a
        /// point on its edge. Example: bounds 800 by 100 and a mouse at (-5, 120) gives (0, 100).
        /// </summary>
        public Point GetSelectionPoint(MouseEventArgs e)
        {
            var mousePosition = e.GetPosition(this);
            Rect scrollViewWindow = ViewRect;
            if (!scrollViewWindow.Contains(mousePosition))
            {
                if (mousePosition.X < scrollViewWindow.Left)
                {
                    mousePosition.X = scrollViewWindow.Left;
                }
                if (mousePosition.X > scrollViewWindow.Right)
                {
                    mousePosition.X = scrollViewWindow.Right;
                }
                if (mousePosition.Y < scrollViewWindow.Top)
                {
                    mousePosition.Y = scrollViewWindow.Top;
                }
                if (mousePosition.Y > scrollViewWindow.Bottom)
                {
                    mousePosition.Y = scrollViewWindow.Bottom;
                }
            }
            return mousePosition;
        }

        /// <summary>
        /// Raised by Freeze with the frozen state after every call, whether or not the state
        /// changed.
        /// </summary>
        public event FreezeEventHandler FreezeChanged;
        protected internal bool IsFrozen
        {
            get
            {
                return m_IsFrozen;
            }
        }

        protected internal double currentEventSize
        {
            get
            {
                return currentDefectSize;
            }
        }
        /// <summary>
        /// Set by every InternalOnRender to the rounded major step in repeats, and used by
        /// RenderScale as the loop increment between ticks.
        /// </summary>
        public double TickFrequency { get; set; }
        /// <summary>
        /// Pixels taken off the full physical range in GetLogicalToPhysical; the constructor sets
        /// it to zero.
        /// </summary>
        public double ReservedSpace { get; set; }

        /// <summary>
        /// Counts the digits in the integer part of a value of at least 1. Example: 999 gives log
        /// 2.9996 and ceiling 3, which is above the log, so 3. 1000 gives log exactly 3, the
        /// ceiling isn't above it, so 4. The value 1 gives 1.
        /// </summary>
        private long GetMaxDecimalDecades(double value)
        {
            double log = Math.Log10(value);
            long higher = (long) Math.Ceiling(log);
            return higher > log ? higher : higher + 1;
        }


        /// <summary>
        /// Each event starts with an empty handler, so the code can raise it without a null check.
        /// </summary>
        public event Action<SelectedDefect> DefectClicked = (b) => { };
        public event Action<SelectedDefect> EventClicked = (b) => { };
        public event Action<int, int> LaneClicked = (b, c) => { };
        /// <summary>
        /// Pixel tolerance for every zone hit test: the horizontal and vertical slack in GetZoneHit
        /// and SelectUserZone, and the largest allowed distance to a side or corner grip.
        /// </summary>
        protected double FingerPrecision = 30;
        /// <summary>
        /// These three pens are frozen in the constructor, so the worker thread can draw with them
        /// as well.
        /// </summary>
        protected Pen ZoneBorderPen = new Pen(System.Windows.Media.Brushes.Green, 1.0);
        protected Pen ZoneBorderGripPen = new Pen(System.Windows.Media.Brushes.White, 1.0);
        protected Pen ZoneBorderGripDragPen = new Pen(System.Windows.Media.Brushes.Brown, 1.0);
        /// <summary>
        /// Pixels per repeat. It drives logicalToPhysical and the visible span VirtualWidth /
        /// currentDefectSize; for example, 750 pixels at size 100 shows 7.5 repeats. SetDefectSize
        /// and SetZoom change it, and both rebuild the size-dependent pens afterwards.
        /// </summary>
        protected internal double currentDefectSize = 10;
        protected Brush mIOffOnBrush = createOffOnBrush();
        private readonly Brush m_TickBrush = Brushes.Black;
        /// <summary>
        /// Frozen so it can be used on the worker thread, where RenderScale draws every tick line
        /// with it.
        /// </summary>
        private readonly Pen m_TickPen = CreateTickPen();

        /// <summary>
        /// Scratch distances from the mouse to the eight zone grips in SelectUserZone, indexed as
        /// left, right, top, bottom, top-left, bottom-left, top-right, bottom-right. The switch
        /// there depends on this order.
        /// </summary>
        private double[] GripDistance = new double[8];

         //Internals
        private readonly SyncBackgroundWorker m_DrawingWorker = new SyncBackgroundWorker();
        
        // Bitmap rendering members

        private PixelFormat m_pixelFormat = PixelFormats.Pbgra32;
        /// <summary>
        /// The only pixel store shared by the worker and the UI thread. BitmapBackgroundRender
        /// fills it and DrawReadyImage reads it, and both pass its whole length as the buffer size,
        /// so width * height * 4 bytes must fit into it.
        /// </summary>
        private byte[] m_ImageData = new byte[40960000];
        /// <summary>
        /// The selected lane and repeat are -1 until a selection succeeds. IsDefectSelected,
        /// GetSelectedScaleOffset and ReplaceSelectedDefectVisual read them.
        /// </summary>
        private int m_SelectedLaneNumber = -1;
        private double m_SelectedDefectPosition = -1;
        private double m_SelectedEventPosition = -1;

        /// <summary>
        /// Pens and brushes for UI-thread drawing, replaced one at a time by the configuration
        /// handlers. bg_DrawingInstruments is the worker's own set, rebuilt in
        /// CreateRequiredInstruments for every item whose _shouldCreate flag the _create helpers
        /// raised.
        /// </summary>
        private nqWpfDrawingInstruments DrawingInstruments = new nqWpfDrawingInstruments();
        private nqWpfBackgroundDrawingInstruments bg_DrawingInstruments = new nqWpfBackgroundDrawingInstruments();
        private bool m_IsFrozen;
        /// <summary>
        /// Overlay that marks the selected defect or event. It starts collapsed; PlaceDefectVisual
        /// positions it and hides it when the position can't be shown.
        /// </summary>
        private DefectSelection defectSelection = new DefectSelection() {Visibility = Visibility.Collapsed, Brush = System.Windows.Media.Brushes.Yellow};
        /// <summary>
        /// Pairs the lower end of each drawn bookmark line with its bookmark. OnMouseLeftButtonDown
        /// tests clicks against these points within 20 pixels.
        /// </summary>
        private List<(System.Windows.Point point, TubeSystem.Objects.Bookmarks.ICustomizableBookmark bookmark)> m_BookmarkPositions = new List<(System.Windows.Point, ICustomizableBookmark bookmark)>();
        /// <summary>
        /// Both services are looked up once when the element is constructed. If the defect file
        /// service lookup yields null, right-clicks go to the base handler and no flag menu opens.
        /// </summary>
        private IRollMapSettings m_RollMapSettings = ServiceExtensions.Settings[SettingsType.RollMap] as IRollMapSettings;
        private DefectFileService m_DefectFileService = ServiceExtensions.Services[ServiceType.DefectFile] as DefectFileService;
        /// <summary>
        /// Static, so all instances share the value set by the last Loaded or DPI change.
        /// GetFormattedText passes it to every FormattedText.
        /// </summary>
        static double m_PixelsPerDip = 1.0;

        /// <summary>
        /// The shared lane renderer's filter changes are dispatched, so InvalidateVisual runs on
        /// this element's thread whichever thread raises FilterChanged.
        /// </summary>
        public nqWPFCustomTickBar()
        {
            m_LaneObjectsRenderer = LaneObjectsRenderer.Instance;
            m_LaneObjectsRenderer.FilterChanged += () => { Dispatcher.InvokeAsync(InvalidateVisual); };
            ReservedSpace = 0.0;
            this.MouseMove += _MouseMove;
            // Adding the overlay through Children also creates the visual collection that
            // VisualChildrenCount and the layout overrides depend on.
            Children.Add(defectSelection);

            // The worker is wired and started in the constructor. Loaded resumes it and Unloaded
            // pauses it, so background rendering follows the element's time in the visual tree.
            m_DrawingWorker.DoWork += worker_DoWork;
            m_DrawingWorker.RunWorkerCompleted += worker_RunWorkerCompleted;
            m_DrawingWorker.ProgressChanged += worker_ProgressChanged;
            m_DrawingWorker.WorkerReportsProgress = true;
            m_DrawingWorker.RunWorkerAsync();
            ZoneBorderPen.Freeze();
            ZoneBorderGripPen.Freeze();
            ZoneBorderGripDragPen.Freeze();
            this.Loaded += NqWPFCustomTickBar_Loaded;
            this.Unloaded += OnUnloaded;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            m_DrawingWorker.Pause();
        }

        /// <summary>
        /// Resumes background drawing and reads the real DPI scale, which was unknown until the
        /// element joined a visual tree.
        /// </summary>
        private void NqWPFCustomTickBar_Loaded(object sender, RoutedEventArgs e)
        {
            m_DrawingWorker.Resume();
            m_PixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
        }

        /// <summary>
        /// Later text measurement uses the new scale, and the redraw re-lays the labels with it.
        /// </summary>
        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            m_PixelsPerDip = newDpi.PixelsPerDip;
            InvalidateVisual();
        }

        /// <summary>
        /// Ends a press on the element. If no waste or ignore zone was dragged, the release counts
        /// as a click on the defect, event or lane under the mouse. Otherwise each moved zone takes
        /// a new lane range from its dragged top and bottom, and then confirms the move.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (!ConfigurationProvider.IsDraggingSelectionRect && e.LeftButton == MouseButtonState.Released && e.ClickCount == 1)
            {
                var defects = GetDPInstance();
                if (defects == null)
                {
                    return;
                }
                // These return the first zone of each kind with a pending move; a drag can move
                // one waste zone and the ignore zone, and both get handled.
                var movedUserWasteZone = defects.Workflow.GetFirstMovedUserWasteZone();
                var movedUserIgnoreZone = defects.Workflow.GetFirstMovedUserIgnoreZone();
                if (movedUserWasteZone == null && movedUserIgnoreZone == null)
                {
                    MouseMove_or_MouseClick(e.GetPosition(this), nqTickBarUserAction.click);
                }
                else
                {
                    if (movedUserWasteZone != null)
                    {
                        // A web zone spans every lane, so only lane zones get a new lane range; a
                        // web zone just confirms its move.
                        if (!movedUserWasteZone.IsWebZone)
                        {
                            double top;
                            double down;
                            // The zone's lane span gives its drawn top and bottom, and TopDrawingY
                            // and BottomDrawingY add the offsets from the drag.
                            GetUserZoneTopDown(ConfigurationProvider, movedUserWasteZone, out top, out down);
                            top += movedUserWasteZone.TopDrawingY;
                            down += movedUserWasteZone.BottomDrawingY;
                            // Ordered because a drag can pull one edge past the other.
                            // SelectLaneRange expects its first argument to be the upper pixel
                            // bound.
                            double minPos = Math.Min(top, down);
                            double maxPos = Math.Max(top, down);
                            int laneNumberMin;
                            int laneNumberMax;

                            SelectLaneRange(minPos, maxPos, out laneNumberMin, out laneNumberMax);
                            // Ordered again so LaneStart never exceeds LaneStop, whatever
                            // SelectLaneRange returned.
                            var minLaneNumber = Math.Min(laneNumberMin, laneNumberMax);
                            var maxLaneNumber = Math.Max(laneNumberMin, laneNumberMax);
                       
                            movedUserWasteZone.LaneStart = minLaneNumber;
                            movedUserWasteZone.LaneStop = maxLaneNumber;
                        }
                        movedUserWasteZone.ConfirmMove();
                    }
                    if (movedUserIgnoreZone != null)
                    {
                        // Same conversion as for waste zones, but the ignore zone always gets a
                        // new lane range because it has no web form here.
                        double top;
                        double down;
                        GetUserZoneTopDown(ConfigurationProvider, movedUserIgnoreZone, out top, out down);
                        top += movedUserIgnoreZone.TopDrawingY;
                        down += movedUserIgnoreZone.BottomDrawingY;
                        double minPos = Math.Min(top, down);
                        double maxPos = Math.Max(top, down);
                        int laneNumberMin;
                        int laneNumberMax;

                        SelectLaneRange(minPos, maxPos, out laneNumberMin, out laneNumberMax);
                        var minLaneNumber = Math.Min(laneNumberMin, laneNumberMax);
                        var maxLaneNumber = Math.Max(laneNumberMin, laneNumberMax);

                        movedUserIgnoreZone.LaneStart = minLaneNumber;
                        movedUserIgnoreZone.LaneStop = maxLaneNumber;

                        movedUserIgnoreZone.ConfirmMove();
                    }
                    InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// When bookmark info is on and one or more drawn bookmarks lie within 20 pixels of the
        /// click, their texts are shown together in a popup and the press stops there. Otherwise
        /// the press goes to Mouse_Down to grab a user zone.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (!ConfigurationProvider.IsDraggingSelectionRect && e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 1)
            {
                if(m_RollMapSettings.ShowBookmarkInfo)
                {
                    // The clamped point is used so a press at the edge still matches bookmarks
                    // drawn at the border.
                    var clickPoint = GetSelectionPoint(e);
                    StringBuilder sb = new StringBuilder();

                    foreach (var (point, bookmark) in m_BookmarkPositions)
                    {
                        if (clickPoint.Distance(point) < 20)
                        {
                            sb.AppendLine(bookmark.ToString());
                        }
                    }
                    if (sb.Length > 0)
                    {
                        if (ServiceExtensions.Services[ServiceType.StatusMessage] is IStatusMessageService service)
                        {
                            service.PopupMessage(sb.ToString(), null, null, null, MessageButtons.Ok);
                            return;
                        }
                    }
                }
                Mouse_Down(DrawingInstruments.SmallSizedDefectPen.Thickness, e.GetPosition(this), nqTickBarUserAction.click);
            }
        }

        /// <summary>
        /// Right-click converts the click x back to a repeat index and opens the flag menu for it.
        /// The conversion inverts the drawing mapping, including the half-repeat shift. Example:
        /// LeftRight, logicalToPhysical 10, size 10, VirtualX 100 and x 57 give (57 - 5) / 10 + 100
        /// = 105.2, rounded to 105.
        /// </summary>
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            if (m_DefectFileService != null && e.RightButton == MouseButtonState.Released && e.ClickCount == 1)
            {
                if (Visibility != Visibility.Visible)
                {
                    return;
                }

                if (VirtualWidth == 0 || ActualHeight == 0)
                {
                    return;
                }
                var logicalToPhysical = GetLogicalToPhysical();
                var virtualXMin = VirtualX;
                var virtualXMax = virtualXMin + VirtualWidth / currentDefectSize;
                var defects = GetDPInstance();
                if (defects == null)
                {
                    return;
                }
                var location = e.GetPosition(this);
                double siteDircetionSep = 0.5 * currentDefectSize;
                // For RightLeft the half-repeat shift and the scale factor are negated and
                // counting starts at the right edge. Example: VirtualX 100 and VirtualWidth 800 at
                // size 10 give virtualXMax 180, so x 57 maps to (57 + 5) / -10 + 180 = 173.8,
                // rounded to 174.
                if (ConfigurationProvider.RollDirection == RollDirection.RightLeft)
                {
                    siteDircetionSep = -siteDircetionSep;
                }
                double multiplicator = ConfigurationProvider.RollDirection == RollDirection.LeftRight
                    ? logicalToPhysical
                    : -logicalToPhysical;
                double start = ConfigurationProvider.RollDirection == RollDirection.LeftRight ? virtualXMin : virtualXMax;

                var pos = (int)Math.Round((location.X - siteDircetionSep) / multiplicator + start);

                CreateContextMenu(pos);

            }
            else
            {
                base.OnMouseRightButtonUp(e);
            }
        }

        /// <summary>
        /// Builds a menu with a disabled header and one checkable item per color. An item is
        /// checked when a flag of that color already exists at the repeat. The repeat goes in
        /// menu.Tag and the existing flags in m_Flags, and FlagSelected reads both.
        /// </summary>
        private void CreateContextMenu(int pos)
        {
            m_Flags =
                m_DefectFileService
                    .GetBookmarks(pos).Where(b => b is BookmarkColoredFlag)
                    .Select(b => b as BookmarkColoredFlag).ToArray();

            ContextMenu menu;
            MenuItem item;
            menu = new ContextMenu();
            menu.Tag = pos;

            item = new MenuItem() { Header = "Flags", IsEnabled = false };
            menu.Items.Add(item);

            menu.Items.Add(new Separator());

            item = new MenuItem() { Header = Translations.GREEN, Tag = Colors.Green, IsCheckable = true,
                IsChecked = m_Flags.Any(b => b.Color == Colors.Green) };
            item.Click += FlagSelected;
            menu.Items.Add(item);

            item = new MenuItem()
            {
                Header = Translations.YELLOW, Tag = Colors.Yellow, IsCheckable = true,
                IsChecked = m_Flags.Any(b => b.Color == Colors.Yellow)
            };
            item.Click += FlagSelected;
            menu.Items.Add(item); 

            item = new MenuItem()
            {
                Header = Translations.RED, Tag = Colors.Red, IsCheckable = true,
                IsChecked = m_Flags.Any(b => b.Color == Colors.Red)
            };
            item.Click += FlagSelected;
            menu.Items.Add(item);

            // Opened at the mouse point by assigning it to ContextMenu and setting IsOpen, rather
            // than through WPF's normal right-click menu path.
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
            ContextMenu = menu;
            menu.IsOpen = true;
        }

        /// <summary>
        /// Flags found at the menu's repeat when the menu opened; FlagSelected removes every one of
        /// them.
        /// </summary>
        private BookmarkColoredFlag[] m_Flags;

        /// <summary>
        /// Toggles or replaces the flag at the menu's repeat: every existing flag there is removed,
        /// and a new flag of the chosen color is added only if none of the removed ones had it.
        /// Example: green exists, picking yellow leaves one yellow flag; picking green leaves none.
        /// </summary>
        private void FlagSelected(object sender, RoutedEventArgs e)
        {
            // Cleared so the next right-click builds a fresh menu for its own position.
            ContextMenu = null;

            var item = sender as MenuItem;
            if (item != null)
            {
            Color c = (Color)item.Tag;
            var menu = item.Parent as ContextMenu;
            int pos = (int)menu.Tag;

            // Remove all flags first
            bool anyMatch = false;
            foreach (BookmarkColoredFlag b in m_Flags)
            {
                m_DefectFileService.RemoveBookmark(b);
                anyMatch |= b.Color == c;
            }

            if (!anyMatch)
            {
                var flag = CustomizableBookmarkFactory.Create(CustomizableBookmarkType.Flag, pos) as BookmarkColoredFlag;
                flag.Color = c;
                flag.Pos = pos;
                m_DefectFileService.AddBookmark(flag);
            }

            InvalidateVisual();
            }
        
        }

        /// <summary>
        /// Mouse moves pass the focus action, and MouseMove_or_MouseClick returns before any
        /// selection for that action, so moving the mouse changes no state.
        /// </summary>
        private void _MouseMove(object sender, MouseEventArgs e)
        {
            if (!ConfigurationProvider.IsDraggingSelectionRect)
            {
                MouseMove_or_MouseClick(
                e.GetPosition(this), nqTickBarUserAction.focus);
            }
        }

        /// <summary>
        /// The click path: it selects a waste zone (only when dragging is enabled) and the ignore
        /// zone, then the lane and the nearest defect under the mouse, then the nearest track
        /// event. The bounds and visibility checks come first because the mapping divides by these
        /// sizes.
        /// </summary>
        private void MouseMove_or_MouseClick(System.Windows.Point location, nqTickBarUserAction actionFocusOrClick)
        {
            if (Visibility != Visibility.Visible)
            {
                                return;
                            }

            if (VirtualWidth == 0 || ActualHeight == 0)
            {
                                return;
                            }
            var logicalToPhysical = GetLogicalToPhysical();
            var virtualXMin = VirtualX;
            var virtualXMax = virtualXMin + VirtualWidth / currentDefectSize;
            int trackNumber = -1;
            double eventPosition = -1;
            var defects = GetDPInstance();
            if (defects == null)
            {
                return;
            }
            if (actionFocusOrClick != nqTickBarUserAction.click)
            {
                return;
            }
            // autoSelect true marks the hit zone selected and clears IsMouseDown, so this release
            // shows selection grips without drag rings.
            if (ParentAsControlState.IsDraggingUserWasteZoneEnabled)
            {
                if (SelectUserWasteZone(defects, location, virtualXMin, virtualXMax, logicalToPhysical, true))
                {
                    InvalidateVisual();
                }
            }

            if (SelectUserIgnoreZone(defects, location, virtualXMin, virtualXMax, logicalToPhysical, true))
            {
                InvalidateVisual();
            }

            int laneIndex;
            double defectPosition;
            int defectStorageIndex;
            int eventStorageIndex;
            // The lane comes back through trackNumber. A hit on the lane raises LaneClicked with
            // that lane even when no defect lies under the mouse; a miss raises it with -1.
            var laneError = FindLaneError(ParentAsControlState.Minimum, ParentAsControlState.Maximum, defects,
                location, virtualXMin, virtualXMax,
                logicalToPhysical, out trackNumber, out defectPosition, out defectStorageIndex, out eventStorageIndex);
            if (trackNumber >= 0)
            {
                if (LaneClicked != null)
                {
                    LaneClicked(trackNumber, -1);
                }
                if (laneError != null)
                {
                    SelectDefect(new SelectedDefect(laneError, false));
                }
            }
            else
            {
                if (LaneClicked != null)
                {
                    LaneClicked(-1, -1);
                }
            }
            // Track events are looked up after the lane, so a click on a track can still raise
            // LaneClicked(-1, -1) before raising EventClicked.
            var eventError = SelectTrackEvent(ParentAsControlState.Minimum, ParentAsControlState.Maximum,
                defects, location, virtualXMin, virtualXMax,
                logicalToPhysical, out laneIndex, out eventPosition, out defectStorageIndex, out eventStorageIndex);
            if (laneIndex >= 0)
            {
                // The overlay numbers track rows after the active lanes, so track 0 with 4 active
                // lanes is placed as row 4, and that row number is what gets stored as the
                // selected lane.
                if (PlaceDefectVisual(defectSelection, laneIndex + ConfigurationProvider.ActiveLanes,
                    eventPosition))
                {
                    m_SelectedDefectPosition = eventPosition;
                    m_SelectedLaneNumber = laneIndex + ConfigurationProvider.ActiveLanes;
                    EventClicked(new SelectedDefect(eventError, false));
                }
            }
        }

        /// <summary>
        /// Selects defect in defect storage on specific position. User used this to traverse to the next defect in 
        /// the storage or to make sure defect is selected visually if it has been selected in roll map.
        /// If defect is not present, no visualization will be applied.
        /// </summary>
        /// <param name="defectPosition"></param>
        /// <returns></returns>
        protected internal LaneError FindAndSelectDefect(double defectPosition)
        {
            var lane = GetDPInstance().FindDefect(defectPosition, ConfigurationProvider.ActiveLanes);
            if (lane != null)
            {
                SelectDefect(new SelectedDefect(lane, true));
            }
            return lane;
        }

        /// <summary>
        /// Looks for next defect repeat, excluding current element
        /// </summary>
        /// <param name="defectPosition"></param>
        /// <returns></returns>
        protected internal LaneError FindAndSelectNextDefect(double defectPosition, DefectSearchTypes findAccepted)
        {
            LaneError laneError = null;
            var bookmarkData = GetDPInstance();
            if (bookmarkData != null && bookmarkData.HasDefects)
            {
                laneError = bookmarkData.FindNextDefectiveRepeat(defectPosition,
                    ConfigurationProvider.ActiveLanes, findAccepted);

                SelectDefect(new SelectedDefect(laneError, true));
            }
            return laneError;
        }

        /// <summary>
        /// Null or empty entries are ignored, so a failed search keeps the previous selection and
        /// raises no DefectClicked.
        /// </summary>
        public void SelectDefect(SelectedDefect entry)
        {
            if (entry == null || entry.IsEmpty)
                return;
            PlaceDefectSelectionVisualAndRaiseEvent(entry);
        }

        protected internal LaneError FindAndSelectPreviousDefect(double defectPosition, DefectSearchTypes findAccepted)
        {
            LaneError laneError = null;
            var bookmarkData = GetDPInstance();
            if (bookmarkData != null && bookmarkData.HasDefects)
            {
                laneError = bookmarkData.FindPreviousDefectiveRepeat(defectPosition,
                    ConfigurationProvider.ActiveLanes, findAccepted); 
                SelectDefect(new SelectedDefect(laneError, true));
            }
            return laneError;
        }

        /// <summary>
        /// An exact match at the position wins. Otherwise the closer of the next and previous
        /// defective repeats is chosen, and a tie goes backward. Example: position 100 with next
        /// 104 and previous 97 gives deltas 4 and 3, so 97 is selected. With only one side found,
        /// the other delta stays at MaxValue.
        /// </summary>
        protected internal LaneError FindAndSelectNearestDefect(double defectPosition)
        {
            var defect = GetDPInstance().FindDefect(defectPosition, ConfigurationProvider.ActiveLanes);
            if (defect == null)
            {
                double forwerdDelta = double.MaxValue;
                double backwardDelta = double.MaxValue;
                // find forward first
                var forward = GetDPInstance().FindNextDefectiveRepeat(defectPosition,
                    ConfigurationProvider.ActiveLanes, DefectSearchTypes.All);
                var backward = GetDPInstance().FindPreviousDefectiveRepeat(defectPosition,
                    ConfigurationProvider.ActiveLanes, DefectSearchTypes.All);
                if (forward == null && backward == null)
                {
                    return null;
                }
                if (forward != null)
                {
                    forwerdDelta = forward.DefectPosition - defectPosition;
                }
                if (backward != null)
                {
                    backwardDelta = defectPosition - backward.DefectPosition;
                }
                defect = forwerdDelta < backwardDelta ? forward : backward;
            }

            SelectDefect(new SelectedDefect(defect, false));
            return defect;
        }

        /// <summary>
        /// Lane and position are stored and DefectClicked is raised only when the overlay could be
        /// placed, so an out-of-range position leaves the old selection values in place.
        /// </summary>
        private void PlaceDefectSelectionVisualAndRaiseEvent(SelectedDefect error)
        {
            if (error == null) return;
            if (PlaceDefectVisual(defectSelection, error.Lane, error.DefectPosition, error.EntireRepeatSelected))
            {
                m_SelectedLaneNumber = error.Lane;
                m_SelectedDefectPosition = error.DefectPosition;
                DefectClicked(error);
            }
        }

        /// <summary>
        /// A press tries the waste zones first and the ignore zone only if none of them was hit, so
        /// a press grabs at most one kind of zone. autoSelect false sets IsMouseDown on the hit
        /// zone without forcing it selected. The defect pen thickness passed in is not read here.
        /// </summary>
        private void Mouse_Down(double defectPen_Thickness, System.Windows.Point location, nqTickBarUserAction actionFocusOrClick)
        {
            if (Visibility != Visibility.Visible)
            {
                return;
            }
            if (VirtualWidth == 0 || ActualHeight == 0)
            {
                return;
            }
            var logicalToPhysical = GetLogicalToPhysical();
            var virtualXMin = VirtualX;
            var virtualXMax = virtualXMin + VirtualWidth / currentDefectSize;
            DefectsData defects = GetDPInstance();
            if (defects == null)
            {
                return;
            }

            if (actionFocusOrClick == nqTickBarUserAction.click)
            {
                if (!SelectUserWasteZone(defects, location, virtualXMin, virtualXMax, logicalToPhysical, false))
                {
                    SelectUserIgnoreZone(defects, location, virtualXMin, virtualXMax, logicalToPhysical, false);
                }
            }
        }

        /// <summary>
        /// The overlay is moved only for a position from 0 to Maximum while drag selection is off,
        /// using the current scale and the small defect pen's thickness. A position out of range
        /// hides it; the size and visibility checks return false and leave it as it is.
        /// </summary>
        private bool PlaceDefectVisual(DefectSelection aDefectVisual, int lane, double defectPosition, bool entireRepeatSelected = false)
        {
            if (VirtualWidth == 0 || ActualHeight == 0)
            {
                return false;
            }
            if (Visibility != Visibility.Visible)
            {
                return false;
            }
            if (aDefectVisual == null)
            {
                return false;
            }
            if (defectPosition >= 0 && defectPosition <= ParentAsControlState.Maximum &&
                !ConfigurationProvider.IsDraggingSelectionEnabled)
            {
                aDefectVisual.Replace(GetLogicalToPhysical(), DrawingInstruments.SmallSizedDefectPen.Thickness, lane, defectPosition, entireRepeatSelected);
                return true;
            }
            else
            {
                aDefectVisual.Visibility = Visibility.Hidden;
                return false;
            }
        }

        /// <summary>
        /// Moves the overlay to the stored selection after a zoom. Nothing happens unless the
        /// overlay is visible or forceVisibility makes it visible first.
        /// </summary>
        protected internal void ReplaceSelectedDefectVisual(bool forceVisibility = false)
        {
            if (defectSelection.Visibility == Visibility.Visible || forceVisibility)
            {
                defectSelection.Visibility = Visibility.Visible;
                PlaceDefectVisual(defectSelection, m_SelectedLaneNumber, m_SelectedDefectPosition);
            }
        }

        protected internal void HideSelectedDefectVisual()
        {
            defectSelection.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Pixels per repeat after ReservedSpace is taken off the whole range. Example: size 10
        /// over a range of 12000 gives 10 with nothing reserved, and 9.9 with 1200 pixels reserved.
        /// </summary>
        public double GetLogicalToPhysical()
        {
            var physicalRange = (currentDefectSize * (ParentAsControlState.Maximum - ParentAsControlState.Minimum)) - ReservedSpace;
            return physicalRange / (ParentAsControlState.Maximum - ParentAsControlState.Minimum);
        }

        /// <summary>
        /// Walks up the logical Parent chain to the first element implementing
        /// IWpfRollMapControlConfiguration. Outside the designer, finding none throws. Each
        /// configuration change event then gets a handler that rebuilds the matching UI pen or
        /// brush and redraws.
        /// </summary>
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            var parentControl = this as FrameworkElement;
            while (parentControl != null && !(parentControl is IWpfRollMapControlConfiguration))
            {
                parentControl = parentControl.Parent as FrameworkElement;
            }
            ConfigurationProvider = parentControl as IWpfRollMapControlConfiguration;

            if (ConfigurationProvider == null)
            {
                if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                {
                    ConfigurationProvider = (this as IWpfRollMapControlConfiguration);
                }
                else
                {
                    throw new InvalidOperationException("One of parents must implement IWPFRollMapControlConfiguraion interface!");
                }
            }

            ConfigurationProvider.RollMapPropertyChanged += ConfigurationProvider_PropertyChanged;
            ConfigurationProvider.DefectBrushChanged += ConfigurationProvider_DefectBrushChanged;
            ConfigurationProvider.LaneWasteBrushChanged += ConfigurationProvider_LaneWasteBrushChanged;
            ConfigurationProvider.LaneOffBrushChanged += ConfigurationProvider_LaneOffBrushChanged;
            ConfigurationProvider.LaneBrushChanged += ConfigurationProvider_LaneBrushChanged;
            ConfigurationProvider.LaneDisabledBrushChanged += ConfigurationProvider_LaneDisabledBrushChanged;
            ConfigurationProvider.LaneSelectedBrushChanged += ConfigurationProvider_LaneSelectedBrushChanged;
            ConfigurationProvider.LaneDisabledSelectedBrushChanged +=
                ConfigurationProvider_LaneDisabledSelectedBrushChanged;
            ConfigurationProvider.TrackBrushChanged += ConfigurationProvider_TrackBrushChanged;
            ConfigurationProvider.InspectionOffColorChanged += ConfigurationProvider_InspectionOffColorChanged;
            ConfigurationProvider.UserWasteColorChanged += ConfigurationProvider_UserWasteColorChanged;
            ConfigurationProvider.UserWasteSelectedColorChanged += ConfigurationProvider_UserWasteSelectedColorChanged;
            ConfigurationProvider.FontChanged += ConfigurationProvider_FontChanged;
            ConfigurationProvider.SelectedDefectBrushChanged += ConfigurationProvider_SelectedDefectBrushChanged;
            ConfigurationProvider.SelectedDefectPenChanged += ConfigurationProvider_SelectedDefectPenChanged;

            // Nearest-neighbour scaling keeps the bitmap drawn in OnRender from being smoothed if
            // it is scaled.
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
            // The overlay uses the same configuration to lay out its lane rows.
            defectSelection.ConfigurationProvider = ConfigurationProvider;
        }

        /// <summary>
        /// Overlay brush and pen changes only redraw the overlay, not the whole map.
        /// </summary>
        private void ConfigurationProvider_SelectedDefectBrushChanged()
        {
            defectSelection.Brush = ConfigurationProvider.SelectedDefectBrush;
            defectSelection.InvalidateVisual();
        }

        private void ConfigurationProvider_SelectedDefectPenChanged()
        {
            defectSelection.Pen = ConfigurationProvider.SelectedDefectPen;
            defectSelection.InvalidateVisual();
        }

        private void ConfigurationProvider_FontChanged()
        {
            InvalidateVisual();
        }

        /// <summary>
        /// Each lane and track pen handler below follows one pattern: the _create helper builds a
        /// fresh frozen pen for the UI set and flags the worker's set to rebuild its own copy. Then
        /// the redraw runs.
        /// </summary>
        private void ConfigurationProvider_LaneBrushChanged()
        {
            DrawingInstruments.lanePen = _createLanePen();
            InvalidateVisual();
        }

        private void ConfigurationProvider_LaneDisabledBrushChanged()
        {
            DrawingInstruments.laneDisabledPen = _createLaneDisabledPen();
            InvalidateVisual();
        }

        private void ConfigurationProvider_LaneSelectedBrushChanged()
        {
            DrawingInstruments.laneSelectedPen = _createLaneSelectedPen();
            InvalidateVisual();
        }

        private void ConfigurationProvider_LaneDisabledSelectedBrushChanged()
        {
            DrawingInstruments.laneDisabledSelectedPen = _createLaneDisabledSelectedPen();
            InvalidateVisual();
        }

        private void ConfigurationProvider_TrackBrushChanged()
        {
            DrawingInstruments.trackPen = _createTrackPen();
            InvalidateVisual();
        }

        private void ConfigurationProvider_InspectionOffColorChanged()
        {
            DrawingInstruments.inspectionOffBrush = _createInspectionOffBrush();
            InvalidateVisual();
        }

        /// <summary>
        /// The helper sets both the normal and the cut-out waste brushes on the UI set itself, so
        /// this handler assigns nothing.
        /// </summary>
        private void ConfigurationProvider_UserWasteColorChanged()
        {
            _createUserWasteBrush();
            InvalidateVisual();
        }

        private void ConfigurationProvider_UserWasteSelectedColorChanged()
        {
            DrawingInstruments.userWasteZoneSelectedBrush = _createUserWasteSelectedBrush();
            InvalidateVisual();
        }

        /// <summary>
        /// Only the pen of the changed type is rebuilt; the defect size stays the same. Other pen
        /// types keep their current instances.
        /// </summary>
        private void ConfigurationProvider_DefectBrushChanged(DefectPenType penType)
        {
            switch (penType)
            {
                case DefectPenType.Small:
                    DrawingInstruments.SmallSizedDefectPen = _createFrozenSmallDefectPen();
                    break;
                case DefectPenType.Medium:
                    DrawingInstruments.MediumSizedDefectPen = _createFrozenMediumDefectPen();
                    break;
                case DefectPenType.Large:
                    DrawingInstruments.LargeSizedDefectPen = _createFrozenLargeDefectPen();
                    break;
                case DefectPenType.Accepted:
                    DrawingInstruments.AcceptedDefectPen = _createFrozenAcceptedDefectPen();
                    break;
                case DefectPenType.Measurement:
                    DrawingInstruments.MeasurementDefectPen = _createFrozenMeasurementDefectPen();
                    break;
                case DefectPenType.DeltaE:
                    DrawingInstruments.DeltaEDefectPen = _createFrozenDeltaEDefectPen();
                    break;
                case DefectPenType.Barcode:
                    DrawingInstruments.BarcodeDefectPen = _createFrozenBarcodeDefectPen();
                    break;
                case DefectPenType.OCR:
                    DrawingInstruments.OCRDefectPen = _createFrozenOCRDefectPen();
                    break;
            }
            InvalidateVisual();
        }

        private void ConfigurationProvider_LaneWasteBrushChanged()
        {
            DrawingInstruments.laneWastePen = _createFrozenLaneWastePen();
            InvalidateVisual();
        }

        private void ConfigurationProvider_LaneOffBrushChanged()
        {
            DrawingInstruments.laneOffPen = _createFrozenLaneOffPen();
            InvalidateVisual();
        }

        /// <summary>
        /// Any roll map property change triggers a full redraw; the changesSize flag is not used
        /// here.
        /// </summary>
        private void ConfigurationProvider_PropertyChanged(bool changesSize)
        {
            InvalidateVisual();
        }

        /// <summary>
        /// Leftmost visible repeat, kept in a plain field so the worker can read it. The setter
        /// redraws only when the value actually changes.
        /// </summary>
        protected double mVirtualX = 0;
        /// <summary>
        /// Virtual width seen at the last VirtualWidth change, used as the old width when the
        /// parent is rescaled.
        /// </summary>
        protected double lastVirtualWidth = 0;
        public double VirtualX
        {
            get { return mVirtualX; }
            set
            {
                if (mVirtualX != value)
                {
                    mVirtualX = value;
                    InvalidateVisual();
                }
            }
        }
        /// <summary>
        /// Rightmost visible repeat. Example: VirtualX 0, VirtualWidth 750 and size 100 give 7.5.
        /// </summary>
        public double VirtualXMax
        {
            get { return mVirtualX + VirtualWidth / currentDefectSize; }
        }

        public double VirtualWidth
        {
            get { return (double)GetValue(VirtualWidthProperty); }
            set
            {
                SetValue(VirtualWidthProperty, value);
                mVirtualWidth = value;
            }
        }

        private double mVirtualWidth = 0;
        /// <summary>
        /// Plain-field copy of VirtualWidth that the background render reads. Values set through
        /// SetValue alone do not reach it.
        /// </summary>
        public double VirtualWidthAsync
        {
            get { return mVirtualWidth; }
        }

        public nqWPFTicksPlacement TicksPlacement
        {
            get { return (nqWPFTicksPlacement)GetValue(TicksPlacementProperty); }
            set
            {
                SetValue(TicksPlacementProperty, value);
                m_TicksPlacement = value;
            }
        }

        /// <summary>
        /// When VirtualWidth changes, the parent's Width is scaled by new / last. Example: last 800
        /// and new 1000 give a scale of 0.8, so the parent grows by 1.25 times. The first change
        /// from 0 only records the width.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property.Name == "VirtualX")
            {
                InvalidateVisual();
            }
            if (e.Property.Name == "VirtualWidth")
            {
                if ((double)e.OldValue != 0.0)
                {
                    double scale = lastVirtualWidth / (double)e.NewValue;
                    (Parent as FrameworkElement).Width /= scale;
                }
                lastVirtualWidth = (double)e.NewValue;
            }
            if (e.Property.Name == "TicksPlacement")
            {
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Sets the pixel size per repeat without the 50-repeat bound that SetZoom applies, and
        /// rebuilds every size-dependent pen. It neither redraws nor moves the overlay.
        /// </summary>
        public void SetDefectSize(double defectSize)
        {
            // Size independant of virtual width
            this.currentDefectSize = defectSize;
            // Replace pens
            DrawingInstruments.SmallSizedDefectPen = _createFrozenSmallDefectPen();
            DrawingInstruments.MediumSizedDefectPen = _createFrozenMediumDefectPen();
            DrawingInstruments.LargeSizedDefectPen = _createFrozenLargeDefectPen();
            DrawingInstruments.AcceptedDefectPen = _createFrozenAcceptedDefectPen();
            DrawingInstruments.MeasurementDefectPen = _createFrozenMeasurementDefectPen();
            DrawingInstruments.DeltaEDefectPen = _createFrozenDeltaEDefectPen();
            DrawingInstruments.BarcodeDefectPen = _createFrozenBarcodeDefectPen();
            DrawingInstruments.OCRDefectPen = _createFrozenOCRDefectPen();
            DrawingInstruments.laneWastePen = _createFrozenLaneWastePen();
            DrawingInstruments.laneOffPen = _createFrozenLaneOffPen();
        }

        /// <summary>
        /// Multiplies the size by the factor, but never lets fewer than 50 repeats fit across the
        /// virtual width. Then the pens are rebuilt and the overlay is moved to the new scale.
        /// Example: size 10 and factor 0.5 give 5 when the width allows it.
        /// </summary>
        public void SetZoom(double zoomFaktor)
        {
            // Size independant of virtual width
            var newDefectSize = currentDefectSize * zoomFaktor;
            if (VirtualWidthAsync / newDefectSize < minimumVisualDefects)
            {
                // Don't let defects get smaller than x% of virtual width
                currentDefectSize = VirtualWidthAsync / minimumVisualDefects;
            }
            else
            {
                currentDefectSize = newDefectSize;
            }

            // Replace pens
            DrawingInstruments.SmallSizedDefectPen = _createFrozenSmallDefectPen();
            DrawingInstruments.MediumSizedDefectPen = _createFrozenMediumDefectPen();
            DrawingInstruments.LargeSizedDefectPen = _createFrozenLargeDefectPen();
            DrawingInstruments.AcceptedDefectPen = _createFrozenAcceptedDefectPen();
            DrawingInstruments.MeasurementDefectPen = _createFrozenMeasurementDefectPen();
            DrawingInstruments.DeltaEDefectPen = _createFrozenDeltaEDefectPen();
            DrawingInstruments.BarcodeDefectPen = _createFrozenBarcodeDefectPen();
            DrawingInstruments.OCRDefectPen = _createFrozenOCRDefectPen();
            DrawingInstruments.laneWastePen = _createFrozenLaneWastePen();
            DrawingInstruments.laneOffPen = _createFrozenLaneOffPen();
            ReplaceSelectedDefectVisual();
        }

        /// <summary>
        /// Makes the next OnRender draw directly instead of showing the previous background bitmap.
        /// </summary>
        public void InvalidateVisualEmergency()
        {
            emergencyInvalidate = true;
            InvalidateVisual();
        }

        /// <summary>
        /// Every _create helper sets a flag so the worker rebuilds its own copy on its next
        /// CreateRequiredInstruments, and returns a new frozen pen for the UI set. Defect pens
        /// depend on currentDefectSize, so these helpers are called again whenever the size
        /// changes.
        /// </summary>
        protected Pen _createFrozenSmallDefectPen()
        {
            bg_DrawingInstruments._shouldCreateSmallSizedDefectPen = true;
            return nqWpfDrawingInstruments._internalCreateFrozenSmallSizedDefectPen(currentDefectSize, ConfigurationProvider);
        }

        protected Pen _createFrozenMediumDefectPen()
        {
            bg_DrawingInstruments._shouldCreateMediumSizedDefectPen = true;
            return nqWpfDrawingInstruments._internalCreateFrozenMediumSizedDefectPen(currentDefectSize, ConfigurationProvider);
        }

        protected Pen _createFrozenLargeDefectPen()
        {
            bg_DrawingInstruments._shouldCreateLargeSizedDefectPen = true;
            return nqWpfDrawingInstruments._internalCreateFrozenLargeSizedDefectPen(currentDefectSize, ConfigurationProvider);
        }

        protected Pen _createFrozenAcceptedDefectPen()
        {
            bg_DrawingInstruments._shouldCreateAcceptedDefectPen = true;
            return nqWpfDrawingInstruments._internalCreateFrozenAcceptedDefectPen(currentDefectSize, ConfigurationProvider);
        }

        private Pen _createFrozenMeasurementDefectPen()
        {
            bg_DrawingInstruments._shouldCreateMeasurementDefectPen = true;
            return nqWpfDrawingInstruments._internalCreateFrozenMeasurementDefectPen(currentDefectSize, ConfigurationProvider);
        }

        private Pen _createFrozenDeltaEDefectPen()
        {
            bg_DrawingInstruments._shouldCreateDeltaEDefectPen = true;
            return nqWpfDrawingInstruments._internalCreateFrozenDeltaEDefectPen(currentDefectSize, ConfigurationProvider);
        }

        private Pen _createFrozenBarcodeDefectPen()
        {
            bg_DrawingInstruments._shouldCreateBarcodeDefectPen = true;
            return nqWpfDrawingInstruments._internalCreateFrozenBarcodeDefectPen(currentDefectSize, ConfigurationProvider);
        }

        private Pen _createFrozenOCRDefectPen()
        {
            bg_DrawingInstruments._shouldCreateOCRDefectPen = true;
            return nqWpfDrawingInstruments._internalCreateFrozenOCRDefectPen(currentDefectSize, ConfigurationProvider);
        }

        /// <summary>
        /// Lane, track and zone instruments below don't depend on the defect size, so they are only
        /// rebuilt when their color changes.
        /// </summary>
        protected Pen _createFrozenLaneWastePen()
        {
            bg_DrawingInstruments._shouldCreateLaneWastePen = true;
            return nqWpfDrawingInstruments._internalCreateFrozenLaneWastePen(ConfigurationProvider);
        }

        protected Pen _createFrozenLaneOffPen()
        {
            bg_DrawingInstruments._shouldCreateLaneOffPen = true;
            return nqWpfDrawingInstruments._internalCreateFrozenLaneOffPen(ConfigurationProvider);
        }

        protected Pen _createLanePen()
        {
            bg_DrawingInstruments._shouldCreateLanePen = true;
            return nqWpfDrawingInstruments._internalCreateFrozenLanePen(ConfigurationProvider);
        }

        protected Pen _createLaneDisabledPen()
        {
            bg_DrawingInstruments._shouldCreateLaneDisabledPen = true;
            return nqWpfDrawingInstruments._internalCreateFrozenLaneDisabledPen(ConfigurationProvider);
        }

        protected Pen _createLaneSelectedPen()
        {
            bg_DrawingInstruments._shouldCreateLaneSelectedPen = true;
            return nqWpfDrawingInstruments._internalCreateFrozenLaneSelectedPen(ConfigurationProvider);
        }

        protected Pen _createLaneDisabledSelectedPen()
        {
            bg_DrawingInstruments._shouldCreateLaneDisabledSelectedPen = true;
            return nqWpfDrawingInstruments._internalCreateFrozenLaneDisabledSelectedPen(ConfigurationProvider);
        }

        protected Pen _createTrackPen()
        {
            bg_DrawingInstruments._shouldCreateTrackPen = true;
            return nqWpfDrawingInstruments._internalCreateFrozenTrackPen(ConfigurationProvider);
        }

        protected Brush _createInspectionOffBrush()
        {
            bg_DrawingInstruments._shouldCreateInspectionOffBrush = true;
            return nqWpfDrawingInstruments._internalCreateFrozenInspectionOffBrush(ConfigurationProvider);
        }

        /// <summary>
        /// Rebuilds the normal and the cut-out waste brushes together, because one configuration
        /// event covers both.
        /// </summary>
        protected void _createUserWasteBrush()
        {
            bg_DrawingInstruments._shouldCreateUserWasteCutOutBrush =
                bg_DrawingInstruments._shouldCreateUserWasteBrush = true;

            DrawingInstruments.userWasteZoneBrush = nqWpfDrawingInstruments._internalCreateFrozenUserWasteBrush(ConfigurationProvider);
            DrawingInstruments.userWasteZoneCutOutBrush = nqWpfDrawingInstruments._internalCreateFrozenUserWasteCutOutBrush(ConfigurationProvider);
        }

        protected Brush _createUserWasteSelectedBrush()
        {
            bg_DrawingInstruments._shouldCreateUserWasteSelectedBrush = true;
            return nqWpfDrawingInstruments._internalCreateFrozenUserWasteSelectedBrush(ConfigurationProvider);
        }

        /// <summary>
        /// Frozen so the worker thread can use the shared tick pen.
        /// </summary>
        static private Pen CreateTickPen()
        {
            var p = new Pen(Brushes.Black, 0.5);
            p.Freeze();
            return p;
        }

        /// <summary>
        /// Rounds a positive range to 1, 2, 5 or 10 times a power of ten. With round false it takes
        /// the smallest such value not below the range: 37 has exponent 1 and fraction 3.7, giving
        /// 50; 120 gives 200; 100 stays 100. With round true it takes the nearest class, so 14
        /// gives 10.
        /// </summary>
        double niceNum(double range, bool round)
        {
            var exponent = Math.Floor(Math.Log10(range));
            var fraction = range / Math.Pow(10, exponent);

            double niceFraction;
            if (round)
            {
                if (fraction < 1.5)
                {
                    niceFraction = 1;
                }
                else if (fraction < 3)
                {
                    niceFraction = 2;
                }
                else if (fraction < 7)
                {
                    niceFraction = 5;
                }
                else
                {
                    niceFraction = 10.0;
                }
            }
            else
            {
                if (fraction <= 1)
                {
                    niceFraction = 1;
                }
                else if (fraction <= 2)
                {
                    niceFraction = 2;
                }
                else if (fraction <= 5)
                {
                    niceFraction = 5;
                }
                else
                {
                    niceFraction = 10.0;
                }
            }

            return niceFraction * Math.Pow(10, exponent);
        }

        /// <summary>
        /// Flags a direct draw for the new size and redraws only when both dimensions are positive.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            emergencyInvalidate = true;
            if (sizeInfo.NewSize.Width >0 && sizeInfo.NewSize.Height>0)
            {
                this.InvalidateVisual();
            }
        }

        // Freeze or unlock window on specific position.
        protected internal void Freeze(bool freeze, bool scrollToMaximum = false)
        {
            if (!m_IsFrozen && freeze)
            {
                m_IsFrozen = freeze;
            }
            else if (m_IsFrozen && !freeze)
            {
                m_IsFrozen = freeze;
            }

            if (FreezeChanged != null)
            {
                FreezeChanged(m_IsFrozen);
            }
        }

        /// <summary>
        /// True when the repeat lies inside the visible span, and then the offset is 0. Otherwise
        /// the offset is the VirtualX that would center the selected defect; it is computed from
        /// the selection, not from repeatIndex.
        /// </summary>
        public bool WithinBoundaries(double repeatIndex, out double selectedScaledOffset)
        {
            var result = repeatIndex >= mVirtualX && repeatIndex <= VirtualXMax;
            selectedScaledOffset = result ? 0.0 : GetSelectedScaleOffset();
            return result;
        }

        /// <summary>
        /// Null until the parent state is set. The cast throws InvalidCastException if that state
        /// object is not an nqWPFRollMapControl.
        /// </summary>
        protected DefectsData GetDPInstance()
        {
           if(ParentAsControlState != null)
            { 
                return ((nqWPFRollMapControl)ParentAsControlState).defectsData;
            }
            return null;
        }

        private static double PointToPointDistance(System.Windows.Point p1, double p2X, double p2Y)
        {
            return Math.Sqrt((p1.X - p2X) * (p1.X - p2X) + (p1.Y - p2Y) * (p1.Y - p2Y));
        }

        /// <summary>
        /// Three cases. After layout or resize it draws directly on the UI thread. When a
        /// background image is ready it copies that image and stops. Otherwise it shows the old
        /// bitmap and triggers one background render, whose completion marks the image ready and
        /// redraws. The ready branch triggers nothing, so each ordinary redraw causes exactly one
        /// background pass.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            if (emergencyInvalidate)
            {
                InternalOnRender(true, GetDPInstance(), DrawingInstruments, dc);
                emergencyInvalidate = false;
                return;
            }
            if (m_NewImageReady == true)
            {
                DrawReadyImage(dc);
                m_NewImageReady = false;
                return;
            }
            var width = (int)ActualWidth;
            var height = (int)ActualHeight;

            dc.DrawImage(writeableBitmap, new Rect(0, 0, width, height));
            m_DrawingWorker.Trigger();
        }

        /// <summary>
        /// Recreates the WriteableBitmap when the pixel size changed, copies the shared buffer into
        /// it through a pinned handle, and draws it. The handle is freed after the draw, so the GC
        /// can move the array again.
        /// </summary>
        protected void DrawReadyImage(DrawingContext dc)
        {
            var width = (int)ActualWidth;
            var height = (int)ActualHeight;
            if (writeableBitmap == null || writeableBitmap.PixelWidth != width || writeableBitmap.PixelHeight != height)
            {
                writeableBitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Pbgra32, null);
            }
            var imageRect = new Int32Rect(0, 0, width, height);
            var ptr = System.Runtime.InteropServices.GCHandle.Alloc(m_ImageData,
                                                    System.Runtime.InteropServices.GCHandleType.Pinned);
            var backBufferPtr = ptr.AddrOfPinnedObject();
            writeableBitmap.WritePixels(imageRect, backBufferPtr, m_ImageData.Length, writeableBitmap.BackBufferStride);
            dc.DrawImage(writeableBitmap, new Rect(0, 0, width, height));
            ptr.Free();
        }

        /// <summary>
        /// Runs on the worker. It rebuilds flagged instruments first, so the drawing uses current
        /// colors and sizes. It then draws through InternalOnRender into a DrawingVisual, renders
        /// that to a bitmap of the element's size, and copies the pixels into the shared buffer. A
        /// zero size returns before any drawing.
        /// </summary>
        protected internal virtual void BitmapBackgroundRender()
        {
            var nBufferBytes = m_ImageData.Length;
            bg_DrawingInstruments.CreateRequiredInstruments(
                currentDefectSize,
                ConfigurationProvider);
            var width = (int)ActualWidth;
            var height = (int)ActualHeight;
            if (width == 0 || height == 0)
            {
                return;
            }
            if (m_renderedBitmapThread == null || m_renderedBitmapThread.PixelWidth != width || m_renderedBitmapThread.PixelHeight != height)
            {
                // The bitmap is sized in DIPs, so it is rendered at 96 DPI to match the UI bitmap.
                m_renderedBitmapThread = new RenderTargetBitmap(width, height, 96, 96, m_pixelFormat);
            }
            // A fresh DrawingVisual for each frame; text and ClearType options are set on it
            // before drawing.
            var dv = new DrawingVisual();
            TextOptions.SetTextRenderingMode(dv, TextRenderingMode.Auto);
            TextOptions.SetTextFormattingMode(dv, TextFormattingMode.Ideal);
            RenderOptions.SetClearTypeHint(dv, ClearTypeHint.Auto);
            var dc = dv.RenderOpen();
            try
            {
                InternalOnRender(false, GetDPInstance(), bg_DrawingInstruments, dc);
            }
            catch(Exception e)
            {
                // An exception is only logged, so whatever was drawn before it is still rendered
                // and copied out.
                log.Warn(e, "Exception at InternalOnRender");
            }
            dc.Close();
            m_renderedBitmapThread.Render(dv);
            var ptr = System.Runtime.InteropServices.GCHandle.Alloc(m_ImageData,
                                                    System.Runtime.InteropServices.GCHandleType.Pinned);
            var backBufferPtr = ptr.AddrOfPinnedObject();
            // Row length in bytes. Example: Pbgra32 has 32 bits per pixel, so a width of 800 gives
            // a stride of 3200, and a height of 100 needs 320000 bytes of the buffer.
            var stride = m_renderedBitmapThread.PixelWidth * (m_renderedBitmapThread.Format.BitsPerPixel / 8);
            m_renderedBitmapThread.CopyPixels(new Int32Rect(0, 0, width, height), backBufferPtr, nBufferBytes,
                                      stride);
            ptr.Free();
        }

        [STAThread]
        private void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                BitmapBackgroundRender();
            }
            catch (Exception ex)
            {
                log.Warn(ex,"WPF tick bar background renderer error");
            }
        }

        [STAThread]
        private void worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                m_NewImageReady = true;
                InvalidateVisual();
            }
            catch (Exception ex)
            {
                log.Error(ex, "WPF tick bar background renderer completed error");
                (sender as SyncBackgroundWorker).UI.Post(delegate { nqExceptionHandler.HandleException("WPF tick bar background renderer completed", ex); }, null);
            }
        }

        /// <summary>
        /// Progress reports have the same effect as completion, through BitmapOnPaintRTB.
        /// </summary>
        private void worker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            try
            {
                BitmapOnPaintRTB(null);
            }
            catch (Exception ex)
            {
                log.Error(ex, "WPF tick bar background renderer progress error");
                (sender as SyncBackgroundWorker).UI.Post(delegate { nqExceptionHandler.HandleException("WPF tick bar background renderer progress", ex); }, null);
            }
        }

        /// <summary>
        /// Overridable hook that marks the image ready and redraws; the bitmap argument is not used
        /// here.
        /// </summary>
        protected internal virtual void BitmapOnPaintRTB(RenderTargetBitmap aRTB)
        {
            m_NewImageReady = true;
            InvalidateVisual();
        }

        /// <summary>
        /// Draws a full frame into the given context on either thread. The lock is taken first. If
        /// it is busy, the UI path redraws later and the worker path triggers another pass, so
        /// neither blocks. The finally block releases the lock on every exit, including the early
        /// return when the element isn't visible.
        /// </summary>
        protected internal virtual void InternalOnRender(bool ui,
                                                         DefectsData aDefectsData, 
                                                         nqWpfDrawingInstruments aDrawingInstruments,
                                                         DrawingContext dc)
        {
            if (Interlocked.CompareExchange(ref m_RenderLock, 1, 0) != 0)
            {
                if (ui)
                {
                    InvalidateVisual();
                    return;
                }

                m_DrawingWorker.Trigger();
                return;
            }


            try
            {
            var thisMinimum = ParentAsControlState.Minimum;
            var thisMaximum = ParentAsControlState.Maximum;
            if (Visibility != Visibility.Visible)
            {
                return;
            }
            var thisVirtualRange = thisMaximum - thisMinimum;
            // Label width in digits: the digits of Maximum plus reserved characters, but never
            // fewer than MinChars. Example: Maximum 12000 gives 5 digits.
            long formattedMaximumDecimalDecades = GetMaxDecimalDecades(thisMaximum) + ConfigurationProvider.ReservedChars;
            if (formattedMaximumDecimalDecades < ConfigurationProvider.MinChars)
            {
                formattedMaximumDecimalDecades = ConfigurationProvider.MinChars; // example: chars == 4 need always 3 places for initial values
            }
            // A label's pixel width is estimated as the width of the digit 8 times the digit
            // count, rounded up, plus the configured space between labels.
            var formattedMaximumWidth = GetFormattedText("8").Width * formattedMaximumDecimalDecades;
            formattedMaximumWidth = Math.Ceiling(formattedMaximumWidth) + ConfigurationProvider.TickTextSpace;
            var physicalRange = currentDefectSize * thisVirtualRange;	// example: physicalRange = (100 * 12000)
            // This reduces to repeats per label width, formattedMaximumWidth / currentDefectSize.
            // Example: 40 pixels at size 10 gives 4, and niceNum turns 4 into a step of 5 repeats.
            var majorTickDelta = thisVirtualRange / (physicalRange / formattedMaximumWidth);
            majorTickDelta = Math.Ceiling(majorTickDelta);
            var majorTickStep = niceNum(majorTickDelta, false);
            TickFrequency = majorTickStep; // defines the amount of repeats between 2 marks	// example: majorTickStep < 100 as initial value but changes per zoom
            var offsetPhysicalLocation = 0.0; // example: 375.0 ( = half of 750.0 bounds width)
            // This reduces to VirtualWidthAsync / currentDefectSize, the number of visible
            // repeats. RenderScale uses it, plus the first tick's fractional shift, as the span
            // its loop may cover.
            offsetPhysicalLocation = thisVirtualRange;
            if (VirtualWidthAsync > 1)
            {
                offsetPhysicalLocation = offsetPhysicalLocation / (physicalRange / VirtualWidthAsync);
            }

            var vBegin = VirtualX; // example: this.VirtualX = 0.0
            var vEnd = vBegin + VirtualWidthAsync / currentDefectSize; // example = (0 + 750 / 100) = 7.5
            var firstTickValueExact = (vBegin / TickFrequency); // example: 0
            var firstTickValue = (int)(vBegin / TickFrequency);
            // First tick at or after vBegin, shifted by Minimum. Example: vBegin 12 and step 5
            // give 2.4 and 2, so the first tick is at 15; vBegin 10 gives 10.
            var firstTickValueShift = firstTickValue < firstTickValueExact
                                          ? (((firstTickValue + 1) * TickFrequency) + thisMinimum)
                                          : ((firstTickValue * TickFrequency) + thisMinimum); // example: 0
            var arrowLocationShift = -(firstTickValueExact - firstTickValue) * TickFrequency; // example: 0
            offsetPhysicalLocation = offsetPhysicalLocation - arrowLocationShift;

            var logicalToPhysical = GetLogicalToPhysical();
            // The fill covers the whole element first, so every later layer draws over a clean
            // background. Markers come last and lie on top of defects and zones.
            dc.DrawRectangle(ConfigurationProvider.Fill, null, new Rect(0, 0, ActualWidth, ActualHeight));
            RenderScale(thisMaximum, dc, firstTickValueShift, vBegin, vEnd, offsetPhysicalLocation, logicalToPhysical,
                        ActualHeight);
            // Without defect data only the empty lane and track lines are drawn, and no bookmarks.
            if (aDefectsData != null)
            {
                    RenderRollMap(ConfigurationProvider, thisMinimum, thisMaximum, aDefectsData, aDrawingInstruments, dc, VirtualWidthAsync, vBegin, vEnd, logicalToPhysical);
                    DrawReferenceImages(dc, vBegin, vEnd, logicalToPhysical, aDefectsData);
            }
            else
                {
                    RenderTracksOnly(ConfigurationProvider, aDrawingInstruments, dc, VirtualWidthAsync);
                }

                DrawMarkers(dc, vBegin, vEnd, logicalToPhysical);
            }
            finally
            {
                m_RenderLock = 0;
            }
        }
        protected void DrawMarkers(DrawingContext dc, double leftValues, double rightValues,
                                        double logicalToPhysical)
        {
            // Markers reach from the top down to the bottom of the last track. A Relative marker is
            // measured back from the current position, which is capped at the roll maximum.
            double tickBarHeight = ConfigurationProvider.tracksStop + ConfigurationProvider.TrackHeight + ConfigurationProvider.TrackSpace;
            foreach (var marker in ConfigurationProvider.Markers.Values.Where(p => p.Visible == true))
            {
                var repeatMarker = (marker.Relation == RollMapMarkerRelation.Relative) ? Math.Min(ConfigurationProvider.Position, ParentAsControlState.Maximum) - marker.Value : marker.Value;

                // Drawn only when the repeat is inside the window. The 0.5 places the line at the
                // center of the repeat's cell. Example: repeat 105, left edge 100 and scale 10
                // give x 55.
                if (repeatMarker >= leftValues && repeatMarker <= rightValues)
                {
                    // Arrange logical position
                    double markerPosition = (ConfigurationProvider.RollDirection == RollDirection.LeftRight)
                                                ? (repeatMarker - leftValues + 0.5) * logicalToPhysical
                                                : (rightValues - repeatMarker - 0.5) * logicalToPhysical;
                    // Render
                    dc.DrawLine(marker.Pen, new Point(markerPosition, 0), new Point(markerPosition, tickBarHeight));
                }
            }
        }

        /// <summary>
        /// Draws each bookmark in the visible repeats as a symbol with a line down from below the
        /// scale text. The line's lower end is recorded for click tests.
        /// </summary>
        protected void DrawReferenceImages(DrawingContext dc, double leftValues, double rightValues,
                                        double logicalToPhysical, DefectsData defects)
        {
            double tickBarTextHeight = GetFormattedText("8").Height;
            double bottomLane = ConfigurationProvider.tracksStop + ConfigurationProvider.TrackHeight + ConfigurationProvider.TrackSpace;
            // Floor and ceiling widen the fractional window to whole repeats, so a bookmark on a
            // partly visible repeat is still fetched.
            ICustomizableBookmark[] bookmarks = defects.CustomBookmarks.GetRepeatRange((int)Math.Floor(leftValues), (int)Math.Ceiling(rightValues));

            // The list is rebuilt on every render, so a click tests against the last frame drawn.
            // This runs on the worker thread, while clicks read the list on the UI thread, so a
            // new list is filled and then swapped in whole.
            var bookmarkPositions = new List<(System.Windows.Point point, ICustomizableBookmark bookmark)>();
            foreach (var bookmark in bookmarks)
            {
                var text = CustomizableBookmarkFactory.GetSymbol(bookmark);
                // Bookmarks without a symbol are neither drawn nor clickable.
                if (text != null)
                {
                    double vlineY = bottomLane - text.Height;
                    int repeatBookmark = bookmark.RepeatIndex;
                    if (repeatBookmark >= leftValues && repeatBookmark <= rightValues)
                    {
                        // Arrange logical position
                        double xBookmark = (ConfigurationProvider.RollDirection == RollDirection.LeftRight)
                                                    ? (repeatBookmark - leftValues + 0.5) * logicalToPhysical
                                                    : (rightValues - repeatBookmark - 0.5) * logicalToPhysical;
                        // Render
                        dc.DrawLine(bookmark.Pen, new Point(xBookmark, tickBarTextHeight), new Point(xBookmark, vlineY));
                        dc.DrawText(text, new Point(xBookmark - text.Width / 2, vlineY));

                        bookmarkPositions.Add((new Point(xBookmark, vlineY), bookmark));
                    }
                }
            }
            m_BookmarkPositions = bookmarkPositions;
        }

        /// <summary>
        /// Formats text in the configured scale font at the shared pixels-per-dip. The single digit
        /// 8 serves elsewhere as a sample for digit width, height and baseline.
        /// </summary>
        public FormattedText GetFormattedText(string s)
        {
            return new FormattedText(s,
                                     System.Globalization.CultureInfo.CurrentCulture,
                                     FlowDirection.LeftToRight,
                                     new Typeface(ConfigurationProvider.ScaleTextFontFamily.Source),
                                     ConfigurationProvider.ScaleTextFontSize,
                                     Brushes.Black,
                        m_PixelsPerDip);
        }

        /// <summary>
        /// Draws tick lines from the top of the lanes to below the last track, and labels them
        /// above, below, both or not at all. The loop stops past the given span, past Maximum or at
        /// the right edge, and it returns the x where it stopped.
        /// </summary>
        protected double RenderScale(double thisMaximum, DrawingContext dc, double firstTickValue, double leftValues, double rightValues,
                                     double num, double logicalToPhysical, double bounds2_Height)
        {
            var drawedObjects = 0;
             double x, x_i, x_f, y_i, y_f;
            var lanesTop = ConfigurationProvider.lanesStart - (ConfigurationProvider.LaneHeight / 2) -
                           (ConfigurationProvider.LaneSpace/2); // example: equal to YBegin
            var lanesBottom = ConfigurationProvider.tracksStop + (ConfigurationProvider.TrackHeight/2)
                              + (ConfigurationProvider.TrackSpace/2);
            var formattedText = GetFormattedText("8"); // example: text.Height = 13.2
            var topTextYShift = Math.Round(ConfigurationProvider.topTextOffset - formattedText.Baseline);
                //(2 - 11.16 = - 9.16)	// Optimized TickBar rendering.
            var bottomTextYShift =
                Math.Round(ConfigurationProvider.bottomTextOffset + formattedText.OverhangAfter -
                           (formattedText.Baseline - formattedText.Extent)); //(3 + 3.35 - (11.16 - 13.2) = 8.37)
            var isSubTickTextPainted = false;
            for (x = firstTickValue; x <= firstTickValue + num && x <= thisMaximum && x < rightValues;
                 x += TickFrequency)
            {
                // Shifts x back one repeat once, so labels show 1-based repeat numbers on
                // multiples of the step. Example: step 5 from tick 0 labels cells 0, 4, 9 as 1, 5,
                // 10; a first tick of 15 labels cells 14, 19 as 15, 20.
                if (!isSubTickTextPainted)
                {
                    if (TickFrequency > 1 && x > 0 || firstTickValue > 0)
                    {
                        isSubTickTextPainted = true;
                        x--;
                    }
                }
                // Tick x is the center of the repeat's cell, half a repeat right of its left edge
                // for LeftRight, or half a repeat left of its right edge for RightLeft.
                x_i = (ConfigurationProvider.RollDirection == RollDirection.LeftRight) ?
                    (x - leftValues) * logicalToPhysical :
                    (rightValues - x) * logicalToPhysical;
                x_i += (ConfigurationProvider.RollDirection == RollDirection.LeftRight) ? logicalToPhysical / 2 : -logicalToPhysical / 2;
                // Ticks left of the element are skipped but still advance the loop.
                if (x_i >= 0)
                {
                    // example: x_i: 3770.0 ( = (371 - 370.0) * 3770.0)
                    x_f = x_i;
                    y_i = lanesTop;
                    y_f = lanesBottom;
                    var tick = new Point(x_i, y_i);
                    var bottomtick = new Point(x_f, y_f);
                    dc.DrawLine(m_TickPen, tick, bottomtick);
                    if (m_TicksPlacement != nqWPFTicksPlacement.None)
                    {
                        // The label reads x + 1 and is centered on the tick.
                        var tickLocationText = GetFormattedText(GetMarkerText(x + 1));
                        double textX = x_i - tickLocationText.Width / 2;
                        if (m_TicksPlacement == nqWPFTicksPlacement.Top || m_TicksPlacement == nqWPFTicksPlacement.Both)
                        dc.DrawText(tickLocationText, new Point(textX, topTextYShift));
                        if (m_TicksPlacement == nqWPFTicksPlacement.Bottom || m_TicksPlacement == nqWPFTicksPlacement.Both)
                        dc.DrawText(tickLocationText, new Point(textX, bottomTextYShift));
                    }
                }
                drawedObjects++;
            }
            return x;
        }

        /// <summary>
        /// Shows a repeat as a length in user units, as an image count, or as the plain number. The
        /// conversions apply only when a roll ticket and the length settings exist. The settings
        /// are looked up anew on every call.
        /// </summary>
        internal string GetMarkerText(double repeat)
        {
            IRollTicket ticket = (ParentAsControlState as nqWPFRollMapControl)?.ActiveRoll;
            if (m_RollLengthVisualizing!= null && ticket != null)
            {
                if (m_RollLengthVisualizing.ShowLength)
                {
                    return m_UserIO.MToUser(ticket.ToLength_m(repeat));
                }
                else if (m_RollLengthVisualizing.ShowImages)
                {
                    return (ticket.ToImages(repeat)).ToString();
                }
            }
            return repeat.ToString();
        }


        // Wasteareazones are active from here...
        protected LaneError FindLaneError(double thisMinimum, double thisMaximum, DefectsData defectsData, System.Windows.Point mousePosition, double leftValues, double rightValues,
            double logicalToPhysical, out int laneNumber, out double errorPosition, out int defectStorageIndex, out int eventStorageIndex)
        {
            var laneYShift = (ConfigurationProvider.LaneArrangement == LaneArrangement.UpDown)
                ? ConfigurationProvider.LaneHeight
                : -ConfigurationProvider.LaneHeight;
            var laneSpace = (ConfigurationProvider.LaneArrangement == LaneArrangement.UpDown)
                                ? ConfigurationProvider.LaneSpace
                                : -ConfigurationProvider.LaneSpace;
            var laneStatusVerticalY = (ConfigurationProvider.LaneArrangement == LaneArrangement.UpDown)
                ? ConfigurationProvider.lanesStart - (ConfigurationProvider.LaneHeight / 2)
                : ConfigurationProvider.lanesStop + (ConfigurationProvider.LaneHeight / 2);
            laneNumber = -1;
            errorPosition = -1;
            defectStorageIndex = -1;
            eventStorageIndex = -1;

            // First find the lane
            if (ConfigurationProvider.LaneArrangement == LaneArrangement.UpDown)
            {
                for (var i = 0; i < ConfigurationProvider.ActiveLanes; ++i)
                {
                    if (laneStatusVerticalY <= mousePosition.Y &&
                        laneStatusVerticalY + ConfigurationProvider.LaneHeight >= mousePosition.Y)
                    {
                        laneNumber = i;
                        break;
                    }
                    laneStatusVerticalY += laneYShift;
                    laneStatusVerticalY += laneSpace;
                }
            }
            else
            {
                // DownUp tests each row from its bottom edge upward, starting at the last lane,
                // because the shift and the spacing are negated.
                for (var i = 0; i < ConfigurationProvider.ActiveLanes; ++i)
                {
                    if (laneStatusVerticalY >= mousePosition.Y &&
                        laneStatusVerticalY - ConfigurationProvider.LaneHeight <= mousePosition.Y)
                    {
                        laneNumber = i;
                        break;
                    }
                    laneStatusVerticalY += laneYShift;
                    laneStatusVerticalY += laneSpace;
                }
            }
            if (laneNumber < 0)
            {
                return null;
            }

            // The window is never narrower than MinDefectVirtualWidth, so tiny defects stay
            // clickable when zoomed out.
            var defectVisualWidth = currentDefectSize >= ConfigurationProvider.MinDefectVirtualWidth
                                        ? currentDefectSize
                                        : ConfigurationProvider.MinDefectVirtualWidth;
            var leftMouseSide = mousePosition.X - (defectVisualWidth / 2);
            var rightMouseSide = mousePosition.X + (defectVisualWidth / 2);
            // Then find the error
            double laneErrorPosition;
            double selectionPrecision;
            var laneError = FindLaneError(defectsData, laneNumber, thisMinimum, thisMaximum, leftValues, rightValues, logicalToPhysical, leftMouseSide, rightMouseSide, mousePosition.X, out laneErrorPosition, out selectionPrecision);
            if (laneError != null)
            {
                errorPosition = laneErrorPosition;
                defectStorageIndex = laneError.DefectStorageIndex;
                eventStorageIndex = laneError.EventStorageIndex;
            }
            return laneError;
        }

        /// <summary>
        /// Builds the direction-dependent mapping and lets the defect store pick the nearest
        /// defect. LeftRight counts from leftValues with a positive scale and a +half-repeat shift;
        /// RightLeft counts from rightValues with both negated.
        /// </summary>
        protected LaneError FindLaneError(DefectsData defectsData, int lane, double thisMinimum, double thisMaximum, double leftValues, double rightValues, double logicalToPhysical,
            double leftMouseSide, double rightMouseSide, double mousePositionX, out double errorPosition, out double selectionPrecision)
        {
            selectionPrecision = double.MaxValue;
            var siteDircetionSep = .5 * currentDefectSize;
            if (ConfigurationProvider.RollDirection == RollDirection.RightLeft)
            {
                siteDircetionSep = -siteDircetionSep;
            }

            var multiplicator = (ConfigurationProvider.RollDirection == RollDirection.LeftRight) ? logicalToPhysical : -logicalToPhysical;
            var start = (ConfigurationProvider.RollDirection == RollDirection.LeftRight) ? leftValues : rightValues;

            return defectsData.Defects.GetLaneNearestErrorByMouseCoordinates(lane, leftValues, rightValues, thisMinimum, thisMaximum,
                multiplicator, leftMouseSide, rightMouseSide, start, siteDircetionSep, mousePositionX,
                selectionPrecision, out errorPosition);
        }

        /// <summary>
        /// Finds the track row under the mouse the way FindLaneError finds lanes, starting at the
        /// first track. It then scans every event of that track inside the window and keeps the one
        /// whose mapped x is closest to the mouse. Example: LeftRight, left edge 100, scale 10,
        /// size 10: an event at 105 maps to 55, and a mouse at 58 with window ±5 hits it with delta
        /// 3.
        /// </summary>
        protected LaneError SelectTrackEvent(double thisMinimum, double thisMaximum, DefectsData defectsData, System.Windows.Point mousePosition, double leftValues, double rightValues,
            double logicalToPhysical, out int trackNumber, out double errorPosition, out int eventStorageIndex, out int defectStorageIndex)
        {
            var trackYShift = (ConfigurationProvider.LaneArrangement == LaneArrangement.UpDown)
                ? ConfigurationProvider.TrackHeight
                : -ConfigurationProvider.TrackHeight;
            var trackSpace = (ConfigurationProvider.LaneArrangement == LaneArrangement.UpDown)
                                 ? ConfigurationProvider.TrackSpace
                                 : -ConfigurationProvider.TrackSpace;
            var trackStatusVerticalY = (ConfigurationProvider.LaneArrangement == LaneArrangement.UpDown)
                ? ConfigurationProvider.tracksStart - (ConfigurationProvider.TrackHeight / 2)
                : ConfigurationProvider.tracksStop + (ConfigurationProvider.TrackHeight / 2);
            trackNumber = -1;
            errorPosition = -1;
            defectStorageIndex = -1;
            eventStorageIndex = -1;

            // First find the track
            if (ConfigurationProvider.LaneArrangement == LaneArrangement.UpDown)
            {
                for (var i = 0; i < ConfigurationProvider.ExtraTracks; ++i)
                {
                    if (trackStatusVerticalY <= mousePosition.Y &&
                        trackStatusVerticalY + ConfigurationProvider.TrackHeight >= mousePosition.Y)
                    {
                        trackNumber = i;
                        break;
                    }
                    trackStatusVerticalY += trackYShift;
                    trackStatusVerticalY += trackSpace;
                }
            }
            else
            {
                for (var i = 0; i < ConfigurationProvider.ExtraTracks; ++i)
                {
                    if (trackStatusVerticalY >= mousePosition.Y &&
                        trackStatusVerticalY - ConfigurationProvider.TrackHeight <= mousePosition.Y)
                    {
                        trackNumber = i;
                        break;
                    }
                    trackStatusVerticalY += trackYShift;
                    trackStatusVerticalY += trackSpace;
                }
            }
            if (trackNumber < 0)
            {
                return null;
            }

            var list = defectsData.GetTrackEvents(trackNumber, ConfigurationProvider.ActiveLanes);
            var siteDircetionSep = .5 * currentDefectSize;
            if (ConfigurationProvider.RollDirection == RollDirection.RightLeft)
            {
                siteDircetionSep = -siteDircetionSep;
            }

            var multiplicator = (ConfigurationProvider.RollDirection == RollDirection.LeftRight) ? logicalToPhysical : -logicalToPhysical;
            var startSiteFactor = (ConfigurationProvider.RollDirection == RollDirection.LeftRight) ? leftValues : rightValues;
            var defectVisualWidth = currentDefectSize >= ConfigurationProvider.MinDefectVirtualWidth
                                        ? currentDefectSize
                                        : ConfigurationProvider.MinDefectVirtualWidth;
            var leftMouseSide = mousePosition.X - (defectVisualWidth / 2);
            var rightMouseSide = mousePosition.X + (defectVisualWidth / 2);

            double minMouseDelta = double.MaxValue;
            var count = list.Count;
            LaneError derivedLaneError = null;
            for (var i = 0; i < count; ++i)
            {
                var laneError = list[i];
                var defectPosition = laneError.DefectPosition;
                // Events outside the visible repeats or outside Minimum to Maximum are never
                // candidates, even if their mapped x would fall in the window.
                if (defectPosition >= leftValues && defectPosition <= rightValues && defectPosition <= thisMaximum && defectPosition >= thisMinimum)
                {
                    var distance =
                        ((defectPosition - startSiteFactor) * multiplicator) + siteDircetionSep;
                    if (distance >= leftMouseSide && distance <= rightMouseSide)
                    {
                        var delta = Math.Abs(mousePosition.X - distance);
                        if (delta < minMouseDelta)
                        {
                            errorPosition = defectPosition;
                            eventStorageIndex = laneError.EventStorageIndex;
                            defectStorageIndex = laneError.DefectStorageIndex;
                            minMouseDelta = delta;
                            derivedLaneError = laneError;
                        }
                    }
                }
            }
            // errorPosition stays -1 only when no event was in the window, so a hit always has
            // derivedLaneError set past this point.
            if (errorPosition < 0)
            {
                return null;
            }
            // Fix track specially for bookmark logic
            derivedLaneError.Track = trackNumber;
            return derivedLaneError;
        }

        /// <summary>
        /// Maps a pixel span to the first and last lane it covers, as the reverse of
        /// GetUserZoneTopDown. Example: lanesStart 40, height 10 and space 4 give lane top edges
        /// 35, 49, 63 and 77. The span 47..75 has a minimum threshold of 47 + 2 + 5 = 54, first
        /// reached by the top at 63 (lane 2), so the minimum is lane 1. The maximum 75 is first
        /// reached by the top at 77 (lane 3), so it is lane 2.
        /// </summary>
        protected internal void SelectLaneRange(double mousePositionMin, double mousePositionMax,
            out int laneNumberMin, out int laneNumberMax)
        {
            var laneYShift = (ConfigurationProvider.LaneArrangement == LaneArrangement.UpDown)
                ? ConfigurationProvider.LaneHeight
                : -ConfigurationProvider.LaneHeight;
            var laneSpace = (ConfigurationProvider.LaneArrangement == LaneArrangement.UpDown)
                                ? ConfigurationProvider.LaneSpace
                                : -ConfigurationProvider.LaneSpace;
            var laneStatusHalfSpace = laneSpace / 2;
            var laneHalfHeight = laneYShift / 2;
            var laneStatusVerticalY = (ConfigurationProvider.LaneArrangement == LaneArrangement.UpDown)
                ? ConfigurationProvider.lanesStart - (ConfigurationProvider.LaneHeight / 2)
                : ConfigurationProvider.lanesStop + (ConfigurationProvider.LaneHeight / 2);
            laneNumberMin = int.MinValue;
            laneNumberMax = int.MinValue;
            int i;
            for (i = 0; i < ConfigurationProvider.ActiveLanes; ++i)
            {
                if (laneStatusVerticalY >= (mousePositionMin + laneStatusHalfSpace + laneHalfHeight))
                {
                    laneNumberMin = i - 1;
                    break;
                }
                laneStatusVerticalY += laneYShift;
                laneStatusVerticalY += laneSpace;
            }

            // A span below every lane gives the last lane as minimum, and a negative result is
            // clamped to lane 0.
            if (laneNumberMin == int.MinValue)
            {
                laneNumberMin = ConfigurationProvider.ActiveLanes - 1; // max lane
            }
            if (laneNumberMin < 0)
            {
                laneNumberMin = 0;
            }
            laneStatusVerticalY = (ConfigurationProvider.LaneArrangement == LaneArrangement.UpDown)
                ? ConfigurationProvider.lanesStart - (ConfigurationProvider.LaneHeight / 2)
                : ConfigurationProvider.lanesStop + (ConfigurationProvider.LaneHeight / 2);
            for (i = 0; i < ConfigurationProvider.ActiveLanes; ++i)
            {
                if (laneStatusVerticalY >= mousePositionMax)
                {
                    laneNumberMax = i - 1;
                    break;
                }
                laneStatusVerticalY += laneYShift;
                laneStatusVerticalY += laneSpace;
            }

            // When no lane edge reaches the maximum, the last lane is used, or 0 when there are no
            // active lanes.
            if (laneNumberMax == int.MinValue)
            {
                if (i > 0)
                {
                    laneNumberMax = ConfigurationProvider.ActiveLanes - 1; // max lane
                }
                else
                {
                    laneNumberMax = 0; // min lane
                }
            }
        }
        /// <summary>
        /// Hit-tests the waste zone list, leaving at most the first hit zone selected.
        /// </summary>
        protected bool SelectUserWasteZone(DefectsData defectsData,
            System.Windows.Point mousePosition, double leftValues, double rightValues, double logicalToPhysical, bool autoSelect)
        {
            return SelectUserZone(defectsData.Workflow.UserWasteZoneCollection, mousePosition, leftValues, rightValues,
                                  logicalToPhysical, autoSelect);
        }

        /// <summary>
        /// The single ignore zone uses the same grab tolerance as waste zones, a quarter of the
        /// defect visual width. A miss unselects it.
        /// </summary>
        protected bool SelectUserIgnoreZone(DefectsData defectsData,
            System.Windows.Point mousePosition, double leftValues, double rightValues, double logicalToPhysical, bool autoSelect)
        {
            bool somethingSelected = false;
            var userIgnoreZone = defectsData.Workflow.UserIgnoreZone;
            if (userIgnoreZone == null)
            {
                return somethingSelected;
            }
            var defectVisualWidth = currentDefectSize >= ConfigurationProvider.MinDefectVirtualWidth
                                        ? currentDefectSize
                                        : ConfigurationProvider.MinDefectVirtualWidth;
            if (!somethingSelected && SelectUserZone(mousePosition, userIgnoreZone, defectVisualWidth / 4, leftValues,
                rightValues, logicalToPhysical,
                autoSelect))
            {
                somethingSelected = true;
            }
            else if (userIgnoreZone.IsSelected)
            {
                userIgnoreZone.Unselect();
            }
            return somethingSelected;
        }

        /// <summary>
        /// Only the first hit zone is tested and flagged. Every other selected zone in the list is
        /// unselected, so at most one stays selected. Zones after the hit are not hit-tested, so
        /// their side flags keep their earlier values.
        /// </summary>
        protected bool SelectUserZone<T>(List<T> zoneCollection, System.Windows.Point mousePosition, double leftValues,
                                        double rightValues, double logicalToPhysical, bool autoSelect)
            where T : nqUserZone
        {
            bool somethingSelected = false;
            var defectVisualWidth = currentDefectSize >= ConfigurationProvider.MinDefectVirtualWidth
                                        ? currentDefectSize
                                        : ConfigurationProvider.MinDefectVirtualWidth;
            var count = zoneCollection.Count;
            for (var i = 0; i < count; ++i)
            {
                var userWasteEntry = zoneCollection[i];
                if (!somethingSelected && SelectUserZone(mousePosition, userWasteEntry, defectVisualWidth / 4, leftValues,
                    rightValues, logicalToPhysical,
                    autoSelect))
                {
                    somethingSelected = true;
                }
                else if (userWasteEntry.IsSelected)
                {
                    userWasteEntry.Unselect();
                }
            }
            return somethingSelected;
        }

        /// <summary>
        /// A web zone covers all lanes, so only the horizontal hit counts. A side is grabbed when
        /// the zone edge lies within FingerPrecision of the mouse window's edge. For RightLeft,
        /// xStart is the zone's right side on screen, so the tests swap.
        /// </summary>
        private bool CheckSelectionOfUserWebZone(System.Windows.Point mousePosition,
            nqUserZone userWasteEntry, double mouseDelta, double leftValues, double rightValues, double logicalToPhysical, bool autoSelect)
        {
            double xStart;
            double xStop;
            bool horizontalHit;
            GetZoneHit(mousePosition, userWasteEntry, mouseDelta, leftValues, rightValues, logicalToPhysical, out xStart, out xStop, out horizontalHit);
            if (horizontalHit)
            {
                userWasteEntry.IsSelected |= autoSelect;
                bool leftSiteSelected;
                bool rightSiteSelected;
                if (ConfigurationProvider.RollDirection == RollDirection.LeftRight)
                {
                    leftSiteSelected = Math.Abs(xStart - (mousePosition.X - mouseDelta)) < FingerPrecision;
                    rightSiteSelected = Math.Abs(xStop - (mousePosition.X + mouseDelta)) < FingerPrecision;
                }
                else
                {
                    rightSiteSelected = Math.Abs(xStart - (mousePosition.X + mouseDelta)) < FingerPrecision;
                    leftSiteSelected = Math.Abs(xStop - (mousePosition.X - mouseDelta)) < FingerPrecision;
                }
                userWasteEntry.IsLeftSiteSelected = leftSiteSelected;
                userWasteEntry.IsRightSiteSelected = rightSiteSelected;
                userWasteEntry.IsMouseDown = !autoSelect;
                userWasteEntry.IsMouseMoved = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lane zones need a vertical hit within FingerPrecision of their drawn top and bottom.
        /// Then the grip nearest the mouse is chosen, if it lies within FingerPrecision; a corner
        /// grip sets two side flags, for example the top-left corner sets left and top. Without a
        /// grip near enough, all four side flags end false.
        /// </summary>
        private bool SelectUserZone(System.Windows.Point mousePosition,
            nqUserZone zone, double mouseDelta, double leftValues, double rightValues, double logicalToPhysical, bool autoSelect)
        {
            if (zone.IsWebZone)
            {
                return CheckSelectionOfUserWebZone(mousePosition, zone, mouseDelta, leftValues, rightValues, logicalToPhysical, autoSelect);
            }
            double xStart;
            double xStop;
            bool horizontalHit;
            GetZoneHit(mousePosition, zone, mouseDelta, leftValues, rightValues, logicalToPhysical, out xStart, out xStop, out horizontalHit);
            double top;
            double down;
            GetUserZoneTopDown(ConfigurationProvider, zone, out top, out down);
            top += zone.TopDrawingY;
            down += zone.BottomDrawingY;
            if (horizontalHit && mousePosition.Y >= (top - FingerPrecision) && mousePosition.Y <= (down + FingerPrecision))
            {
                // autoSelect true forces selection on a release click; on a press the selection is
                // left as it was, and IsMouseDown marks the grab.
                zone.IsSelected |= autoSelect;

                var mouseLeftSideSelected = false;
                var mouseRightSideSelected = false;
                var mouseTopSideSelected = false; 
                var mouseBottomSideSelected = false;
                var xMiddle = (xStart + xStop)/2;
                var yMiddle = (top + down)/2;
                var left = new Point(xStart, yMiddle);
                var right = new Point(xStop, yMiddle);
                var top1 = new Point(xMiddle, top);
                var bottom = new Point(xMiddle, down);
                var topLeft = new Point(xStart, top);
                var bottomLeft = new Point(xStart, down);
                var topLRight = new Point(xStop, top);
                var bottomRight = new Point(xStop, down);
                GripDistance[0] = PointToPointDistance(mousePosition, left.X, left.Y);
                GripDistance[1] = PointToPointDistance(mousePosition, right.X, right.Y);
                GripDistance[2] = PointToPointDistance(mousePosition, top1.X, top1.Y);
                GripDistance[3] = PointToPointDistance(mousePosition, bottom.X, bottom.Y);
                GripDistance[4] = PointToPointDistance(mousePosition, topLeft.X, topLeft.Y);
                GripDistance[5] = PointToPointDistance(mousePosition, bottomLeft.X, bottomLeft.Y);
                GripDistance[6] = PointToPointDistance(mousePosition, topLRight.X, topLRight.Y);
                GripDistance[7] = PointToPointDistance(mousePosition, bottomRight.X, bottomRight.Y);
                var minDistance = GripDistance[0];
                var minDistanceIndex = 0;
                for (var i = 1; i < GripDistance.Length; ++i)
                {
                    if (GripDistance[i] < minDistance)
                    {
                        minDistance = GripDistance[i];
                        minDistanceIndex = i;
                    }
                }
                if (minDistance <= FingerPrecision)
                {
                    switch (minDistanceIndex)
                    {
                        case 0:
                            mouseLeftSideSelected = true;
                            break;
                        case 1:
                            mouseRightSideSelected = true;
                            break;
                        case 2:
                            mouseTopSideSelected = true;
                            break;
                        case 3:
                            mouseBottomSideSelected = true;
                            break;
                        case 4:
                            mouseLeftSideSelected = mouseTopSideSelected = true;
                            break;
                        case 5:
                            mouseLeftSideSelected = mouseBottomSideSelected = true;
                            break;
                        case 6:
                            mouseRightSideSelected = mouseTopSideSelected = true;
                            break;
                        case 7:
                            mouseRightSideSelected = mouseBottomSideSelected = true;
                            break;
                    }
                }

                zone.IsLeftSiteSelected = mouseLeftSideSelected;
                zone.IsRightSiteSelected = mouseRightSideSelected;
                zone.IsTopSiteSelected = mouseTopSideSelected;
                zone.IsBottomSiteSelected = mouseBottomSideSelected;
                zone.IsMouseDown = !autoSelect;
                zone.IsMouseMoved = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// A zone spans from Start to Stop + 1, so its last repeat's cell is included. Example:
        /// LeftRight with Start 110, Stop 119, left edge 100 and scale 10 gives x 100 to 200. The
        /// mouse window [x - d, x + d] hits when it fits inside that span widened by
        /// FingerPrecision. RightLeft mirrors the bounds.
        /// </summary>
        private void GetZoneHit(System.Windows.Point mousePosition, nqUserZone zone, double mouseDelta,
            double leftValues, double rightValues, double logicalToPhysical,
            out double xStart, out double xStop, out bool horizontalHit)
        {
            var currentWasteZoneStart = zone.Start;
            var currentWasteZoneStop = zone.Stop + 1;
            var leftSide = mousePosition.X - mouseDelta;
            var rightSide = mousePosition.X + mouseDelta;

            xStart = (ConfigurationProvider.RollDirection == RollDirection.LeftRight) ?
                (currentWasteZoneStart - leftValues) * logicalToPhysical :
                (rightValues - currentWasteZoneStart) * logicalToPhysical;
            xStop = (ConfigurationProvider.RollDirection == RollDirection.LeftRight) ?
                (currentWasteZoneStop - leftValues) * logicalToPhysical :
                (rightValues - currentWasteZoneStop) * logicalToPhysical;

            horizontalHit = (ConfigurationProvider.RollDirection == RollDirection.LeftRight)
                                ? xStart - FingerPrecision <= leftSide && xStop + FingerPrecision >= rightSide
                                : xStart + FingerPrecision >= rightSide && xStop - FingerPrecision <= leftSide;
        }

        /// <summary>
        /// Count returned by the lane renderer for the last rendered frame.
        /// </summary>
        public int CurrentDefectCount { get; private set; }

        /// <summary>
        /// Draws in layers: lane defects through the shared renderer, track events, inspection-off
        /// spans, waste zones, then the ignore zone. One StreamGeometry and its context are passed
        /// along; after each fill they are closed, frozen and drawn, and then replaced, because a
        /// frozen geometry can't be reopened.
        /// </summary>
        protected void RenderRollMap(IWpfRollMapControlConfiguration ConfigurationProvider,
                                   double thisMinimum, double thisMaximum, DefectsData defectsData,
            nqWpfDrawingInstruments aDrawingInstruments, DrawingContext dc, double renderingWidth,
            double leftValues, double rightValues, double logicalToPhysical)
        {
            var drawedObjects = 0;

            #region Render defect circles
            CurrentDefectCount = m_LaneObjectsRenderer.Render(ConfigurationProvider,
                thisMaximum,
                defectsData,
                aDrawingInstruments,
                dc,
                renderingWidth,
                leftValues,
                rightValues,
                logicalToPhysical,
                currentDefectSize);
            #endregion Render defect circles

            #region Render Trackevents
            // Defects
            // Create a StreamGeometry
            var sg = new StreamGeometry();
            // Open a StreamGeometryContext that can be used to describe this StreamGeometry 
            // object's contents.
            var ctx = sg.Open();
            // Track baselines and track events are drawn here only when features are not shown on
            // defect lanes.
            if (!m_RollMapSettings.ShowFeaturesOnDefectLanes)
            {
            var siteDircetionSep = .5 * currentDefectSize;
            if (ConfigurationProvider.RollDirection == RollDirection.RightLeft)
            {
                siteDircetionSep = -siteDircetionSep;
            }

            var multiplicator = (ConfigurationProvider.RollDirection == RollDirection.LeftRight) ? logicalToPhysical : -logicalToPhysical;

            var rightSide = renderingWidth;
            var startSiteFactor = (ConfigurationProvider.RollDirection == RollDirection.LeftRight) ? leftValues : rightValues;
            var trackHalfHeight = ConfigurationProvider.TrackHeight/2;
            var currentGeometryY = (ConfigurationProvider.LaneArrangement == LaneArrangement.UpDown) ? ConfigurationProvider.tracksStart : ConfigurationProvider.tracksStop;
            var trackHeight = (ConfigurationProvider.LaneArrangement == LaneArrangement.UpDown)
                ? ConfigurationProvider.TrackHeight
                : -ConfigurationProvider.TrackHeight;
            var trackSpace = (ConfigurationProvider.LaneArrangement == LaneArrangement.UpDown)
                ? ConfigurationProvider.TrackSpace
                : -ConfigurationProvider.TrackSpace;
            #region Render track events
            // Each track gets its baseline, then open events as half-track-height strokes with the
            // small pen, and accepted events at the accepted height with the accepted pen. Both
            // calls flush their own strokes and return a fresh context.
            for (var track = 0; track < ConfigurationProvider.ExtraTracks; ++track)
            {
                dc.DrawLine(aDrawingInstruments.trackPen, new Point(0, currentGeometryY), new Point(renderingWidth, currentGeometryY));
                
                var trackEvents = defectsData.GetTrackEvents(track, ConfigurationProvider.ActiveLanes);
                RenderTrackEvents(thisMinimum, thisMaximum, aDrawingInstruments, dc, leftValues, rightValues, ref drawedObjects, currentGeometryY, 
                    trackHalfHeight, rightSide, ref sg, ref ctx, siteDircetionSep, 
                    multiplicator, startSiteFactor, trackEvents.Where(e => !e.Accepted), aDrawingInstruments.SmallSizedDefectPen);

                RenderTrackEvents(thisMinimum, thisMaximum, aDrawingInstruments, dc, leftValues, rightValues, ref drawedObjects, currentGeometryY,
                    ConfigurationProvider.AcceptedDefectHeightHalf, rightSide, ref sg, ref ctx, siteDircetionSep,
                    multiplicator, startSiteFactor, trackEvents.Where(e => e.Accepted), aDrawingInstruments.AcceptedDefectPen);

                
                // Fix drawingcontext after render.
                if (drawedObjects > 0)
                {
                    ctx.Close();
                    sg.Freeze();
                    dc.DrawGeometry(null, aDrawingInstruments.SmallSizedDefectPen, sg);
                    drawedObjects = 0;
                    sg = new StreamGeometry();
                    ctx = sg.Open();
                }
                currentGeometryY += trackHeight;
                currentGeometryY += trackSpace;
            }
            #endregion Render track events
            }
           
            #region Render special bookmarks like inspection Off On
            // The lock keeps the inspection-off list from changing while it is read. Each span is
            // clamped to the visible window and to Maximum, so a span wholly outside collapses to
            // zero width. Example: off 50, on 80 with window 100–180 clamps both to 100. All spans
            // become figures of one geometry filled once with the inspection-off brush, from the
            // first lane's top to the last lane's bottom.
            lock (defectsData.Bookmarks.OffOnBookmarksLock)
            {
                if (defectsData.Bookmarks.InspectionOffOnCollection.Count > 0)
                {
                    var offOn = defectsData.Bookmarks.InspectionOffOnCollection;
                    var y = ConfigurationProvider.LaneHeight/2;
                    var currentZoneTop = default(Point);
                    var currentZoneBottom = default(Point);
                    var nextZoneTop = default(Point);
                    var nextZoneBottom = default(Point);
                    foreach (var zone in offOn)
                    {
                        if (zone != null)
                        {
                            var vStart = zone.Off;
                            var vEnd = zone.On;
                            if (vStart < leftValues)
                            {
                                vStart = leftValues;
                            }
                            if (vStart > rightValues)
                            {
                                vStart = rightValues;
                            }
                            if (vEnd < leftValues)
                            {
                                vEnd = leftValues;
                            }
                            if (vEnd > rightValues)
                            {
                                vEnd = rightValues;
                            }
                            if (vEnd > thisMaximum)
                            {
                                vEnd = thisMaximum;
                            }

                            var xStart = (ConfigurationProvider.RollDirection == RollDirection.LeftRight) ?
                                (vStart - leftValues) * logicalToPhysical :
                                (rightValues - vStart) * logicalToPhysical;
                            var xStop = (ConfigurationProvider.RollDirection == RollDirection.LeftRight) ?
                                (vEnd - leftValues) * logicalToPhysical :
                                (rightValues - vEnd) * logicalToPhysical;

                            currentZoneTop.Y = ConfigurationProvider.lanesStart - y;
                            currentZoneTop.X = xStart;
                            currentZoneBottom.Y = ConfigurationProvider.lanesStop + y;
                            currentZoneBottom.X = xStart;

                            nextZoneTop.Y = ConfigurationProvider.lanesStart - y;
                            nextZoneTop.X = xStop;
                            nextZoneBottom.Y = ConfigurationProvider.lanesStop + y;
                            nextZoneBottom.X = xStop;

                            ctx.BeginFigure(currentZoneTop, true, true);
                            ctx.LineTo(nextZoneTop, false, false);
                            ctx.LineTo(nextZoneBottom, false, false);
                            ctx.LineTo(currentZoneBottom, false, false);
                        }
                    }

                    // Fix drawingcontext after render.
                    ctx.Close();
                    sg.Freeze();
                    dc.DrawGeometry(aDrawingInstruments.inspectionOffBrush, null, sg);
                    drawedObjects = 0;
                    sg = new StreamGeometry();
                    ctx = sg.Open();
                }
            #endregion Render special bookmarks like inspection Off On
            #endregion Render Trackevents

            // Waste zones are read under their own lock. Each visible zone is clipped to the
            // window and filled on its own, because its brush depends on selection and cut-out.
            // Zones with a negative Start or wholly outside the window are skipped.
            lock (defectsData.Workflow.userWasteLock)
            {
                #region Render wastezones
                // Render waste zones
                if (defectsData.Workflow.UserWasteZoneCollection.Count > 0)
                {
                    Brush brush = null;
                    var userWasteZones = defectsData.Workflow.UserWasteZoneCollection;
                    var y = ConfigurationProvider.LaneHeight / 2;
                    var currentZoneTop = default(Point);
                    var currentZoneBottom = default(Point);
                    var nextZoneTop = default(Point);
                    var nextZoneBottom = default(Point);
                    for (int i = userWasteZones.Count, j = 0; j < i; ++j)
                    {
                        var zone = userWasteZones[j];
                        if (zone != null && zone != null && zone.Start >= 0)
                        {
                            var vEnd = zone.Stop + 1;
                            var vStart = zone.Start;
                            if (vEnd < leftValues || vStart > rightValues)
                            {
                                continue;
                            }
                            if (vStart < leftValues)
                            {
                                vStart = leftValues;
                            }
                            if (vEnd > rightValues)
                            {
                                vEnd = rightValues;
                            }

                            // xStart comes from the zone's end repeat and xStop from its start, so
                            // the "current" points lie on the end edge and the "next" points on
                            // the start edge. The handle code below depends on this pairing.
                            var xStart = (ConfigurationProvider.RollDirection == RollDirection.LeftRight) ?
                                (vEnd - leftValues) * logicalToPhysical :
                                (rightValues - vEnd) * logicalToPhysical;
                            var xStop = (ConfigurationProvider.RollDirection == RollDirection.LeftRight) ?
                                (vStart - leftValues) * logicalToPhysical :
                                (rightValues - vStart) * logicalToPhysical;

                            var top = 0.0;
                            var down = 0.0;
                            // A web zone spans from half a gap above the first lane to half a gap
                            // below the last; a lane zone uses its lane span plus the drag
                            // offsets.
                            if (zone.IsWebZone)
                            {
                                var gapY = ConfigurationProvider.LaneSpace / 2;
                                currentZoneTop.Y = ConfigurationProvider.lanesStart - y - gapY;
                                currentZoneTop.X = xStart;
                                currentZoneBottom.Y = ConfigurationProvider.lanesStop + y + gapY;
                                currentZoneBottom.X = xStart;

                                nextZoneTop.Y = ConfigurationProvider.lanesStart - y - gapY;
                                nextZoneTop.X = xStop;
                                nextZoneBottom.Y = ConfigurationProvider.lanesStop + y + gapY;
                                nextZoneBottom.X = xStop;
                            }
                            else
                            {
                                GetUserZoneTopDown(ConfigurationProvider, zone, out top, out down);
                                top += zone.TopDrawingY;
                                down += zone.BottomDrawingY;
                                currentZoneTop.Y = top;
                                currentZoneTop.X = xStart;
                                currentZoneBottom.Y = down;
                                currentZoneBottom.X = xStart;

                                nextZoneTop.Y = top;
                                nextZoneTop.X = xStop;
                                nextZoneBottom.Y = down;
                                nextZoneBottom.X = xStop;
                            }

                            ctx.BeginFigure(currentZoneTop, true, true);
                            ctx.LineTo(nextZoneTop, false, false);
                            ctx.LineTo(nextZoneBottom, false, false);
                            ctx.LineTo(currentZoneBottom, false, false);

                            brush = zone.IsSelected
                                        ? ((!zone.CutOut) ? aDrawingInstruments.userWasteZoneSelectedBrush : aDrawingInstruments.userWasteZoneSelectedBrush)
                                        : ((!zone.CutOut) ? aDrawingInstruments.userWasteZoneBrush : aDrawingInstruments.userWasteZoneCutOutBrush);

                            // Fix drawingcontext after render.
                            ctx.Close();
                            sg.Freeze();
                            dc.DrawGeometry(brush, null, sg);

                            // Draw waste icon
                            double middleX = xStart + xStop;
                            double middleY = (zone.IsWebZone) ? ConfigurationProvider.lanesStart + ConfigurationProvider.lanesStop : down + top;
                            dc.DrawText(SelectionRectangle.wasteText, new Point(middleX / 2 - SelectionRectangle.wasteText.WidthIncludingTrailingWhitespace / 2, middleY / 2 - SelectionRectangle.wasteText.Height / 2));

                            // Draw handles for selected area
                            var avgMidle = (currentZoneTop.Y + currentZoneBottom.Y) / 2;
                            // The start edge and its grip are drawn only when the zone's real
                            // start is visible, not at a clipped edge; the end edge follows the
                            // same rule at the right.
                            if (zone.Start >= leftValues)
                            {
                                dc.DrawLine(ZoneBorderPen, nextZoneTop, nextZoneBottom);
                                if (zone.IsSelected)
                                {
                                    var pos = new Point(nextZoneBottom.X, avgMidle);
                                    dc.DrawEllipse(null, ZoneBorderGripPen, pos, SiteGripRadius, SiteGripRadius);
                                    if ((zone.IsLeftSiteSelected && zone.IsWebZone) || zone.IsLeftOnlySiteSelected)
                                    {
                                        if (zone.IsMouseDown)
                                        {
                                            dc.DrawEllipse(null, ZoneBorderGripDragPen, pos, DragGripInnerRadius, DragGripInnerRadius);
                                            dc.DrawEllipse(null, ZoneBorderGripDragPen, pos, DragGripOuterRadius, DragGripOuterRadius);
                                        }
                                    }
                                }
                            }
                            if (zone.Stop <= rightValues)
                            {
                                dc.DrawLine(ZoneBorderPen, currentZoneTop, currentZoneBottom);
                                if (zone.IsSelected)
                                {
                                    var pos = new Point(currentZoneBottom.X, avgMidle);
                                    dc.DrawEllipse(null, ZoneBorderGripPen, pos, SiteGripRadius, SiteGripRadius);
                                    if ((zone.IsRightSiteSelected && zone.IsWebZone) || zone.IsRightOnlySiteSelected)
                                    {
                                        if (zone.IsMouseDown)
                                        {
                                            dc.DrawEllipse(null, ZoneBorderGripDragPen, pos, DragGripInnerRadius, DragGripInnerRadius);
                                            dc.DrawEllipse(null, ZoneBorderGripDragPen, pos, DragGripOuterRadius, DragGripOuterRadius);
                                        }
                                    }
                                }
                            }
                            // Lane zones also get top and bottom edges with middle grips and four
                            // corner grips. A drag ring marks the corner held while the mouse is
                            // down.
                            if (!zone.IsWebZone)
                            {
                                var avgMiddle = (currentZoneBottom.X + nextZoneBottom.X) / 2;
                                dc.DrawLine(ZoneBorderPen, currentZoneTop, nextZoneTop);
                                if (zone.IsSelected)
                                {
                                    var pos = new Point(avgMiddle, currentZoneTop.Y);
                                    dc.DrawEllipse(null, ZoneBorderGripPen, pos, SiteGripRadius, SiteGripRadius);
                                    if (zone.IsTopOnlySiteSelected && zone.IsMouseDown)
                                    {
                                          dc.DrawEllipse(null, ZoneBorderGripDragPen, pos, DragGripInnerRadius, DragGripInnerRadius);
                                          dc.DrawEllipse(null, ZoneBorderGripDragPen, pos, DragGripOuterRadius, DragGripOuterRadius);
                                    }
                                }
                                dc.DrawLine(ZoneBorderPen, currentZoneBottom, nextZoneBottom);
                                if (zone.IsSelected)
                                {
                                    var pos = new Point(avgMiddle, currentZoneBottom.Y);
                                    dc.DrawEllipse(null, ZoneBorderGripPen, pos, SiteGripRadius, SiteGripRadius);
                                    if (zone.IsBottomOnlySiteSelected && zone.IsMouseDown)
                                    {
                                        dc.DrawEllipse(null, ZoneBorderGripDragPen, pos, DragGripInnerRadius, DragGripInnerRadius);
                                        dc.DrawEllipse(null, ZoneBorderGripDragPen, pos, DragGripOuterRadius, DragGripOuterRadius);
                                    }
                                }

                                if (zone.IsSelected)
                                {
                                    dc.DrawEllipse(null, ZoneBorderGripPen, nextZoneTop, SiteGripRadius, SiteGripRadius);
                                    dc.DrawEllipse(null, ZoneBorderGripPen, nextZoneBottom, SiteGripRadius, SiteGripRadius);
                                    dc.DrawEllipse(null, ZoneBorderGripPen, currentZoneTop, SiteGripRadius, SiteGripRadius);
                                    dc.DrawEllipse(null, ZoneBorderGripPen, currentZoneBottom, SiteGripRadius, SiteGripRadius);
                                    if (zone.IsMouseDown)
                                    {
                                         if (zone.IsLeftTopEdgeSelected)
                                         {
                                             dc.DrawEllipse(null, ZoneBorderGripDragPen, nextZoneTop, DragGripInnerRadius, DragGripInnerRadius);
                                             dc.DrawEllipse(null, ZoneBorderGripDragPen, nextZoneTop, DragGripOuterRadius, DragGripOuterRadius);
                                         }
                                         else
                                         if (zone.IsLeftBottomEdgeSelected)
                                         {
                                             dc.DrawEllipse(null, ZoneBorderGripDragPen, nextZoneBottom, DragGripInnerRadius, DragGripInnerRadius);
                                             dc.DrawEllipse(null, ZoneBorderGripDragPen, nextZoneBottom, DragGripOuterRadius, DragGripOuterRadius);
                                         }
                                            
                                         else
                                         if (zone.IsRightTopEdgeSelected)
                                         {
                                             dc.DrawEllipse(null, ZoneBorderGripDragPen, currentZoneTop, DragGripInnerRadius, DragGripInnerRadius);
                                             dc.DrawEllipse(null, ZoneBorderGripDragPen, currentZoneTop , DragGripOuterRadius, DragGripOuterRadius);
                                         }
                                            else
                                                if (zone.IsRightBottomEdgeSelected)
                                                {
                                                    dc.DrawEllipse(null, ZoneBorderGripDragPen, currentZoneBottom, DragGripInnerRadius, DragGripInnerRadius);
                                                    dc.DrawEllipse(null, ZoneBorderGripDragPen, currentZoneBottom , DragGripOuterRadius, DragGripOuterRadius);
                                                }
                                    }
                                }
                            }

                            // Fix drawingcontext after render.
                            drawedObjects = 0;
                            sg = new StreamGeometry();
                            ctx = sg.Open();
                        }
                    }
                    // Fix drawingcontext after render.
                    ctx.Close();
                    if (brush != null)
                    {
                        sg.Freeze();
                        dc.DrawGeometry(brush, null, sg);
                    }
                    drawedObjects = 0;
                    sg = new StreamGeometry();
                    ctx = sg.Open();
                }
                #endregion Render wastezones
            }
                // The ignore zone is drawn last, over waste zones. The close and draw after it use
                // the context the ignore zone pass left open.
                RenderIgnoreZone(defectsData, aDrawingInstruments, dc, leftValues, rightValues, logicalToPhysical, ref drawedObjects, ref sg, ref ctx);
                // Fix drawingcontext after render.
                ctx.Close();
                sg.Freeze();
                dc.DrawGeometry(Brushes.Yellow, aDrawingInstruments.SmallSizedDefectPen, sg);
            }
        }

        /// <summary>
        /// Each event in the window becomes a vertical stroke at (position - start) * scale +
        /// shift. Strokes outside 0 to rightSide pixels are dropped. Strokes are batched and drawn
        /// every 101 figures and at the end. sg and ctx are passed by reference, so the caller
        /// receives the fresh open pair.
        /// </summary>
        private static void RenderTrackEvents(double thisMinimum, double thisMaximum, nqWpfDrawingInstruments aDrawingInstruments, DrawingContext dc,
            double leftValues, double rightValues, ref int drawedObjects, double trackY, double trackHalfHeight, double rightSide, ref StreamGeometry sg, ref StreamGeometryContext ctx, 
            double repeatOffset,double logicalToPhysicalDir, double startSiteValues, IEnumerable<LaneError> trackEvents, Pen pen)
        {
            var top = new Point(0, trackY - trackHalfHeight);
            var bottom = new Point(0, trackY + trackHalfHeight);
            foreach (var laneError in trackEvents)
            {
                if (laneError != null)
                {
                    var defectPosition = laneError.DefectPosition;
                    if (defectPosition >= leftValues && defectPosition <= rightValues && defectPosition <= thisMaximum && defectPosition >= thisMinimum)
                    {
                        var draw = (defectPosition - startSiteValues) * logicalToPhysicalDir + repeatOffset;
                        if (draw <= rightSide && draw >= 0)
                        {
                            top.X = bottom.X = draw;
                            ctx.BeginFigure(top, false, false);
                            ctx.LineTo(bottom, true, false);
                            drawedObjects++;
                            if (drawedObjects > 100)
                            {
                                ctx.Close();
                                sg.Freeze();
                                dc.DrawGeometry(null, pen, sg);
                                drawedObjects = 0;
                                sg = new StreamGeometry();
                                ctx = sg.Open();
                            }
                        }
                    }
                }
            }
            // Fix drawingcontext after render.
            if (drawedObjects > 0)
            {
                ctx.Close();
                sg.Freeze();
                dc.DrawGeometry(null, pen, sg);
                drawedObjects = 0;
                sg = new StreamGeometry();
                ctx = sg.Open();
            }
        }

        /// <summary>
        /// Same shape and handles as a lane waste zone, with the ignore brushes, under the ignore
        /// lock. Early returns for a missing zone, a negative Start or a zone outside the window
        /// draw nothing, and the lock statement releases the lock on every exit.
        /// </summary>
        private void RenderIgnoreZone(DefectsData defectsData, nqWpfDrawingInstruments aDrawingInstruments, DrawingContext dc,
           double leftValues, double rightValues, double logicalToPhysical,
           ref int drawedObjects, ref StreamGeometry sg, ref StreamGeometryContext ctx)
        {
            lock (defectsData.Workflow.userIgnoreLock)
            {
                if (defectsData.Workflow.UserIgnoreZone == null)
                    return;
                Brush brush = null;
                var currentZoneTop = default(Point);
                var currentZoneBottom = default(Point);
                var nextZoneTop = default(Point);
                var nextZoneBottom = default(Point);
                var zone = defectsData.Workflow.UserIgnoreZone;
                if (zone == null || zone.Start < 0)
                {
                    return;
                }
                var vEnd = zone.Stop + 1;
                var vStart = zone.Start;
                if (vEnd < leftValues || vStart > rightValues)
                {
                    return;
                }
                if (vStart < leftValues)
                {
                    vStart = leftValues;
                }
                if (vEnd > rightValues)
                {
                    vEnd = rightValues;
                }

                var xStart = (ConfigurationProvider.RollDirection == RollDirection.LeftRight) ?
                    (vEnd - leftValues) * logicalToPhysical :
                    (rightValues - vEnd) * logicalToPhysical;
                var xStop = (ConfigurationProvider.RollDirection == RollDirection.LeftRight) ?
                    (vStart - leftValues) * logicalToPhysical :
                    (rightValues - vStart) * logicalToPhysical;

                double top;
                double down;
                GetUserZoneTopDown(ConfigurationProvider, zone, out top, out down);
                top += zone.TopDrawingY;
                down += zone.BottomDrawingY;
                currentZoneTop.Y = top;
                currentZoneTop.X = xStart;
                currentZoneBottom.Y = down;
                currentZoneBottom.X = xStart;

                nextZoneTop.Y = top;
                nextZoneTop.X = xStop;
                nextZoneBottom.Y = down;
                nextZoneBottom.X = xStop;
            
                ctx.BeginFigure(currentZoneTop, true, true);
                ctx.LineTo(nextZoneTop, false, false);
                ctx.LineTo(nextZoneBottom, false, false);
                ctx.LineTo(currentZoneBottom, false, false);

                brush = zone.IsSelected
                            ? aDrawingInstruments.userIgnoreZoneSelectedBrush
                            : aDrawingInstruments.userIgnoreZoneBrush;

                // Fix drawingcontext after render.
                ctx.Close();
                sg.Freeze();
                dc.DrawGeometry(brush, null, sg);

                double middleY = (currentZoneTop.Y + currentZoneBottom.Y) / 2;
                if (zone.Start >= leftValues)
                {
                    dc.DrawLine(ZoneBorderPen, nextZoneTop, nextZoneBottom);
                    if (zone.IsSelected)
                    {
                        var pos = new Point(nextZoneBottom.X, middleY);
                        dc.DrawEllipse(null, ZoneBorderGripPen, pos, SiteGripRadius, SiteGripRadius);
                        if (zone.IsLeftOnlySiteSelected && zone.IsMouseDown)
                        {
                            dc.DrawEllipse(null, ZoneBorderGripDragPen, pos, DragGripInnerRadius, DragGripInnerRadius);
                            dc.DrawEllipse(null, ZoneBorderGripDragPen, pos, DragGripOuterRadius, DragGripOuterRadius);
                        }
                    }
                }
                if (zone.Stop <= rightValues)
                {
                    dc.DrawLine(ZoneBorderPen, currentZoneTop, currentZoneBottom);
                    if (zone.IsSelected)
                    {
                        var pos = new Point(currentZoneBottom.X, middleY);
                        dc.DrawEllipse(null, ZoneBorderGripPen, pos, SiteGripRadius, SiteGripRadius);
                        if (zone.IsRightOnlySiteSelected && zone.IsMouseDown)
                        {
                            dc.DrawEllipse(null, ZoneBorderGripDragPen, pos, DragGripInnerRadius, DragGripInnerRadius);
                            dc.DrawEllipse(null, ZoneBorderGripDragPen, pos, DragGripOuterRadius, DragGripOuterRadius);
                        }
                    }
                }
                var avgMiddle = (currentZoneBottom.X + nextZoneBottom.X) / 2;
                dc.DrawLine(ZoneBorderPen, currentZoneTop, nextZoneTop);
                if (zone.IsSelected)
                {
                    var pos = new Point(avgMiddle, currentZoneTop.Y);
                    dc.DrawEllipse(null, ZoneBorderGripPen, pos, SiteGripRadius, SiteGripRadius);
                    if (zone.IsTopOnlySiteSelected && zone.IsMouseDown)
                    {
                        dc.DrawEllipse(null, ZoneBorderGripDragPen, pos, DragGripInnerRadius, DragGripInnerRadius);
                        dc.DrawEllipse(null, ZoneBorderGripDragPen, pos, DragGripOuterRadius, DragGripOuterRadius);
                    }
                }
                dc.DrawLine(ZoneBorderPen, currentZoneBottom, nextZoneBottom);
                if (zone.IsSelected)
                {
                    var pos = new Point(avgMiddle, currentZoneBottom.Y);
                    dc.DrawEllipse(null, ZoneBorderGripPen, pos, SiteGripRadius, SiteGripRadius);
                    if (zone.IsBottomOnlySiteSelected && zone.IsMouseDown)
                    {
                        dc.DrawEllipse(null, ZoneBorderGripDragPen, pos, DragGripInnerRadius, DragGripInnerRadius);
                        dc.DrawEllipse(null, ZoneBorderGripDragPen, pos, DragGripOuterRadius, DragGripOuterRadius);
                    }
                }

                if (zone.IsSelected)
                {
                    dc.DrawEllipse(null, ZoneBorderGripPen, nextZoneTop, SiteGripRadius, SiteGripRadius);
                    dc.DrawEllipse(null, ZoneBorderGripPen, nextZoneBottom, SiteGripRadius, SiteGripRadius);
                    dc.DrawEllipse(null, ZoneBorderGripPen, currentZoneTop, SiteGripRadius, SiteGripRadius);
                    dc.DrawEllipse(null, ZoneBorderGripPen, currentZoneBottom, SiteGripRadius, SiteGripRadius);
                    if (zone.IsMouseDown)
                    {
                        if (zone.IsLeftTopEdgeSelected)
                        {
                            dc.DrawEllipse(null, ZoneBorderGripDragPen, nextZoneTop, DragGripInnerRadius, DragGripInnerRadius);
                            dc.DrawEllipse(null, ZoneBorderGripDragPen, nextZoneTop, DragGripOuterRadius, DragGripOuterRadius);
                        }
                        else
                            if (zone.IsLeftBottomEdgeSelected)
                            {
                                dc.DrawEllipse(null, ZoneBorderGripDragPen, nextZoneBottom, DragGripInnerRadius, DragGripInnerRadius);
                                dc.DrawEllipse(null, ZoneBorderGripDragPen, nextZoneBottom, DragGripOuterRadius, DragGripOuterRadius);
                            }

                            else
                                if (zone.IsRightTopEdgeSelected)
                                {
                                    dc.DrawEllipse(null, ZoneBorderGripDragPen, currentZoneTop, DragGripInnerRadius, DragGripInnerRadius);
                                    dc.DrawEllipse(null, ZoneBorderGripDragPen, currentZoneTop, DragGripOuterRadius, DragGripOuterRadius);
                                }
                                else
                                    if (zone.IsRightBottomEdgeSelected)
                                    {
                                        dc.DrawEllipse(null, ZoneBorderGripDragPen, currentZoneBottom, DragGripInnerRadius, DragGripInnerRadius);
                                        dc.DrawEllipse(null, ZoneBorderGripDragPen, currentZoneBottom, DragGripOuterRadius, DragGripOuterRadius);
                                    }
                    }
                }

                // Fix drawingcontext after render.
                drawedObjects = 0;
                sg = new StreamGeometry();
                ctx = sg.Open();
                ctx.Close();
                if (brush != null)
                {
                    sg.Freeze();
                    dc.DrawGeometry(brush, null, sg);
                }
                drawedObjects = 0;
                sg = new StreamGeometry();
                ctx = sg.Open();
            }
        }

        /// <summary>
        /// Draws defect strokes for one lane and returns how many were drawn. Accepted defects are
        /// skipped unless renderAccepted is set, and so are defects left of the window. The loop
        /// stops at the first defect whose next repeat passes the window or Maximum, so it expects
        /// the list in ascending position order. Batches are flushed every 101 strokes.
        /// </summary>
        private static int RenderDefects(DrawingContext dc, double thisMaximum, double leftValues,
            double rightValues, double laneY, double halfHeight,
            double logicalToPhysicalDir, double startSiteValues, double repeatOffset,
            ref StreamGeometry sg, ref StreamGeometryContext ctx,
            Pen usedDefectPen, IList<LaneError> laneDefects, bool renderAccepted = false)
        {
            var drawedObjects = 0;
            var decrementedObjects = 0;
            double repeat;
            var top = new Point(0, laneY - halfHeight);
            var bottom = new Point(0, laneY + halfHeight);
            for (int m = laneDefects.Count, n = 0; n < m; n++)
            {
                var laneError = laneDefects[n];
                if (laneError != null)
                {
                    if(!renderAccepted && laneError.Accepted)
                    {
                        continue;
                    }
                    var currentRepeat = laneError.DefectPosition;
                    if(currentRepeat < leftValues)
                    {
                        continue;
                    }

                    if (currentRepeat + 1 > rightValues || currentRepeat + 1 > thisMaximum)
                    {
                        break;
                    }
                    if (currentRepeat >= leftValues && currentRepeat <= rightValues)
                    {
                        repeat = (currentRepeat - startSiteValues) * logicalToPhysicalDir + repeatOffset;
                        top.X = bottom.X = repeat;
                        ctx.BeginFigure(top, false, false);
                        ctx.LineTo(bottom, true, false);
                        drawedObjects++;
                        if (drawedObjects > 100)
                        {
                            ctx.Close();
                            sg.Freeze();
                            dc.DrawGeometry(null, usedDefectPen, sg);
                            decrementedObjects += drawedObjects;
                            drawedObjects = 0;
                            sg = new StreamGeometry();
                            ctx = sg.Open();
                        }
                    }
                }
            }
            // Fix drawingcontext after render.
            if (drawedObjects > 0)
            {
                ctx.Close();
                sg.Freeze();
                dc.DrawGeometry(null, usedDefectPen, sg);
                decrementedObjects += drawedObjects;
                sg = new StreamGeometry();
                ctx = sg.Open();
            }
            return decrementedObjects;
        }

        /// <summary>
        /// Gives a lane span's pixel top and bottom. A lane center is base + (height + space) *
        /// lane, negated for DownUp, where the lane ends swap so top stays the upper edge. Half a
        /// lane and half a gap are added on each side. Example: lanes 1..2, lanesStart 40, height
        /// 10, space 4 give centers 54 and 68, so top 47 and bottom 75.
        /// </summary>
        protected static void GetUserZoneTopDown(IWpfRollMapControlConfiguration ConfigurationProvider, nqUserZone zone,
            out double top, out double down)
        {
            var y = ConfigurationProvider.LaneHeight / 2;
            var gapY = ConfigurationProvider.LaneSpace / 2;
            var laneYCoord = (ConfigurationProvider.LaneArrangement == LaneArrangement.UpDown) ? ConfigurationProvider.lanesStart : ConfigurationProvider.lanesStop;
            double laneY1 = ConfigurationProvider.LaneHeight;
            double laneY2 = ConfigurationProvider.LaneSpace;
            int laneStart = (ConfigurationProvider.LaneArrangement == LaneArrangement.DownUp) ? zone.LaneStop : zone.LaneStart;
            int laneStop = (ConfigurationProvider.LaneArrangement == LaneArrangement.DownUp) ? zone.LaneStart : zone.LaneStop;
            double yCoordStart = (laneStart > 0) ? laneYCoord + (laneY1 + laneY2) * (((ConfigurationProvider.LaneArrangement == LaneArrangement.DownUp) ? -1 : 1) * laneStart) : laneYCoord;
            double yCoordStop = (laneStop > 0) ? laneYCoord + (laneY1 + laneY2) * (((ConfigurationProvider.LaneArrangement == LaneArrangement.DownUp) ? -1 : 1) * laneStop) : laneYCoord;
            top = yCoordStart - y;
            down = yCoordStop + y;
            top = top - gapY;
            down = down + gapY;
        }

        /// <summary>
        /// Used when no defect data exists: it draws one line per active lane and per extra track,
        /// stepping rows like the other layout code.
        /// </summary>
        protected void RenderTracksOnly(IWpfRollMapControlConfiguration ConfigurationProvider,
            nqWpfDrawingInstruments aDrawingInstruments, DrawingContext dc, double renderingWidth)
        {
            var top = new Point(0, 0);
            var bottom = new Point(0, 0);
            var topZone = new Point(0, 0);
            var bottomZone = new Point(0, 0);

            var sg = new StreamGeometry();
            var ctx = sg.Open();

            var y = ConfigurationProvider.LaneHeight / 2;
            var laneY = (ConfigurationProvider.LaneArrangement == LaneArrangement.UpDown)
                ? ConfigurationProvider.lanesStart
                : ConfigurationProvider.lanesStop;
            var laneYShift = (ConfigurationProvider.LaneArrangement == LaneArrangement.UpDown)
                ? ConfigurationProvider.LaneHeight
                : -ConfigurationProvider.LaneHeight;
            var laneSpace = (ConfigurationProvider.LaneArrangement == LaneArrangement.UpDown)
                ? ConfigurationProvider.LaneSpace
                : -ConfigurationProvider.LaneSpace;
            for (var lane = 0; lane < ConfigurationProvider.ActiveLanes; lane++)
            {
                var curLanePen = aDrawingInstruments.lanePen;
                dc.DrawLine(curLanePen, new Point(0, laneY),
                            new Point(renderingWidth, laneY));

                bottom.Y = laneY - y;
                top.Y = laneY + y;
                topZone.Y = laneY;
                bottomZone.Y = laneY;
                laneY += laneYShift;
                laneY += laneSpace;
            }
            double rail = (ConfigurationProvider.LaneArrangement == LaneArrangement.UpDown) ? ConfigurationProvider.tracksStart : ConfigurationProvider.tracksStop;
            double railShift = (ConfigurationProvider.LaneArrangement == LaneArrangement.UpDown)
                ? ConfigurationProvider.TrackHeight
                : -ConfigurationProvider.TrackHeight;
            double railSpace = (ConfigurationProvider.LaneArrangement == LaneArrangement.UpDown)
                ? ConfigurationProvider.TrackSpace
                : -ConfigurationProvider.TrackSpace;
            for (var track = 0; track < ConfigurationProvider.ExtraTracks; track++)
            {
                Pen curLanePen = aDrawingInstruments.trackPen;
                dc.DrawLine(curLanePen, new Point(0, rail),
                            new Point(renderingWidth, rail));
                rail += railShift;
                rail += railSpace;
            }

            ctx.Close();
            sg.Freeze();
            dc.DrawGeometry(Brushes.Yellow, aDrawingInstruments.SmallSizedDefectPen, sg);
        }

        /// <summary>
        /// Cloned because the shared Brushes.Brown is frozen and its opacity can't be changed. The
        /// clone is frozen again so it can be used across threads.
        /// </summary>
        private static Brush createOffOnBrush()
        {
            var b = System.Windows.Media.Brushes.Brown.Clone();
            b.Opacity = 0.25;
            b.Freeze();
            return b;
        }

        /// <summary>
        /// True once any selection has stored a position of 0 or more.
        /// </summary>
        public bool IsDefectSelected => m_SelectedDefectPosition >= 0;
        protected internal double SelectedDefectPosition
        {
            get { return m_SelectedDefectPosition; }
            set { m_SelectedDefectPosition = value; }
        }

        protected internal int SelectedLaneNumber
        {
            get { return m_SelectedLaneNumber; }
            set { m_SelectedLaneNumber = value; }
        }

        /// <summary>
        /// VirtualX that would put the selected defect in the middle of the view. Example:
        /// LeftRight with position 500, width 800 and size 10 shows 80 repeats, so 500 - 40 = 460.
        /// RightLeft measures from Maximum: with 12000 it gives 12000 - 500 - 40 = 11460.
        /// </summary>
        public double GetSelectedScaleOffset()
        {
            if (ConfigurationProvider.RollDirection == RollDirection.LeftRight)
            {
                return m_SelectedDefectPosition - VirtualWidth / currentDefectSize / 2;
            }
            else
            {
                return ParentAsControlState.Maximum - m_SelectedDefectPosition - VirtualWidth / currentDefectSize / 2;
            }
        }

        /// <summary>
        /// Must run before the element renders or handles input, since Minimum, Maximum and the
        /// defect data come through this object.
        /// </summary>
        protected internal void SetParentAsControlState(IWpfRollMapControlState aParentAsControlState)
        {
            ParentAsControlState = aParentAsControlState;
        }

        #region Internal members
        /// <summary>
        /// Set once in OnInitialized, from the nearest ancestor that implements the interface.
        /// </summary>
        public IWpfRollMapControlConfiguration ConfigurationProvider
        {
            get; private set;
        }

        #endregion Internal members

        /// <summary>
        /// Looked up through the settings service on every access, so tick labels follow changes to
        /// these settings without a restart.
        /// </summary>
        private IRollLengthVisualizingSettings m_RollLengthVisualizing
        {
            get
            {
                var settingsService = ServiceExtensions.Services[ServiceType.Settings] as ISettingsService;
                return settingsService[SettingsType.RollLengthVisualizing] as IRollLengthVisualizingSettings;
            }
        }

        private IUserIOConversionService m_UserIO
        {
            get
            {
                return ServiceExtensions.Services[ServiceType.UserIOConversion] as IUserIOConversionService;
            }
        }

        private delegate void BitmapThreadDelegate(RenderTargetBitmap bitmap);

        private delegate void CommitVisualEventHandler(DrawingContext context);

        /// <summary>
        /// Mouse moves pass focus and button events pass click; only click leads to selection.
        /// </summary>
        private enum nqTickBarUserAction
        {
            focus = 0,
            click = 1,
        }
    }
}
