/*
 * Defines the settings objects for distance monitoring, the defect queue, defect view enhancement,
 * PDF comparison and registration, plus six classes with no members. Each settings class inherits
 * NotifyPropertyChanged, passes every setter through SetProperty, and lists in Types the settings
 * keys it answers for; its StoreIn attribute picks the System store or, for RegistrationSettings,
 * the Job store. Apart from a few computed members, namely the rectangle enhancement pair, the
 * barcode loading flag and the registration zone, window size and search radius, the classes only
 * hold values, and nothing in them checks ranges.
 */
using JalbeNix.ServiceRegistry;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Xml.Serialization;
using TubeContracts.Configuration;
using TubeContracts.IO;
using TubeContracts.Pattern;
using System;
using System.Windows.Media;
using TubeContracts.Enums;
using TubeContracts.Inspection;

namespace Brilato.Core.SystemSettings
{
    // The system settings below replace the TubeBase system setting classes named in their
    // comments; the compatibility update maps the old names to them.

    /// <summary>
    /// Formerly TubeBase.nqSystemSettingWasteConfiguration.
    /// </summary>
    public class WasteConfiguration
    {
    }

    /// <summary>
    /// Like the other member-less classes here, it has no fields, properties or attributes, so an
    /// instance carries no values and is not marked for any store.
    /// </summary>
    public class nqSystemSettingZoneProcessing
    {
    }

    public class nqSystemSettingRollMap
    {
    }

    public class nqSystemSettings
    {
    }

