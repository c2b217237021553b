/*
 * Displays one live strobe view of the inspected web. ShowWPFImage takes an IStrobeView, or reuses
 * the last one, computes the zoomed display rectangle and calls UpdateContent. UpdateContent picks
 * the background and foreground buffers, redraws only those whose IDs or zoom changed, then
 * refreshes the lane/waste overlays and the defect borders. Rearrange sizes and centers the
 * containers, places the title, and feeds one fit scale into the overlay transform and both
 * shaders. Settings and the blink phase are static and shared by every instance; the first
 * instance loads them and starts a 50 ms timer, and each instance reapplies foreground visibility
 * on the UI thread.
 */
using AuxiliaryFunctions;
using ImageUI.WpfControls;
using Native;
using Brilato.Core;
using Brilato.Core.InspectionConfig;
using JalbeNix.ServiceRegistry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Buffers;
using TubeContracts.Infrastructure;
using TubeContracts.Pattern;
using TubeWpfControls;
using NLog;

namespace TubeScan
{
    /// <summary>
    /// Interaction logic for StrobeControl.xaml
    /// </summary>
    public partial class StrobeControl : UserControl, INotifyPropertyChanged
    {
        #region private fields

        private static readonly Logger log = LogManager.GetCurrentClassLogger();


        /// <summary>
        /// One 180-degree rotation instance is shared by all controls and applied as the Container
        /// layout transform when RotateLiveImage is set, so the whole image stack, overlays
        /// included, is turned together.
        /// </summary>
        private static RotateTransform s_RotationTransformation = new RotateTransform(180);
        /// <summary>
        /// Guards the one-time static setup in the constructor: only the first instance fetches the
        /// settings, subscribes the static handlers and starts the blink timer.
        /// </summary>
        private static bool s_Initialized = false;

        /// <summary>
        /// The sharpen effect is applied to CanvasBackground; UpdateShaders rescales its Width and
        /// Amount whenever the zoom changes.
        /// </summary>
        readonly HLSLShader.nqSharpenShaderEffect m_SharpenShader=HLSLShader.nqSharpenShaderEffect.Create();
        /// <summary>
        /// The zoom effect is shared by ImageBackground and ImageForeground, so both images are
        /// zoomed with identical texture size, paddings and factor.
        /// </summary>
        readonly HLSLShader.nqZoomShaderEffect m_ZoomShader=HLSLShader.nqZoomShaderEffect.Create();
        /// <summary>
        /// Holds the translation first and the scaling second, so overlay coordinates are shifted
        /// by the zoom origin before being scaled; the same group is the render transform of both
        /// overlay canvases.
        /// </summary>
        readonly TransformGroup m_OverlayTransformation = new TransformGroup();
        readonly TranslateTransform m_OverlayTranslation = new TranslateTransform(0, 0);
        readonly ScaleTransform m_OverlayScaling = new ScaleTransform(1,1);

        /// <summary>
        /// Optional replacement buffers set through the ForegroundOverlay and BackgroundOverlay
        /// properties; ChooseBuffers uses them instead of the view's own buffers when they are
        /// large enough.
        /// </summary>
        private IExclusiveNativeBuffer m_ForegroundOverlay;
        private IExclusiveNativeBuffer m_BackgroundOverlay;

        /// <summary>
        /// Used to log failures when building a bitmap source from the foreground or background
        /// buffer, and from the blink-driven visibility update.
        /// </summary>
        private DelayedErrorLog m_ForegroundError = new DelayedErrorLog(log, NLog.LogLevel.Warn, "Unable to set foreground.");
        private DelayedErrorLog m_BackgroundError = new DelayedErrorLog(log, NLog.LogLevel.Warn, "Unable to set background.");

        /// <summary>
        /// Toggled by left clicks; ShowWPFImage resets it on each new frame, so the next click
        /// after an update selects again.
        /// </summary>
        bool m_Selected = false;


        /// <summary>
        /// Buffer IDs shown last; UpdateContent redraws a layer only when its ID differs, so
        /// writing 0 here forces the next update to redraw that layer.
        /// </summary>
        private int m_LastBackgroundID;
        private int m_LastForegroundID;
        private bool m_IsForegroundVisible = true;
        private bool m_IsDefectOverlayVisible = true;
        /// <summary>
        /// Masks used at the last lane overlay build; SetOverlays compares against them to skip
        /// rebuilding, and ClearLaneOverlay zeroes them.
        /// </summary>
        private uint m_LastDisabledOverlayMask;
        private uint m_LastWasteOverlayMask;
        /// <summary>
        /// Zoomed region returned by GetZoomedRect, in the coordinates of the overlay canvases; its
        /// size is the source size for every GetScale call in the layout code.
        /// </summary>
        private Rect m_CurrentDisplayRect;
        /// <summary>
        /// Unzoomed rectangle of the last view; a change in it counts as a zoom change and triggers
        /// Rearrange.
        /// </summary>
        private Rect m_UnzoomedRect;
        /// <summary>
        /// View currently displayed; ShowWPFImage(null) redraws it, and it is set to null whenever
        /// the control is not visible.
        /// </summary>
        private IStrobeView m_CurrentView;
        /// <summary>
        /// Compared by reference in SetOverlays; a different repeat configuration object forces a
        /// full lane overlay rebuild and disables the early exit for empty masks.
        /// </summary>
        private IRepeatConfig m_LastRepeatConfig;
        /// <summary>
        /// Palette used when the foreground buffer has one byte per pixel; rebuilt by
        /// OnZoneProcessingSettingsChanged when the matrix or secondary zone colors change.
        /// </summary>
        private static BitmapPalette s_DefectOverlayBitmapBitmapPalette;
        /// <summary>
        /// IDs drawn from NextViewID each time an overlay property is assigned, so a newly set
        /// overlay always differs from the last shown ID and is redrawn.
        /// </summary>
        private int m_ForgroundOverlayID;
        private int m_BackgroundOverlayID;

        private static TubeContracts.Configuration.IZoneProcessingSystemSettings  s_ZoneProcessingSettings;
        private static Brilato.Core.DefectViewSettings s_DefectViewSettings;
        private static TubeContracts.Configuration.IDefectViewEnhancementSettings s_DefectViewEnhancementSettings;
        private static int s_RectangleBorderWidth;
        private static bool s_ClassificationTextEnabled;
        private static int s_MaxDefectBordersToShow;
        /// <summary>
        /// Flag mask: a defect area of Matrix type gets a border only if its SubType shares at
        /// least one bit with this mask.
        /// </summary>
        private static nqDefectBlobFlags s_ShowDefectBordersFor;


        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the
        /// per-instance handler marshals to the dispatcher; 50 ms is the resolution of the blink
        /// phases.
        /// </summary>
        static Timer s_DefectImageBlinkingDispatcherTimer = new Timer { Interval = 50 };
        /// <summary>
        /// Starting at MinValue makes the elapsed time on the first tick huge, so the first tick
        /// switches the blink phase to off at once.
        /// </summary>
        static DateTime s_LastToggleTime = DateTime.MinValue;
        /// <summary>
        /// Blink phase shared by every control: true means foreground and defect borders may be
        /// shown.
        /// </summary>
        static bool s_ForegroundVisible = true;

        /// <summary>
        /// Off and on durations in milliseconds, copied from the defect view settings by
        /// OnDefectViewSettingsChanged.
        /// </summary>
        private static int s_BlinkOffTime;
        private static int s_BlinkOnTime;


