/*
 * Defines the configuration contract for a WPF roll map control. It covers layout sizes for lanes,
 * tracks and margins, scale text fonts, and brushes and colors for defects, lanes and user zones.
 * Most settable visual members have a matching Action event, and several events report clicks on
 * defects, events and lanes. Get-only members expose positions and sizes derived from these
 * settings, plus drag-mode flags. CurrentDefectSize, VirtualWidth and four drag flags also appear
 * in IWpfRollMapControlState, so one class implementing both interfaces can satisfy each pair with
 * a single public property.
 */
using System;
using System.Windows.Media;
using JalbeNix.RollMap;
using TubeContracts.Configuration;
using TubeSystem.Objects;

namespace JalbeNix.RollMap
{
    /// <summary>
    /// Inheriting IWpfRollMapPropertyChanged adds the general Action&lt;bool&gt;
    /// RollMapPropertyChanged event alongside the specific events below.
    /// </summary>
    public interface IWpfRollMapControlConfiguration : IWpfRollMapPropertyChanged
    {
        // Configuration stuff
        LaneArrangement LaneArrangement { get; set; }
        RollDirection RollDirection { get; set; }

        int ActiveLanes { get; set; }
        int ExtraTracks { get; set; }
        int ReservedChars { get; set; }
        int MaxDefectVisualWidth { get; set; }
        int MinDefectVisualWidth { get; set; }
        int MaxDefectVirtualWidth { get; set; }
        int MinDefectVirtualWidth { get; set; }
        int MinChars { get; set; } // minimum number of characters for the display of a defect
        /// <summary>
        /// Position has only a getter, so it can change only inside the implementation.
        /// </summary>
        double Position { get; }

        // Configuration for the lanes:
        double LaneWasteHeight { get; set; }
        double LaneOffHeight { get; set; }
        double LaneHeight { get; set; }
        double LaneSpace { get; set; }
        double TrackHeight { get; set; }
        double TrackSpace { get; set; }

        string[] TrackNames { get; }

        // The boundaries of all the drawn items:
        double InnerMargin { get; set; }
        // Space between tick marks and text:
        double TickTextSpace { get; set; }


        /// <summary>
        /// Only family and size are settable here; style, weight and stretch are get-only, and
        /// FontChanged is the single font-related event.
        /// </summary>
        System.Windows.Media.FontFamily ScaleTextFontFamily { get; set; }
        System.Windows.FontStyle ScaleTextFontStyle { get; }
        System.Windows.FontWeight ScaleTextFontWeight { get; }
        System.Windows.FontStretch ScaleTextFontStretch { get; }
        double ScaleTextFontSize { get; set; }

        System.Windows.Media.Brush Fill { get; set; }
        /// <summary>
        /// None of the defect brushes has a dedicated event; the only defect brush event is
        /// DefectBrushChanged, which carries a DefectPenType.
        /// </summary>
        System.Windows.Media.Brush SmallDefectBrush { get; set; }
        System.Windows.Media.Brush MediumDefectBrush { get; set; }
        System.Windows.Media.Brush LargeDefectBrush { get; set; }
        System.Windows.Media.Brush AcceptedDefectBrush { get; set; }
        System.Windows.Media.Brush MeasurementDefectBrush { get; set; }
        System.Windows.Media.Brush DeltaEDefectBrush { get; set; }
        System.Windows.Media.Brush BarcodeDefectBrush { get; set; }
        System.Windows.Media.Brush OCRDefectBrush { get; set; }

        double AcceptedDefectHeight { get; set; }

        double AcceptedDefectHeightHalf { get; }

        System.Windows.Media.Brush LaneWasteBrush { get; set; }
        System.Windows.Media.Brush LaneOffBrush { get; set; }
        System.Windows.Media.Brush LaneBrush { get; set; }
        System.Windows.Media.Brush LaneDisabledBrush { get; set; }
        System.Windows.Media.Brush LaneSelectedBrush { get; set; }
        System.Windows.Media.Brush LaneDisabledSelectedBrush { get; set; }
        System.Windows.Media.Brush TrackBrush { get; set; }

        /// <summary>
        /// These are Colors rather than Brushes. Changed events exist for InspectionOff, UserWaste
        /// and UserWasteSelected colors, but none is declared for UserWasteCutOutColor.
        /// </summary>
        Color InspectionOffColor { get; set; }
        Color UserWasteColor { get; set; }
        Color UserWasteCutOutColor { get; set; }
        Color UserWasteSelectedColor { get; set; }

        /// <summary>
        /// Unlike the defect brushes, the selected-defect brush and pen each have their own change
        /// event.
        /// </summary>
        System.Windows.Media.Brush SelectedDefectBrush { get; set; }
        System.Windows.Media.Pen SelectedDefectPen { get; set; }

        // Event notifications:
        event Action<DefectPenType> DefectBrushChanged;
        event Action LaneWasteBrushChanged;
        event Action LaneOffBrushChanged;
        event Action LaneBrushChanged;
        event Action LaneDisabledBrushChanged;
        event Action LaneSelectedBrushChanged;
        event Action LaneDisabledSelectedBrushChanged;
        event Action TrackBrushChanged;
        event Action InspectionOffColorChanged;
        event Action UserWasteColorChanged;
        event Action UserWasteSelectedColorChanged;
        event Action FontChanged;
        event Action SelectedDefectBrushChanged;
        event Action SelectedDefectPenChanged;
        event Action Released;
        /// <summary>
        /// DefectClicked and EventClicked share the SelectedDefect payload, so handlers tell them
        /// apart only by which event fired.
        /// </summary>
        event Action<SelectedDefect> DefectClicked;
        event Action<SelectedDefect> EventClicked;
        event Action<int, int> LaneClicked;


        /// <summary>
        /// Get-only, so callers cannot replace the marker collection through this interface.
        /// </summary>
        nqRollMapMarkerCollection Markers { get; }

        // Various derived quantities for setting RollMap parameters:
        double lanesStart { get; }
        double lanesStop { get; }
        double tracksStart { get; }
        double tracksStop { get; }
        double topTextOffset { get; }
        double bottomTextOffset { get; }
        double rollMapHeight { get; }
        double VirtualX { get; }
        double VirtualWidth { get; }
        double CurrentDefectSize { get; }
        double TickStart { get; }
        double LaneHeightWithSpacing { get; }

        /// <summary>
        /// The first two drag flags are read-only; the remaining four can be toggled by callers,
        /// which lets outside code switch zoom, waste zone, ignore zone and lane dragging.
        /// </summary>
        bool IsDraggingSelectionRect { get; }
        bool IsDraggingSelectionEnabled { get; }
        bool IsDraggingZoomEnabled { get; set; }
        bool IsDraggingUserWasteZoneEnabled { get; set; }
        bool IsDraggingUserIgnoreZoneEnabled { get; set; }
        bool IsDraggingLaneEnabled { get; set; }
    }
}