    /// <summary>
    /// Formerly nqSystemSettingDistanceMonitoring.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class DistanceMonitoringSettings : NotifyPropertyChanged, ISettings, IDistanceMonitoringSettings, IGrayValueProfileSettings, IEdgeDetectionSettings
    {
        /// <summary>
        /// Built on each read with a single key, which stands for all three settings interfaces the
        /// class implements.
        /// </summary>
        public IEnumerable<SettingsType> Types => new[] { SettingsType.DistanceMonitoring };

        private bool m_Enabled;
        public bool Enabled { get { return m_Enabled; } set { SetProperty(ref m_Enabled, value); } }
        private int m_InitialProcessingAreaWidth;
        public int InitialProcessingAreaWidth { get { return m_InitialProcessingAreaWidth; } set { SetProperty(ref m_InitialProcessingAreaWidth, value); } }
        private int m_InitialProcessingAreaHeight;
        public int InitialProcessingAreaHeight { get { return m_InitialProcessingAreaHeight; } set { SetProperty(ref m_InitialProcessingAreaHeight, value); } }
        /// <summary>
        /// Fully qualified because both System.Drawing and System.Windows.Media are imported and
        /// each defines Color, so a bare Color here would be ambiguous and would not compile; this
        /// one is the System.Drawing kind.
        /// </summary>
        private System.Drawing.Color m_ProcessingAreaColor;
        public System.Drawing.Color ProcessingAreaColor { get { return m_ProcessingAreaColor; } set { SetProperty(ref m_ProcessingAreaColor, value); } }
        /// <summary>
        /// Alpha is a byte, so its type holds it to 0 through 255, while the transparency further
        /// down is an int with no range applied; the two are stored separately and neither is
        /// derived from the other.
        /// </summary>
        private byte m_ProcessingAreaAlpha;
        public byte ProcessingAreaAlpha { get { return m_ProcessingAreaAlpha; } set { SetProperty(ref m_ProcessingAreaAlpha, value); } }
        /// <summary>
        /// The skip count is an int with no lower bound applied here.
        /// </summary>
        private int m_SkipMeasurements;
        public int SkipMeasurements { get { return m_SkipMeasurements; } set { SetProperty(ref m_SkipMeasurements, value); } }
        private InspectionResultFileEntryFrequency m_ProtocolEntryFrequency;
        public InspectionResultFileEntryFrequency ProtocolEntryFrequency { get { return m_ProtocolEntryFrequency; } set { SetProperty(ref m_ProtocolEntryFrequency, value); } }
        /// <summary>
        /// The horizontal and vertical up-sampling scales are independent ints, and zero is stored
        /// like any other value.
        /// </summary>
        private int m_IconBasedUpSamplingScaleX;
        public int IconBasedUpSamplingScaleX { get { return m_IconBasedUpSamplingScaleX; } set { SetProperty(ref m_IconBasedUpSamplingScaleX, value); } }
        private int m_IconBasedUpSamplingScaleY;
        public int IconBasedUpSamplingScaleY { get { return m_IconBasedUpSamplingScaleY; } set { SetProperty(ref m_IconBasedUpSamplingScaleY, value); } }
        /// <summary>
        /// The four Debug flags are stored with the regular options in the same store; no code in
        /// this class reads any of them.
        /// </summary>
        private bool m_DebugDisableInspection;
        public bool DebugDisableInspection { get { return m_DebugDisableInspection; } set { SetProperty(ref m_DebugDisableInspection, value); } }
        private bool m_DebugHideResults;
        public bool DebugHideResults { get { return m_DebugHideResults; } set { SetProperty(ref m_DebugHideResults, value); } }
        private bool m_DebugShowGrayValueProfileInEditor;
        public bool DebugShowGrayValueProfileInEditor { get { return m_DebugShowGrayValueProfileInEditor; } set { SetProperty(ref m_DebugShowGrayValueProfileInEditor, value); } }
        private bool m_DebugDisableMeasurement;
        public bool DebugDisableMeasurement { get { return m_DebugDisableMeasurement; } set { SetProperty(ref m_DebugDisableMeasurement, value); } }
        private int m_ProcessingAreaTransparency;
        public int ProcessingAreaTransparency { get { return m_ProcessingAreaTransparency; } set { SetProperty(ref m_ProcessingAreaTransparency, value); } }
        /// <summary>
        /// The colour name is a string kept apart from ProcessingAreaColor, so setting one leaves
        /// the other unchanged.
        /// </summary>
        private string m_ProcessingAreaColorName;
        public string ProcessingAreaColorName { get { return m_ProcessingAreaColorName; } set { SetProperty(ref m_ProcessingAreaColorName, value); } }
        /// <summary>
        /// The evaluation mode, colour channel, edge detection method and filter type are enum
        /// values stored as set; nothing in this class reads them or ties one choice to another.
        /// </summary>
        private GrayValueProfileEvaluationMode m_EvaluationMode;
        public GrayValueProfileEvaluationMode EvaluationMode { get { return m_EvaluationMode; } set { SetProperty(ref m_EvaluationMode, value); } }
        /// <summary>
        /// This maximum and the minimum pixels per processing line further down are separate
        /// values; nothing here keeps the minimum at or below the maximum.
        /// </summary>
        private int m_MaximumNumberOfPixelsPerProcessingLine;
        public int MaximumNumberOfPixelsPerProcessingLine { get { return m_MaximumNumberOfPixelsPerProcessingLine; } set { SetProperty(ref m_MaximumNumberOfPixelsPerProcessingLine, value); } }
        private int m_MaximumNumberOfProcessingLinesPerMeasurement;
        public int MaximumNumberOfProcessingLinesPerMeasurement { get { return m_MaximumNumberOfProcessingLinesPerMeasurement; } set { SetProperty(ref m_MaximumNumberOfProcessingLinesPerMeasurement, value); } }
        /// <summary>
        /// The zone limit is only a stored number; this class counts no zones against it.
        /// </summary>
        private int m_MaximumNumberOfZonesAllowed;
        public int MaximumNumberOfZonesAllowed { get { return m_MaximumNumberOfZonesAllowed; } set { SetProperty(ref m_MaximumNumberOfZonesAllowed, value); } }
        private int m_MinimumNumberOfPixelsPerProcessingLine;
        public int MinimumNumberOfPixelsPerProcessingLine { get { return m_MinimumNumberOfPixelsPerProcessingLine; } set { SetProperty(ref m_MinimumNumberOfPixelsPerProcessingLine, value); } }
        private GrayValueProfileChannelIndex m_ColorChannel;
        public GrayValueProfileChannelIndex ColorChannel { get { return m_ColorChannel; } set { SetProperty(ref m_ColorChannel, value); } }
        private GrayValueProfilePreciseEdgeDetectionMethod m_EdgeDetectionMethod;
        public GrayValueProfilePreciseEdgeDetectionMethod EdgeDetectionMethod { get { return m_EdgeDetectionMethod; } set { SetProperty(ref m_EdgeDetectionMethod, value); } }
        private GrayValueProfileFilterType m_FilterType;
        public GrayValueProfileFilterType FilterType { get { return m_FilterType; } set { SetProperty(ref m_FilterType, value); } }
        private int m_MinimumGradientPerEdgePixel;
        public int MinimumGradientPerEdgePixel { get { return m_MinimumGradientPerEdgePixel; } set { SetProperty(ref m_MinimumGradientPerEdgePixel, value); } }
    }

