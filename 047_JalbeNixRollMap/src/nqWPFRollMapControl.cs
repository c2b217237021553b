/*
 * Displays a scrollable, zoomable map of defects: roll position runs horizontally, and lanes plus
 * extra tracks are stacked vertically inside a tick bar with a horizontal scroll bar. Property
 * setters store layout and color settings and raise change events so the drawing parts can
 * rebuild. Data updates enter through NotifyUpdate, which queues them on a worker. The worker
 * replays them on the dispatcher thread, copying Position, Minimum and Maximum and scrolling the
 * view unless it is frozen. Mouse input on the tick bar goes to three selection canvases (zoom,
 * waste, ignore) or resizes an already selected user zone. Pixel selections are turned into roll
 * positions, clamped and snapped through defectsData before zone events are raised.
 */
#region

using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using AuxiliaryFunctions;
using NLog;
using JalbeNix.RollMap.UI.LaneState;
using JalbeNix.ServiceRegistry;
using JalbeNix.Utils;
using RemotableObjects.WcfClient;
using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.QLink;
using TubeContracts.Rollmap;
using TubeSystem.Objects;
using TubeSystem.Objects.RollMap;
using TubeSystem.Workflow.NetCounters;
using TubeWpfControls;

#endregion

namespace JalbeNix.RollMap {
    public partial class nqWPFRollMapControl : ContentControl, INotifyPropertyChanged, IWpfRollMapControlConfiguration, IWpfRollMapPropertyChanged, IWpfRollMapControlState, IDefectsPresenter {
        /// <summary>
        /// Side length of one checker square, passed to the lane brush factories in OnInitialized.
        /// For the disabled brush, the repeating tile is twice this size in each direction.
        /// </summary>
        protected static internal double CheckerSize = 3;
        protected static internal double RadiusSize = 8;

        private static Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Layout ratios and limits used by DistributeRollMapLanesAndSpaces and mTrackHeight. A
        /// space is half a lane height, a track is exactly as tall as a lane, and lane height is
        /// clamped to the range 3 to 25. With less than 25 units of free height, the layout is left
        /// unchanged.
        /// </summary>
        private const double RollMapSpaceToLaneRatio = 0.5;
        private const double RollMapTrackToLaneRatio = 1d;
        private const double RollMapMinLaneHeight = 3d;
        private const double RollMapMaxLaneHeight = 25d;

        #region IRollMapDefectsSettings implementation

        /// <summary>
        /// Backs ScaleTextFontSize. The setter raises FontChanged only when the size actually
        /// differs, so assigning the same value twice redraws nothing.
        /// </summary>
        private double mScaleTextFontSize = 10;

        public double ScaleTextFontSize {
            get { return mScaleTextFontSize; }
            set {
                if (value != mScaleTextFontSize) {
                    mScaleTextFontSize = value;
                    FontChanged();
                }
            }
        }

        /// <summary>
        /// Backs ScaleTextFontFamily. The setter compares by reference, so assigning an equal but
        /// separate FontFamily instance still raises FontChanged.
        /// </summary>
        private FontFamily mScaleTextFontFamily = new FontFamily("Courier New Standard");

        public FontFamily ScaleTextFontFamily {
            get { return mScaleTextFontFamily;}
            set {
                if (!ReferenceEquals(value, mScaleTextFontFamily)) {
                    mScaleTextFontFamily = value;
                    FontChanged();
                }
            }
        }

        /// <summary>
        /// Style, weight and stretch of the scale text are fixed at their Normal values and have no
        /// setters. Only the size and family of that text can change at run time.
        /// </summary>
        private readonly FontStyle mScaleTextFontStyle = FontStyles.Normal;

        public FontStyle ScaleTextFontStyle {
            get { return mScaleTextFontStyle; }
        }

        private readonly FontWeight mScaleTextFontWeight = FontWeights.Normal;

        public FontWeight ScaleTextFontWeight {
            get { return mScaleTextFontWeight; }
        }

        private readonly FontStretch mScaleTextFontStretch = FontStretches.Normal;

        public FontStretch ScaleTextFontStretch {
            get { return mScaleTextFontStretch; }
        }

        /// <summary>
        /// Pixel limits for defect visuals, each announced as a non-size change by its setter.
        /// MaxDefectVisualWidth caps the zoom chosen in ZoomSelectionCanvas_RegionDefined. The
        /// constructor overwrites MinDefectVisualWidth from the roll map settings.
        /// </summary>
        protected int mMaxDefectVisualWidth = 50;
        protected int mMinDefectVisualWidth = 15;
        protected int mMaxDefectVirtualWidth = 50;
        protected int mMinDefectVirtualWidth = 15;
        protected RollDirection mRollDirection;
        protected bool mBookmarksVisibility;
        /// <summary>
        /// Number of lanes. It sets where the last lane sits (lanesStop), the lane numbering, and
        /// the lane range 0 to ActiveLanes-1 used for web-wide zones.
        /// </summary>
        protected int mActiveLanes;
        private bool m_InvertedRoll;
        protected LaneArrangement mLaneArrangement;
        /// <summary>
        /// Count of tracks drawn below the lanes. When it is zero, bottomTextOffset is measured
        /// from the last lane instead of the last track.
        /// </summary>
        protected int mExtraTracks;
        protected int mReservedChars;
        protected int mMinChars;
        /// <summary>
        /// Default track labels. The TrackNames setter replaces the array without raising any
        /// event.
        /// </summary>
        private string[] mTrackNames = new[] {"M", "E", "A"};
        /// <summary>
        /// Defaults for lane height, waste marker height and spacing.
        /// DistributeRollMapLanesAndSpaces replaces the height and spacing once it runs with enough
        /// room.
        /// </summary>
        protected double mLaneHeight = 10;
        protected double mLaneWasteHeight = 6;
        protected double mLaneSpace = 10;
        /// <summary>
        /// Same rule as the public TrackSpace getter. Until TrackSpace is assigned, the track space
        /// is twice the lane space (lane space 10 gives 20). After the first assignment, the stored
        /// value is used from then on. DistributeRollMapLanesAndSpaces assigns it equal to the lane
        /// space.
        /// </summary>
        private double mTrackSpace
        {
            get
            {
                if (TrackSpaceOverride) return mmTrackSpace;
                return mLaneSpace *2;
            }
        }

        /// <summary>
        /// Gap between tracks and before the first track. Setting it latches TrackSpaceOverride
        /// permanently, and no event or layout invalidation is raised.
        /// </summary>
        public double TrackSpace
        {
            get
            {
                if (TrackSpaceOverride)
                {
                    return mmTrackSpace;
                }
                return mLaneSpace * 2;
            }
            set
            {
                this.TrackSpaceOverride = true;
                this.mmTrackSpace = value;
            } 
        }

        private bool TrackSpaceOverride;
        private double mmTrackSpace;

        protected double mTickTextSpace = 50;
        protected double mInnerMargin;
        protected Brush mFill;

        protected Brush m_SmallDefectBrush;
        protected Brush m_MediumDefectBrush;
        protected Brush m_LargeDefectBrush;
        protected Brush mAcceptedDefectBrush;
        /// <summary>
        /// Half of the accepted-defect marker height. It is kept in step by the
        /// AcceptedDefectHeight setter, the only code here that writes it.
        /// </summary>
        protected double mAcceptedDefectHeightHalf = 4;
        protected double mAcceptedDefectHeight = 4;
        protected Brush m_MeasurementDefectBrush;
        protected Brush m_DeltaEDefectBrush;
        protected Brush m_BarcodeDefectBrush;
        protected Brush m_OCRDefectBrush;

        /// <summary>
        /// Height of the marker that shows where inspection is off in a lane. Changing it raises
        /// LaneOffBrushChanged.
        /// </summary>
        protected double mLaneOffHeight = 5;
        protected Brush mLaneWasteBrush;
        protected Brush mLaneOffBrush;

        protected Brush mSelectedDefectBrush;
        protected Pen mSelectedDefectPen;


        protected Brush mLaneBrush;
        protected Brush mLaneDisabledBrush;
        protected Brush mLaneSelectedBrush;
        protected Brush mLaneDisabledSelectedBrush;

        protected Brush mTrackBrush;
        protected Color mInspectionOffColor;

        protected Color mUserWasteColor;
        protected Color mUserWasteCutOutColor;
        protected Color mUserWasteSelectedColor;

        /// <summary>
        /// Only stored here, but it counts towards IsDraggingSelectionEnabled together with the
        /// three canvas drag flags.
        /// </summary>
        private bool isDraggingLaneEnabled;

        /// <summary>
        /// The mouse points that drive zone resizing. The last point is set on mouse down and
        /// advanced after each resize step, so every step applies only the movement since the
        /// previous one.
        /// </summary>
        private Point _mouseLastPoint;
        private Point _mouseCurrentPoint;
        /// <summary>
        /// The user waste or ignore zone being resized by the current drag. It is picked on the
        /// first move with the left button down and cleared when the drag is finalized on mouse up.
        /// </summary>
        private nqUserZone _changingZone;

        /// <summary>
        /// Set on every processed update in InternalNotifyUpdate and null before the first one. The
        /// zone resize and selection code below reads it, so those paths expect an update to have
        /// arrived.
        /// </summary>
        public DefectsData defectsData;

        #endregion IRollMapDefectsSettings implementation

        #region EventHandler

        /// <summary>
        /// Fires event that the color of a point (ring marker) has changed.
        /// </summary>
        public event Action<DefectPenType> DefectBrushChanged = delegate { };

        /// <summary>
        /// Fires event that the color of the lane waste has changed.
        /// </summary>
        public event Action LaneWasteBrushChanged = delegate { };

        /// <summary>
        /// Fires event that the color of the lanes where the inspection is off has changed.
        /// </summary>
        public event Action LaneOffBrushChanged = delegate { };

        /// <summary>
        /// Fires event that the color of the lane itself has changed.
        /// </summary>
        public event Action LaneBrushChanged = delegate { };

        /// <summary>
        /// Fires event that the color of the lane itself has changed.
        /// </summary>
        public event Action LaneDisabledBrushChanged = delegate { };

        /// <summary>
        /// Fires event that the color of the selection on a lane itself has changed.
        /// </summary>
        public event Action LaneSelectedBrushChanged = delegate { };

        /// <summary>
        /// Fires event that the color of the selection on a disabled lane has changed.
        /// </summary>
        public event Action LaneDisabledSelectedBrushChanged = delegate { };

        /// <summary>
        /// Fires event that the color of a track has changed.
        /// </summary>
        public event Action TrackBrushChanged = delegate { };


        /// <summary>
        /// Fires event that the color of the inspectionOff region has changed in the lane.
        /// </summary>
        public event Action InspectionOffColorChanged = delegate { };

        /// <summary>
        /// Fires event that the color of the user waste zones has changed.
        /// </summary>
        public event Action UserWasteColorChanged = delegate { };

        /// <summary>
        /// Fires event that the color of the user waste zones has changed.
        /// </summary>
        public event Action UserWasteSelectedColorChanged = delegate { };

        /// <summary>
        /// Fires event that the font has changed.
        /// </summary>
        public event Action FontChanged = delegate { };

        /// <summary>
        /// Like every event in this class, it starts with an empty delegate, so it can be raised
        /// without a null check even when nobody has subscribed.
        /// </summary>
        public event Action SelectedDefectBrushChanged = delegate { };

        public event Action SelectedDefectPenChanged = delegate { };

        public event Action SelectedEventBrushChanged = delegate { };

        /// <summary>
        /// Raised from tickBar event clicks, but not while a zoom or waste selection rectangle is
        /// being dragged.
        /// </summary>
        public event Action<SelectedDefect> EventClicked = delegate { };

        /// <summary>
        /// Forwarded from tickBar and from both lane number strips, carrying the newly selected and
        /// the unselected lane.
        /// </summary>
        public event Action<int, int> LaneClicked = delegate { };

        public event Action Released = delegate { };

        /// <summary>
        /// The flag tells listeners whether the change affects the control's size (true) or only
        /// its appearance (false).
        /// </summary>
        public event Action<bool> RollMapPropertyChanged = delegate { };

        /// <summary>
        /// Forwarded from tickBar's own FreezeChanged, along with a PropertyChanged for IsFrozen.
        /// </summary>
        public event FreezeChangedEventHandler FreezeChanged = delegate { };

        /// <summary>
        /// Forwarded from LanesState, and only while the control is loaded.
        /// </summary>
        public event LaneStateChangedDelegate LaneStateChanged = delegate { };

        /// <summary>
        /// Raised from tickBar defect clicks, but not while a zoom or waste selection rectangle is
        /// being dragged.
        /// </summary>
        public event Action<SelectedDefect> DefectClicked = delegate { };

        #endregion

        #region IRollMapComponent (data)

        /// <summary>
        /// Distance behind Position that Retrospect keeps in view. Negative assignments are stored
        /// as 0.
        /// </summary>
        private double retrospectValue = 10;

        private double RetrospectValue {
            get { return retrospectValue; }
            set {
                if (value < 0) retrospectValue = 0;
                else retrospectValue = value;
            }
        }

