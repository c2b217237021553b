/*
 * Holds the pens and brushes for drawing defects, lanes, tracks and user zones, and builds each
 * one from IWpfRollMapControlConfiguration through a static factory that sizes and freezes it.
 * Defect pens take the current defect size clamped between MinDefectVisualWidth and
 * MaxDefectVisualWidth. Lane and track pens take their configured height with a floor of 1.0, and
 * zone brushes are solid brushes of configured colors. The derived class adds one volatile flag
 * per instrument; CreateRequiredInstruments rebuilds only the flagged instruments and clears each
 * flag once its new instrument is stored. Freezing makes every instrument immutable, so it can be
 * read from threads other than the one that built it.
 */
namespace JalbeNix.RollMap
{
    using System.Windows;
    using System.Windows.Media;
    using TubeResources;

    /// <summary>
    /// A shared instance of <see cref="Pen"/> and <see cref="Brush"/> objects used to cache drawing
    /// instruments used by the <see cref="WPFRollMapControl"/>.
    /// </summary>
    /// <remarks>
    /// Since the WPF <see cref="Pen"/> and <see cref="Brush"/> drawing instruments do not take visual parents,
    /// their widths can be changed based on zoom ratio without effecting the other controls.
    /// </remarks>
    public class nqWpfDrawingInstruments
    {
        /// <summary>
        /// Like the other instrument fields and properties, this stays null until assigned; in this
        /// code only CreateRequiredInstruments assigns it.
        /// </summary>
        public Pen SmallSizedDefectPen;
        public const int topAdditional = 5;
        public const int bottomAdditional = 5;
        // defect colors

        public Pen MediumSizedDefectPen;

        public Pen LargeSizedDefectPen;

        /// <summary>
        /// Unlike the public pen fields, these four pens are properties with internal setters;
        /// CreateRequiredInstruments writes them from the derived class.
        /// </summary>
        public Pen MeasurementDefectPen { get; internal set; }

        public Pen DeltaEDefectPen { get; internal set; }

        public Pen BarcodeDefectPen { get; internal set; }

        public Pen OCRDefectPen { get; internal set; }

        public Pen AcceptedDefectPen;

        // lane control

        public Pen laneWastePen;

        public Pen laneOffPen;

        public Pen lanePen;

        public Pen laneDisabledPen;

        public Pen laneSelectedPen;

        public Pen laneDisabledSelectedPen;

        // track

        public Pen trackPen;

        // zones

        public Brush inspectionOffBrush;

        public Brush userWasteZoneBrush;

        /// <summary>
        /// An alias, not a separate brush: it returns the very instance held in userWasteZoneBrush,
        /// so rebuilding the waste brush changes the ignore brush too.
        /// </summary>
        public Brush userIgnoreZoneBrush => userWasteZoneBrush;

        public Brush userWasteZoneCutOutBrush;

        public Brush userWasteZoneSelectedBrush;

        /// <summary>
        /// Also an alias; it always returns the current userWasteZoneSelectedBrush instance.
        /// </summary>
        public Brush userIgnoreZoneSelectedBrush => userWasteZoneSelectedBrush;

        /// <summary>
        /// The defect size is clamped into the configured minimum and maximum widths and used as
        /// the pen thickness with SmallDefectBrush. Example: min 2 and max 8 turn a size of 1 into
        /// 2, leave 5 as 5 and turn 12 into 8. A NaN size fails the first comparison and gets the
        /// minimum.
        /// </summary>
        protected internal static Pen _internalCreateFrozenSmallSizedDefectPen(
            double currentDefectSize,
            IWpfRollMapControlConfiguration ConfigurationProvider)
        {
            // get defect size inside the defined limits
            // and calculate with that
            double internalDefectSize = currentDefectSize >= ConfigurationProvider.MinDefectVisualWidth
                ? (currentDefectSize <= ConfigurationProvider.MaxDefectVisualWidth
                    ? currentDefectSize
                    : ConfigurationProvider.MaxDefectVisualWidth)
                : ConfigurationProvider.MinDefectVisualWidth;
            var rvalue = new Pen(ConfigurationProvider.SmallDefectBrush, internalDefectSize);
            // After freezing, the pen's brush and thickness can no longer change, and the pen can
            // be shared across threads; a new size needs a new pen from this method.
            rvalue.Freeze();
            return rvalue;
        }