    /// <summary>
    /// Formerly TubeBase.nqSystemSettingsDefectQueue.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class DefectQueueSettings : NotifyPropertyChanged, ISettings, IDefectQueueSettings
    {
        /// <summary>
        /// One key, matching the one settings interface.
        /// </summary>
        public IEnumerable<SettingsType> Types => new[] { SettingsType.DefectQueue };

        /// <summary>
        /// Colours in this class come in two forms: most are strings, while the rewound and camera
        /// position colours are System.Windows.Media.Color values; the string ones are stored
        /// unparsed, so any text is kept as given.
        /// </summary>
        private string m_RepeatColor;
        public string RepeatColor { get { return m_RepeatColor; } set { SetProperty(ref m_RepeatColor, value); } }
        /// <summary>
        /// Qualified for the same reason as in DistanceMonitoringSettings, since both imported
        /// namespaces define Color.
        /// </summary>
        private System.Windows.Media.Color m_RewoundColor;
        public System.Windows.Media.Color RewoundColor { get { return m_RewoundColor; } set { SetProperty(ref m_RewoundColor, value); } }
        private string m_DefectColorWithinTargetDistance;
        public string DefectColorWithinTargetDistance { get { return m_DefectColorWithinTargetDistance; } set { SetProperty(ref m_DefectColorWithinTargetDistance, value); } }
        private string m_DefectColorOutsideTargetDistance;
        public string DefectColorOutsideTargetDistance { get { return m_DefectColorOutsideTargetDistance; } set { SetProperty(ref m_DefectColorOutsideTargetDistance, value); } }
        private System.Windows.Media.Color m_CameraPositionColor;
        public System.Windows.Media.Color CameraPositionColor { get { return m_CameraPositionColor; } set { SetProperty(ref m_CameraPositionColor, value); } }
        private string m_TargetPositionColor;
        public string TargetPositionColor { get { return m_TargetPositionColor; } set { SetProperty(ref m_TargetPositionColor, value); } }
        private string m_BackgroundColor;
        public string BackgroundColor { get { return m_BackgroundColor; } set { SetProperty(ref m_BackgroundColor, value); } }
        private string m_SelectedColor;
        public string SelectedColor { get { return m_SelectedColor; } set { SetProperty(ref m_SelectedColor, value); } }
        private string m_DirectionArrowColor;
        public string DirectionArrowColor { get { return m_DirectionArrowColor; } set { SetProperty(ref m_DirectionArrowColor, value); } }
        /// <summary>
        /// The last window position and the minimized bounds are ints stored as set, with no
        /// clamping to a screen here.
        /// </summary>
        private int m_LastWindowPosLeft;
        public int LastWindowPosLeft { get { return m_LastWindowPosLeft; } set { SetProperty(ref m_LastWindowPosLeft, value); } }
        private int m_LastWindowPosTop;
        public int LastWindowPosTop { get { return m_LastWindowPosTop; } set { SetProperty(ref m_LastWindowPosTop, value); } }
        /// <summary>
        /// The interval is in milliseconds, an int stored as set, with zero or negative values
        /// accepted here.
        /// </summary>
        private int m_IntervalInMs;
        public int IntervalInMs { get { return m_IntervalInMs; } set { SetProperty(ref m_IntervalInMs, value); } }
        /// <summary>
        /// The visible web range and the range before the camera are doubles held separately;
        /// neither is derived from the other.
        /// </summary>
        private double m_VisibleWebRange;
        public double VisibleWebRange { get { return m_VisibleWebRange; } set { SetProperty(ref m_VisibleWebRange, value); } }
        private FlowDirections m_FlowDirection;
        public FlowDirections FlowDirection { get { return m_FlowDirection; } set { SetProperty(ref m_FlowDirection, value); } }
        private int m_ControlLengthInWebDirection;
        public int ControlLengthInWebDirection { get { return m_ControlLengthInWebDirection; } set { SetProperty(ref m_ControlLengthInWebDirection, value); } }
        private int m_ControlLengthInLateralDirection;
        public int ControlLengthInLateralDirection { get { return m_ControlLengthInLateralDirection; } set { SetProperty(ref m_ControlLengthInLateralDirection, value); } }
        private int m_CorrectionThresold;
        public int CorrectionThresold { get { return m_CorrectionThresold; } set { SetProperty(ref m_CorrectionThresold, value); } }
        /// <summary>
        /// InspectionEnabled and TeachingEnabled are independent switches; this class does not make
        /// one depend on the other.
        /// </summary>
        private bool m_InspectionEnabled;
        public bool InspectionEnabled { get { return m_InspectionEnabled; } set { SetProperty(ref m_InspectionEnabled, value); } }
        private int m_MinimizedLeft;
        public int MinimizedLeft { get { return m_MinimizedLeft; } set { SetProperty(ref m_MinimizedLeft, value); } }
        private int m_MinimizedTop;
        public int MinimizedTop { get { return m_MinimizedTop; } set { SetProperty(ref m_MinimizedTop, value); } }
        private int m_MinimizedWidth;
        public int MinimizedWidth { get { return m_MinimizedWidth; } set { SetProperty(ref m_MinimizedWidth, value); } }
        private bool m_TeachingEnabled;
        public bool TeachingEnabled { get { return m_TeachingEnabled; } set { SetProperty(ref m_TeachingEnabled, value); } }
        /// <summary>
        /// Show and the display switches after it are stored only; nothing in this class acts on
        /// them.
        /// </summary>
        private bool m_Show;
        public bool Show { get { return m_Show; } set { SetProperty(ref m_Show, value); } }
        /// <summary>
        /// UsedQueue holds one of the contract enum's values; the nullable UsePlacementQueue
        /// further down is stored separately from it.
        /// </summary>
        private UsedDefectQueue m_UsedQueue;
        public UsedDefectQueue UsedQueue { get { return m_UsedQueue; } set { SetProperty(ref m_UsedQueue, value); } }
        /// <summary>
        /// A long, unlike the other counts here, so the ring buffer line count is not limited to
        /// int range.
        /// </summary>
        private long m_StripedBitmapRingBufferLines;
        public long StripedBitmapRingBufferLines { get { return m_StripedBitmapRingBufferLines; } set { SetProperty(ref m_StripedBitmapRingBufferLines, value); } }
        private bool m_ShowDefectOnTarget;
        public bool ShowDefectOnTarget { get { return m_ShowDefectOnTarget; } set { SetProperty(ref m_ShowDefectOnTarget, value); } }
        private bool m_ShowNextDefectToBePlaced;
        public bool ShowNextDefectToBePlaced { get { return m_ShowNextDefectToBePlaced; } set { SetProperty(ref m_ShowNextDefectToBePlaced, value); } }
        private double m_VisibleWebRangeBeforeCamera;
        public double VisibleWebRangeBeforeCamera { get { return m_VisibleWebRangeBeforeCamera; } set { SetProperty(ref m_VisibleWebRangeBeforeCamera, value); } }
        private bool m_ShowRepeatID;
        public bool ShowRepeatID { get { return m_ShowRepeatID; } set { SetProperty(ref m_ShowRepeatID, value); } }
        private bool m_RemoveRewoundDefects;
        public bool RemoveRewoundDefects { get { return m_RemoveRewoundDefects; } set { SetProperty(ref m_RemoveRewoundDefects, value); } }
        /// <summary>
        /// Nullable, so this flag has three states: null stays distinct from false, and code
        /// reading it has to handle the unset case itself.
        /// </summary>
        private bool? m_UsePlacementQueue;
        public bool? UsePlacementQueue { get { return m_UsePlacementQueue; } set { SetProperty(ref m_UsePlacementQueue, value); } }
        private bool m_ShowNotFlashedStripesCount;
        public bool ShowNotFlashedStripesCount { get { return m_ShowNotFlashedStripesCount; } set { SetProperty(ref m_ShowNotFlashedStripesCount, value); } }
    }