        private ZoomMode m_ZoomMode;
        private bool m_IsLaneOverlayVisible;
        /// <summary>
        /// Lane array used at the last overlay build, compared by reference; ClearLaneOverlay sets
        /// it to null so the next build runs.
        /// </summary>
        private IWebLane[] m_LastLanes;
        /// <summary>
        /// Control size at the last lane overlay build; a resize changes divider widths, so a
        /// different size forces a rebuild.
        /// </summary>
        private Size m_LastControlSize;
        private TitleAlignement m_TitleAlignment;
        #endregion

        #region public fields

        private static TubeContracts.Configuration.IWebViewingSettings s_WebViewingSettings;
        private static Brilato.Core.InspectionConfig.SharpenVisualSettings s_SharpenVisualSettings;
        private static TubeContracts.Infrastructure.IGlowManagerService s_GlowManagerService;

        #endregion
    

        #region properties

        /// <summary>
        /// Gets or sets the foreground overlay.
        /// </summary>
        /// <value>
        /// The foreground overlay.
        /// </value>
        public IExclusiveNativeBuffer ForegroundOverlay
        {
            // Returns the stored value; after a set it may still return the previous buffer until
            // the queued dispatcher action has run.
            get { return m_ForegroundOverlay; }
            set
            {
                // Assignment, ID update and redraw run asynchronously on the UI thread, so the
                // setter can be called from any thread and returns before the overlay is shown.
                Dispatcher.InvokeAsync(() =>
                {
                    m_ForegroundOverlay = value;
                    // A fresh ID makes UpdateContent see a changed foreground and redraw it even
                    // if the view itself did not change.
                    m_ForgroundOverlayID = s_GlowManagerService.NextViewID;
                    ShowWPFImage(null); //no need to rearrange
                });
            }
        }

        /// <summary>
        /// Gets or sets the background overlay.
        /// </summary>
        /// <value>
        /// The background overlay.
        /// </value>
        public IExclusiveNativeBuffer BackgroundOverlay
        {
            get { return m_BackgroundOverlay; }
            set
            {

                Dispatcher.InvokeAsync(() =>
                {
                    m_BackgroundOverlay = value;
                    // A fresh ID makes UpdateContent see a changed background and redraw it on the
                    // next ShowWPFImage call.
                    m_BackgroundOverlayID = s_GlowManagerService.NextViewID;
                    ShowWPFImage(null); //no need to rearrange.
                });
            }
        }

        /// <summary>
        /// Area available for the image inside the border. Width removes the left thickness twice;
        /// height removes the top thickness once plus the left thickness twice. For a 500x300
        /// Container with a uniform border of 2 this gives 496x294; negative results are clamped to
        /// 0, which makes GetScale return 0.
        /// </summary>
        Rect DestinationRect => new Rect(0, 0,
        Math.Max(0, Container.ActualWidth - 2 * BorderCtrl.BorderThickness.Left),
        Math.Max(0, Container.ActualHeight - BorderCtrl.BorderThickness.Top - 2 * BorderCtrl.BorderThickness.Left)
        );