        /// <summary>
        /// Same clamp and freeze as the small pen, but painted with MediumDefectBrush.
        /// </summary>
        protected internal static Pen _internalCreateFrozenMediumSizedDefectPen(
            double currentDefectSize,
            IWpfRollMapControlConfiguration ConfigurationProvider)
        {
            // get defect size inside the defined limits
            // and calculate with that
            double internalDefectSize = currentDefectSize >= ConfigurationProvider.MinDefectVisualWidth
                ? (currentDefectSize <= ConfigurationProvider.MaxDefectVisualWidth
                    ? currentDefectSize
                    : ConfigurationProvider.MaxDefectVisualWidth)
                : ConfigurationProvider.MinDefectVisualWidth;
            var rvalue = new Pen(ConfigurationProvider.MediumDefectBrush, internalDefectSize);
            rvalue.Freeze();
            return rvalue;
        }

        /// <summary>
        /// Same clamp and freeze as the small pen, but painted with LargeDefectBrush.
        /// </summary>
        protected internal static Pen _internalCreateFrozenLargeSizedDefectPen(
            double currentDefectSize,
            IWpfRollMapControlConfiguration ConfigurationProvider)
        {
            // get defect size inside the defined limits
            // and calculate with that
            double internalDefectSize = currentDefectSize >= ConfigurationProvider.MinDefectVisualWidth
                ? (currentDefectSize <= ConfigurationProvider.MaxDefectVisualWidth
                    ? currentDefectSize
                    : ConfigurationProvider.MaxDefectVisualWidth)
                : ConfigurationProvider.MinDefectVisualWidth;
            var rvalue = new Pen(ConfigurationProvider.LargeDefectBrush, internalDefectSize);
            rvalue.Freeze();
            return rvalue;
        }

        /// <summary>
        /// Same clamp and freeze as the small pen, but painted with AcceptedDefectBrush.
        /// </summary>
        protected internal static Pen _internalCreateFrozenAcceptedDefectPen(
            double currentDefectSize,
            IWpfRollMapControlConfiguration ConfigurationProvider)
        {
            // get defect size inside the defined limits
            // and calculate with that
            double internalDefectSize = currentDefectSize >= ConfigurationProvider.MinDefectVisualWidth
                ? (currentDefectSize <= ConfigurationProvider.MaxDefectVisualWidth
                    ? currentDefectSize
                    : ConfigurationProvider.MaxDefectVisualWidth)
                : ConfigurationProvider.MinDefectVisualWidth;
            var rvalue = new Pen(ConfigurationProvider.AcceptedDefectBrush, internalDefectSize);
            rvalue.Freeze();
            return rvalue;
        }

        /// <summary>
        /// The same clamp, painted with MeasurementDefectBrush; this factory and the next three are
        /// internal rather than protected internal.
        /// </summary>
        internal static Pen _internalCreateFrozenMeasurementDefectPen(
            double currentDefectSize,
            IWpfRollMapControlConfiguration configurationProvider)
        {
            // get defect size inside the defined limits
            // and calculate with that
            double internalDefectSize = currentDefectSize >= configurationProvider.MinDefectVisualWidth
                ? (currentDefectSize <= configurationProvider.MaxDefectVisualWidth 
                    ? currentDefectSize
                    : configurationProvider.MaxDefectVisualWidth)
                : configurationProvider.MinDefectVisualWidth;
            var rvalue = new Pen(configurationProvider.MeasurementDefectBrush, internalDefectSize);
            rvalue.Freeze();
            return rvalue;
        }