    /// <summary>
    /// Formerly TubeBase.SystemSettings.nqSystemSettingsDefectViewEnhancement.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class DefectViewEnhancementSettings : NotifyPropertyChanged, ISettings, IDefectViewEnhancementSettings
    {
        /// <summary>
        /// One key for the one settings interface.
        /// </summary>
        public IEnumerable<SettingsType> Types => new[] { SettingsType.DefectViewEnhancement };

        /// <summary>
        /// The enlargement and the thickness are separate ints: EnhanceRect inflates by the
        /// thickness only, and the enlargement plays no part in either method below.
        /// </summary>
        private int m_EnhancedBlobRectangleEnlargementInPixel;
        public int EnhancedBlobRectangleEnlargementInPixel { get { return m_EnhancedBlobRectangleEnlargementInPixel; } set { SetProperty(ref m_EnhancedBlobRectangleEnlargementInPixel, value); } }
        private int m_EnhancedRectangleThicknessInPixel;
        public int EnhancedRectangleThicknessInPixel { get { return m_EnhancedRectangleThicknessInPixel; } set { SetProperty(ref m_EnhancedRectangleThicknessInPixel, value); } }
        /// <summary>
        /// This limit is an area in pixels, compared with width times height in IsEnhanceableRect,
        /// not with either side alone.
        /// </summary>
        private int m_MaximumBlobSizeForDefectViewEnhancementInPixel;
        public int MaximumBlobSizeForDefectViewEnhancementInPixel { get { return m_MaximumBlobSizeForDefectViewEnhancementInPixel; } set { SetProperty(ref m_MaximumBlobSizeForDefectViewEnhancementInPixel, value); } }
        /// <summary>
        /// The per-filter blob count and the bigger-defect suppression flag are stored for other
        /// code; neither is consulted by EnhanceRect or IsEnhanceableRect.
        /// </summary>
        private int m_NumberOfBlobsToEnhancePerBlobFilter;
        public int NumberOfBlobsToEnhancePerBlobFilter { get { return m_NumberOfBlobsToEnhancePerBlobFilter; } set { SetProperty(ref m_NumberOfBlobsToEnhancePerBlobFilter, value); } }
        private bool m_SuppressEnhancementInCaseOfBiggerDefects;
        public bool SuppressEnhancementInCaseOfBiggerDefects { get { return m_SuppressEnhancementInCaseOfBiggerDefects; } set { SetProperty(ref m_SuppressEnhancementInCaseOfBiggerDefects, value); } }
        private bool m_ShowClassificationText;
        public bool ShowClassificationText { get { return m_ShowClassificationText; } set { SetProperty(ref m_ShowClassificationText, value); } }
        /// <summary>
        /// The store and show values share a type but are set independently, so what is shown need
        /// not match what is stored.
        /// </summary>
        private nqDefectBlobFlags m_StoreDefectBordersFor;
        public nqDefectBlobFlags StoreDefectBordersFor { get { return m_StoreDefectBordersFor; } set { SetProperty(ref m_StoreDefectBordersFor, value); } }
        private nqDefectBlobFlags m_ShowDefectBordersFor;
        public nqDefectBlobFlags ShowDefectBordersFor { get { return m_ShowDefectBordersFor; } set { SetProperty(ref m_ShowDefectBordersFor, value); } }
        /// <summary>
        /// This switch gates IsEnhanceableRect and through it EnhanceRect: while it is false, no
        /// rectangle is changed.
        /// </summary>
        private bool m_VisualDefectViewEnhancementEnabled;
        public bool VisualDefectViewEnhancementEnabled { get { return m_VisualDefectViewEnhancementEnabled; } set { SetProperty(ref m_VisualDefectViewEnhancementEnabled, value); } }
        private bool m_GenerateDebugDefectAreaImages;
        public bool GenerateDebugDefectAreaImages { get { return m_GenerateDebugDefectAreaImages; } set { SetProperty(ref m_GenerateDebugDefectAreaImages, value); } }
        private bool m_StoreDefectAreas;
        public bool StoreDefectAreas { get { return m_StoreDefectAreas; } set { SetProperty(ref m_StoreDefectAreas, value); } }
        /// <summary>
        /// A plain limit here; nothing in this class counts borders against it.
        /// </summary>
        private int m_MaxDefectBordersToShow;
        public int MaxDefectBordersToShow { get { return m_MaxDefectBordersToShow; } set { SetProperty(ref m_MaxDefectBordersToShow, value); } }
        /// <summary>
        /// Widens a small defect's box by the enhancement thickness on every side, so it can be
        /// seen.
        /// </summary>
        public void EnhanceRect(ref Rectangle defectBlobBoundingRect)
        {
            // The rectangle comes by ref so the inflation changes the caller's value; without ref
            // the struct would be copied and the change lost. With thickness 2, a box at (10, 20)
            // sized 4 by 3 becomes a box at (8, 18) sized 8 by 7, and a box that fails
            // IsEnhanceableRect is left untouched.
            if (IsEnhanceableRect(ref defectBlobBoundingRect))
            {
                defectBlobBoundingRect.Inflate(EnhancedRectangleThicknessInPixel, EnhancedRectangleThicknessInPixel);
            }
        }

        /// <summary>
        /// Only boxes up to the maximum blob size are enhanced, and only while enhancement is on.
        /// </summary>
        public bool IsEnhanceableRect(ref Rectangle rect)
        {
            // Returns false at once while enhancement is off, without computing the area;
            // otherwise the int area is compared inclusively, so with a limit of 25 a 5 by 5 box
            // passes and a 6 by 5 box does not, and a zero-width box passes whenever the limit is
            // zero or more. The rect is taken by ref but not changed.
            return VisualDefectViewEnhancementEnabled && rect.Width * rect.Height <= MaximumBlobSizeForDefectViewEnhancementInPixel;
        }
    }