        /// <summary>
        /// Gets or sets the background mode.
        /// </summary>
        /// <value>
        /// The background mode.
        /// </value>
        public BackgroundMode BackgroundMode { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title
        {
            get
            {
                // Returns null when the label has no content.
                return lblTitle.Content?.ToString();
            }
            set
            {
                lblTitle.Content = value;
            }
        }


        /// <summary>
        /// Gets or sets the title location on the strobe control.
        /// </summary>
        /// <value>
        /// The title location.
        /// </value>
        public TitleAlignement TitleAlignement
        {
            get
            {
                return m_TitleAlignment;
            }
            set
            {
                // Only a real change re-runs CenterContainers, which recomputes the label's grid
                // cell and offset.
                if (value != m_TitleAlignment)
                {
                    m_TitleAlignment = value;
                    CenterContainers();
                }
            }
        }


        /// <summary>
        /// Gets or sets the width of the border.
        /// </summary>
        /// <value>
        /// The width of the border.
        /// </value>
        public double BorderWidth
        {
            get
            {
                // Reads only the left thickness; the setter always applies the same value to all
                // four sides, so they normally agree.
                return BorderCtrl.BorderThickness.Left;
            }

            set
            {
                BorderCtrl.BorderThickness = new Thickness(value);
            }
        }

        /// <summary>
        /// Gets or sets the color of the border.
        /// </summary>
        /// <value>
        /// The color of the border.
        /// </value>
        public Brush BorderColor
        {
            get
            {
                return BorderCtrl.BorderBrush;
            }

            set
            {
                BorderCtrl.BorderBrush = value;
            }
        }

        /// <summary>
        /// Gets or sets the zoom mode.
        /// </summary>
        /// <value>
        /// The zoom mode.
        /// </value>
        public ZoomMode ZoomMode
        {
            get { return m_ZoomMode; }
            set
            {
                // Only raises PropertyChanged; the new mode takes effect at the next ShowWPFImage,
                // where it is passed to GetZoomedRect, and ManualZoom decides whether
                // OnZoomChanged redraws.
                if (value != m_ZoomMode)
                {
                    m_ZoomMode = value;
                    NotifyPropertyChange(nameof(ZoomMode));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsForegroundVisible
        {
            get { return m_IsForegroundVisible; }
            set
            {
                if (value != m_IsForegroundVisible)
                {
                    // PropertyChanged is raised on the caller's thread, while the visual update is
                    // queued to the dispatcher.
                    m_IsForegroundVisible = value;
                    NotifyPropertyChange(nameof(IsForegroundVisible));
                    // UpdateVisibility also calls Rearrange, since CenterContainers only resizes
                    // containers that are currently visible.
                    Dispatcher.InvokeAsync(() => UpdateVisibility());
                }
            }
        }

        public bool IsLaneOverlayVisible
        {
            get { return m_IsLaneOverlayVisible; }
            set
            {
                if (value != m_IsLaneOverlayVisible)
                {
                    m_IsLaneOverlayVisible = value;
                    NotifyPropertyChange(nameof(IsLaneOverlayVisible));
                    // Shows or hides CanvasLaneOverlays; a hidden lane overlay is also cleared by
                    // ShowWasteOverlay on the next update.
                    Dispatcher.InvokeAsync(() => UpdateVisibility());
                }
            }
        }

        public bool IsDefectOverlayVisible
        {
            get { return m_IsDefectOverlayVisible; }
            set
            {
                if (value != m_IsDefectOverlayVisible)
                {
                    m_IsDefectOverlayVisible = value;
                    NotifyPropertyChange(nameof(IsDefectOverlayVisible));
                    // When switched off, UpdateVisibility collapses the defect canvas and
                    // ShowDefectOverlay removes its borders on the next update.
                    Dispatcher.InvokeAsync(() => UpdateVisibility());
                }
            }
        }

        #endregion

        #region events
        /// <summary>
        /// Occurs when [view selected].
        /// </summary>
        public event ViewSelectedEventHandler ViewSelected = (a, b) => { };

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (a, b) => { };

        #endregion

        #region constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="StrobeControl"/> class.
        /// </summary>
        public StrobeControl()
        {
            // Static setup runs once: settings and the glow manager come from the service
            // registry, the static handlers are subscribed strongly, and each handler is called
            // once with a null property name to load its cached values before any control uses
            // them.
            if (!s_Initialized)
            {
                s_Initialized = true;
                s_SharpenVisualSettings = JalbeNix.ServiceRegistry.ServiceExtensions.Settings[SettingsType.SharpenVisual] as Brilato.Core.InspectionConfig.SharpenVisualSettings;
                s_GlowManagerService = JalbeNix.ServiceRegistry.ServiceExtensions.Services[ServiceType.GlowManager] as TubeContracts.Infrastructure.IGlowManagerService;
                s_WebViewingSettings= JalbeNix.ServiceRegistry.ServiceExtensions.Settings[SettingsType.WebViewing] as IWebViewingSettings;

                s_DefectViewSettings = JalbeNix.ServiceRegistry.ServiceExtensions.Settings[SettingsType.DefectView] as Brilato.Core.DefectViewSettings;
                s_DefectViewSettings.PropertyChanged += OnDefectViewSettingsChanged;
                // A null property name hits the null case of the switch, which refreshes every
                // cached value.
                OnDefectViewSettingsChanged(s_DefectViewSettings, new PropertyChangedEventArgs(null));


                s_DefectViewEnhancementSettings = JalbeNix.ServiceRegistry.ServiceExtensions.Settings[SettingsType.DefectViewEnhancement] as TubeContracts.Configuration.IDefectViewEnhancementSettings;
                s_DefectViewEnhancementSettings.PropertyChanged += OnDefectViewEnhancementSettingsChanged;
                OnDefectViewEnhancementSettingsChanged(s_DefectViewEnhancementSettings, new PropertyChangedEventArgs(null));



                s_ZoneProcessingSettings = JalbeNix.ServiceRegistry.ServiceExtensions.Settings[SettingsType.ZoneProcessing] as TubeContracts.Configuration.IZoneProcessingSystemSettings;
                s_ZoneProcessingSettings.PropertyChanged += OnZoneProcessingSettingsChanged;
                OnZoneProcessingSettingsChanged(s_ZoneProcessingSettings, new PropertyChangedEventArgs(null));

                // The static blink handler is subscribed before any instance subscribes through
                // the WeakEventManager, so on each tick the phase is updated before instances are
                // asked to reapply it.
                s_DefectImageBlinkingDispatcherTimer.Elapsed += BlinkStateHandler;
                s_DefectImageBlinkingDispatcherTimer.Start();
            }

            InitializeComponent();
            // Any size change goes through Invalidate, which forces a full redraw with a
            // recomputed zoom rectangle.
            this.SizeChanged += OnSizeChanged;

            // Translation is added before scaling so a source point is first moved by the zoom
            // origin and then scaled; both overlay canvases share this one group and therefore
            // stay aligned.
            m_OverlayTransformation.Children.Add(m_OverlayTranslation);
            m_OverlayTransformation.Children.Add(m_OverlayScaling);
            CanvasDefectOverlays.RenderTransform = m_OverlayTransformation;
            CanvasLaneOverlays.RenderTransform = m_OverlayTransformation;

            // Both images use the zoom shader; the sharpen shader sits on the parent canvas, so it
            // applies to the background layer.
            ImageBackground.Effect = m_ZoomShader;
            ImageForeground.Effect = m_ZoomShader;
            CanvasBackground.Effect = m_SharpenShader;
            // Weak subscriptions let the static settings objects, glow manager and shared timer
            // raise events into this control without keeping it alive after it is discarded.
            WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.AddHandler(s_WebViewingSettings, nameof(INotifyPropertyChanged.PropertyChanged), OnWebViewingSettingsChanged);
            WeakEventManager<Timer, EventArgs>.AddHandler(s_DefectImageBlinkingDispatcherTimer, nameof(Timer.Elapsed), ForegroundVisibilityHandler);
            WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.AddHandler(s_SharpenVisualSettings, nameof(INotifyPropertyChanged.PropertyChanged), OnSharpenSettingsChanged);
            WeakEventManager<IGlowManagerService, TypedEventArgs<Rect?>>.AddHandler(s_GlowManagerService, nameof(IGlowManagerService.ManualZoomChanged), OnZoomChanged);

            // Applies the current RotateLiveImage setting right away instead of waiting for a
            // settings change.
            UpdateRotation();
        }
        #endregion


        #region mouse handling
        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            // A click while selected, or when no view is shown, deselects and raises ViewSelected
            // with empty arguments; otherwise it selects and passes the current view.
            if (m_Selected || m_CurrentView == null)
            {
                m_Selected = false;
                ViewSelected(this, new TypedEventArgs<IStrobeView>());
                return;
            }

            m_Selected = true;
            ViewSelected(this, new TypedEventArgs<IStrobeView>(m_CurrentView));
        }

        #endregion

        #region public methods
        /// <summary>
        /// Only clears the flag; no ViewSelected event is raised, so the next click selects again.
        /// </summary>
        public void Deselect()
        {
            m_Selected = false;
        }

        /// <summary>
        /// Clears the view.
        /// </summary>
        public void ClearView()
        {
            // Also resets the remembered lane masks, so the next lane overlay update rebuilds its
            // elements.
            ClearLaneOverlay();

            lblTitle.Content = string.Empty;
            ImageBackground.Source = null;
            ImageForeground.Source = null;
            CanvasDefectOverlays.Children.Clear();
        }
        #endregion

        #region private methods

        private void UpdateRotation()
        {
            // Uses the shared 180-degree rotation or no transform at all; the transform is a
            // LayoutTransform, so the layout is measured on the rotated content.
            Container.LayoutTransform = s_WebViewingSettings.RotateLiveImage ? s_RotationTransformation : null;
        }



        private void OnWebViewingSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Null and empty property names mean all properties changed, so rotation is
                // re-evaluated for them as well.
                case null:
                case "":
                case nameof(IWebViewingSettings.RotateLiveImage):
                    // Settings events can come from any thread, so the update is queued to the
                    // dispatcher.
                    Dispatcher.InvokeAsync(() => UpdateRotation());
                    break;
            }
        }

        private void OnZoomChanged(object sender, TypedEventArgs<Rect?> e)
        {
            // Manual zoom events are ignored unless this control's ZoomMode includes ManualZoom;
            // the rectangle in the event is not used, the redraw queries GetZoomedRect again.
            if (ZoomMode.HasFlag(ZoomMode.ManualZoom))
            {
                Dispatcher.InvokeAsync(() =>
                {
                            // Skips redrawing controls that are not loaded, since the event can
                            // arrive while the control is detached.
                            if(IsLoaded)
                            { 
                                ShowWPFImage(null);
                            }
                        });
            }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Invalidate();
        }

        /// <summary>
        /// Shows the wpf image.
        /// </summary>
        /// <param name="viewInfo">The view information.</param>
        public void ShowWPFImage(IStrobeView viewInfo)
        {
            // A hidden control forgets its view, so later ShowWPFImage(null) calls, such as from
            // overlay setters or zoom events, do nothing until a view is passed in again.
            if (Visibility != Visibility.Visible)
            {
                m_CurrentView = null;
                return;
            }

            // Null means redraw the current view with the current size and zoom.
            if (viewInfo == null)
            {
                viewInfo = m_CurrentView;
            }

            if (viewInfo == null)
            {
                return;
            }

            try
            {
                // Any new frame cancels the click selection state.
                m_Selected = false;
                m_CurrentView = viewInfo;

                // The zoomed rectangle depends on the current destination size and ZoomMode, so a
                // resize or mode change shows up here as a different rectangle.
                var newDisplayRect = viewInfo.GetZoomedRect(DestinationRect.Size, ZoomMode);

                bool zoomChanged = false;
                if (newDisplayRect != m_CurrentDisplayRect)
                {
                    m_CurrentDisplayRect = newDisplayRect;
                    zoomChanged = true;
                }

                // A changed unzoomed rectangle means the source geometry changed, so it forces the
                // same full redraw and rearrange as a zoom change.
                if (m_UnzoomedRect!=viewInfo.UnzoomedRect)
                {
                    m_UnzoomedRect=viewInfo.UnzoomedRect;
                    zoomChanged=true;
                }

                UpdateContent(zoomChanged);
            }
            catch (Exception ex)
            {
                // Failures are logged as warnings and the previous content stays on screen.
                log.Warn(ex,"Live window update not possible");
            }
        }

        /// <summary>
        /// Lets catch blocks in this method also receive corrupted-state exceptions such as access
        /// violations raised while reading native buffers, where the runtime honours this
        /// attribute.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void UpdateContent( bool zoomChanged)
        {
            // The same GDI rectangle crops both the background and the foreground buffer, so both
            // layers show the same region.
            var rect = m_CurrentDisplayRect.ToGdiRectangle();

            // regX is the horizontal offset applied to the foreground image; ChooseBuffers sets it
            // to 0 when a background overlay replaces the view's background.
            var (bitmap, overlay, backID, foreID,regX) = ChooseBuffers(m_CurrentView);

            // A layer is redrawn when its buffer ID changed or when the zoom changed, since the
            // crop rectangle is then different.
            bool isUpdateForeground = (m_LastForegroundID != foreID) || zoomChanged;
            bool isUpdateBackground = (m_LastBackgroundID != backID) || zoomChanged;

            bool isForegroundAvaiable= overlay is not null;

            // IDs are stored before drawing; the failure paths below reset the foreground ID to 0
            // so the next call retries.
            m_LastBackgroundID = backID;
            m_LastForegroundID = foreID;


            if (isUpdateBackground)
            {
                try
                {
                    // With no background buffer the previous background image is kept rather than
                    // cleared.
                    if (bitmap != null)
                    {
                        ImageBackground.Source = bitmap.GetBitmapSource(rect, null, false);
                    }
                }
                catch (Exception ex)
                {
                    m_BackgroundError.Log(ex);
                    // A failed background leaves the image empty; its ID is not reset, so it is
                    // retried only when the ID or the zoom changes.
                    ImageBackground.Source = null;
                }
            }

            if (isUpdateForeground)
            {
                if (isForegroundAvaiable)
                {
                    if (IsForegroundVisible)
                    {
                        try
                        {
                            // One-byte buffers are indexed images rendered with the defect
                            // palette; other formats are converted without a palette.
                            ImageForeground.Source = overlay.BytesPerPixel == 1
                         ? overlay.GetBitmapSource(rect, s_DefectOverlayBitmapBitmapPalette, false)
                         : overlay.GetBitmapSource(rect, null, false);
                            // Shifts the foreground horizontally by regX so it lines up with the
                            // background.
                            ImageForeground.RenderTransform = new TranslateTransform(regX, 0);
                        }
                        catch (Exception ex)//catch InvalidOperationExceptionand others.
                        {

                            m_ForegroundError.Log(ex);
                            ImageForeground.Source = null;
                            // Resetting the ID makes the next UpdateContent try this frame's
                            // foreground again even if nothing else changed.
                            m_LastForegroundID = 0;//try next time.
                        }
                    }
                    else
                    {
                        ImageForeground.Source = null;
                        // Resetting the ID ensures that turning the foreground back on redraws it
                        // on the next update, even with an unchanged buffer.
                        m_LastForegroundID = 0;
                    }
                }
                else
                {
                    ImageForeground.Source = null;
                }

                // Reapplies the blink phase and visibility flags because the foreground source may
                // have become null or non-null.
                UpdateForegroundVisibility();
            }

            // The waste overlay is laid out in unzoomed source coordinates; the shared overlay
            // transform maps them to the zoomed display.
            ShowWasteOverlay(m_CurrentView.UnzoomedRect.Size);
            ShowDefectOverlay();


            // Container sizes, overlay transform and shader parameters depend only on the zoom, so
            // they are recalculated only when it changed.
            if (zoomChanged)
            {
                Rearrange();
            }
        }

        /// <summary>
        /// Returns the background and foreground buffers to draw together with their IDs and the
        /// foreground shift. BackgroundMode picks the reference or the live background; the overlay
        /// properties then override the view's buffers only when their used columns and rows are at
        /// least those of the chosen background.
        /// </summary>
        private (ExclusiveNativeBuffer bitmap, ExclusiveNativeBuffer overlay, int backID, int foreID ,int regX) ChooseBuffers(IStrobeView view)
        {
            ExclusiveNativeBuffer bitmap, overlay;
            int backID, foreID;
            int regX;

            if (BackgroundMode == BackgroundMode.Reference)
            {
                bitmap = view.Reference as ExclusiveNativeBuffer;
                backID = view.ReferenceID;
            }
            else
            {
                bitmap = view.Background as ExclusiveNativeBuffer;
                backID = view.BackgroundID;
            }

            overlay = view.Foreground as ExclusiveNativeBuffer;
            foreID = view.ForegroundID;
            regX = view.RegX;

                    // For example, a 2048x1000 background is replaced only by an overlay of at
                    // least 2048 columns and 1000 rows in use; the replacement gets the overlay's
                    // ID and regX 0, so the foreground is not shifted.
                    if ( (BackgroundOverlay != null) && (bitmap.ColumnsInUse <= BackgroundOverlay.ColumnsInUse && bitmap.RowsInUse <= BackgroundOverlay.RowsInUse))
                    {
                        bitmap = BackgroundOverlay as ExclusiveNativeBuffer;
                        backID = m_BackgroundOverlayID;
                        regX = 0;
                    }

                    // The foreground overlay is compared against the background finally chosen,
                    // which may already be the background overlay.
                    if (ForegroundOverlay != null && bitmap.ColumnsInUse <= ForegroundOverlay.ColumnsInUse && bitmap.RowsInUse <= ForegroundOverlay.RowsInUse)
                    {
                        overlay = ForegroundOverlay as ExclusiveNativeBuffer;
                        foreID = m_ForgroundOverlayID;
                    }

            return (bitmap, overlay, backID, foreID, regX);
        }

        /// <summary>
        /// Needs a current view; sizes the containers first, then updates the overlay transform and
        /// shaders, all three from the same zoom rectangle and destination size.
        /// </summary>
        private void Rearrange()
        {
            if (m_CurrentView != null)
            {
                CenterContainers();
                UpdateOverlayTransformation();
                UpdateShaders();

            }
        }

        /// <summary>
        /// Invalidates this instance.
        /// </summary>
        public void Invalidate()
        {
            // Zero IDs and an empty display rectangle make ShowWPFImage see both layers and the
            // zoom as changed, so it redraws everything and calls Rearrange again with the new
            // rectangle.
            m_LastBackgroundID = 0;
            m_LastForegroundID = 0;
            m_CurrentDisplayRect = Rect.Empty;
            Rearrange();
            ShowWPFImage(null);
        }
        #endregion

        #region private methods

        /// <summary>
        /// Sets the defect borders.
        /// </summary>
        /// <param name="areas">The defect areas. A border indicator is created per area, until <see cref="s_MaxDefectBordersToShow"/> is reached.</param>
        private void SetDefectBorders(IEnumerable<TypedInspectionRect> areas)
        {
            // Areas without the Matrix flag always pass; Matrix areas pass only when their SubType
            // has a bit in s_ShowDefectBordersFor. The filter is lazy and runs as the enumerator
            // advances.
            var defectBordersEnumerator
                = areas.Where(x=>  ((x.DefectType & InspectionDefectType.Matrix) == 0) || (x.SubType & (uint)s_ShowDefectBordersFor)!=0 ).GetEnumerator();

            // Post-decrement in the checks below allows exactly s_MaxDefectBordersToShow borders:
            // with a maximum of 3 the tests see 3, 2 and 1 as true and 0 as false.
            int totalBorders = s_MaxDefectBordersToShow;
            if (CanvasDefectOverlays.Children.Count > 0)
            {
                // Existing borders are reused from the last child backwards; a border with no
                // remaining area, or beyond the limit, is hidden instead of removed. For example,
                // 5 existing borders and 2 areas give 2 updated and 3 hidden borders.
                for (int overlayID = CanvasDefectOverlays.Children.Count - 1; overlayID >= 0; overlayID--)
                {
                    if (CanvasDefectOverlays.Children[overlayID] is DefectBorder border)
                    {
                        // MoveNext runs before the limit test, so an area can be consumed even
                        // when the limit is already reached; it is simply not shown.
                        if (defectBordersEnumerator.MoveNext() && (totalBorders-- > 0))
                        {
                            border.Set(defectBordersEnumerator.Current, s_RectangleBorderWidth,s_WebViewingSettings.RotateLiveImage);
                        }
                        else
                        {
                            border.Visibility = Visibility.Hidden;
                        }
                    }
                }
            }

            // Creates new borders only for areas left after all existing ones were reused. With 1
            // existing border, 4 areas and a maximum of 3, one border is reused here, two are
            // added, and the fourth area stops the loop because the counter has reached 0.
            while (defectBordersEnumerator.MoveNext() && (totalBorders-- > 0))
            {
                var borderItem = new DefectBorder();
                borderItem.Set(defectBordersEnumerator.Current, s_RectangleBorderWidth, s_WebViewingSettings.RotateLiveImage);
                CanvasDefectOverlays.Children.Add(borderItem);
            }
        }

        /// <summary>
        /// A missing view, missing defect info or a hidden lane overlay clears all lane elements;
        /// otherwise SetOverlays rebuilds them only if something changed. backgroundSize is the
        /// unzoomed source size, used as overlay height and right edge.
        /// </summary>
        public void ShowWasteOverlay(Size backgroundSize)
        {
            var item = m_CurrentView;
            if (item?.DefectInfo is not { } view || !IsLaneOverlayVisible)
            {
                ClearLaneOverlay();
                return;
            }


            SetOverlays(view, backgroundSize);
        }

        public void ShowDefectOverlay()
        {
            var item = m_CurrentView;
            // With defect areas and the overlay on, borders are reused or created; with the
            // overlay on but no areas, existing borders are only hidden; with the overlay off, all
            // borders are removed.
            if (item.DefectInfo?.DefectAreas is { } view && IsDefectOverlayVisible)
            {
                SetDefectBorders(view);
                return;
            }

            if (IsDefectOverlayVisible)
            {
                foreach (var element in CanvasDefectOverlays.Children)
                {
                    if (element is FrameworkElement elt)
                    {
                        elt.Visibility = Visibility.Hidden;
                    }
                }
            }
            else
            {
                CanvasDefectOverlays.Children.Clear();
            }
        }

        /// <summary>
        /// Maps overlay coordinates to the screen: translate by the zoom origin, then scale by the
        /// fit factor. With a zoom rectangle at (100,50) of 200x100 and a 496x294 destination,
        /// scale is 2.48 and source point (150,60) lands at (124,24.8). A zero scale leaves the
        /// previous transform in place.
        /// </summary>
        private void UpdateOverlayTransformation()
        {
            var newZoom = m_CurrentDisplayRect;
            double scale = GetScale(newZoom.Size, DestinationRect.Size);

            if (scale == 0)
            {
                return;
            }

            m_OverlayTranslation.X = -newZoom.Left;
            m_OverlayTranslation.Y = -newZoom.Top;
            m_OverlayScaling.ScaleX = scale;
            m_OverlayScaling.ScaleY = scale;
        }

        /// <summary>
        /// Sets the zoom shader's texture size, factor and paddings, then scales the sharpen width
        /// linearly and the sharpen amount by the square root of the zoom. For a 200x100 zoom
        /// rectangle in 496x294, scale is 2.48, the paddings are 296 and 194, and with scale 4 the
        /// width is multiplied by 4 and the amount by 2.
        /// </summary>
        private void UpdateShaders()
        {
            var newZoom = m_CurrentDisplayRect;
            var innerSize = DestinationRect;
            double scale = GetScale(newZoom.Size, innerSize.Size);
            if (scale == 0)
            {
                return;
            }

            m_ZoomShader.TextureSize2D = innerSize.Size;
            // Paddings are the unscaled size difference between destination and zoom rectangle,
            // clamped at 0 when the zoom rectangle is larger.
            var L = Math.Max(innerSize.Width - newZoom.Width, 0);
            var T = Math.Max(innerSize.Height - newZoom.Height, 0);
            m_ZoomShader.SetPaddings(0, 0, L, T);
            m_ZoomShader.Zoom = scale;

            m_SharpenShader.TextureSize2D = innerSize.Size;
            m_SharpenShader.Width = s_SharpenVisualSettings.Width * scale;
            m_SharpenShader.Amount = s_SharpenVisualSettings.Amount * Math.Sqrt(scale);
        }

        /// <summary>
        /// Sizes the image containers to the zoom rectangle scaled by the fit factor and places the
        /// title in the spare space. With Auto, the title goes on top when the top padding exceeds
        /// 20, otherwise on the left when the left padding exceeds 20, otherwise it is hidden. For
        /// a 1000x500 zoom in 496x294, scale is 0.496, the client is 496x248 and the top padding is
        /// 23, so the title goes on top.
        /// </summary>
        private void CenterContainers()
        {
            var newZoom = m_CurrentDisplayRect;
            var innerSize = DestinationRect;

            double scale = GetScale(newZoom.Size, innerSize.Size);

            if (scale == 0)
            {
                return;
            }

            Rect clientRect = new Rect(0, 0, newZoom.Width * scale, newZoom.Height * scale);

            // Only visible elements are resized; BorderCtrl gets twice the border width added so
            // the border frames the client area on both sides.
            void CenterContainer(FrameworkElement elt, double borderWidth)
            {
                if (elt.Visibility == Visibility.Visible)
                {
                    elt.Width = clientRect.Width + borderWidth;
                    elt.Height = clientRect.Height + borderWidth;
                }
            }

            var padd = new Thickness((innerSize.Width - clientRect.Width) / 2, (innerSize.Height - clientRect.Height) / 2, (innerSize.Width - clientRect.Width) / 2, (innerSize.Height - clientRect.Height) / 2);
            var titleAlignement = TitleAlignement;
            if (titleAlignement == TitleAlignement.Auto)
            {
                if (padd.Top > 20)
                {
                    titleAlignement = TitleAlignement.Top;
                }
                else if (padd.Left > 20)
                {
                    titleAlignement = TitleAlignement.Left;
                }
                else
                {
                    titleAlignement = TitleAlignement.Hidden;
                }
            }

            // Top placement puts the label in column 1, row 0, shifted down by half the top
            // padding. The attributes are checked first so layout is invalidated only when the
            // placement actually changes; an empty title leaves the label as it is.
            if (titleAlignement == TitleAlignement.Top && !string.IsNullOrWhiteSpace(Title))
            {
                if (lblTitle.Visibility != Visibility.Visible || (int)lblTitle.GetValue(Grid.ColumnProperty) != 1 || lblTitle.RenderTransform == null || (lblTitle.RenderTransform as TranslateTransform).Y != padd.Top / 2)
                {
                    lblTitle.Visibility = Visibility.Visible;
                    lblTitle.SetValue(Grid.ColumnProperty, 1);
                    lblTitle.SetValue(Grid.RowProperty, 0);
                    lblTitle.RenderTransform = new TranslateTransform(0, padd.Top / 2);
                    Outer.InvalidateArrange();
                }
            }
            else if (titleAlignement == TitleAlignement.Left && !string.IsNullOrWhiteSpace(Title))
            {
                // Left placement uses column 0, row 1 with no render transform, again only
                // invalidating layout when something differs.
                if (lblTitle.Visibility != Visibility.Visible || (int)lblTitle.GetValue(Grid.ColumnProperty) != 0 || lblTitle.RenderTransform != null)
                {
                    lblTitle.RenderTransform = null;
                    lblTitle.Visibility = Visibility.Visible;
                    lblTitle.SetValue(Grid.ColumnProperty, 0);
                    lblTitle.SetValue(Grid.RowProperty, 1);
                    Outer.InvalidateArrange();
                }
            }
            else if (titleAlignement == TitleAlignement.Hidden)
            {
                // The hidden case always invalidates the arrange, unlike the two placement
                // branches above.
                lblTitle.RenderTransform = null;
                lblTitle.Visibility = Visibility.Hidden;
                Outer.InvalidateArrange();
            }


            // Zoom rectangle, destination and scale are read again after the title update before
            // sizing the containers, and sizing is skipped when the scale is 0.
            newZoom = m_CurrentDisplayRect;
            innerSize = DestinationRect;
            scale = GetScale(newZoom.Size, innerSize.Size);

            if (scale == 0)
            {
                return;
            }
            clientRect = new Rect(0, 0, newZoom.Width * scale, newZoom.Height * scale);
            CenterContainer(OverlayContainer, 0);
            CenterContainer(CanvasBackground, 0);
            CenterContainer(CanvasForeground, 0);
            CenterContainer(BorderCtrl, 2 * BorderWidth);
        }

        /// <summary>
        /// Requires at least one lane, since it reads the first and last entries; SetOverlays
        /// checks the length before calling. It yields one left boundary per lane in left-to-right
        /// order plus the right boundary of the last lane, so n lanes give n+1 divider positions.
        /// </summary>
        private IEnumerable<double> GetLanes(IWebLane[] lanes)
        {
            var orderedLanes = lanes;

            // Reverse ordering of lanes if not left to right
            if (lanes[0].LeftCam > lanes[lanes.Length - 1].LeftCam)
            {
                // Lanes with LeftCam 300, 200, 100 are reversed to 100, 200, 300, and the final
                // position is the RightCam of the lane starting at 300.
                orderedLanes = Enumerable.Reverse(orderedLanes).ToArray();
            }


            // Return left lane camera boundaries for each lane ...
            foreach (var lane in orderedLanes)
            {
                yield return lane.LeftCam;
            }

            // ... and the right camera boundary of the last lane
            yield return orderedLanes.Last().RightCam;
        }


        private void SetOverlays(IWasteInfo wasteInfo, Size backgroundSize)
        {
            var wasteMask = wasteInfo.WasteMask;
            var disabledLanesMask = wasteInfo.DisabledLanesMask;

            // Computed before m_LastRepeatConfig is updated; it also blocks the early exit below,
            // so a new lane configuration always rebuilds all waste rectangles.
            var isLaneChanged = m_LastRepeatConfig != wasteInfo.RepeatConfig;

            if (IsLaneOverlayVisible)
            {
                // Rebuilds only when a mask, the repeat configuration, the control size or the
                // lane array changed; otherwise the existing elements stay untouched.
                if (wasteMask != m_LastWasteOverlayMask || disabledLanesMask != m_LastDisabledOverlayMask || isLaneChanged || m_LastControlSize != this.ActualSize() || m_LastLanes != wasteInfo.RepeatConfig.WebLanes)
                {
                    m_LastControlSize = this.ActualSize();
                    // Both enumerators walk the canvas children by index and re-read Count on each
                    // step, so adding children while they are live does not invalidate them; once
                    // an enumerator has ended, every later element is newly created.
                    var wasteOverlays = GetWasteOverlays().GetEnumerator();
                    m_LastWasteOverlayMask = wasteMask;
                    m_LastDisabledOverlayMask = disabledLanesMask;
                    m_LastRepeatConfig = wasteInfo.RepeatConfig;

                    SelectionRectangle selectionRect;
                    var repeatConfig = wasteInfo.RepeatConfig;
                    var lastLanes = m_LastLanes = repeatConfig.WebLanes;
                    var leftSelection = lastLanes.GetLeftInspectionLaneBoundary();
                    var rightSelection = lastLanes.GetRightInspectionLaneBoundary();
                    var laneOverlays = GetLaneOverlays().GetEnumerator();
                    if (lastLanes.Length != 0)
                    {
                        // Width that renders as one unit on screen after the overlay scale: a
                        // 1000x500 background in 496x294 gives scale 0.496 and a divider width of
                        // about 2.02 source units.
                        var finalWidth = (1 / GetScale(backgroundSize, DestinationRect.Size));

                        foreach (var laneLeftPosition in GetLanes(lastLanes))
                        {
                            LaneDivider divider;
                            if (laneOverlays.MoveNext())
                            {
                                divider = laneOverlays.Current;
                            }
                            else
                            {
                                divider = new LaneDivider();
                                CanvasLaneOverlays.Children.Add(divider);
                            }

                            divider.Height = backgroundSize.Height;
                            divider.Visibility = Visibility.Visible;
                            divider.Width = finalWidth;
                            divider.SetValue(Canvas.LeftProperty, laneLeftPosition);
                        }
                    }

                    // Dividers left over from an earlier build with more lanes are hidden, not
                    // removed, and can be reused later.
                    while (laneOverlays.MoveNext())
                    {
                        laneOverlays.Current.Visibility = Visibility.Hidden;
                    }

                    // The first two selection rectangles are always the outlines outside the
                    // inspected lanes: the left one spans from 0 to the left boundary, the right
                    // one from the right boundary to the background width.
                    if (wasteOverlays.MoveNext())
                    {
                        selectionRect = wasteOverlays.Current;
                    }
                    else
                    {
                        selectionRect = new SelectionRectangle();
                        CanvasLaneOverlays.Children.Add(selectionRect);
                    }

                    selectionRect.Symbol = SelectionSymbol.Outline;
                    selectionRect.SetValue(Canvas.TopProperty, 0.0);
                    selectionRect.SetValue(Canvas.LeftProperty, 0.0);
                    selectionRect.Width = leftSelection;
                    selectionRect.Height = backgroundSize.Height;
                    selectionRect.Visibility = Visibility.Visible;

                    if (wasteOverlays.MoveNext())
                    {
                        selectionRect = wasteOverlays.Current;
                    }
                    else
                    {
                        selectionRect = new SelectionRectangle();
                        CanvasLaneOverlays.Children.Add(selectionRect);
                    }

                    selectionRect.Symbol = SelectionSymbol.Outline;
                    selectionRect.SetValue(Canvas.TopProperty, 0.0);
                    selectionRect.SetValue(Canvas.LeftProperty, rightSelection);
                    // Clamped at 0 so a right boundary beyond the background does not produce a
                    // negative width.
                    selectionRect.Width = Math.Max(0, backgroundSize.Width - rightSelection);
                    selectionRect.Height = backgroundSize.Height;
                    selectionRect.Visibility = Visibility.Visible;

                    // With no waste, no disabled lanes and an unchanged configuration, only the
                    // two outlines stay visible and all other rectangles are hidden.
                    if ((wasteMask == 0) && (disabledLanesMask == 0) && !isLaneChanged)
                    {
                        while (wasteOverlays.MoveNext())
                        {
                            wasteOverlays.Current.Visibility = Visibility.Hidden;
                        }

                        return;
                    }

                    for (int laneID = 0; laneID < repeatConfig.LaneCount; laneID++)
                    {

                        IWebLane lane = repeatConfig.WebLanes[laneID];
                        int laneIndex = lane.Index;
                        // Each lane's Index selects one mask bit: Index 3 tests 1u << 3 = 8, so a
                        // waste mask of 0b1010 marks lanes with Index 1 and 3.
                        bool isDisabled = ((1u << laneIndex) & disabledLanesMask) != 0;
                        bool hasWaste = ((1u << laneIndex) & wasteMask) != 0;

                        if (isDisabled || hasWaste)
                        {
                            if (wasteOverlays.MoveNext())
                            {
                                selectionRect = wasteOverlays.Current;
                            }
                            else
                            {
                                selectionRect = new SelectionRectangle();
                                CanvasLaneOverlays.Children.Add(selectionRect);
                            }

                            // A lane that is both disabled and wasted is drawn with the disabled
                            // symbol.
                            selectionRect.Symbol = isDisabled ? SelectionSymbol.DisabledLane : SelectionSymbol.Solid;
                            selectionRect.SetValue(Canvas.TopProperty, 0.0);
                            selectionRect.SetValue(Canvas.LeftProperty, (double)lane.LeftCam);
                            selectionRect.Width = lane.WidthCam;
                            selectionRect.Height = backgroundSize.Height;
                            selectionRect.Visibility = Visibility.Visible;
                        }
                    }

                    // Rectangles beyond those used in this build are hidden so stale waste marks
                    // disappear.
                    while (wasteOverlays.MoveNext())
                    {
                        wasteOverlays.Current.Visibility = Visibility.Hidden;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the factor that fits the source inside the destination while keeping its aspect
        /// ratio, or 0 when either size has a zero dimension; callers treat 0 as "skip layout". For
        /// 1000x500 into 400x400 the width limits, giving 0.4; for 500x1000 into 400x400 the height
        /// limits, also 0.4.
        /// </summary>
        private static double GetScale(Size sourceSize, Size destSize)

        {
            if (destSize.Width == 0 || destSize.Height == 0 || sourceSize.Height == 0 || sourceSize.Width == 0)
            {
                return 0;
            }

            var destAspect = destSize.Width / destSize.Height;
            var sourceAspect = sourceSize.Width / sourceSize.Height;

            if (destAspect <= sourceAspect)
            {
                return destSize.Width / sourceSize.Width;
            }

            return destSize.Height / sourceSize.Height;
        }


        /// <summary>
        /// Resetting the masks and the remembered lanes ensures the next SetOverlays sees a change
        /// and rebuilds the removed elements.
        /// </summary>
        private void ClearLaneOverlay()
        {
            m_LastDisabledOverlayMask = 0;
            m_LastWasteOverlayMask = 0;
            m_LastLanes = null;
            CanvasLaneOverlays.Children.Clear();
        }

        /// <summary>
        /// Only the SelectionRectangle children of the lane canvas, in child order; LaneDivider
        /// children are skipped.
        /// </summary>
        private IEnumerable<SelectionRectangle> GetWasteOverlays()
        {
            for (int i = 0; i < CanvasLaneOverlays.Children.Count; i++)
            {
                if (CanvasLaneOverlays.Children[i] is SelectionRectangle child)
                {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// Only the LaneDivider children of the lane canvas, in child order.
        /// </summary>
        private IEnumerable<LaneDivider> GetLaneOverlays()
        {
            for (int i = 0; i < CanvasLaneOverlays.Children.Count; i++)
            {
                if (CanvasLaneOverlays.Children[i] is LaneDivider child)
                {
                    yield return child;
                }
            }
        }

        private void OnSharpenSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case null:
                case "":
                // Changing the selected sharpen settings needs Rearrange so UpdateShaders
                // reapplies width and amount at the current scale; null and empty names mean all
                // properties changed.
                case nameof(Brilato.Core.InspectionConfig.SharpenVisualSettings.SelectedSettingsKey):
                    Dispatcher.InvokeAsync(() =>
                    {
                    if (IsLoaded)
                    { 
                        Rearrange();
                    }
                    });
                    break;
            }
        }

        /// <summary>
        /// Copies the border settings into statics read by every control and by DefectBorder, so
        /// each border update avoids going through the settings object.
        /// </summary>
        private static void OnDefectViewEnhancementSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case null:
                case "":
                case nameof(TubeContracts.Configuration.IDefectViewEnhancementSettings.EnhancedRectangleThicknessInPixel):
                case nameof(TubeContracts.Configuration.IDefectViewEnhancementSettings.ShowClassificationText):
                case nameof(TubeContracts.Configuration.IDefectViewEnhancementSettings.MaxDefectBordersToShow):
                case nameof(TubeContracts.Configuration.IDefectViewEnhancementSettings.ShowDefectBordersFor):
                    s_RectangleBorderWidth = s_DefectViewEnhancementSettings.EnhancedRectangleThicknessInPixel;
                    s_ClassificationTextEnabled = s_DefectViewEnhancementSettings.ShowClassificationText;
                    s_MaxDefectBordersToShow = s_DefectViewEnhancementSettings.MaxDefectBordersToShow;
                    s_ShowDefectBordersFor = s_DefectViewEnhancementSettings.ShowDefectBordersFor;
                    break;
            }
        }

        /// <summary>
        /// Caches the blink durations read by the static BlinkStateHandler on the timer thread.
        /// </summary>
        private static void OnDefectViewSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case null:
                case "":
                case nameof(Brilato.Core.DefectViewSettings.DefectBlinkingOnTime):
                case nameof(Brilato.Core.DefectViewSettings.DefectBlinkingOffTime):
                    s_BlinkOffTime = s_DefectViewSettings.DefectBlinkingOffTime;
                    s_BlinkOnTime = s_DefectViewSettings.DefectBlinkingOnTime;
                    break;

            }
        }

        private static void OnZoneProcessingSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case null:
                case "":
                case nameof(TubeContracts.Configuration.IZoneProcessingSystemSettings.MatrixColor):
                case nameof(TubeContracts.Configuration.IZoneProcessingSystemSettings.SecondaryZoneColor):
                    // Rebuilds the palette used for one-byte foreground buffers; images already on
                    // screen keep their old palette until the foreground is redrawn.
                    s_DefectOverlayBitmapBitmapPalette = s_ZoneProcessingSettings.GetDefectViewBitmapPalette();
                    break;
            }
        }