        /// <summary>
        /// The same clamp, painted with DeltaEDefectBrush.
        /// </summary>
        internal static Pen _internalCreateFrozenDeltaEDefectPen(
            double currentDefectSize,
            IWpfRollMapControlConfiguration configurationProvider)
        {
            // get defect size inside the defined limits
            // and calculate with that
            double internalDefectSize = currentDefectSize >= configurationProvider.MinDefectVisualWidth
                ? (currentDefectSize <= configurationProvider.MaxDefectVisualWidth
                    ? currentDefectSize
                    : configurationProvider.MaxDefectVisualWidth)
                : configurationProvider.MinDefectVisualWidth;
            var rvalue = new Pen(configurationProvider.DeltaEDefectBrush, internalDefectSize);
            rvalue.Freeze();
            return rvalue;
        }

        /// <summary>
        /// The same clamp, painted with BarcodeDefectBrush.
        /// </summary>
        internal static Pen _internalCreateFrozenBarcodeDefectPen(
            double currentDefectSize,
            IWpfRollMapControlConfiguration configurationProvider)
        {
            // get defect size inside the defined limits
            // and calculate with that
            double internalDefectSize = currentDefectSize >= configurationProvider.MinDefectVisualWidth
                ? (currentDefectSize <= configurationProvider.MaxDefectVisualWidth
                    ? currentDefectSize
                    : configurationProvider.MaxDefectVisualWidth)
                : configurationProvider.MinDefectVisualWidth;
            var rvalue = new Pen(configurationProvider.BarcodeDefectBrush, internalDefectSize);
            rvalue.Freeze();
            return rvalue;
        }

        /// <summary>
        /// The same clamp, painted with OCRDefectBrush.
        /// </summary>
        internal static Pen _internalCreateFrozenOCRDefectPen(
            double currentDefectSize,
            IWpfRollMapControlConfiguration configurationProvider)
        {
            // get defect size inside the defined limits
            // and calculate with that
            double internalDefectSize = currentDefectSize >= configurationProvider.MinDefectVisualWidth
                ? (currentDefectSize <= configurationProvider.MaxDefectVisualWidth
                    ? currentDefectSize
                    : configurationProvider.MaxDefectVisualWidth)
                : configurationProvider.MinDefectVisualWidth;
            var rvalue = new Pen(configurationProvider.OCRDefectBrush, internalDefectSize);
            rvalue.Freeze();
            return rvalue;
        }