    public class nqSystemSettingsPlacement
    {
    }

    /// <summary>
    /// Formerly TubeBase.SystemSettings.PdfComparisonConfiguration.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class PdfComparisonSettings : NotifyPropertyChanged, ISettings, IPdfComparisonConfiguration
    {
        /// <summary>
        /// One key for the one interface; the four confirmation and validation fields are declared
        /// first, with their properties gathered after them.
        /// </summary>
        public IEnumerable<SettingsType> Types => new[] { SettingsType.PdfComparison };

        private bool m_ConfirmationRequired;
        private bool m_InspectionWithoutComparison;
        private bool m_MultipleValidationsAllowed;
        private bool m_OpenComparisonAutomatically;

        public bool ConfirmationRequired { get { return m_ConfirmationRequired; } set { SetProperty(ref m_ConfirmationRequired, value); } }
        public bool InspectionWithoutComparison { get { return m_InspectionWithoutComparison; } set { SetProperty(ref m_InspectionWithoutComparison, value); } }
        public bool MultipleValidationsAllowed { get { return m_MultipleValidationsAllowed; } set { SetProperty(ref m_MultipleValidationsAllowed, value); } }
        public bool OpenComparisonAutomatically { get { return m_OpenComparisonAutomatically; } set { SetProperty(ref m_OpenComparisonAutomatically, value); } }

        /// <summary>
        /// Format, sample and substitution are free strings stored unparsed; nothing here checks
        /// the sample against the format.
        /// </summary>
        private string m_BarcodeFormat;
        public string BarcodeFormat { get { return m_BarcodeFormat; } set { SetProperty(ref m_BarcodeFormat, value); } }
        private string m_BarcodeSample;
        public string BarcodeSample { get { return m_BarcodeSample; } set { SetProperty(ref m_BarcodeSample, value); } }
        private string m_BarcodeSubstitution;
        public string BarcodeSubstitution { get { return m_BarcodeSubstitution; } set { SetProperty(ref m_BarcodeSubstitution, value); } }
        private bool m_BarcodeReaderAvailable;
        public bool BarcodeReaderAvailable { get { return m_BarcodeReaderAvailable; } set { SetProperty(ref m_BarcodeReaderAvailable, value); } }
        private bool m_LoadFromBarcode;
        public bool LoadFromBarcode { get { return m_LoadFromBarcode; } set { SetProperty(ref m_LoadFromBarcode, value); } }
        /// <summary>
        /// Reads LoadFromBarcode alone; BarcodeReaderAvailable plays no part in the result.
        /// </summary>
        public bool CanLoadFromBarcode => LoadFromBarcode;
        /// <summary>
        /// Directory paths are kept as given, with no check here that they exist or are well
        /// formed.
        /// </summary>
        private string m_PdfDirectory;
        public string PdfDirectory { get { return m_PdfDirectory; } set { SetProperty(ref m_PdfDirectory, value); } }
        private string m_ReportDirectory;
        public string ReportDirectory { get { return m_ReportDirectory; } set { SetProperty(ref m_ReportDirectory, value); } }
        private bool m_ShowConfirmationMessage;
        public bool ShowConfirmationMessage { get { return m_ShowConfirmationMessage; } set { SetProperty(ref m_ShowConfirmationMessage, value); } }
    }