        /// <summary>
        /// Extra room that Retrospect adds to Maximum. Negative assignments are stored as 0.
        /// Retrospect subtracts the old reserve before adding the new one, so reserves never pile
        /// up.
        /// </summary>
        private double retrospectReserve = 10;

        private double RetrospectReserve {
            get { return retrospectReserve; }
            set {
                if (value < 0) retrospectReserve = 0;
                else retrospectReserve = value;
            }
        }

        /// <summary>
        /// Share of the visible width that ScrollToCurrent leaves ahead of the current position.
        /// The default is 0.05.
        /// </summary>
        private double retrospectRatio = 5.0 / 100.0;

        /// <summary>
        /// Specifies retrospect value as ratio on screen. Default is 5% (5/100).
        /// </summary>
        public double RetrospectRatio {
            get { return retrospectRatio; }
            // Values strictly between 0 and 1 are taken as a ratio, and anything else is read as a
            // percentage. For example, 5 becomes 0.05, 0.2 stays 0.2, 1 becomes 0.01 and 0 stays
            // 0.
            set {
                if (value < 1 && value > 0) retrospectRatio = value;
                else retrospectRatio = value / 100.0;
            }
        }


        #endregion

        #region RollMapComponent (functions)

        /// <summary>
        /// Re-places the selected defect visual and raises a non-size change. Unlike RollDirection,
        /// it raises no PropertyChanged.
        /// </summary>
        public LaneArrangement LaneArrangement {
            get { return mLaneArrangement; }
            set {
                if (value != mLaneArrangement) {
                    mLaneArrangement = value;
                    tickBar.ReplaceSelectedDefectVisual(false);
                    RollMapPropertyChanged(false);
                }
            }
        }

        /// <summary>
        /// Changes every pixel-to-position mapping below. LeftRight uses the scroller value as
        /// VirtualX directly, while the other direction mirrors it against hScroller.Maximum. The
        /// selected defect visual is re-placed to match.
        /// </summary>
        public RollDirection RollDirection {
            get { return mRollDirection; }
            set {
                if (value != mRollDirection) {
                    mRollDirection = value;
                    tickBar.ReplaceSelectedDefectVisual(false);
                    RollMapPropertyChanged(false);
                    NotifyPropertyChanged("RollDirection");
                }
            }
        }

        /// <summary>
        /// Must run on the UI thread. Other threads re-enter the setter through a synchronous
        /// Dispatcher.Invoke and block until it finishes. On the UI thread it stores the count,
        /// invalidates layout, redistributes lane heights for MaxHeight, announces a size change,
        /// and then renumbers both lane strips.
        /// </summary>
        public int ActiveLanes {
            get { return mActiveLanes; }
            set {
                if (value != mActiveLanes) {
                    if (this.Dispatcher.CheckAccess()) {
                        mActiveLanes = value;
                        InvalidateMeasure();
                        InvalidateArrange();
                        DistributeRollMapLanesAndSpaces(MaxHeight);
                        RollMapPropertyChanged(true);
                        UpdateLaneNumbers(value);
                    } else
                        Dispatcher.Invoke(DispatcherPriority.Normal, ((Action) (() => ActiveLanes = value)));
                }
            }
        }

        /// <summary>
        /// Both lane number strips get the same lane ids for the given count, ordered according to
        /// InvertedRoll.
        /// </summary>
        private void UpdateLaneNumbers(int activeLanes) {
            laneNumbers.UpdateLaneIDs(activeLanes, InvertedRoll);
            laneNumbers2.UpdateLaneIDs(activeLanes, InvertedRoll);
        }

        /// <summary>
        /// Follows the same thread and relayout pattern as ActiveLanes, but without renumbering
        /// lanes.
        /// </summary>
        public int ExtraTracks {
            get { return mExtraTracks; }
            set {
                if (value != mExtraTracks) {
                    if (this.Dispatcher.CheckAccess()) {
                        mExtraTracks = value;
                        InvalidateMeasure();
                        InvalidateArrange();
                        DistributeRollMapLanesAndSpaces(MaxHeight);
                        RollMapPropertyChanged(true);
                    } else
                        Dispatcher.Invoke(DispatcherPriority.Normal, ((Action) (() => ExtraTracks = value)));
                }
            }
        }

        /// <summary>
        /// Only stored and announced as a size-affecting change.
        /// </summary>
        public int ReservedChars {
            get { return mReservedChars; }
            set {
                if (value != mReservedChars) {
                    mReservedChars = value;
                    RollMapPropertyChanged(true);
                }
            }
        }

        public int MaxDefectVisualWidth {
            get { return mMaxDefectVisualWidth; }
            set {
                if (value != mMaxDefectVisualWidth) {
                    mMaxDefectVisualWidth = value;
                    RollMapPropertyChanged(false);
                }
            }
        }

        public int MinDefectVisualWidth {
            get { return mMinDefectVisualWidth; }
            set {
                if (value != mMinDefectVisualWidth) {
                    mMinDefectVisualWidth = value;
                    RollMapPropertyChanged(false);
                }
            }
        }

        public int MaxDefectVirtualWidth {
            get { return mMaxDefectVirtualWidth; }
            set {
                if (value != mMaxDefectVirtualWidth) {
                    mMaxDefectVirtualWidth = value;
                    RollMapPropertyChanged(false);
                }
            }
        }

        public int MinDefectVirtualWidth {
            get { return mMinDefectVirtualWidth; }
            set {
                if (value != mMinDefectVirtualWidth) {
                    mMinDefectVirtualWidth = value;
                    RollMapPropertyChanged(false);
                }
            }
        }

        public int MinChars {
            get { return mMinChars; }
            set {
                if (value != mMinChars) {
                    mMinChars = value;
                    RollMapPropertyChanged(false);
                }
            }
        }

        /// <summary>
        /// Replacing the array raises no event, so a redraw has to come from some other change.
        /// </summary>
        public string[] TrackNames {
            get { return mTrackNames; }
            set { mTrackNames = value; }
        }

        /// <summary>
        /// Tracks are always exactly as tall as lanes. TrackHeight is read-only in effect, because
        /// its setter ignores the value.
        /// </summary>
        private double mTrackHeight {
            get { return mLaneHeight*RollMapTrackToLaneRatio; }
        }

        public double TrackHeight {
            get { return mTrackHeight; }
            set { }
        }

        /// <summary>
        /// Invalidates layout because rollMapHeight depends on the lane height. It raises the lane
        /// and track brush events rather than RollMapPropertyChanged, so listeners rebuild their
        /// lane visuals.
        /// </summary>
        [System.ComponentModel.DefaultValue(10)]
        public double LaneHeight {
            get { return mLaneHeight; }
            set {
                if (value != mLaneHeight) {
                    mLaneHeight = value;
                    InvalidateMeasure();
                    InvalidateArrange();
                    LaneBrushChanged();
                    TrackBrushChanged();
                }
            }
        }

        /// <summary>
        /// Lies half a lane and half a space above the first lane centre. With InnerMargin 10,
        /// LaneSpace 10 and LaneHeight 10: lanesStart is 25 and TickStart is 25 - 5 - 5 = 15.
        /// </summary>
        public double TickStart {
            get { return lanesStart - LaneHeight / 2 - LaneSpace / 2; }
        }

        public double LaneHeightWithSpacing {
            get { return LaneHeight + LaneSpace; }
        }

        /// <summary>
        /// Only raises LaneWasteBrushChanged. Layout is not invalidated.
        /// </summary>
        [System.ComponentModel.DefaultValue(6)]
        public double LaneWasteHeight {
            get { return mLaneWasteHeight; }
            set {
                if (value != mLaneWasteHeight) {
                    mLaneWasteHeight = value;
                    LaneWasteBrushChanged();
                }
            }
        }

        /// <summary>
        /// Changes the vertical layout, so it invalidates measure and arrange and announces a size
        /// change. Until TrackSpace is set explicitly, it also changes the track space.
        /// </summary>
        [System.ComponentModel.DefaultValue(10)]
        public double LaneSpace {
            get { return mLaneSpace; }
            set {
                if (value != mLaneSpace) {
                    mLaneSpace = value;
                    InvalidateMeasure();
                    InvalidateArrange();
                    RollMapPropertyChanged(true);
                }
            }
        }

        [System.ComponentModel.DefaultValue(50)]
        public double TickTextSpace {
            get { return mTickTextSpace; }
            set {
                if (value != mTickTextSpace) {
                    mTickTextSpace = value;
                    RollMapPropertyChanged(true);
                }
            }
        }

        /// <summary>
        /// Space above the first lane and below the last row. OnInitialized sets it to 10 before
        /// any other default.
        /// </summary>
        [System.ComponentModel.DefaultValue(10)]
        public double InnerMargin {
            get { return mInnerMargin; }
            set {
                if (value != mInnerMargin) {
                    mInnerMargin = value;
                    InvalidateMeasure();
                    InvalidateArrange();
                    RollMapPropertyChanged(true);
                }
            }
        }

        /// <summary>
        /// Like every brush and pen setter below, it freezes the new value before announcing it,
        /// which makes the object read-only and usable from other threads. A brush that cannot be
        /// frozen makes Freeze throw. The comparison is by reference.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        Brush IWpfRollMapControlConfiguration.Fill {
            get { return mFill; }
            set {
                if (value != mFill) {
                    mFill = value;
                    if (null != mFill) mFill.Freeze();
                    RollMapPropertyChanged(false);
                }
            }
        }