        /// <summary>
        /// The thickness is LaneWasteHeight when it is at least 1.0, otherwise 1.0, so zero,
        /// negative, fractional or NaN heights still yield a one-unit pen. Example: 0.4 gives 1.0
        /// and 3 gives 3.
        /// </summary>
        protected internal static Pen _internalCreateFrozenLaneWastePen(
            IWpfRollMapControlConfiguration ConfigurationProvider)
        {
            var laneWastePen = (ConfigurationProvider.LaneWasteHeight >= 1.0)
                ? new Pen(ConfigurationProvider.LaneWasteBrush, ConfigurationProvider.LaneWasteHeight)
                : new Pen(ConfigurationProvider.LaneWasteBrush, 1.0);

            laneWastePen.Freeze();
            return laneWastePen;
        }
        /// <summary>
        /// The same 1.0 floor, applied to LaneOffHeight and painted with LaneOffBrush.
        /// </summary>
        protected internal static Pen _internalCreateFrozenLaneOffPen(
            IWpfRollMapControlConfiguration ConfigurationProvider)
        {
            var laneOffPen = (ConfigurationProvider.LaneOffHeight >= 1.0)
                ? new Pen(ConfigurationProvider.LaneOffBrush, ConfigurationProvider.LaneOffHeight)
                : new Pen(ConfigurationProvider.LaneOffBrush, 1.0);

            laneOffPen.Freeze();
            return laneOffPen;
        }
        /// <summary>
        /// The same 1.0 floor, applied to LaneHeight and painted with LaneBrush.
        /// </summary>
        protected internal static Pen _internalCreateFrozenLanePen(
            IWpfRollMapControlConfiguration ConfigurationProvider)
        {
            var lanePen = (ConfigurationProvider.LaneHeight >= 1.0)
                ? new Pen(ConfigurationProvider.LaneBrush, ConfigurationProvider.LaneHeight)
                : new Pen(ConfigurationProvider.LaneBrush, 1.0);

            lanePen.Freeze();
            return lanePen;
        }
        /// <summary>
        /// The floored LaneHeight is computed first and then passed to the pen; the lane, disabled,
        /// selected and disabled-selected pens all take their thickness from LaneHeight.
        /// </summary>
        protected internal static Pen _internalCreateFrozenLaneDisabledPen(
            IWpfRollMapControlConfiguration ConfigurationProvider)
        {
            double internalLaneHeight = (ConfigurationProvider.LaneHeight >= 1.0)
                                            ? ConfigurationProvider.LaneHeight
                                            : 1.0;
            var laneDisabledPen = new Pen(
                ConfigurationProvider.LaneDisabledBrush,
                internalLaneHeight);
            laneDisabledPen.Freeze();
            return laneDisabledPen;
        }
        /// <summary>
        /// Same floor on LaneHeight, painted with LaneSelectedBrush.
        /// </summary>
        protected internal static Pen _internalCreateFrozenLaneSelectedPen(
            IWpfRollMapControlConfiguration ConfigurationProvider)
        {
            double internalLaneHeight = (ConfigurationProvider.LaneHeight >= 1.0)
                                            ? ConfigurationProvider.LaneHeight
                                            : 1.0;
            var laneSelectedPen = new Pen(
                ConfigurationProvider.LaneSelectedBrush,
                internalLaneHeight);
            laneSelectedPen.Freeze();
            return laneSelectedPen;
        }
        /// <summary>
        /// Same floor on LaneHeight, painted with LaneDisabledSelectedBrush.
        /// </summary>
        protected internal static Pen _internalCreateFrozenLaneDisabledSelectedPen(
            IWpfRollMapControlConfiguration ConfigurationProvider)
        {
            double internalLaneHeight = (ConfigurationProvider.LaneHeight >= 1.0)
                                            ? ConfigurationProvider.LaneHeight
                                            : 1.0;
            var laneDisabledSelectedPen = new Pen(
                ConfigurationProvider.LaneDisabledSelectedBrush,
                internalLaneHeight);
            laneDisabledSelectedPen.Freeze();
            return laneDisabledSelectedPen;
        }
        /// <summary>
        /// The 1.0 floor applied to TrackHeight; a TrackHeight of 0.5 gives 1.0.
        /// </summary>
        protected internal static Pen _internalCreateFrozenTrackPen(
            IWpfRollMapControlConfiguration ConfigurationProvider)
        {
            double internalTrackHeight = (ConfigurationProvider.TrackHeight >= 1.0)
                                            ? ConfigurationProvider.TrackHeight
                                            : 1.0;
            var trackPen = new Pen(
                ConfigurationProvider.TrackBrush,
                internalTrackHeight);
            trackPen.Freeze();
            return trackPen;
        }
        /// <summary>
        /// Each call makes a new frozen SolidColorBrush from the color read at call time, so a
        /// later color change needs another call.
        /// </summary>
        protected internal static Brush _internalCreateFrozenInspectionOffBrush(
            IWpfRollMapControlConfiguration ConfigurationProvider)
        {
            var freezableBrush = new SolidColorBrush(ConfigurationProvider.InspectionOffColor);
            freezableBrush.Freeze();
            return freezableBrush;
        }
        /// <summary>
        /// The result becomes userWasteZoneBrush and, through the alias, userIgnoreZoneBrush as
        /// well.
        /// </summary>
        protected internal static Brush _internalCreateFrozenUserWasteBrush(
            IWpfRollMapControlConfiguration ConfigurationProvider)
        {
            var freezableBrush = new SolidColorBrush(ConfigurationProvider.UserWasteColor);
            freezableBrush.Freeze();
            return freezableBrush;
        }
        /// <summary>
        /// Built the same way from UserWasteCutOutColor.
        /// </summary>
        protected internal static Brush _internalCreateFrozenUserWasteCutOutBrush(
            IWpfRollMapControlConfiguration ConfigurationProvider)
        {
            var freezableBrush = new SolidColorBrush(ConfigurationProvider.UserWasteCutOutColor);
            freezableBrush.Freeze();
            return freezableBrush;
        }
        /// <summary>
        /// The result becomes userWasteZoneSelectedBrush and, through the alias,
        /// userIgnoreZoneSelectedBrush as well.
        /// </summary>
        protected internal static Brush _internalCreateFrozenUserWasteSelectedBrush(
            IWpfRollMapControlConfiguration ConfigurationProvider)
        {
            var freezableBrush = new SolidColorBrush(ConfigurationProvider.UserWasteSelectedColor);
            freezableBrush.Freeze();
            return freezableBrush;
        }
    }