        /// <summary>
        /// Called on the timer thread through the weak subscription on each tick; the work is
        /// queued to the UI thread, skipped for unloaded controls, and failures are logged rather
        /// than thrown.
        /// </summary>
        private void ForegroundVisibilityHandler(object sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(() =>
            {
                if(IsLoaded)
                {
                    try { UpdateForegroundVisibility(); }
                    catch(Exception ex) { m_ForegroundError.Log(ex); }
                }
            });
        }

        private void UpdateForegroundVisibility()
        {
            // Foreground and defect borders blink together: both are hidden during the off phase
            // or when there is no foreground image, and otherwise follow their own visibility
            // flags.
            bool foregroundAvailable = s_ForegroundVisible && ImageForeground.Source != null;

            ImageForeground.Visibility = foregroundAvailable && IsForegroundVisible ? Visibility.Visible : Visibility.Hidden;
            CanvasDefectOverlays.Visibility = foregroundAvailable && IsDefectOverlayVisible ? Visibility.Visible : Visibility.Hidden;
        }


        private static bool ForegroundVisible
        {
            get => s_ForegroundVisible;
            set => s_ForegroundVisible=value;
        }

        /// <summary>
        /// Runs on the timer thread every 50 ms and flips the shared phase once the current phase
        /// has lasted longer than its duration. With on 500 and off 250, the foreground shows for a
        /// little over 500 ms and hides for a little over 250 ms, rounded up to the next tick.
        /// </summary>
        private static void BlinkStateHandler(object sender, EventArgs e)
        {
            var now = DateTime.UtcNow;
            var d = (now - s_LastToggleTime).TotalMilliseconds;
            if (ForegroundVisible)
            {
                if (d > s_BlinkOnTime)
                {
                    ForegroundVisible = false;
                    s_LastToggleTime = now;
                }
            }
            else if (d > s_BlinkOffTime)
            {
                ForegroundVisible = true;
                s_LastToggleTime = now;
            }
        }

