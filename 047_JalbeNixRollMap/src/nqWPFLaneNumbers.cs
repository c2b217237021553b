/*
 * Draws a column of label strings at the left edge of a roll map: first one string per active
 * lane, then one name per extra track. It also turns left clicks on that column into a row index.
 * On initialization it finds the nearest ancestor implementing IWpfRollMapControlConfiguration. It
 * then reads every layout value (starts, heights, spacing, arrangement, font size, fill) from that
 * ancestor on each render rather than caching them. Font, DPI, configuration and label changes
 * only invalidate the visual, so OnRender always redraws from current values. UpdateLaneIDs fills
 * the label array that OnRender reads, and SelectLane repeats the render geometry to map a Y
 * position back to a row.
 */
using JalbeNix.ServiceRegistry;

namespace JalbeNix.RollMap
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using TubeContracts.Configuration;

    public class nqWPFLaneNumbers : FrameworkElement
    {
        /// <summary>
        /// Two-digit, zero-padded labels "01" through "64"; these 64 entries bound how many lanes
        /// UpdateLaneIDs and OnRender can index.
        /// </summary>
        private static readonly string[] DefaultLaneIDs =
            Enumerable.Range(1, 64).Select(x => $"{x:00}").ToArray();

        /// <summary>
        /// A per-instance copy, so UpdateLaneIDs can reorder labels without altering the shared
        /// defaults; slots past the last activeLanes value passed keep their earlier text.
        /// </summary>
        private string[] m_CurrentLaneNumbers = (DefaultLaneIDs.Clone() as string[])!;

        /// <summary>
        /// Read once, when the type is first used, from whichever thread touches it first; later
        /// culture changes are not picked up.
        /// </summary>
        private static CultureInfo CurrentCulture = Thread.CurrentThread.CurrentUICulture;
        /// <summary>
        /// Static, so a DPI change on any instance changes the value every instance draws with; it
        /// stays 1 until OnInitialized reads the real DPI.
        /// </summary>
        private static double m_PixelsPerDip = 1;
        /// <summary>
        /// Frozen, so the brush is read-only and can be handed to every FormattedText without
        /// change tracking.
        /// </summary>
        private static Brush tickBrush = new Func<Brush>(() =>
            {
                // style info for tickfont
                var freezableBrush = Brushes.Black.CloneCurrentValue();
                freezableBrush.Freeze();
                return freezableBrush;
            })();

        /// <summary>
        /// Static and shared: whichever instance last ran _setupFont decides the typeface that all
        /// instances draw with.
        /// </summary>
        private static Typeface tickFace;
        private IWpfRollMapControlConfiguration? ConfigurationProvider;

        /// <summary>
        /// Raised with the clicked row index and -1; the empty default handler lets it be invoked
        /// without a null check.
        /// </summary>
        public event Action<int, int> LaneClicked = (x, y) => { };

        private IRollMapSettings? m_RollMapSettings =>
           (ServiceExtensions.Settings[SettingsType.RollMap])
            as IRollMapSettings;

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // In the designer no configuration ancestor exists, so setup stops here;
            // ConfigurationProvider stays null and OnRender returns early.
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            // The walk starts with this element itself and follows logical parents until one
            // implements the configuration interface; a parent that is not a FrameworkElement ends
            // the walk with null.
            FrameworkElement? logicTreeParent = this;
            while (logicTreeParent != null && !(logicTreeParent is IWpfRollMapControlConfiguration)) logicTreeParent = logicTreeParent.Parent as FrameworkElement;
            ConfigurationProvider = logicTreeParent as IWpfRollMapControlConfiguration;

            if (ConfigurationProvider == null) throw new InvalidOperationException("One of parents must implement IWPFRollMapControlConfiguraion interface!");

            ConfigurationProvider.RollMapPropertyChanged += ConfigurationProvider_PropertyChanged;
            ConfigurationProvider.FontChanged += ConfigurationProvider_FontChanged;
            // Must run after ConfigurationProvider is set, because _setupFont dereferences it with
            // the null-forgiving operator.
            _setupFont();

            m_PixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;

            // Fills all 64 slots with the default ascending labels.
            UpdateLaneIDs(DefaultLaneIDs.Length, false);
        }

        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            m_PixelsPerDip = newDpi.PixelsPerDip;

            InvalidateVisual();
        }

        private void ConfigurationProvider_FontChanged()
        {
            _setupFont();
            InvalidateVisual();
        }

        /// <summary>
        /// The changesSize argument is ignored: every change only schedules a redraw.
        /// </summary>
        private void ConfigurationProvider_PropertyChanged(bool changesSize)
        {
            InvalidateVisual();
        }

        protected void _setupFont()
        {
            // tickFace is only set here, once at initialization and again whenever FontChanged
            // fires.
            tickFace = new(
                ConfigurationProvider!.ScaleTextFontFamily,
                ConfigurationProvider!.ScaleTextFontStyle,
                ConfigurationProvider!.ScaleTextFontWeight,
                ConfigurationProvider!.ScaleTextFontStretch);
        }

        /// <summary>
        /// Writes only the first activeLanes slots, ascending or reversed; activeLanes must not
        /// exceed 64, the length of both arrays. Example: activeLanes 4 with inverted set gives
        /// "04","03","02","01" in slots 0 to 3.
        /// </summary>
        internal void UpdateLaneIDs(int activeLanes, bool inverted)
        {
            for (int i = 0; i < activeLanes; i++)
            {
                if (inverted)
                {
                    m_CurrentLaneNumbers[i] = DefaultLaneIDs[activeLanes - 1 - i];
                }
                else
                {
                    m_CurrentLaneNumbers[i] = DefaultLaneIDs[i];
                }
            }

            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (ConfigurationProvider == null)
            {
                return; // something is not ready
            }
            int activeLanes = ConfigurationProvider.ActiveLanes; // copy for speed
            double laneHeight = ConfigurationProvider.LaneHeight;
            double fontsize = ConfigurationProvider.ScaleTextFontSize;
            LaneArrangement mode = ConfigurationProvider.LaneArrangement;

            drawingContext.DrawRectangle(
                ConfigurationProvider.Fill,
                (null),
                new Rect(0, 0, ActualWidth, ActualHeight));

            double halflaneh = laneHeight / 2;

            // A single digit is measured only to get the text height, which every lane and track
            // label uses for vertical centering.
            var text = new FormattedText("8", CurrentCulture, FlowDirection.LeftToRight, tickFace, fontsize, tickBrush, m_PixelsPerDip);

            // Each label is drawn at startpos minus half a lane, so its top lands at lanesStart
            // minus half the text height, which centers it on lanesStart. Example: lanesStart 20,
            // text height 12, lane height 10, lane space 2 put the label tops at 14, 26, 38.
            var startpos = ConfigurationProvider.lanesStart - (text.Height / 2) + laneHeight / 2;

            var spaceBetweenLanes = ConfigurationProvider.LaneSpace;

            // Only UpDown and DownUp draw labels; any other arrangement leaves just the fill
            // rectangle.
            if (mode == LaneArrangement.UpDown)
            {

                for (int i = 0; i < activeLanes; i++)
                {
                    var otext = new FormattedText(m_CurrentLaneNumbers[i], CurrentCulture, FlowDirection.LeftToRight,
                                                 tickFace, fontsize, tickBrush, m_PixelsPerDip);


                    drawingContext.DrawText(otext, new Point(5,
                                                             startpos - halflaneh));
                    startpos += laneHeight;
                    startpos += spaceBetweenLanes;
                }
            }
            else if (mode == LaneArrangement.DownUp)
            {
                for (int i = 0; i < activeLanes; i++)
                {
                    // Labels are read from the end, so the top row shows slot activeLanes-1 and
                    // the bottom row shows slot 0.
                    var otext = new FormattedText(m_CurrentLaneNumbers[activeLanes - i - 1], CurrentCulture, FlowDirection.LeftToRight,
                                                  tickFace, fontsize, tickBrush, m_PixelsPerDip);

                    drawingContext.DrawText(otext, new Point(5,
                                                             startpos - halflaneh));
                    startpos += laneHeight;
                    startpos += spaceBetweenLanes;
                }
            }

            // tracks

            var trackHeight = ConfigurationProvider.TrackHeight;
            double trackHalfH = 0.5 * trackHeight;
            // Track names use the same centering as lanes, but based on tracksStart, TrackHeight
            // and TrackSpace.
            var localStart = ConfigurationProvider.tracksStart - (text.Height / 2) + trackHeight / 2;
            // ExtraTracks is the number of names drawn; TrackNames must hold at least that many
            // entries.
            var trackText = ConfigurationProvider.ExtraTracks;
            var trackSpacing = ConfigurationProvider.TrackSpace;

            if (mode == LaneArrangement.UpDown)
            {

                for (int i = 0; i < trackText; i++)
                {
                    var otext = new FormattedText(ConfigurationProvider.TrackNames[i], CurrentCulture, FlowDirection.LeftToRight,
                                                 tickFace, fontsize, tickBrush, m_PixelsPerDip);


                    drawingContext.DrawText(otext, new Point(5,
                                                          localStart - trackHalfH));
                    localStart += trackHeight;
                    localStart += trackSpacing;
                }
            }
            else if (mode == LaneArrangement.DownUp)
            {
                for (int i = 0; i < trackText; i++)
                {
                    // Reversed like the lanes, so the bottom row shows TrackNames[0].
                    var otext = new FormattedText(ConfigurationProvider.TrackNames[trackText - i - 1], CurrentCulture, FlowDirection.LeftToRight,
                tickFace, fontsize, tickBrush, m_PixelsPerDip);


                    drawingContext.DrawText(otext, new Point(5,
                                                          localStart - trackHalfH));
                    localStart += trackHeight;
                    localStart += trackSpacing;

                }
            }

        }


        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // SelectLane returns -1 when the point lies between lanes or outside them, and then no
            // event is raised.
            int lane = SelectLane(e.GetPosition(this).Y);
            if (lane >= 0)
            {
                // click event meant this way (below)
                LaneClicked(lane, -1);
            }
        }

        /// <summary>
        /// Requires OnInitialized to have set ConfigurationProvider. Each band includes both of its
        /// edges, and the first band that contains the point wins.
        /// </summary>
        protected internal int SelectLane(double mousePositionY)
        {
            var dedirection = ConfigurationProvider!.LaneArrangement == LaneArrangement.UpDown
                                   ? ConfigurationProvider.LaneHeight
                                   : -ConfigurationProvider.LaneHeight;
            var dspace = ConfigurationProvider.LaneArrangement == LaneArrangement.UpDown
                                  ? ConfigurationProvider.LaneSpace
                                  : -ConfigurationProvider.LaneSpace;
            // UpDown starts at the top edge of the first band (lanesStart minus half a lane) and
            // walks down. DownUp starts at the bottom edge (lanesStop plus half a lane) and walks
            // up, so index 0 is the bottom row, which OnRender labels with slot 0.
            var currentpos = ConfigurationProvider.LaneArrangement == LaneArrangement.UpDown
                                 ? ConfigurationProvider.lanesStart - ConfigurationProvider.LaneHeight / 2
                                 : ConfigurationProvider.lanesStop + ConfigurationProvider.LaneHeight / 2;

            var rvalue = -1;

            if (ConfigurationProvider.LaneArrangement == LaneArrangement.UpDown)
            {
                for (var i = 0; i < ConfigurationProvider.ActiveLanes; i++)
                {
                    // Example: lanesStart 20, LaneHeight 10, LaneSpace 2 give bands 15–25 and
                    // 27–37; y 30 returns 1, and y 26 falls in the gap and returns -1.
                    if (currentpos <= mousePositionY && currentpos + ConfigurationProvider.LaneHeight >= mousePositionY)
                    {
                        rvalue = i;
                        break;
                    }

                    // The step is LaneHeight plus LaneSpace, matching the spacing OnRender uses
                    // between labels.
                    currentpos += dedirection;
                    currentpos += dspace;

                }
            }
            else
            {
                for (var i = 0; i < ConfigurationProvider.ActiveLanes; i++)
                {
                    // The band here extends upward from currentpos, from currentpos minus
                    // LaneHeight to currentpos.
                    if (currentpos >= mousePositionY && currentpos - ConfigurationProvider.LaneHeight <= mousePositionY)
                    {
                        rvalue = i;
                        break;
                    }

                    // Both steps are negative in this branch, so each band lies above the previous
                    // one.
                    currentpos += dedirection;
                    currentpos += dspace;
                }
            }

            return rvalue;
        }
    }
}