    /// <summary>
    /// Adds one rebuild flag per instrument to the shared instrument set; the flags start false, so
    /// nothing is built until some flag is set.
    /// </summary>
    public class nqWpfBackgroundDrawingInstruments : nqWpfDrawingInstruments
    {
        // defect colors
        public volatile bool _shouldCreateSmallSizedDefectPen;

        public volatile bool _shouldCreateMediumSizedDefectPen;

        public volatile bool _shouldCreateLargeSizedDefectPen;

        public volatile bool _shouldCreateAcceptedDefectPen;

        // lane control
        public volatile bool _shouldCreateLaneWastePen;

        public volatile bool _shouldCreateLaneOffPen;

        public volatile bool _shouldCreateLanePen;

        public volatile bool _shouldCreateLaneDisabledPen;

        public volatile bool _shouldCreateLaneSelectedPen;

        public volatile bool _shouldCreateLaneDisabledSelectedPen;

        // track
        public volatile bool _shouldCreateTrackPen;

        // zones
        public volatile bool _shouldCreateInspectionOffBrush;

        public volatile bool _shouldCreateUserWasteBrush;

        public volatile bool _shouldCreateUserWasteCutOutBrush;

        public volatile bool _shouldCreateUserWasteSelectedBrush;

        public volatile bool _shouldCreateMeasurementDefectPen;

        public volatile bool _shouldCreateDeltaEDefectPen;
        
        public volatile bool _shouldCreateBarcodeDefectPen;

        public volatile bool _shouldCreateOCRDefectPen;