        /// <summary>
        /// The foreground and lane canvases follow their flags directly; the defect canvas is only
        /// collapsed here, while showing it is left to UpdateForegroundVisibility so it keeps
        /// following the blink phase.
        /// </summary>
        private void UpdateVisibility()
        {
            CanvasForeground.Visibility = IsForegroundVisible ? Visibility.Visible : Visibility.Hidden;
            CanvasLaneOverlays.Visibility = IsLaneOverlayVisible ? Visibility.Visible : Visibility.Hidden;
            if (!IsDefectOverlayVisible)
            {
                CanvasDefectOverlays.Visibility = Visibility.Collapsed;
            }

            Rearrange();
        }

        /// <summary>
        /// Notifies that a property value of this instance has changed.
        /// </summary>
        /// <param name="propertyName">propertyName: Name of the property that has changed.</param>
        /// <remarks/>
        private void NotifyPropertyChange([CallerMemberName] string propertyName = "")
        {
            // Callers pass the name explicitly with nameof.
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region nested types

        /// <summary>
        /// Frame drawn around a defect area, optionally labelled with its classification.
        /// </summary>
        private class DefectBorder : Border
        {
            /// <summary>
            /// Default frame thickness until Set applies the configured width; corners stay square.
            /// </summary>
            private static readonly Thickness s_Thickness = new Thickness(2);
            private static readonly CornerRadius s_Radius = new CornerRadius(0);

            private readonly TextBlock m_Text = new TextBlock();

            /// <summary>
            /// The classification label is the border's child, starts hidden, and is not clipped,
            /// so it can be drawn outside the frame.
            /// </summary>
            public DefectBorder()
            {
                BorderThickness = s_Thickness;
                CornerRadius = s_Radius;
                m_Text.Visibility = Visibility.Hidden;
                m_Text.VerticalAlignment = VerticalAlignment.Top;
                m_Text.TextAlignment = TextAlignment.Left;
                m_Text.FontSize = 30;
                ClipToBounds = false;
                Child = m_Text;
            }

            /// <summary>
            /// Places the border on the overlay canvas at the area's rectangle and picks the color
            /// from the first matching defect type; only InspectionDefect areas can show
            /// classification text, and the text is hidden first so other types never show a stale
            /// label.
            /// </summary>
            public void Set(TypedInspectionRect area, double borderWidth, bool rotated)
            {
                m_Text.Visibility = Visibility.Hidden;
                var rect = area.Rect.ToWpfRectangle();
                Width = rect.Width;
                Height = rect.Height;
                SetValue(Canvas.TopProperty, rect.Top);
                SetValue(Canvas.LeftProperty, rect.Left);

                Brush brush;
                if (area.DefectType.HasFlag(InspectionDefectType.InspectionDefect))
                {
                    brush = Brushes.Red;
                    // SubType bit 2 takes precedence over bit 4: a SubType of 6 gives magenta.
                    if ((area.SubType & 2u) != 0)
                    {
                        brush = Brushes.Magenta;
                    }
                    else if ((area.SubType & 4u) != 0)
                    {
                        brush = Brushes.Cyan;
                    }

                    var text = GetDefectText((nqDefectBlobFlags)area.SubType);
                    if (text != null)
                    {
                        m_Text.Text = text;
                        m_Text.Visibility = Visibility.Visible;
                        // When the image is rotated the label is turned 180 degrees; otherwise it
                        // is moved to the frame's bottom-right corner, using the text's measured
                        // ActualHeight from its last layout pass.
                        if (rotated)
                        {
                            if (!(m_Text.RenderTransform is RotateTransform))
                            {
                                m_Text.RenderTransform = new RotateTransform(180);
                            }
                        }
                        else if (m_Text.RenderTransform is TranslateTransform translation)
                        {
                            // An existing translation is updated in place instead of allocating a
                            // new one for each update.
                            translation.X = rect.Width;
                            translation.Y = rect.Height - m_Text.ActualHeight;
                        }
                        else
                        {
                            m_Text.RenderTransform = new TranslateTransform(rect.Width, rect.Height - m_Text.ActualHeight);
                        }

                        m_Text.Foreground = brush;
                    }
                }
                else if (area.DefectType.HasFlag(InspectionDefectType.Streak))
                {
                    brush = Brushes.Lime;
                }
                else if (area.DefectType.HasFlag(InspectionDefectType.DeltaEDefect))
                {
                    brush = Brushes.IndianRed;
                }
                else if (area.DefectType.HasFlag(InspectionDefectType.Registration))
                {
                    brush = Brushes.Green;
                }
                else if (area.DefectType.HasFlag(InspectionDefectType.BarcodeDefect))
                {
                    brush = Brushes.Blue;
                }
                else
                {
                    // Unknown types get a transparent frame, which is still visible and sized but
                    // draws nothing.
                    brush = Brushes.Transparent;
                }

                BorderBrush = brush;
                BorderThickness = new Thickness(borderWidth);
                Visibility = Visibility.Visible;
            }

            /// <summary>
            /// Builds a label from the blob flags in the fixed order B, F, S, R, so Bright with
            /// Repeat gives "BR"; returns null when classification text is disabled or no flag
            /// matches, which keeps the label hidden.
            /// </summary>
            private string GetDefectText(nqDefectBlobFlags flags)
            {
                if (!s_ClassificationTextEnabled)
                {
                    return null;
                }

                string text = string.Empty;
                if ((flags & nqDefectBlobFlags.Bright) != 0)
                {
                    text = "B";
                }

                if ((flags & nqDefectBlobFlags.Faint) != 0)
                {
                    text += "F";
                }

                if ((flags & nqDefectBlobFlags.dbfStreak) != 0)
                {
                    text += "S";
                }

                if ((flags & nqDefectBlobFlags.dbfRepeat) != 0)
                {
                    text += "R";
                }

                return text.Length != 0 ? text : null;
            }
        }

        #endregion
    }
}