    /// <summary>
    /// Formerly RegistrationZoneZoomToolConfiguration / RegistrationZoneZoomToolSettings.
    /// </summary>
    [StoreIn(StoreIn.Job)]
    public class RegistrationSettings : NotifyPropertyChanged, ISettings, IRegistrationSettings, IRegistrationZoomToolSettings
    {
        /// <summary>
        /// Two keys, matching the two settings interfaces the class implements.
        /// </summary>
        public IEnumerable<SettingsType> Types => new[] { SettingsType.Registration, SettingsType.RegistrationZoomTool };

        private int m_ZoneToBorderDistanceInImagePixel;
        public int ZoneToBorderDistanceInImagePixel { get { return m_ZoneToBorderDistanceInImagePixel; } set { SetProperty(ref m_ZoneToBorderDistanceInImagePixel, value); } }
        private int m_WindowSize;
        public int WindowSize { get { return m_WindowSize; } set { SetProperty(ref m_WindowSize, value); } }
        /// <summary>
        /// The registration sample zone: its position with the fine tuning window's size.
        /// </summary>
        public System.Windows.Rect RegistrationZoneInImagePixel => new System.Windows.Rect(RegistrationSampleZoneX, RegistrationSampleZoneY, RegistrationFineTuningWindowSizeWidth, RegistrationFineTuningWindowSizeHeight);