        /// <summary>
        /// Checks each flag in a fixed order, rebuilds only the flagged instruments from the
        /// current configuration, and clears each flag right after storing its instrument, so a
        /// repeat call with no new flags does nothing. currentDefectSize affects only the eight
        /// defect pens. Unflagged instruments keep their previous objects, which may still be null.
        /// </summary>
        public void CreateRequiredInstruments(
            double currentDefectSize, 
            IWpfRollMapControlConfiguration ConfigurationProvider)
        {
            if (_shouldCreateSmallSizedDefectPen)
            {
                SmallSizedDefectPen = _internalCreateFrozenSmallSizedDefectPen(
                    currentDefectSize, 
                    ConfigurationProvider);
                // The flag is cleared only after the assignment; if creation throws, this flag and
                // all later ones stay set, and the next call retries them.
                _shouldCreateSmallSizedDefectPen = false;
            }

            if (_shouldCreateMediumSizedDefectPen)
            {
                MediumSizedDefectPen = _internalCreateFrozenMediumSizedDefectPen(
                    currentDefectSize, 
                    ConfigurationProvider);
                _shouldCreateMediumSizedDefectPen = false;
            }

            if (_shouldCreateLargeSizedDefectPen)
            {
                LargeSizedDefectPen = _internalCreateFrozenLargeSizedDefectPen(
                    currentDefectSize, 
                    ConfigurationProvider);
                _shouldCreateLargeSizedDefectPen = false;
            }

            if (_shouldCreateAcceptedDefectPen)
            {
                AcceptedDefectPen = _internalCreateFrozenAcceptedDefectPen(
                    currentDefectSize, 
                    ConfigurationProvider);
                _shouldCreateAcceptedDefectPen = false;
            }

            // The measurement, DeltaE, barcode and OCR pens are stored through their internal
            // property setters rather than fields.
            if (_shouldCreateMeasurementDefectPen)
            {
                MeasurementDefectPen = _internalCreateFrozenMeasurementDefectPen(
                    currentDefectSize,
                    ConfigurationProvider);
                _shouldCreateMeasurementDefectPen = false;
            }

            if (_shouldCreateDeltaEDefectPen)
            {
                DeltaEDefectPen = _internalCreateFrozenDeltaEDefectPen(
                    currentDefectSize,
                    ConfigurationProvider);
                _shouldCreateDeltaEDefectPen = false;
            }
            
            if (_shouldCreateBarcodeDefectPen)
            {
                BarcodeDefectPen = _internalCreateFrozenBarcodeDefectPen(
                    currentDefectSize,
                    ConfigurationProvider);
                _shouldCreateBarcodeDefectPen = false;
            }

            if (_shouldCreateOCRDefectPen)
            {
                OCRDefectPen = _internalCreateFrozenOCRDefectPen(
                    currentDefectSize,
                    ConfigurationProvider);
                _shouldCreateOCRDefectPen = false;
            }

            // From here on the instruments ignore currentDefectSize and depend only on
            // configuration values.
            if (_shouldCreateLaneWastePen)
            {
                laneWastePen = _internalCreateFrozenLaneWastePen(ConfigurationProvider);
                _shouldCreateLaneWastePen = false;
            }

            if (_shouldCreateLaneOffPen)
            {
                laneOffPen = _internalCreateFrozenLaneOffPen(ConfigurationProvider);
                _shouldCreateLaneOffPen = false;
            }

            // The lane pen and the disabled, selected and disabled-selected pens all read
            // LaneHeight, so after a LaneHeight change all four flags must be set for their
            // thicknesses to stay equal.
            if (_shouldCreateLanePen)
            {
                lanePen = _internalCreateFrozenLanePen(ConfigurationProvider);
                _shouldCreateLanePen = false;
            }

            if (_shouldCreateLaneDisabledPen)
            {
                laneDisabledPen = _internalCreateFrozenLaneDisabledPen(ConfigurationProvider);
                _shouldCreateLaneDisabledPen = false;
            }

            if (_shouldCreateLaneSelectedPen)
            {
                laneSelectedPen = _internalCreateFrozenLaneSelectedPen(ConfigurationProvider);
                _shouldCreateLaneSelectedPen = false;
            }
            if (_shouldCreateLaneDisabledSelectedPen)
            {
                laneDisabledSelectedPen = _internalCreateFrozenLaneDisabledSelectedPen(ConfigurationProvider);
                _shouldCreateLaneDisabledSelectedPen = false;
            }

            // The track pen depends only on TrackHeight and TrackBrush.
            if (_shouldCreateTrackPen)
            {
                trackPen = _internalCreateFrozenTrackPen(ConfigurationProvider);
                _shouldCreateTrackPen = false;
            }

            if (_shouldCreateInspectionOffBrush)
            {
                inspectionOffBrush = _internalCreateFrozenInspectionOffBrush(ConfigurationProvider);
                _shouldCreateInspectionOffBrush = false;
            }

            // Rebuilding this brush also changes what userIgnoreZoneBrush returns, since that
            // property reads this field.
            if (_shouldCreateUserWasteBrush)
            {
                userWasteZoneBrush = _internalCreateFrozenUserWasteBrush(ConfigurationProvider);
                _shouldCreateUserWasteBrush = false;
            }

            if (_shouldCreateUserWasteCutOutBrush)
            {
                userWasteZoneCutOutBrush = _internalCreateFrozenUserWasteCutOutBrush(ConfigurationProvider);
                _shouldCreateUserWasteCutOutBrush = false;
            }

            // Rebuilding this brush also changes what userIgnoreZoneSelectedBrush returns.
            if (_shouldCreateUserWasteSelectedBrush)
            {
                userWasteZoneSelectedBrush = _internalCreateFrozenUserWasteSelectedBrush(ConfigurationProvider);
                _shouldCreateUserWasteSelectedBrush = false;
            }
        }
    }
}