        /// <summary>
        /// DefectBrushChanged carries the pen type, so listeners can rebuild only the visuals of
        /// that kind of defect. The medium, large, accepted, measurement, DeltaE, barcode and OCR
        /// brushes follow the same pattern.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Brush SmallDefectBrush {
            get { return m_SmallDefectBrush; }
            set {
                if (value != m_SmallDefectBrush) {
                    m_SmallDefectBrush = value;
                    if (null != m_SmallDefectBrush) m_SmallDefectBrush.Freeze();
                    DefectBrushChanged(DefectPenType.Small);
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Brush MediumDefectBrush {
            get { return m_MediumDefectBrush; }
            set {
                if (value != m_MediumDefectBrush) {
                    m_MediumDefectBrush = value;
                    if (null != m_MediumDefectBrush) m_MediumDefectBrush.Freeze();
                    DefectBrushChanged(DefectPenType.Medium);
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Brush LargeDefectBrush {
            get { return m_LargeDefectBrush; }
            set {
                if (value != m_LargeDefectBrush) {
                    m_LargeDefectBrush = value;
                    if (null != m_LargeDefectBrush) m_LargeDefectBrush.Freeze();
                    DefectBrushChanged(DefectPenType.Large);
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Brush AcceptedDefectBrush {
            get { return mAcceptedDefectBrush; }
            set {
                if (value != mAcceptedDefectBrush) {
                    mAcceptedDefectBrush = value;
                    if (null != mAcceptedDefectBrush) mAcceptedDefectBrush.Freeze();
                    DefectBrushChanged(DefectPenType.Accepted);
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Brush MeasurementDefectBrush {
            get { return m_MeasurementDefectBrush; }
            set {
                if (value != m_MeasurementDefectBrush) {
                    m_MeasurementDefectBrush = value;
                    if (null != m_MeasurementDefectBrush) m_MeasurementDefectBrush.Freeze();
                    DefectBrushChanged(DefectPenType.Measurement);
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Brush DeltaEDefectBrush {
            get { return m_DeltaEDefectBrush; }
            set {
                if (value != m_DeltaEDefectBrush) {
                    m_DeltaEDefectBrush = value;
                    if (null != m_DeltaEDefectBrush) m_DeltaEDefectBrush.Freeze();
                    DefectBrushChanged(DefectPenType.DeltaE);
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Brush BarcodeDefectBrush {
            get { return m_BarcodeDefectBrush; }
            set {
                if (value != m_BarcodeDefectBrush) {
                    m_BarcodeDefectBrush = value;
                    if (null != m_BarcodeDefectBrush) m_BarcodeDefectBrush.Freeze();
                    DefectBrushChanged(DefectPenType.Barcode);
                }
            }
        }


        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Brush OCRDefectBrush {
            get { return m_OCRDefectBrush; }
            set {
                if (value != m_OCRDefectBrush) {
                    m_OCRDefectBrush = value;
                    if (null != m_OCRDefectBrush) m_OCRDefectBrush.Freeze();
                    DefectBrushChanged(DefectPenType.OCR);
                }
            }
        }

        /// <summary>
        /// Derived value, updated only by the AcceptedDefectHeight setter.
        /// </summary>
        public double AcceptedDefectHeightHalf {
            get { return mAcceptedDefectHeightHalf; }
        }

        /// <summary>
        /// Also updates the half height (4 gives 2). It raises the accepted-defect brush event
        /// because that marker's size depends on the height.
        /// </summary>
        [System.ComponentModel.DefaultValue(4)]
        public double AcceptedDefectHeight {
            get { return mAcceptedDefectHeight; }
            set {
                if (value != mAcceptedDefectHeight) {
                    mAcceptedDefectHeight = value;
                    mAcceptedDefectHeightHalf = mAcceptedDefectHeight/2;
                    DefectBrushChanged(DefectPenType.Accepted);
                }
            }
        }


        [System.ComponentModel.DefaultValue(5)]
        public double LaneOffHeight {
            get { return mLaneOffHeight; }
            set {
                if (value != mLaneOffHeight) {
                    mLaneOffHeight = value;
                    LaneOffBrushChanged();
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Brush LaneWasteBrush {
            get { return mLaneWasteBrush; }
            set {
                if (value != mLaneWasteBrush) {
                    mLaneWasteBrush = value;
                    if (null != mLaneWasteBrush) mLaneWasteBrush.Freeze();
                    LaneWasteBrushChanged();
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Brush LaneOffBrush {
            get { return mLaneOffBrush; }
            set {
                if (value != mLaneOffBrush) {
                    mLaneOffBrush = value;
                    if (null != mLaneOffBrush) mLaneOffBrush.Freeze();
                    LaneOffBrushChanged();
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Brush SelectedDefectBrush {
            get { return mSelectedDefectBrush; }
            set {
                if (value != mSelectedDefectBrush) {
                    mSelectedDefectBrush = value;
                    if (null != mSelectedDefectBrush) mSelectedDefectBrush.Freeze();
                    SelectedDefectBrushChanged();
                }
            }
        }

        /// <summary>
        /// The selection outline pen is frozen like the brushes and announced through its own
        /// event.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Pen SelectedDefectPen {
            get { return mSelectedDefectPen;}
            set {
                if (value != mSelectedDefectPen) {
                    mSelectedDefectPen = value;
                    if (null != mSelectedDefectPen) mSelectedDefectPen.Freeze();
                    SelectedDefectPenChanged();
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Brush LaneBrush {
            get { return mLaneBrush; }
            set {
                if (value != mLaneBrush) {
                    mLaneBrush = value;
                    if (null != mLaneBrush) mLaneBrush.Freeze();
                    LaneBrushChanged();
                }
            }
        }

        /// <summary>
        /// Each marker call delegates to mMarkers and then invalidates this control, so the change
        /// is drawn on the next render pass. New markers default to a relative position and are
        /// visible.
        /// </summary>
        public void AddMarker(string markerName, double value, Color color, double width, RollMapMarkerRelation relation = RollMapMarkerRelation.Relative, bool visible = true) {
            mMarkers.AddMarker(markerName, value, color, width, relation, visible);
            InvalidateVisual();
        }

        public void SetMarkerPosition(string markerName, double position, bool visible = true) {
            mMarkers.SetPosition(markerName, position, visible);
            InvalidateVisual();
        }

        public void ResetMarker(bool visible, params string[] markers) {
            mMarkers.Reset(visible, markers);
            InvalidateVisual();
        }

        /// <summary>
        /// Read-only lookup, so it triggers no redraw.
        /// </summary>
        public double? GetMarkerValue(string markerName) {
            return mMarkers.GetMarkerValue(markerName);
        }

        public void HideMarker(string markerName) {
            mMarkers.HideMarker(markerName);
            InvalidateVisual();
        }

        public void ShowMarker(string markerName) {
            mMarkers.ShowMarker(markerName);
            InvalidateVisual();
        }

        /// <summary>
        /// Created in the constructor. Its own RollMapPropertyChanged is forwarded by
        /// mMarkers_PropertyChanged, which marshals to the UI thread.
        /// </summary>
        internal protected readonly nqRollMapMarkerCollection mMarkers;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Brush LaneDisabledBrush {
            get { return mLaneDisabledBrush; }
            set {
                if (value != mLaneDisabledBrush) {
                    mLaneDisabledBrush = value;
                    if (null != mLaneDisabledBrush) mLaneDisabledBrush.Freeze();
                    LaneDisabledBrushChanged();
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Brush LaneSelectedBrush {
            get { return mLaneSelectedBrush; }
            set {
                if (value != mLaneSelectedBrush) {
                    mLaneSelectedBrush = value;
                    if (null != mLaneSelectedBrush) mLaneSelectedBrush.Freeze();
                    LaneSelectedBrushChanged();
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Brush LaneDisabledSelectedBrush {
            get { return mLaneDisabledSelectedBrush; }
            set {
                if (value != mLaneDisabledSelectedBrush) {
                    mLaneDisabledSelectedBrush = value;
                    if (null != mLaneDisabledSelectedBrush) mLaneDisabledSelectedBrush.Freeze();
                    LaneDisabledSelectedBrushChanged();
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Brush TrackBrush {
            get { return mTrackBrush; }
            set {
                if (value != mTrackBrush) {
                    mTrackBrush = value;
                    if (null != mTrackBrush) mTrackBrush.Freeze();
                    TrackBrushChanged();
                }
            }
        }

        /// <summary>
        /// The color setters compare with Equals on the Color value and, unlike the brushes, need
        /// no freezing.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color InspectionOffColor {
            get { return mInspectionOffColor; }
            set {
                if (!value.Equals(mInspectionOffColor)) {
                    mInspectionOffColor = value;
                    InspectionOffColorChanged();
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color UserWasteColor {
            get { return mUserWasteColor; }
            set {
                if (!value.Equals(mUserWasteColor)) {
                    mUserWasteColor = value;
                    UserWasteColorChanged();
                }
            }
        }

        /// <summary>
        /// Shares UserWasteColorChanged with UserWasteColor, so listeners rebuild both waste colors
        /// on either change.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color UserWasteCutOutColor {
            get { return mUserWasteCutOutColor;}
            set {
                if (!value.Equals(mUserWasteCutOutColor)) {
                    mUserWasteCutOutColor = value;
                    UserWasteColorChanged();
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color UserWasteSelectedColor {
            get { return mUserWasteSelectedColor; }
            set {
                if (!value.Equals(mUserWasteSelectedColor)) {
                    mUserWasteSelectedColor = value;
                    UserWasteSelectedColorChanged();
                }
            }
        }

        #endregion

        #region IRollMapComponent (code)

        /// <summary>
        /// Vertical centre of the first lane. With InnerMargin 10, LaneSpace 10 and LaneHeight 10,
        /// it is 10 + 10 + 5 = 25.
        /// </summary>
        public double lanesStart {
            get { return mInnerMargin + mLaneSpace + mLaneHeight/2; }
        }

        /// <summary>
        /// Centre of the last lane, one lane-plus-space step per extra lane. With the values above
        /// and 4 lanes: 25 + 20 * 3 = 85. With 0 lanes it comes out one step above lanesStart.
        /// </summary>
        public double lanesStop {
            get { return lanesStart + (mLaneHeight + mLaneSpace)*(mActiveLanes - 1); }
        }

        /// <summary>
        /// Centre of the first track. With the values above and the default track space of 20: 85 +
        /// 10 + 20 + 5 = 120.
        /// </summary>
        public double tracksStart {
            get { return lanesStop + mLaneSpace + mTrackSpace + mTrackHeight/2; }
        }

        /// <summary>
        /// Centre of the last track. With 2 extra tracks: 120 + (10 + 20) * 1 = 150.
        /// </summary>
        public double tracksStop {
            get { return tracksStart + (mTrackHeight + mTrackSpace)*(mExtraTracks - 1); }
        }

        public double topTextOffset {
            get { return mInnerMargin; }
        }

        /// <summary>
        /// Bottom of the drawn rows plus one gap. With tracks: 150 + 5 + 20 = 175. Without tracks:
        /// 85 + 5 + 10 = 100.
        /// </summary>
        public double bottomTextOffset {
            get {
                if (mExtraTracks > 0) return tracksStop + (mTrackHeight/2) + mTrackSpace;
                else return lanesStop + (LaneHeight/2) + LaneSpace;
            }
        }

        /// <summary>
        /// Total height of the tick bar area. MeasureOverride and ArrangeOverride size the tick bar
        /// to this value, for example 175 + 10 = 185.
        /// </summary>
        public double rollMapHeight {
            get { return bottomTextOffset + mInnerMargin; }
        }

        /// <summary>
        /// True while any of the three selection canvases is dragging a rectangle.
        /// </summary>
        bool IWpfRollMapControlConfiguration.IsDraggingSelectionRect {
            get { return ZoomSelectionCanvas.IsDraggingSelectionRect || WasteSelectionCanvas.IsDraggingSelectionRect || IgnoreSelectionCanvas.IsDraggingSelectionRect; }
        }

        /// <summary>
        /// Also counts the lane drag flag, which has no canvas of its own.
        /// </summary>
        bool IWpfRollMapControlConfiguration.IsDraggingSelectionEnabled {
            get { return IsDraggingZoomEnabled || IsDraggingUserWasteZoneEnabled || IsDraggingUserIgnoreZoneEnabled || IsDraggingLaneEnabled; }
        }

        public bool IsDraggingZoomEnabled {
            get { return ZoomSelectionCanvas.IsDraggingEnabled; }
            set { ZoomSelectionCanvas.IsDraggingEnabled = value; }
        }

        public bool IsDraggingUserWasteZoneEnabled {
            get { return WasteSelectionCanvas.IsDraggingEnabled; }
            set { WasteSelectionCanvas.IsDraggingEnabled = value; }
        }

        public bool IsDraggingUserIgnoreZoneEnabled {
            get { return IgnoreSelectionCanvas.IsDraggingEnabled; }
            set { IgnoreSelectionCanvas.IsDraggingEnabled = value; }
        }

        public bool IsDraggingLaneEnabled {
            get { return isDraggingLaneEnabled; }
            set { isDraggingLaneEnabled = value; }
        }

        /// <summary>
        /// Maps to the waste canvas FillHeight. When true, TriggerWasteZoneEvent makes new waste
        /// zones span every lane instead of the lanes swept by the rectangle.
        /// </summary>
        public bool IsCreateWebUserWasteZones {
            get { return WasteSelectionCanvas.FillHeight; }
            set { WasteSelectionCanvas.FillHeight = value; }
        }

        /// <summary>
        /// Both checks return false before the first data update, because defectsData is still
        /// null.
        /// </summary>
        public bool HasSelectedUserIgnoreZones
        {
            get { return defectsData != null && defectsData.Workflow.HasSelectedUserIgnoreZones(); }
        }
        public bool HasSelectedUserWasteZones
        {
            get { return defectsData != null && defectsData.Workflow.HasSelectedUserWasteZones(false); }
        }

        #endregion

        #region IRollMapControl (data)

        public nqRollMapMarkerCollection Markers {
            get { return mMarkers; }
        }

        #endregion

        #region RollMapControl (data)

        /// <summary>
        /// These read-throughs expose the tick bar's current pixels per position unit and its
        /// visible window.
        /// </summary>
        public double CurrentDefectSize {
            get { return tickBar.currentDefectSize; }
        }

        public double VirtualWidth {
            get { return tickBar.VirtualWidth; }
        }

        public double VirtualX {
            get { return tickBar.VirtualX; }
        }

        public double hsMaximum {
            get { return hScroller.Maximum; }
        }

        /// <summary>
        /// Pixels per position unit if the whole range up to Maximum filled the column. For
        /// example, width 800 and Maximum 400 give 2.
        /// </summary>
        public double XScaleFactor {
            get { return ColumnMain.ActualWidth/Maximum; }
        }

        #endregion

        /// <summary>
        /// Builds a brush from the color's string form and assigns it through the matching setter,
        /// which freezes it and raises DefectBrushChanged. A conversion error is logged at info
        /// level and the old brush stays. A pen type with no case changes nothing.
        /// </summary>
        private void ChangeBrush(DefectPenType penType, Color color) {
            try {
                var bc = new BrushConverter();
                var brush = (Brush) bc.ConvertFromString(color.ToString());
                switch (penType) {
                    case DefectPenType.Small:
                        SmallDefectBrush = brush;
                        break;
                    case DefectPenType.Medium:
                        MediumDefectBrush = brush;
                        break;
                    case DefectPenType.Large:
                        LargeDefectBrush = brush;
                        break;
                    case DefectPenType.Accepted:
                        AcceptedDefectBrush = brush;
                        break;
                    case DefectPenType.Measurement:
                        MeasurementDefectBrush = brush;
                        break;
                    case DefectPenType.DeltaE:
                        DeltaEDefectBrush = brush;
                        break ;
                    case DefectPenType.Barcode:
                        BarcodeDefectBrush = brush;
                        break;
                    case DefectPenType.OCR:
                        OCRDefectBrush = brush;
                        break;
                }
            } catch {
                log.Info("Could not convert color {0} into brush.", color.ToString());
            }
        }

        #region NQRollMap (controls)

        /// <summary>
        /// Plain values with no notification. InternalNotifyUpdate copies them from DefectsData:
        /// Position always, Minimum and Maximum only while the view is not frozen.
        /// </summary>
        public double Maximum { get; set; }

        public double Minimum { get; set; }

        public double Position { get; set; }

        /// <summary>
        /// Backed by the dependency property registered at the end of the class.
        /// </summary>
        public nqWPFTicksPlacement TicksPlacement {
            get { return (nqWPFTicksPlacement) GetValue(TicksPlacementProperty); }
            set { SetValue(TicksPlacementProperty, value); }
        }

        #endregion

        #region Retrospection

        /// <summary>
        /// Removes the old reserve from Maximum before adding the new one. It then sizes defects so
        /// the view spans from Position - value (not below Minimum) to Maximum. Example: Maximum
        /// 1000 with reserve 10 becomes 990, then 1010 with reserve 20. Position 900 and value 50
        /// give width 160, so an 800-pixel column gets a defect size of 5.
        /// </summary>
        public void Retrospect(double _retrospectReserve, double _retrospectValue) {
            Maximum -= RetrospectReserve;
            RetrospectReserve = _retrospectReserve;
            RetrospectValue = _retrospectValue;
            Maximum += RetrospectReserve;

            var pos = Position - RetrospectValue;
            if (pos < Minimum) pos = Minimum;

            var width = Maximum - pos;
            var zoom = ColumnMain.ActualWidth/width;
            SetDefectSize(zoom);
        }

        /// <summary>
        /// Fits Minimum..Maximum, but at least minimumVisible units, into the column. Example:
        /// column 800, range 100, minimum 124 gives 800 / 124 ≈ 6.45 pixels per unit. The scroller
        /// goes to Minimum for LeftRight and to Maximum otherwise.
        /// </summary>
        void FullScale(int minimumVisible = 0) {
            var width = Math.Max(minimumVisible, Maximum - Minimum);
            var zoom = ColumnMain.ActualWidth / width;
            hScroller.Value = RollDirection == RollDirection.LeftRight ? Minimum : Maximum;
            SetDefectSize(zoom);
            RollMapPropertyChanged(false);
            tickBar.ReplaceSelectedDefectVisual(false);
        }

        #endregion

        #region Freeze

        /// <summary>
        /// Snapshot of the tick bar's defect size and visible window, taken when freezing and
        /// written back on unfreeze.
        /// </summary>
        private double frozenDefectSize;
        private double frozenVirtualWidth;
        private double frozenVirtualX;

        void FreezeCurrentParamaters() {
            frozenDefectSize = tickBar.currentDefectSize;
            frozenVirtualWidth = tickBar.VirtualWidth;
            frozenVirtualX = tickBar.VirtualX;
        }

        /// <summary>
        /// Data may have advanced while frozen, so Maximum is first extended to Position. The tick
        /// bar view is then restored and re-scrolled. Freeze clears isFrozen before calling this,
        /// so the UpdateAndScroll methods here are not skipped.
        /// </summary>
        void RestoreFrozenValues(bool aScrollToMaximum) {
            if (Position > Maximum)
                Maximum = Position;

            tickBar.VirtualWidth = frozenVirtualWidth;
            tickBar.VirtualX = frozenVirtualX;
            tickBar.currentDefectSize = frozenDefectSize;

            if (aScrollToMaximum) {
                UpdateAndScrollToMaximum(true, true);
            } else
                UpdateAndScrollToCurrent(true, true);
        }

        private bool isFrozen;

        /// <summary>
        /// Acts only on a real transition. Freezing twice keeps the first snapshot, and unfreezing
        /// an unfrozen map does nothing. scrollToMaximum matters only on unfreeze, where it chooses
        /// between jumping to the newest data and returning to Position.
        /// </summary>
        public void Freeze(bool freeze, bool scrollToMaximum = false) {
            if (!isFrozen && freeze) {
                isFrozen = freeze;
                tickBar.Freeze(freeze, false);
                FreezeCurrentParamaters();
            } else if (isFrozen && !freeze) {
                isFrozen = freeze;
                tickBar.Freeze(freeze, false);
                RestoreFrozenValues(scrollToMaximum);
            }
        }

        /// <summary>
        /// Toggles control state of the roll map paused
        /// </summary>
        public bool IsRunning
        {
            // Simply the inverse of IsFrozen, so setting it goes through the same freeze path.
            get { return !IsFrozen; }
            set { IsFrozen = !value; }
        }

        /// <summary>
        /// Toggles control state of the roll map freeze.
        /// </summary>
        public bool IsFrozen {
            get { return isFrozen; }

            // Calls SetFreeze and raises PropertyChanged even if the state is unchanged.
            // Unfreezing through this setter always scrolls to the maximum.
            set {
                SetFreeze(value, true);
                NotifyPropertyChanged("IsFrozen");
            }
        }

        /// <summary>
        /// FreezeClicked is raised with the new freeze state.
        /// </summary>
        protected void SetFreeze(bool freeze, bool scrollToMaximum) {
            // FreezeClicked fires with the requested state every time, even when Freeze found
            // nothing to change.
            if (!freeze) {
                Freeze(false, scrollToMaximum);
            } else {
                Freeze(true, scrollToMaximum);
            }
            FreezeClicked(freeze);
        }
        public string GetMarkerText(double repeat)
        {
            return tickBar.GetMarkerText(repeat);
        }
        /// <summary>
        /// Flips the state through SetFreeze, so FreezeClicked is raised.
        /// </summary>
        public void FreezeToggle(bool scrollToMaximum) {
            SetFreeze(!IsFrozen, scrollToMaximum);
        }

        /// <summary>
        /// Unlike the IsFrozen setter, this raises neither FreezeClicked nor PropertyChanged.
        /// </summary>
        public void UnFreeze(bool scrollToMaximumPosition) {
            if (IsFrozen) Freeze(false, scrollToMaximumPosition);
        }

        /// <summary>
        /// Goes straight to the immediate version, so it moves the view even while frozen.
        /// </summary>
        public void NavigateViewToMaximum() {
            ImmediateUpdateAndScrollToMaximum(true, true);
        }

        /// <summary>
        /// Calls from other threads are re-run synchronously on the dispatcher, and
        /// invalidateVisual false does nothing at all. With auto full scale on: above the defect
        /// threshold (for example 1500 defects against 1000), auto full scale is switched off and
        /// the user's preferred defect width applied before scrolling. Otherwise the whole range is
        /// fitted, showing at least 124 units, and the method returns without scrolling.
        /// </summary>
        void ImmediateUpdateAndScrollToMaximum(bool invalidateVisual, bool emergencyInvalidate) {
            if (Dispatcher.CheckAccess() && invalidateVisual) {
                if (m_AutoFullScaleEnabled) {
                    if (tickBar.CurrentDefectCount > m_AutoScaleMaximumNumbersOfDefects) {
                        ToggleFullScale();
                        SetDefectSize(m_UserPreferredRepeatWidth);
                    } else {
                        FullScale(124);
                        return;
                    }
                }

                SetScrollerMaximum();
                ScrollToMaximum();

                // The emergency variant is passed through to the tick bar for callers that ask for
                // it, such as unfreezing and explicit navigation.
                if (!emergencyInvalidate)
                    tickBar.InvalidateVisual();
                else
                    tickBar.InvalidateVisualEmergency();
            }
            else if(invalidateVisual)
                Dispatcher.Invoke(DispatcherPriority.Normal, ((Action)(()=>ImmediateUpdateAndScrollToMaximum(invalidateVisual, emergencyInvalidate))));
        }

        /// <summary>
        /// Skipped while frozen, so live data does not move a frozen view.
        /// </summary>
        protected void UpdateAndScrollToMaximum(bool invalidateVisual, bool emergencyInvalidate) {
            if (!isFrozen)
                ImmediateUpdateAndScrollToMaximum(invalidateVisual, emergencyInvalidate);
        }

        /// <summary>
        /// The newest data sits at the scroller maximum for LeftRight and at its minimum otherwise.
        /// VirtualX is updated directly, so the tick bar follows even if the scroll value does not
        /// change.
        /// </summary>
        void ScrollToMaximum() {
            double offset = RollDirection == RollDirection.LeftRight ? hScroller.Maximum : hScroller.Minimum;

            hScroller.Value = offset;
            _updateVirtualX(offset);
        }

        /// <summary>
        /// Skipped while frozen, like UpdateAndScrollToMaximum.
        /// </summary>
        protected void UpdateAndScrollToCurrent(bool invalidateVisual, bool emergencyInvalidate) {
            if (!isFrozen)
                ImmediateUpdateAndScrollToCurrent(invalidateVisual, emergencyInvalidate);
        }

        /// <summary>
        /// Same thread and emergency handling as ImmediateUpdateAndScrollToMaximum, but without the
        /// auto full scale step.
        /// </summary>
        void ImmediateUpdateAndScrollToCurrent(bool invalidateVisual, bool emergencyInvalidate) {
            if (Dispatcher.CheckAccess() && invalidateVisual) {
                SetScrollerMaximum();
                ScrollToCurrent();

                if (!emergencyInvalidate)
                    tickBar.InvalidateVisual();
                else
                    tickBar.InvalidateVisualEmergency();

            }
            else if(invalidateVisual)
                Dispatcher.Invoke(DispatcherPriority.Normal, ((Action)(() => ImmediateUpdateAndScrollToCurrent(invalidateVisual, emergencyInvalidate))));
        }

        /// <summary>
        /// Keeps Position in view with a retrospectRatio share of the visible width ahead of it.
        /// Example: VirtualWidth 800 and size 4 show 200 units. Position 500 and ratio 0.05 give
        /// 510 (capped at Maximum), so the view starts at 310, floored at 0. The scroller is set
        /// first, so the explicit VirtualX update afterwards wins.
        /// </summary>
        void ScrollToCurrent() {
            var pos = Position;

            var defects = VirtualWidth/CurrentDefectSize;
            var retro = Position + defects*retrospectRatio;
            if (retro > Maximum) retro = Maximum;

            var newVisualX = retro - defects;
            if (newVisualX < 0) newVisualX = 0;
            hScroller.Value = pos;
            _updateVirtualX(newVisualX);
        }

        #endregion

        #region roll map control

        /// <summary>
        /// Width of one scroll bar arrow button. hScroller_PreviewMouseDown uses it to ignore
        /// clicks on the buttons and to measure positions along the track.
        /// </summary>
        private readonly double actualScrollBarButtonsWidth;

        #endregion
       
        /// <summary>
        /// InitializeComponent must run first so the named parts exist. The settings fields are
        /// already filled by their initializers. Settings values are applied through the property
        /// setters, so their change events fire as usual.
        /// </summary>
        public nqWPFRollMapControl() {
            InitializeComponent();

            mMarkers = new nqRollMapMarkerCollection();
            mMarkers.RollMapPropertyChanged += mMarkers_PropertyChanged;

            // The resource value is parsed from its string form. Without the resource, the thumb's
            // Width stands in for the button width.
            if (Resources.Contains(SystemParameters.HorizontalScrollBarButtonWidthKey))
            {
                actualScrollBarButtonsWidth = double.Parse(Resources[SystemParameters.HorizontalScrollBarButtonWidthKey].ToString());
            }
            else
            {
                actualScrollBarButtonsWidth = hScroller.Track.Thumb.Width;
            }
            // The zoom and waste canvases start hidden and span the full height. The ignore canvas
            // is visible and does not span the full height, so its selections keep the lanes
            // actually swept.
            ZoomSelectionCanvas = new nqWPFSelectionCanvas(tickBar, this, SelectionSymbol.Zoom);
            SetupSelectionCanvas(ZoomSelectionCanvas, ZoomSelectionCanvas_RegionDefined, null, Visibility.Hidden, true, false);

            WasteSelectionCanvas = new nqWPFSelectionCanvas(tickBar, this, SelectionSymbol.None);
            SetupSelectionCanvas(WasteSelectionCanvas, WasteSelectionCanvas_RegionDefined, WasteSelectionCanvas_MaybeRegionChangeConfirmed, Visibility.Hidden, true,  false);

            IgnoreSelectionCanvas = new nqWPFSelectionCanvas(tickBar, this, SelectionSymbol.None);
            SetupSelectionCanvas(IgnoreSelectionCanvas, IgnoreSelectionCanvas_RegionDefined, null, Visibility.Visible, false, false);

            // Repeated in _Loaded, so the scroller and tick bar refer to this control again after
            // a reload.
            hScroller.SetParentAsControlState(this);
            tickBar.SetParentAsControlState(this);

            Loaded += _Loaded;
            Unloaded += _Unloaded;
    
            tickBar.DefectClicked += tickBar_DefectClicked; 
            tickBar.EventClicked += tickBar_EventClicked;
            tickBar.LaneClicked += tickBar_LaneClicked;
            tickBar.FreezeChanged += TickBar_FreezeChanged;

            this.laneNumbers.LaneClicked += laneNumbers_LaneClicked;
            this.laneNumbers2.LaneClicked += laneNumbers_LaneClicked;

            // Enum-like settings are cast to the control's own types.
            // m_AutoScaleMaximumNumbersOfDefects and m_UserPreferredRepeatWidth replace their
            // field defaults here.
            LaneArrangement = (LaneArrangement) m_RollMapSettings.LaneArrangement;
            RollDirection = (RollDirection) m_RollMapSettings.RollmapDirection;
            MinDefectVisualWidth = m_RollMapSettings.MinimumVisualDefectSize;
            m_AutoScaleMaximumNumbersOfDefects = m_RollMapSettings.AutoFullScaleMaximumNumberOfDefects;
            m_UserPreferredRepeatWidth = m_RollMapSettings.UserPreferredRepeatWidthInScreenPixel;
           
            ChangeBrush(DefectPenType.Accepted, m_RollMapColorsSettings.AcceptedDefectColor);
            ChangeBrush(DefectPenType.Small, m_RollMapColorsSettings.SmallDefectColor);
            ChangeBrush(DefectPenType.Medium, m_RollMapColorsSettings.MediumDefectColor);
            ChangeBrush(DefectPenType.Large, m_RollMapColorsSettings.LargeDefectColor);
            ChangeBrush(DefectPenType.Barcode, m_RollMapColorsSettings.BarcodeDefectColor);
            ChangeBrush(DefectPenType.DeltaE, m_RollMapColorsSettings.DeltaEDefectColor);
            ChangeBrush(DefectPenType.Measurement, m_RollMapColorsSettings.MeasurementDefectColor);
            ChangeBrush(DefectPenType.OCR, m_RollMapColorsSettings.OCRDefectColor);
            // Settings change notifications are routed to the handlers below through the Invoker
            // wrapper converted to PropertyChangedEventHandler.
            m_RollMapSettings.PropertyChanged += ((Invoker<object, PropertyChangedEventArgs>) new Action<object, PropertyChangedEventArgs>(OnRollMapSettingsChanged)).As<PropertyChangedEventHandler>();
            m_RollMapColorsSettings.PropertyChanged += ((Invoker<object, PropertyChangedEventArgs>) new Action<object, PropertyChangedEventArgs>(OnRollMapColorsSettingsChanged)).As<PropertyChangedEventHandler>();

            // The lane state panel starts collapsed. Focusable lets the control receive the Shift
            // key previews hooked in _Loaded.
            LanesState.Visibility = Visibility.Collapsed;
            Focusable = true;
           
        }
        /// <summary>
        /// Only the listed setting names are applied, and any other name is ignored. The threshold
        /// and preferred width are stored for the next ImmediateUpdateAndScrollToMaximum.
        /// </summary>
        private void OnRollMapSettingsChanged(object sender, PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case "RollmapDirection":
                    RollDirection = (RollDirection)m_RollMapSettings.RollmapDirection;
                    break;
                case "LaneArrangement":
                    LaneArrangement = (LaneArrangement) m_RollMapSettings.LaneArrangement;
                    break;
                case "MinimumVisualDefectSize":
                    MinDefectVisualWidth = m_RollMapSettings.MinimumVisualDefectSize;
                    break;
                case "UserPreferredRepeatWidthInScreenPixel":
                    m_UserPreferredRepeatWidth = m_RollMapSettings.UserPreferredRepeatWidthInScreenPixel;
                    break;
                case "AutoFullScaleMaximumNumberOfDefects":
                    m_AutoScaleMaximumNumbersOfDefects = m_RollMapSettings.AutoFullScaleMaximumNumberOfDefects;
                    break;
            }
        }
        /// <summary>
        /// Each color change is turned into a frozen brush through ChangeBrush, which raises
        /// DefectBrushChanged for that pen type only.
        /// </summary>
        private void OnRollMapColorsSettingsChanged(object sender, PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case "AcceptedDefectColor":
                    ChangeBrush(DefectPenType.Accepted, m_RollMapColorsSettings.AcceptedDefectColor);
                    break;
                case "SmallDefectColor":
                    ChangeBrush(DefectPenType.Small, m_RollMapColorsSettings.SmallDefectColor);
                    break;
                case "MediumDefectColor":
                    ChangeBrush(DefectPenType.Medium, m_RollMapColorsSettings.MediumDefectColor);
                    break;
                case "LargeDefectColor":
                    ChangeBrush(DefectPenType.Large, m_RollMapColorsSettings.LargeDefectColor);
                    break;
                case "MeasurementDefectColor":
                    ChangeBrush(DefectPenType.Measurement, m_RollMapColorsSettings.MeasurementDefectColor);
                    break;
                case "DeltaEDefectColor":
                    ChangeBrush(DefectPenType.DeltaE, m_RollMapColorsSettings.DeltaEDefectColor);
                    break;
                case "BarcodeDefectColor":
                    ChangeBrush(DefectPenType.Barcode, m_RollMapColorsSettings.BarcodeDefectColor);
                    break;
                case "OCRDefectColor":
                    ChangeBrush(DefectPenType.OCR, m_RollMapColorsSettings.OCRDefectColor);
                    break;
            }
        }

        #region substructures

        /// <summary>
        /// Each canvas is a child of tickBar and receives every tickBar mouse event through the
        /// handlers added in SetupSelectionCanvas.
        /// </summary>
        private nqWPFSelectionCanvas ZoomSelectionCanvas;
        internal nqWPFSelectionCanvas WasteSelectionCanvas;
        internal nqWPFSelectionCanvas IgnoreSelectionCanvas;

        /// <summary>
        /// Called once per canvas, so tickBar ends up with three sets of mouse handlers. During a
        /// zone resize, the first move handler applies the movement and later ones see a zero
        /// delta. On release, the first handler finalizes the zone and clears it, so the later
        /// handlers pass the release on to their own canvas.
        /// </summary>
        private void SetupSelectionCanvas(nqWPFSelectionCanvas aSelectionCanvas, DefinitionEventHandler aEvtRegionDefined, DefinitionEventHandler aEvtMaybeRegionChangeConfirmed, Visibility aVisibility, bool aFillHeight, bool aFillWidth) {
            Canvas.SetLeft(aSelectionCanvas, 0);
            Canvas.SetTop(aSelectionCanvas, 0);
            aSelectionCanvas.Visibility = aVisibility;
            aSelectionCanvas.VerticalAlignment = VerticalAlignment.Stretch;
            aSelectionCanvas.HorizontalAlignment = HorizontalAlignment.Stretch;

            // While a selected user zone is being resized, the move changes the zone and is kept
            // from the canvas. Otherwise the canvas may extend its rectangle.
            tickBar.MouseMove += (s, e) => {
                if (HandleMouse(e, true)) {
                    ChangeSizeOfSelectedCanvas();
                    return;
                }
                aSelectionCanvas.MouseMove(e);
            };
            // Failures while finishing a resize or a selection are logged as warnings, so they do
            // not escape into the WPF input pipeline.
            tickBar.MouseUp += (s, e) => {
                try {
                    if (HandleMouse(e, false)) {
                        FinalizeSizeOfSelectedCanvas();
                        aSelectionCanvas.ReleaseMouse();
                    } else {
                        aSelectionCanvas.MouseUp(e);
                    }
                } catch (Exception ex) {
                    log.Warn(ex, "Could not define WasteZone");
                }
            };
            // The start point is stored for a possible zone resize before the canvas begins its
            // own selection.
            tickBar.MouseDown += (s, e) => {
                StoreInitialPointForSizeChangeOfSelectedCanvas(e);
                aSelectionCanvas.MouseDown(e);
            };

            // Positioned at the tick bar's top-left corner, and the handlers passed in are
            // attached to the canvas's events.
            tickBar.Children.Add(aSelectionCanvas);
            aSelectionCanvas.FillHeight = aFillHeight;
            aSelectionCanvas.FillWidth = aFillWidth;
            aSelectionCanvas.RegionDefined += aEvtRegionDefined;
            aSelectionCanvas.MaybeRegionChangeConfirmed += aEvtMaybeRegionChangeConfirmed;
        }

        /// <summary>
        /// Movement since the last resize step, in tickBar coordinates.
        /// </summary>
        private double CurrentMouseDeltaX {
            get { return _mouseCurrentPoint.X - _mouseLastPoint.X; }
        }

        private double CurrentMouseDeltaY {
            get { return _mouseCurrentPoint.Y - _mouseLastPoint.Y; }
        }

        /// <summary>
        /// Returns true while a user zone is being resized. A move without the left button never
        /// counts. The zone is picked on the first pressed move, and selected waste zones win over
        /// ignore zones. A release never picks a new zone and only reports whether one is active.
        /// </summary>
        private bool HandleMouse(MouseEventArgs e, bool isMove = true) {
            if (isMove && e.LeftButton == MouseButtonState.Released) return false;

            if (isMove && _changingZone == null) {
                if (HasSelectedUserWasteZones) {
                    _changingZone = defectsData.Workflow.GetFirstSelectedUserWasteZone();
                } else if (HasSelectedUserIgnoreZones) {
                    _changingZone = defectsData.Workflow.GetFirstMoveSelectedUserIgnoreZone();
                }
            }

            _mouseCurrentPoint = tickBar.GetSelectionPoint(e);
            return _changingZone != null;
        }

        /// <summary>
        /// Converts the horizontal pixel movement into position units and flips its sign for the
        /// mirrored direction, while the vertical movement is passed on in pixels. Example: 12
        /// pixels at 4 pixels per unit gives +3 for LeftRight and -3 otherwise. The last point then
        /// advances, so the next step is incremental.
        /// </summary>
        private void ChangeSizeOfSelectedCanvas() {
            var direction = RollDirection == RollDirection.LeftRight ? 1 : -1;
            defectsData.Workflow.ResizeZone(direction * CurrentMouseDeltaX / tickBar.GetLogicalToPhysical(), CurrentMouseDeltaY, _changingZone);
            _mouseLastPoint = _mouseCurrentPoint;
        }

        /// <summary>
        /// Applies the last movement and snaps the zone through SetStartStop. It then tells every
        /// presenter to redraw and raises UserWasteZoneChanged with the zone's final start, stop
        /// and lane range before releasing the zone.
        /// </summary>
        private void FinalizeSizeOfSelectedCanvas() {
            var direction = RollDirection == RollDirection.LeftRight ? 1 : -1;
            defectsData.Workflow.ResizeZone(direction * CurrentMouseDeltaX / tickBar.GetLogicalToPhysical(), CurrentMouseDeltaY, _changingZone);
            SetStartStop(_changingZone);
            defectsData.NotifyAllPresentersToUpdate(NotifyAction.Invalidate);
            UserWasteZoneChanged(new UserWasteZoneDefinitionEventArgs(_changingZone.Start, _changingZone.Stop, null, _changingZone.LaneStart, _changingZone.LaneStop));
            _changingZone = null;
        }

        /// <summary>
        /// Stored relative to tickBar, the same element the resize steps measure against.
        /// </summary>
        private void StoreInitialPointForSizeChangeOfSelectedCanvas(MouseEventArgs e) {
            _mouseLastPoint = e.GetPosition(tickBar);
        }

        #endregion

        #region RollMapComponent (events)

        #endregion

        #region RollMapControl (events)

        public event FreezeEventHandler FreezeClicked = delegate { };

        #endregion

        #region EventHandler

        /// <summary>
        /// UserWasteZoneDefined comes from a new waste selection. UserWasteZoneChanged comes from
        /// confirming a selection while a waste zone is selected, or from finishing a zone resize
        /// drag.
        /// </summary>
        public event UserWasteZoneDefinitionEventHandler UserWasteZoneDefined = delegate { };

        public event UserIgnoreZoneDefinitionEventHandler UserIgnoreZoneDefined = delegate { };

        public event UserWasteZoneDefinitionEventHandler UserWasteZoneChanged = delegate { };

        #endregion

        /// <summary>
        /// Receives NotifyUpdateParams items from NotifyUpdate. It runs between _Loaded and
        /// _Unloaded.
        /// </summary>
        private DuplicateSkippingWorker m_NotifyWorker = new DuplicateSkippingWorker("NotifyWorker");

        private TubeContracts.QLink.IRollTicket m_ActiveRoll;
        /// <summary>
        /// Compared by reference, and a change is announced through PropertyChanged.
        /// </summary>
        public TubeContracts.QLink.IRollTicket ActiveRoll {
            get {return m_ActiveRoll;}
            set {
                if (!ReferenceEquals(value, m_ActiveRoll)) {
                    m_ActiveRoll = value;
                    NotifyPropertyChanged("ActiveRoll");
                }

            }
        }

        /// <summary>
        /// Announces the change and renumbers both lane strips for the current lane count.
        /// </summary>
        public bool InvertedRoll {
            get { return m_InvertedRoll; }
            set {
                if (value != m_InvertedRoll) {
                    m_InvertedRoll = value;
                    NotifyPropertyChanged("InvertedRoll");
                    UpdateLaneNumbers(ActiveLanes);
                }
            }
        }

        public bool SingleLaneMode { get; set; }

        /// <summary>
        /// Safe to call from any thread because it only enqueues. The actual update runs later on
        /// the UI thread through the worker.
        /// </summary>
        public void NotifyUpdate(DefectsData aDefectsData, NotifyAction aNotifyAction) {
            var param = new NotifyUpdateParams(this, aDefectsData, aNotifyAction);
            m_NotifyWorker.Add(param);
        }

        /// <summary>
        /// One queued update request: the data source, the action and the control it is for.
        /// </summary>
        private class NotifyUpdateParams : IDuplicateSkippableQueueItem
        {
            private DefectsData m_DefectsData;
            private NotifyAction m_Action;
            private nqWPFRollMapControl m_Owner;

            public NotifyUpdateParams(nqWPFRollMapControl owner, DefectsData defectsData, NotifyAction action) {
                m_DefectsData = defectsData;
                m_Action = action;
                m_Owner = owner;
            }

            /// <summary>
            /// True when the next request carries the same DefectsData instance, compared by
            /// reference, and the same action.
            /// </summary>
            public bool CanGotoNext(IDuplicateSkippableQueueItem next) {
                var n = next as NotifyUpdateParams;
                return (m_DefectsData == n.m_DefectsData) && m_Action == n.m_Action;
            }

            /// <summary>
            /// Dispatcher.Invoke is synchronous, so the worker thread waits until the UI thread has
            /// applied the update.
            /// </summary>
            public void Execute() {
                m_Owner.Dispatcher.Invoke(() => m_Owner.InternalNotifyUpdate(m_DefectsData, m_Action));
            }
        }

        /// <summary>
        /// Position and defectsData are taken even while frozen, while Minimum and Maximum are not.
        /// The scroll methods skip while frozen, so a frozen view only records the new position.
        /// RestoreFrozenValues later uses it to extend Maximum.
        /// </summary>
        void InternalNotifyUpdate(DefectsData aDefectsData, NotifyAction aNotifyAction) {
            Position = aDefectsData.Position;
            defectsData = aDefectsData;

            switch (aNotifyAction) {
                
                // Redraws the control and the tick bar without changing range or scrolling.
                case NotifyAction.Invalidate:
                    InvalidateVisual();
                    tickBar.InvalidateVisual();
                    break;

                case NotifyAction.UpdateMaximum: {
                        if (!isFrozen) {
                            Minimum = aDefectsData.Minimum;
                            Maximum = aDefectsData.Maximum;
                        }
                        UpdateAndScrollToMaximum(true, false);
                        break;
                    }

                case NotifyAction.NavigateToCurrent:
                    if (!isFrozen) {
                        Minimum = aDefectsData.Minimum;
                        Maximum = aDefectsData.Maximum;
                    }
                    UpdateAndScrollToCurrent(true, false);
                    break;
                // Background drawing is paused and resumed directly on the tick bar. Actions with
                // no case are ignored.
                case NotifyAction.PauseBackgroundDrawing:
                    tickBar.PauseBackgroundDrawing();
                    break;
                case NotifyAction.ResumeBackgroundDrawing:
                    tickBar.ResumeBackgroundDrawing();
                    break;
            }
        }

        /// <summary>
        /// Marker changes may arrive on any thread, so the event is re-raised on the dispatcher
        /// thread.
        /// </summary>
        void mMarkers_PropertyChanged(bool changesSize) {
            if (Dispatcher.CheckAccess()) {
                RollMapPropertyChanged(changesSize);
            } else {
                Dispatcher.Invoke(DispatcherPriority.Normal, ((Action)(() => RollMapPropertyChanged(changesSize))));   
            }
        }
        
        /// <summary>
        /// Builds a tile twice the checker size: a background square plus two diagonal checker
        /// squares filled with a gradient from the foreground color to gray. The tile repeats in
        /// absolute units, so the pattern keeps its size whatever the lane height. With size 3 the
        /// tile is 6 by 6, with squares at (0,0) and (3,3). The result is frozen.
        /// </summary>
        protected internal static Brush CreateLaneDisabledBrush(Color aBacgroundColor, Color aForegroundColor, double aCheckerSize) {
            var laneBackgroundDrawing = new GeometryDrawing(
                 new SolidColorBrush(aBacgroundColor), null,
                 new RectangleGeometry(new Rect(0, 0, aCheckerSize * 2, aCheckerSize * 2)
                 )
            );

            var checkerGeometery = new GeometryGroup();
            checkerGeometery.Children.Add(new RectangleGeometry(new Rect(0, 0, aCheckerSize, aCheckerSize)));
            checkerGeometery.Children.Add(new RectangleGeometry(new Rect(aCheckerSize, aCheckerSize, aCheckerSize, aCheckerSize)));

            var checkerDrawing = new GeometryDrawing(
                new LinearGradientBrush {
                    GradientStops = {
                       new GradientStop(aForegroundColor, 0),
                       new GradientStop(Colors.Gray, 1)
                }
                }, null,
                checkerGeometery
            );

            var drawGroup = new DrawingGroup();
            drawGroup.Children.Add(laneBackgroundDrawing);
            drawGroup.Children.Add(checkerDrawing);

            var result = new DrawingBrush(drawGroup) {
                Viewport = new Rect(0, 0, aCheckerSize*2, aCheckerSize*2),
                ViewportUnits = BrushMappingMode.Absolute,
                Viewbox = new Rect(0, 0, aCheckerSize*2, aCheckerSize*2),
                ViewboxUnits = BrushMappingMode.Absolute,
                TileMode = TileMode.Tile,
            };

            result.Freeze();
            return result;
        }

        /// <summary>
        /// Tiles a 2 by 3 unit cell holding the background and a short one-unit foreground line
        /// near its top. Stretch None with top-left alignment keeps the line at its natural size
        /// instead of scaling it to the cell. The result is frozen.
        /// </summary>
        protected internal static Brush CreateLaneSelectedBrush(Color aBacgroundColor, Color aForegroundColor, double aCheckerSize) {
            var laneBackgroundDrawing = new GeometryDrawing(
                 new SolidColorBrush(aBacgroundColor), null,
                 new RectangleGeometry(new Rect(0, 0, 2, 3)
                 )
            );

            laneBackgroundDrawing.Freeze();

            var checkerDrawing = new GeometryDrawing {
                Brush = new SolidColorBrush(aBacgroundColor),
                Pen = new Pen(new SolidColorBrush(aForegroundColor), 1)
            };
            var checkerGeometery = new GeometryGroup();
            checkerGeometery.Children.Add(new LineGeometry(new Point(0, 0.5), new Point(1, 0.5)));

            checkerGeometery.Freeze();
            checkerDrawing.Geometry = checkerGeometery;
            checkerDrawing.Freeze();

            var drawGroup = new DrawingGroup();
            drawGroup.Children.Add(laneBackgroundDrawing);
            drawGroup.Children.Add(checkerDrawing);

            var result = new DrawingBrush(drawGroup) {
                TileMode = TileMode.Tile,
                Viewport = new Rect(0, 0, 2, 3),
                ViewportUnits = BrushMappingMode.Absolute,
                Viewbox = new Rect(0, 0, 1, 1),
                ViewboxUnits = BrushMappingMode.Absolute,
                Stretch = Stretch.None,
                AlignmentX = AlignmentX.Left,
                AlignmentY = AlignmentY.Top
            };

            result.Freeze();
            return result;
        }

        /// <summary>
        /// Uses the same 2 by 3 cell as the selected brush. It layers the background, a diagonal
        /// cross in the foreground color, and then checker squares whose gradient runs from the
        /// foreground at half alpha to transparent. The drawing order puts the checkers on top.
        /// </summary>
        protected internal static Brush CreateLaneDisabledSelectedBrush(Color aBacgroundColor, Color aForegroundColor, double aCheckerSize) {
            var laneBackgroundDrawing = new GeometryDrawing(
                 new SolidColorBrush(aBacgroundColor), null,
                 new RectangleGeometry(new Rect(0, 0, 2, 3)
                 )
            );

            laneBackgroundDrawing.Freeze();

            var checkerGeometery = new GeometryGroup();
            checkerGeometery.Children.Add(new RectangleGeometry(new Rect(0, 0, aCheckerSize, aCheckerSize)));
            checkerGeometery.Children.Add(new RectangleGeometry(new Rect(aCheckerSize, aCheckerSize, aCheckerSize, aCheckerSize)));

            var checkerDrawing = new GeometryDrawing(
                new LinearGradientBrush {
                    GradientStops = {
                       new GradientStop(Color.FromArgb(128, aForegroundColor.R, aForegroundColor.G, aForegroundColor.B), 0),
                       new GradientStop(Colors.Transparent, 1)
                }
                }, null,
                checkerGeometery
            );

            var checkerOverlayDrawing = new GeometryDrawing {
                Brush = new SolidColorBrush(aBacgroundColor),
                Pen = new Pen(new SolidColorBrush(aForegroundColor), 1)
            };
            var checkerOverlayGeometery = new GeometryGroup();
            checkerOverlayGeometery.Children.Add(new LineGeometry(new Point(0, 0), new Point(1, 1)));
            checkerOverlayGeometery.Children.Add(new LineGeometry(new Point(0, 1), new Point(1, 0)));
            checkerOverlayGeometery.Freeze();
            checkerOverlayDrawing.Geometry = checkerOverlayGeometery;
            checkerOverlayDrawing.Freeze();

            var drawGroup = new DrawingGroup();
            drawGroup.Children.Add(laneBackgroundDrawing);
            drawGroup.Children.Add(checkerOverlayDrawing);
            drawGroup.Children.Add(checkerDrawing);

            var result = new DrawingBrush(drawGroup) {
                TileMode = TileMode.Tile,
                Viewport = new Rect(0, 0, 2, 3),
                ViewportUnits = BrushMappingMode.Absolute,
                Viewbox = new Rect(0, 0, 1, 1),
                ViewboxUnits = BrushMappingMode.Absolute,
                Stretch = Stretch.None,
                AlignmentX = AlignmentX.Left,
                AlignmentY = AlignmentY.Top
            };

            result.Freeze();
            return result;
        }

        #region Initialization

        /// <summary>
        /// Defaults go through the setters, so every change event fires once during initialization.
        /// mFill first takes the control's Background and is then replaced by the system window
        /// brush.
        /// </summary>
        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
            InnerMargin = 10;

            mFill = Background;
            if (null != mFill) mFill.Freeze();

            SmallDefectBrush = (SolidColorBrush)new BrushConverter().ConvertFrom("#ffbf00");
            MediumDefectBrush = Brushes.DarkOrange;
            LargeDefectBrush = Brushes.Red;
            AcceptedDefectBrush = Brushes.Green;
            MeasurementDefectBrush = Brushes.Black;
            DeltaEDefectBrush = Brushes.Turquoise;
            BarcodeDefectBrush = Brushes.Blue;
            OCRDefectBrush = Brushes.Brown;

            AcceptedDefectHeight = 4;

            LaneWasteBrush = Brushes.Coral;
            LaneOffBrush = new SolidColorBrush(Color.FromArgb(68, 42, 165, 42));
            LaneBrush = Brushes.LightBlue;

            // Base lanes are light blue, and the disabled and selected variants overlay red
            // patterns using CheckerSize.
            LaneDisabledBrush = CreateLaneDisabledBrush(Colors.LightBlue, Colors.Red, CheckerSize);
            LaneSelectedBrush = CreateLaneSelectedBrush(Colors.LightBlue, Colors.Red, CheckerSize);
            LaneDisabledSelectedBrush = CreateLaneDisabledSelectedBrush(Colors.LightBlue, Colors.Red, CheckerSize);

            TrackBrush = Brushes.LightGreen;
            InspectionOffColor = Color.FromArgb(68, 165, 42, 42);

            UserWasteColor = Color.FromArgb(68, 42, 165, 42);
            UserWasteCutOutColor = Color.FromArgb(150, 05, 05, 05);
            UserWasteSelectedColor = Color.FromArgb(119, 238, 42, 42);

            ((IWpfRollMapControlConfiguration)this).Fill = SystemColors.WindowBrush;
        }

        /// <summary>
        /// A new Background becomes the fill through the interface setter. Font family and size
        /// changes reuse FontChanged, the same event as the scale text font properties.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
            base.OnPropertyChanged(e);
            if (e.Property.Name == "Background") {
                ((IWpfRollMapControlConfiguration)this).Fill = Background;
            } else if (e.Property.Name == "FontFamily" || e.Property.Name == "FontSize") {
                FontChanged();
            }
        }

        /// <summary>
        /// The desired height ignores the constraint: it is rollMapHeight plus the scroller height,
        /// for example 185 + 17 = 202. That height is also written to the control's own Height.
        /// tickBar, gr1, rw0 and rw1 are pinned to these heights, so the layout cannot stretch
        /// them.
        /// </summary>
        protected override Size MeasureOverride(Size constraint) {
            var desiredSize = base.MeasureOverride(constraint);

            var roll = rollMapHeight;
            var hsm = hScroller.Height;
            var height = roll + hsm;
            desiredSize.Height = height;
            Height = desiredSize.Height;

            tickBar.Height = roll;
            tickBar.MaxHeight = roll;
            tickBar.MinHeight = roll;

            // The tick bar is measured without limits because its size is already fixed above.
            var notMeasured = new Size(double.PositiveInfinity, double.PositiveInfinity);
            tickBar.Measure(notMeasured);

            hScroller.Measure(new Size(double.PositiveInfinity, hsm));

            gr1.MaxHeight = height;
            gr1.MinHeight = height;
            gr1.Height = height;

            rw0.MaxHeight = roll;
            rw0.MinHeight = roll;
            rw0.Height = new GridLength(roll);

            rw1.MaxHeight = hsm;
            rw1.MinHeight = hsm;
            rw1.Height = new GridLength(hScroller.Height);
            return desiredSize;
        }

        /// <summary>
        /// Places the scroller directly under the roll map area. The tick bar's visible width is
        /// set to the current column width and redrawn at once.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds) {
            var arrangeSize = base.ArrangeOverride(arrangeBounds);

            var rollMapHeight = this.rollMapHeight;

            gr1.Arrange(new Rect(0, 0, arrangeSize.Width, rollMapHeight + hScroller.Height));
            hScroller.Arrange(new Rect(0, rollMapHeight, arrangeSize.Width, hScroller.Height));

            var avail = ColumnMain.ActualWidth;
           
            tickBar.VirtualWidth = avail;
            tickBar.InvalidateVisualEmergency();
            return arrangeSize;
        }

        /// <summary>
        /// Fills the given height, less the scroller and both margins, with lanes, tracks and
        /// spaces. Example: 300 - 20 = 280, so 260 is available. 4 lanes and 1 track give 5 rows
        /// and 6 spaces, so 260 / 8 = 32.5, clamped to 25. Space is then (260 - 125) / 6 = 22.5,
        /// capped at half the lane height, 12.5.
        /// </summary>
        public void DistributeRollMapLanesAndSpaces(double availableSize) {
            availableSize -= hScroller.ActualHeight;
            double availHeight = availableSize - 2 * InnerMargin;
            // Too little room leaves the current heights untouched. An infinite MaxHeight clamps
            // the lane height to 25 and the space to 12.5.
            if (availHeight < RollMapMaxLaneHeight) { return; }

            // Tracks count as rows here, so they receive the same height as lanes.
            int ttlTracks = ActiveLanes + mExtraTracks;
            int ttlSpaces = ttlTracks + 1;
            double height = availHeight/(ttlTracks + ttlSpaces*RollMapSpaceToLaneRatio);
            double space;

            // try distribute all available in hight, between lanes tracks and spaces
            if (height >= RollMapMinLaneHeight && height <= RollMapMaxLaneHeight) {
                // if lanes height is in required range compute space between then as half of lane
                space = height * RollMapSpaceToLaneRatio;
                // check if computed space compatible with lanes and tracks 
                if (2 * InnerMargin + ttlSpaces * space + ttlTracks * height > availableSize + 0.1) {
                    // if no, compute lane height with guarantee required spaces
                    height = availHeight/(ttlTracks + ttlSpaces/RollMapSpaceToLaneRatio);
                    space = height*RollMapSpaceToLaneRatio;
                }
            } else {
                // if computed lane height is out of required range compute it as maximum available minus spaces
                if (height < RollMapMinLaneHeight) {
                    height = RollMapMinLaneHeight;
                } else if (height > RollMapMaxLaneHeight) {
                    height = RollMapMaxLaneHeight;
                }
                // The space takes whatever height the clamped rows leave over.
                space = (availHeight - (height * ttlTracks))/ttlSpaces;

                // Spaces never exceed half a lane height.
                if (space/RollMapSpaceToLaneRatio > height) {
                    space = RollMapSpaceToLaneRatio * height;
                }
            }

            // Setting TrackSpace latches its override, so from here on tracks are separated by the
            // same space as lanes.
            LaneHeight = height;
            LaneSpace = space;
            TrackSpace = space;

            // These computed properties have no notification of their own, so bindings are
            // refreshed explicitly.
            NotifyPropertyChanged("LaneHeight");
            NotifyPropertyChanged("LaneHeightWithSpacing");
            NotifyPropertyChanged("LaneSpace");
            NotifyPropertyChanged("TickStart");
        }

        #endregion

        #region Event handing

        /// <summary>
        /// Starts the notify worker and adds the handlers that _Unloaded removes, so they are
        /// active only while the control is loaded.
        /// </summary>
        private void _Loaded(object sender, EventArgs e) {
            m_NotifyWorker.Start();

            PreviewKeyDown += _PreviewKeyDown;
            PreviewKeyUp += _PreviewKeyUp;
            tickBar.MouseLeftButtonDown += tickBar_MouseLeftButtonDown;

            hScroller.SetParentAsControlState(this);
            tickBar.SetParentAsControlState(this);
            tickBar.SizeChanged += OnSizeChanged;
            LanesState.StateChanged += OnLaneStateChanged;
        }

        private void OnLaneStateChanged(StateChangedEventArgs e) {
            LaneStateChanged(e);
        }

        /// <summary>
        /// Zooms by 2.5, then by 0.4, then fits the whole range. When not frozen, zoomLevel ends
        /// where it started.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e) {
            ZoomIn();
            ZoomOut();
            Zoom100();
        }

        /// <summary>
        /// Stops the notify worker and undoes the subscriptions made in _Loaded and the
        /// constructor.
        /// </summary>
        private void _Unloaded(object sender, EventArgs e) {
            m_NotifyWorker.Stop();

            PreviewKeyDown -= _PreviewKeyDown;
            PreviewKeyUp -= _PreviewKeyUp;
            tickBar.MouseLeftButtonDown -= tickBar_MouseLeftButtonDown;
            tickBar.SizeChanged -= OnSizeChanged;
            LanesState.StateChanged -= OnLaneStateChanged;

            m_RollMapSettings.PropertyChanged -= ((Invoker<object, PropertyChangedEventArgs>) new Action<object, PropertyChangedEventArgs>(OnRollMapSettingsChanged)).As<PropertyChangedEventHandler>();
            m_RollMapColorsSettings.PropertyChanged -= ((Invoker<object, PropertyChangedEventArgs>) new Action<object, PropertyChangedEventArgs>(OnRollMapColorsSettingsChanged)).As<PropertyChangedEventHandler>();
        }

        /// <summary>
        /// The tick bar becomes focusable once clicked.
        /// </summary>
        private void tickBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            ((UIElement) sender).Focusable = true;
        }

        /// <summary>
        /// While left Shift is held, the zoom rectangle shows its Single symbol, and releasing it
        /// restores Plus. Auto-repeat key events are ignored.
        /// </summary>
        private void _PreviewKeyDown(object sender, KeyEventArgs e) {
            if (e.IsDown && e.Key == Key.LeftShift && !e.IsRepeat) {
                ZoomSelectionCanvas.dragSelectionBorder.SymbolMode = SelectionSymbolMode.Single;
                ZoomSelectionCanvas.dragSelectionBorder.InvalidateVisual();
            }
        }

        private void _PreviewKeyUp(object sender, KeyEventArgs e) {
            if (e.IsUp && e.Key == Key.LeftShift && !e.IsRepeat) {
                ZoomSelectionCanvas.dragSelectionBorder.SymbolMode = SelectionSymbolMode.Plus;
                ZoomSelectionCanvas.dragSelectionBorder.InvalidateVisual();
            }
        }

        #endregion

        #region zooming
        /// <summary>
        /// Reports _getZoomValue, which returns 1.5.
        /// </summary>
        public double CurrentZoom {
            get { return _getZoomValue(); }
        }

        /// <summary>
        /// Starts enabled. ImmediateUpdateAndScrollToMaximum switches it off once the tick bar
        /// shows more defects than the threshold.
        /// </summary>
        private bool m_AutoFullScaleEnabled = true;
        public bool AutoFullScaleEnabled
        {
            get
            {
                return m_AutoFullScaleEnabled;
            }

            set
            {
                if (value != m_AutoFullScaleEnabled)
                {
                    m_AutoFullScaleEnabled = value;
                    NotifyPropertyChanged("AutoFullScaleEnabled");
                }
            }
        }
        /// <summary>
        /// Starts at 3. ZoomIn raises it without limit, and ZoomOut lowers it while it is above 0.
        /// </summary>
        private int zoomLevel = 3;
        /// <summary>
        /// Defaults that the constructor overwrites from the roll map settings.
        /// </summary>
        private int m_AutoScaleMaximumNumbersOfDefects = 1000;
        private double m_UserPreferredRepeatWidth = 8;
        /// <summary>
        /// Both settings objects are fetched during field initialization, before the constructor
        /// body runs. The as casts give null if the registry holds another type.
        /// </summary>
        private TubeContracts.Configuration.IRollMapSettings m_RollMapSettings = ServiceExtensions.Settings[SettingsType.RollMap] as TubeContracts.Configuration.IRollMapSettings;
        private TubeContracts.Configuration.IRollMapColorsSettings m_RollMapColorsSettings = ServiceExtensions.Settings[SettingsType.RollMapColors] as TubeContracts.Configuration.IRollMapColorsSettings;

        private double _getZoomValue() {
            return 1.5;
        }

        private void _setZoomValue(double zoom) {
            SetZoom(zoom);
        }

        /// <summary>
        /// Passes 1 + 1.5 = 2.5 to SetZoom. zoomLevel counts only zoom-ins made while not frozen.
        /// </summary>
        public void ZoomIn() {
            var oldvalue = 1 + _getZoomValue();
            _setZoomValue(oldvalue);
            if (!IsFrozen) zoomLevel++;
        }

        /// <summary>
        /// Re-runs itself synchronously on the dispatcher when called from another thread.
        /// </summary>
        public void Zoom100() {
            if (!this.Dispatcher.CheckAccess()) {
                Dispatcher.Invoke(new Action(Zoom100));
                return;
            }
            FullScale();
        }

        /// <summary>
        /// Passes 1 / 2.5 = 0.4. When not frozen it zooms out only while zoomLevel is above 0, so a
        /// level of 0 makes the call do nothing. When frozen it always zooms out and the level is
        /// left alone.
        /// </summary>
        public void ZoomOut() {
            if (IsFrozen || zoomLevel > 0) {
                var oldvalue = 1/(1 + _getZoomValue());
                _setZoomValue(oldvalue);
            }
            if (!IsFrozen && zoomLevel > 0) zoomLevel--;
        }

        public void ToggleFullScale() {
            AutoFullScaleEnabled = !m_AutoFullScaleEnabled;
        }

        /// <summary>
        /// Zooms the tick bar only. Callers recompute the scroller maximum and redraw themselves.
        /// </summary>
        protected void _internalSetZoom(double zoomFaktor) {
            tickBar.SetZoom(zoomFaktor);
        }

        /// <summary>
        /// After zooming, the scroller range is recomputed and the view jumps to the selected
        /// defect if there is one. With auto full scale off, the new defect size is written back to
        /// the settings as the user's preferred width.
        /// </summary>
        private void SetZoom(double zoomFaktor) {
          tickBar.SetZoom(zoomFaktor);           
          SetScrollerMaximum();

          if (tickBar.IsDefectSelected) {
            hScroller.Value = tickBar.GetSelectedScaleOffset();
          }

          tickBar.InvalidateVisualEmergency();

          if (!m_AutoFullScaleEnabled) m_RollMapSettings.UserPreferredRepeatWidthInScreenPixel = CurrentDefectSize;
        }

        public void SetDefectSize(double defectSize)
        {
            tickBar.SetDefectSize(defectSize);
        }
        /// <summary>
        /// The zoom factor is the ratio of the area width to the selection width, or its inverse
        /// when InverseZoom is set. For example, 800 / 200 gives 4.
        /// </summary>
        private void ZoomSelectionCanvas_RegionDefined(DefinitionEventArgs e) {
            var lMinimum = Minimum;
            var lWidth = Maximum - lMinimum;
            var currentDefectSize = tickBar.currentDefectSize;
            var vX = tickBar.VirtualX;
            var vXMax = tickBar.VirtualXMax;

            var newZoom = !e.InverseZoom ? e.AreaWidth/e.Width : e.Width/e.AreaWidth;

            // If zooming would make the whole range narrower than the column, the range is fitted
            // exactly instead and the scroller is reset to 0.
            if (lWidth*currentDefectSize*newZoom < ColumnMain.ActualWidth) {
                newZoom = ColumnMain.ActualWidth/(lWidth*currentDefectSize);
                _internalSetZoom(newZoom);

                hScroller.Value = 0;
                hScroller.Maximum = 0;
                tickBar.InvalidateVisual();
                return;
            }

            // Caps the defect size at MaxDefectVisualWidth. Size 10 with zoom 8 would be 80 over a
            // cap of 50, so the zoom becomes 5.
            if (currentDefectSize*newZoom > mMaxDefectVisualWidth) {
                newZoom = MaxDefectVisualWidth/currentDefectSize;
            }

            // The roll position under the selection's left edge, or under its right edge mirrored
            // from VirtualXMax for the other direction.
            var newLeft = RollDirection == RollDirection.LeftRight ? vX + e.X/currentDefectSize : vXMax - (e.X + e.Width)/currentDefectSize;

            double newValue;
            // When zooming in, LeftRight scrolls so the selection start is at the left edge, while
            // the mirrored direction subtracts it from the new scroll maximum. When zooming out,
            // the view shifts left by the scaled selection offset, not below 0.
            if (newZoom >= 1) {
                var rm = Maximum - tickBar.VirtualWidth/(currentDefectSize*newZoom);
                newValue = RollDirection == RollDirection.LeftRight ? newLeft : rm - newLeft;
            } else {
                newValue = vX - e.X/currentDefectSize/newZoom;
                if (newValue < 0) newValue = 0;
            }

            _internalSetZoom(newZoom);
            SetScrollerMaximum();
            hScroller.Value = newValue;
            tickBar.InvalidateVisual();
        }

        /// <summary>
        /// Only a selection made while a waste zone is selected counts as a change. Failures are
        /// logged as warnings.
        /// </summary>
        private void WasteSelectionCanvas_MaybeRegionChangeConfirmed(DefinitionEventArgs e) {
            if (!HasSelectedUserWasteZones) return;
            try {
                TriggerWasteZoneEvent(e, UserWasteZoneChanged);
            } catch (Exception ex) {
                log.Warn(ex,"Could not define WasteZone");
            }
        }

        private void WasteSelectionCanvas_RegionDefined(DefinitionEventArgs e) {
            try {
                TriggerWasteZoneEvent(e, UserWasteZoneDefined);
            } catch (Exception ex) {
                log.Warn(ex,"Could not define WasteZone");
            }
        }

        /// <summary>
        /// Converts the rectangle to positions. With FillHeight, the zone covers every lane.
        /// Otherwise it covers the lanes under the rectangle. After snapping, the event is raised
        /// only if the range is not empty and, for lane ranges, the bottom lane is not above the
        /// top lane.
        /// </summary>
        void TriggerWasteZoneEvent(DefinitionEventArgs e, UserWasteZoneDefinitionEventHandler eventHandler) {
            if (eventHandler != null) {
                double leftSelectedValue, rightSelectedValue;
                if (!ArrangeStartStop(e, out leftSelectedValue, out rightSelectedValue)) { return; }

                if (WasteSelectionCanvas.FillHeight) {
                    GetStartStop(ref leftSelectedValue, ref rightSelectedValue, 0, ActiveLanes - 1);

                    if (rightSelectedValue >= leftSelectedValue) {
                        eventHandler(new UserWasteZoneDefinitionEventArgs(
                            leftSelectedValue, rightSelectedValue, e));
                    }
                } else {
                    int topLimit, bottomLimit;
                    tickBar.SelectLaneRange(WasteSelectionCanvas.Top, WasteSelectionCanvas.Bottom, out topLimit, out bottomLimit);
                    GetStartStop(ref leftSelectedValue, ref rightSelectedValue, topLimit, bottomLimit);

                    if (bottomLimit >= topLimit && rightSelectedValue >= leftSelectedValue) {
                        eventHandler(new UserWasteZoneDefinitionEventArgs(
                            leftSelectedValue, rightSelectedValue, e, topLimit, bottomLimit));
                    }
                }
            }
        }

        /// <summary>
        /// Web zones are snapped over every lane, and other zones only over their own lane range.
        /// </summary>
        void SetStartStop(nqUserZone zone) {
            var start = zone.IsWebZone ? 0 : zone.LaneStart;
            var stop = zone.IsWebZone ? ActiveLanes - 1 : zone.LaneStop;

            var left = zone.Start;
            var right = zone.Stop;
            GetStartStop(ref left, ref right, start, stop);

            zone.Start = left;
            zone.Stop = right;
        }

        /// <summary>
        /// Repeatedly asks defectsData for a start at or around left and a stop around right until
        /// neither changes. A failed stop lookup sets right to left - 1, and a stop before the
        /// start is returned as is. Either outcome leaves right below left, which callers treat as
        /// empty and skip.
        /// </summary>
        void GetStartStop(ref double left, ref double right, int startLane, int stopLane)
        {
            double start, stop = 0;
            while (true)
            {
                start = defectsData.GetStartPosition(left, startLane, stopLane);
                if (!defectsData.GetStopPosition(right, startLane, stopLane, out stop, defectsData is nqWcfDefectsData))
                {
                    right = left - 1;
                    return;
                }
                if (stop < start)
                {
                    left = start;
                    right = stop;
                    return;
                }
                if (left == start && right == stop) return;
                left = start;
                right = stop;
            }
        }

        /// <summary>
        /// Always uses the lanes under the rectangle and snaps like waste zones. It raises
        /// UserIgnoreZoneDefined only for a non-empty range.
        /// </summary>
        private void IgnoreSelectionCanvas_RegionDefined(DefinitionEventArgs e) {
            double leftSelectedValue, rightSelectedValue;
            if (!ArrangeStartStop(e, out leftSelectedValue, out rightSelectedValue)) { return; }

            int topLimit, bottomLimit;
            tickBar.SelectLaneRange(IgnoreSelectionCanvas.Top, IgnoreSelectionCanvas.Bottom, out topLimit, out bottomLimit);
            GetStartStop(ref leftSelectedValue, ref rightSelectedValue, topLimit, bottomLimit);
            if (bottomLimit >= topLimit && rightSelectedValue >= leftSelectedValue) {
                UserIgnoreZoneDefined(new UserIgnoreZoneDefinitionEventArgs(leftSelectedValue, rightSelectedValue, e, topLimit, bottomLimit));
            }
        }

        /// <summary>
        /// Turns pixels into positions, with the right edge made inclusive by subtracting 1.
        /// Example for LeftRight: VirtualX 200, size 4, X 40, width 80 gives 210 to 229. Mirrored
        /// with VirtualXMax 500, the same selection gives 470 to 489. Results are clamped to the
        /// data range and ordered by nqUserZone.ArrangeStartStop.
        /// </summary>
        bool ArrangeStartStop(DefinitionEventArgs e, out double leftSelectedValue, out double rightSelectedValue) {
            var zoom = tickBar.currentDefectSize;

            double dLeft, dRight;
            if (RollDirection == RollDirection.LeftRight) {
                dLeft = tickBar.VirtualX + e.X/zoom;
                dRight = tickBar.VirtualX + (e.X + e.Width)/zoom - 1;
            } else {
                dLeft = tickBar.VirtualXMax - (e.X + e.Width)/zoom;
                dRight = tickBar.VirtualXMax - e.X/zoom - 1;
            }
            leftSelectedValue = dLeft;
            rightSelectedValue = dRight;

            // Returns false without clamping when either value fails IsUseableNumber, so no zone
            // event follows.
            if (!leftSelectedValue.IsUseableNumber() || !rightSelectedValue.IsUseableNumber()) {
                return false;
            }
            if (leftSelectedValue < defectsData.Minimum) leftSelectedValue = defectsData.Minimum;
            if (leftSelectedValue > defectsData.Maximum) leftSelectedValue = defectsData.Maximum;
            if (rightSelectedValue < defectsData.Minimum) rightSelectedValue = defectsData.Minimum;
            if (rightSelectedValue > defectsData.Maximum) rightSelectedValue = defectsData.Maximum;
            nqUserZone.ArrangeStartStop(ref leftSelectedValue, ref rightSelectedValue);
            return true;
        }

        /// <summary>
        /// A zero defect size would divide by zero, so nothing happens then. Example: column 800 at
        /// 4 pixels gives 200 visible units, so Maximum 1000 gives a scroller maximum of 800. A
        /// range smaller than the view makes it negative.
        /// </summary>
        private void SetScrollerMaximum() {
            if (tickBar.currentDefectSize == 0.0)
                return;
            
            var avail = ColumnMain.ActualWidth;
            var defects = avail/tickBar.currentDefectSize;
            hScroller.Maximum = Maximum - defects;
            tickBar.VirtualWidth = avail;
        }

        /// <summary>
        /// The first real width only recomputes the scroller. Later changes scale the zoom by the
        /// width ratio, so 600 to 900 zooms by 1.5 and the same range stays visible.
        /// </summary>
        private void gr1_SizeChanged(object sender, SizeChangedEventArgs e) {
            if (e.NewSize.Width > 0) {
                if ( e.PreviousSize.Width > 0) {
                    var zoom = e.NewSize.Width/e.PreviousSize.Width;
                    _internalSetZoom(zoom);
                }
                SetScrollerMaximum();
                tickBar.InvalidateVisual();
            }
        }

        /// <summary>
        /// Every scroll value change is passed on to the tick bar's visible window.
        /// </summary>
        private void hScroller_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            _updateVirtualX(e.NewValue);
        }

        /// <summary>
        /// Mirrors the value for right-to-left rolls. With scroller maximum 800, a value of 100
        /// gives VirtualX 700.
        /// </summary>
        private void _updateVirtualX(double newValue) {
            var result = RollDirection == RollDirection.LeftRight ? newValue : hScroller.Maximum - newValue;
            tickBar.VirtualX = result;
            tickBar.ReplaceSelectedDefectVisual(false);
        }

        /// <summary>
        /// Sets the defect position and lane on the tick bar before asking it to re-place the
        /// selection visuals.
        /// </summary>
        public void ShowAndReplaceSelectedDefectAndEventVisuals(int laneNumber, double defectPosition) {
            tickBar.SelectedDefectPosition = defectPosition;
            tickBar.SelectedLaneNumber = laneNumber;
            tickBar.ReplaceSelectedDefectVisual(true);
        }
        /// <summary>
        /// Unlike most marshaling in this class, it is queued with InvokeAsync, so a caller on
        /// another thread does not wait.
        /// </summary>
        public void HideSelectedDefectAndEventVisuals() {
            if (!Dispatcher.CheckAccess()) {
                Dispatcher.InvokeAsync(HideSelectedDefectAndEventVisuals);
                return;
            }
            tickBar.HideSelectedDefectVisual();
        }

        #endregion

        #region tickBar Events

        /// <summary>
        /// Clicks that end a zoom or waste drag are not reported as defect clicks.
        /// </summary>
        private void tickBar_DefectClicked(SelectedDefect selectedEntry) {

            if (ZoomSelectionCanvas.IsDraggingSelectionRect || WasteSelectionCanvas.IsDraggingSelectionRect) return;
            DefectClicked(selectedEntry);
        }

        public LaneError FindAndSelectDefect(double defectPosition) {
            return tickBar.FindAndSelectDefect(defectPosition);
        }

        public void SelectDefect(SelectedDefect selectedEntry) {
            tickBar.SelectDefect(selectedEntry);
        }

        /// <summary>
        /// Scrolls only when the found defect lies outside the current view, and reports whether a
        /// defect was found.
        /// </summary>
        public bool TryFindAndSelectNextDefect(double from, DefectSearchTypes findAccepted = DefectSearchTypes.All) {
            var entry = tickBar.FindAndSelectNextDefect(from, findAccepted);
            SetScrollerIfOutOfBounds(entry);
            return entry != null;
        }

        public bool TryFindAndSelectPreviousDefect(double from, DefectSearchTypes findAccepted = DefectSearchTypes.All) {
            var entry = tickBar.FindAndSelectPreviousDefect(from, findAccepted);
            SetScrollerIfOutOfBounds(entry);
            return entry != null;
        }

        public LaneError FindAndSelectNearestDefect(double defectPosition) {
            return tickBar.FindAndSelectNearestDefect(defectPosition);
        }

        /// <summary>
        /// WithinBoundaries supplies the scroller value that would bring the defect into view, and
        /// it is applied only when the defect is outside.
        /// </summary>
        private void SetScrollerIfOutOfBounds(LaneError selectedEntry) {
            double newValue;
            if (selectedEntry != null && !tickBar.WithinBoundaries(selectedEntry.DefectPosition, out newValue)) {
                hScroller.Value = newValue;
            }
        }

        private void tickBar_EventClicked(SelectedDefect entry) {
            if (ZoomSelectionCanvas.IsDraggingSelectionRect || WasteSelectionCanvas.IsDraggingSelectionRect) return;
            EventClicked(entry);
        }

        private void tickBar_LaneClicked(int selected, int unselected) {
            LaneClicked(selected, unselected);
        }

        /// <summary>
        /// Forwards the tick bar's freeze change and refreshes bindings on IsFrozen.
        /// </summary>
        void TickBar_FreezeChanged(bool isFrozen) {
            FreezeChanged(isFrozen);
            NotifyPropertyChanged("IsFrozen");
        }


        #endregion

        #region hScroller Events

        /// <summary>
        /// Clicking the track puts the thumb centre under the pointer, while clicks on the arrow
        /// buttons are left alone. Example: width 300, buttons 17, click at 150, thumb 30, track
        /// 266. That gives an available length of 236 and a relative position of 118, so the value
        /// becomes half the maximum.
        /// </summary>
        private void hScroller_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            var localScroller = (System.Windows.Controls.Primitives.ScrollBar)sender;
            var horizontalLength = localScroller.ActualWidth;
            var horizontalDown = e.GetPosition(localScroller).X;

            if (horizontalDown < actualScrollBarButtonsWidth || horizontalDown >= horizontalLength - actualScrollBarButtonsWidth) 
                return;

            var actualThumbWidth = localScroller.Track.Thumb.ActualWidth;
            var availableTrackLength = localScroller.Track.ActualWidth - actualThumbWidth;

            var thumbRelativePosition = horizontalDown - actualScrollBarButtonsWidth - actualThumbWidth / 2;
            localScroller.Value = localScroller.Maximum * (thumbRelativePosition / availableTrackLength);
        }
        #endregion

        #region laneNumbers Events
        /// <summary>
        /// Lane number clicks are reported through the same LaneClicked event as tick bar lane
        /// clicks.
        /// </summary>
        private void laneNumbers_LaneClicked(int selected, int unselected) {
            LaneClicked(selected, unselected);
        }

        #endregion

        #region PropertyChanged Events

        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Callers in this class pass property names explicitly, so the caller-name default is used
        /// only when an argument is omitted.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName]string propertyName = null) {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// Registered without metadata, so the property has no change callback of its own.
        /// </summary>
        private static DependencyProperty TicksPlacementProperty = DependencyProperty.Register("TicksPlacement", typeof(nqWPFTicksPlacement), typeof(nqWPFRollMapControl));
    }

    #region Args

    #endregion
}