        /// <summary>
        /// The Disable flags are stored apart from CoarseRegistrationEnabled and from each other;
        /// combining them is left to the code that reads them.
        /// </summary>
        private bool m_CoarseRegistrationEnabled;
        public bool CoarseRegistrationEnabled { get { return m_CoarseRegistrationEnabled; } set { SetProperty(ref m_CoarseRegistrationEnabled, value); } }
        private bool m_DisableXCoarseRegistration;
        public bool DisableXCoarseRegistration { get { return m_DisableXCoarseRegistration; } set { SetProperty(ref m_DisableXCoarseRegistration, value); } }
        private bool m_DisableXSynchronisation;
        public bool DisableXSynchronisation { get { return m_DisableXSynchronisation; } set { SetProperty(ref m_DisableXSynchronisation, value); } }
        private bool m_DisableYCoarseRegistration;
        public bool DisableYCoarseRegistration { get { return m_DisableYCoarseRegistration; } set { SetProperty(ref m_DisableYCoarseRegistration, value); } }
        private bool m_DisableYSynchronisation;
        public bool DisableYSynchronisation { get { return m_DisableYSynchronisation; } set { SetProperty(ref m_DisableYSynchronisation, value); } }
        private bool m_EnableRegistrationFineTuning;
        public bool EnableRegistrationFineTuning { get { return m_EnableRegistrationFineTuning; } set { SetProperty(ref m_EnableRegistrationFineTuning, value); } }
        /// <summary>
        /// The two fine tuning option flags are independent of EnableRegistrationFineTuning;
        /// nothing here clears them when fine tuning is off.
        /// </summary>
        private bool m_EnableRegistrationFineTuningDownsampling_SSD_SAD;
        public bool EnableRegistrationFineTuningDownsampling_SSD_SAD { get { return m_EnableRegistrationFineTuningDownsampling_SSD_SAD; } set { SetProperty(ref m_EnableRegistrationFineTuningDownsampling_SSD_SAD, value); } }
        private bool m_EnableRegistrationFineTuningNCCWeightedAveraging;
        public bool EnableRegistrationFineTuningNCCWeightedAveraging { get { return m_EnableRegistrationFineTuningNCCWeightedAveraging; } set { SetProperty(ref m_EnableRegistrationFineTuningNCCWeightedAveraging, value); } }
        /// <summary>
        /// Histogram left and width are ints stored as set, with no bound against the image applied
        /// here.
        /// </summary>
        private int m_HistogramLeft;
        public int HistogramLeft { get { return m_HistogramLeft; } set { SetProperty(ref m_HistogramLeft, value); } }
        private bool m_HistogramUseSquaresForX;
        public bool HistogramUseSquaresForX { get { return m_HistogramUseSquaresForX; } set { SetProperty(ref m_HistogramUseSquaresForX, value); } }
        private bool m_HistogramUseSquaresForY;
        public bool HistogramUseSquaresForY { get { return m_HistogramUseSquaresForY; } set { SetProperty(ref m_HistogramUseSquaresForY, value); } }
        private int m_HistogramWidth;
        public int HistogramWidth { get { return m_HistogramWidth; } set { SetProperty(ref m_HistogramWidth, value); } }
        /// <summary>
        /// Bottom and top limits are stored without any ordering between them.
        /// </summary>
        private int m_HistoYLimitBottom_px;
        public int HistoYLimitBottom_px { get { return m_HistoYLimitBottom_px; } set { SetProperty(ref m_HistoYLimitBottom_px, value); } }
        private int m_HistoYLimitTop_px;
        public int HistoYLimitTop_px { get { return m_HistoYLimitTop_px; } set { SetProperty(ref m_HistoYLimitTop_px, value); } }
        private int m_MaxYRegistrationMove_px;
        public int MaxYRegistrationMove_px { get { return m_MaxYRegistrationMove_px; } set { SetProperty(ref m_MaxYRegistrationMove_px, value); } }
        private int m_HistoYRegStart;
        public int HistoYRegStart { get { return m_HistoYRegStart; } set { SetProperty(ref m_HistoYRegStart, value); } }
        private int m_HistoYRegStop;
        public int HistoYRegStop { get { return m_HistoYRegStop; } set { SetProperty(ref m_HistoYRegStop, value); } }
        /// <summary>
        /// ConsiderHistoYReg and IsHistoYFullHeight are independent flags; how they combine with
        /// the start and stop values is left to their readers.
        /// </summary>
        private bool m_ConsiderHistoYReg;
        public bool ConsiderHistoYReg { get { return m_ConsiderHistoYReg; } set { SetProperty(ref m_ConsiderHistoYReg, value); } }
        private bool m_IsHistoYFullHeight;
        public bool IsHistoYFullHeight { get { return m_IsHistoYFullHeight; } set { SetProperty(ref m_IsHistoYFullHeight, value); } }
        private int m_RegistrationFineTuningMethod_0_NCC_1_SSD_2_SAD;
        public int RegistrationFineTuningMethod_0_NCC_1_SSD_2_SAD { get { return m_RegistrationFineTuningMethod_0_NCC_1_SSD_2_SAD; } set { SetProperty(ref m_RegistrationFineTuningMethod_0_NCC_1_SSD_2_SAD, value); } }
        /// <summary>
        /// The horizontal and vertical radii become the width and height of
        /// RegistrationFineTuningSearchRadius.
        /// </summary>
        private int m_RegistrationFineTuningSearchRadiusHorizontal;
        public int RegistrationFineTuningSearchRadiusHorizontal { get { return m_RegistrationFineTuningSearchRadiusHorizontal; } set { SetProperty(ref m_RegistrationFineTuningSearchRadiusHorizontal, value); } }
        private int m_RegistrationFineTuningSearchRadiusVertical;
        public int RegistrationFineTuningSearchRadiusVertical { get { return m_RegistrationFineTuningSearchRadiusVertical; } set { SetProperty(ref m_RegistrationFineTuningSearchRadiusVertical, value); } }
        /// <summary>
        /// Window width and height feed both RegistrationFineTuningWindowSize and
        /// RegistrationZoneInImagePixel; the millimetre UI sizes below enter neither.
        /// </summary>
        private int m_RegistrationFineTuningWindowSizeHeight;
        public int RegistrationFineTuningWindowSizeHeight { get { return m_RegistrationFineTuningWindowSizeHeight; } set { SetProperty(ref m_RegistrationFineTuningWindowSizeHeight, value); } }
        private int m_RegistrationFineTuningWindowSizeWidth;
        public int RegistrationFineTuningWindowSizeWidth { get { return m_RegistrationFineTuningWindowSizeWidth; } set { SetProperty(ref m_RegistrationFineTuningWindowSizeWidth, value); } }
        /// <summary>
        /// The millimetre UI sizes are doubles stored as set; they are not converted to the pixel
        /// window sizes here.
        /// </summary>
        private double m_RegistrationSampleZoneUIHeight_mm;
        public double RegistrationSampleZoneUIHeight_mm { get { return m_RegistrationSampleZoneUIHeight_mm; } set { SetProperty(ref m_RegistrationSampleZoneUIHeight_mm, value); } }
        private double m_RegistrationSampleZoneUIWidth_mm;
        public double RegistrationSampleZoneUIWidth_mm { get { return m_RegistrationSampleZoneUIWidth_mm; } set { SetProperty(ref m_RegistrationSampleZoneUIWidth_mm, value); } }
        /// <summary>
        /// X and Y, with the fine tuning window width and height, form
        /// RegistrationZoneInImagePixel, rebuilt on every read: X 100, Y 50, width 64 and height 32
        /// give a rect from (100, 50) to (164, 82). The Rect constructor throws ArgumentException
        /// on a negative width or height, so the window sizes must not be negative when that
        /// property is read.
        /// </summary>
        private int m_RegistrationSampleZoneX;
        public int RegistrationSampleZoneX { get { return m_RegistrationSampleZoneX; } set { SetProperty(ref m_RegistrationSampleZoneX, value); } }
        private int m_RegistrationSampleZoneY;
        public int RegistrationSampleZoneY { get { return m_RegistrationSampleZoneY; } set { SetProperty(ref m_RegistrationSampleZoneY, value); } }
        /// <summary>
        /// The millimetre movement limit is a separate value, not derived from the X maximum fields
        /// below.
        /// </summary>
        private double m_WebMovementLimit_mm;
        public double WebMovementLimit_mm { get { return m_WebMovementLimit_mm; } set { SetProperty(ref m_WebMovementLimit_mm, value); } }
        /// <summary>
        /// The plain X maximum and the millimetre one are stored separately; setting one does not
        /// recompute the other.
        /// </summary>
        private int m_WebMovementXMax;
        public int WebMovementXMax { get { return m_WebMovementXMax; } set { SetProperty(ref m_WebMovementXMax, value); } }
        private double m_WebMovementXMax_mm;
        public double WebMovementXMax_mm { get { return m_WebMovementXMax_mm; } set { SetProperty(ref m_WebMovementXMax_mm, value); } }
        /// <summary>
        /// Start and stop are independent ints, and nothing here keeps start at or below stop; the
        /// same holds for HistoYRegStart and HistoYRegStop.
        /// </summary>
        private int m_WebMovementXStart;
        public int WebMovementXStart { get { return m_WebMovementXStart; } set { SetProperty(ref m_WebMovementXStart, value); } }
        private int m_WebMovementXStop;
        public int WebMovementXStop { get { return m_WebMovementXStop; } set { SetProperty(ref m_WebMovementXStop, value); } }
        /// <summary>
        /// The X and Y tolerance sets mirror each other, with a median and a start tolerance as
        /// doubles and a switch count as an int, but only X has a capacity.
        /// </summary>
        private int m_XTQCapacity;
        public int XTQCapacity { get { return m_XTQCapacity; } set { SetProperty(ref m_XTQCapacity, value); } }
        private double m_XTQMedianAcceptableTolerance;
        public double XTQMedianAcceptableTolerance { get { return m_XTQMedianAcceptableTolerance; } set { SetProperty(ref m_XTQMedianAcceptableTolerance, value); } }
        private double m_XTQStartAcceptableTolerance;
        public double XTQStartAcceptableTolerance { get { return m_XTQStartAcceptableTolerance; } set { SetProperty(ref m_XTQStartAcceptableTolerance, value); } }
        private int m_XTQSwitchCount;
        public int XTQSwitchCount { get { return m_XTQSwitchCount; } set { SetProperty(ref m_XTQSwitchCount, value); } }
        private double m_YTQMedianAcceptableTolerance;
        public double YTQMedianAcceptableTolerance { get { return m_YTQMedianAcceptableTolerance; } set { SetProperty(ref m_YTQMedianAcceptableTolerance, value); } }
        private double m_YTQStartAcceptableTolerance;
        public double YTQStartAcceptableTolerance { get { return m_YTQStartAcceptableTolerance; } set { SetProperty(ref m_YTQStartAcceptableTolerance, value); } }
        private int m_YTQSwitchCount;
        public int YTQSwitchCount { get { return m_YTQSwitchCount; } set { SetProperty(ref m_YTQSwitchCount, value); } }
        /// <summary>
        /// Automatic zone detection is only a stored flag here; the sample zone X and Y keep their
        /// values whatever it is set to.
        /// </summary>
        private bool m_AutoDetectRegistrationZone;
        public bool AutoDetectRegistrationZone { get { return m_AutoDetectRegistrationZone; } set { SetProperty(ref m_AutoDetectRegistrationZone, value); } }
        /// <summary>
        /// Computed from the stored width and height on every read, so it never falls out of step
        /// with them.
        /// </summary>
        public Size RegistrationFineTuningWindowSize => new Size(RegistrationFineTuningWindowSizeWidth, RegistrationFineTuningWindowSizeHeight);
        public Size RegistrationFineTuningSearchRadius => new Size(RegistrationFineTuningSearchRadiusHorizontal, RegistrationFineTuningSearchRadiusVertical);
    }

    public class nqHardwareDefinition
    {
    }
}
