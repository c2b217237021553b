/*
 * Holds one set of text and texture zone settings as plain auto-properties, so a single object can
 * be handed to code that expects either interface. Values are stored exactly as given, and no
 * property checks a range.
 */
using TubeContracts.Configuration.Inspection;
using TubeContracts.DataClasses;
using TubeContracts.Enums.Inspection;
using TubeContracts.Pattern;

namespace ImageProcessingTool.Settings
{
    /// <summary>
    /// Text and texture zone settings entered in the tool's menus.
    /// </summary>
    public class OverallInspectionZoneSettings : NotifyPropertyChanged, ITextInspectionSettings, ITextureInspectionSettings
    {
        /// <summary>
        /// Enabled by default; of all the flags, only this one and ShowCorners start true.
        /// </summary>
        public bool IsEnabled { get; set; } = true;

        public InspectionTolerance LightTolerances { get; set; } = new InspectionTolerance();

        public InspectionTolerance ColorTolerances { get; set; } = new InspectionTolerance();

        public Size GridSize { get; set; } = Size.GetSize(64);

        public Size RegistrationBoxSize { get; set; } = Size.GetSize(32);

        public Size RegistrationSearchRadius { get; set; } = Size.GetSize(8);

        /// <summary>
        /// Numeric settings without an initializer, such as this one, stay 0 until set.
        /// </summary>
        public int ErosionSize { get; set; }

        public int DilationSize { get; set; }

        public bool ApplyBlurring { get; set; }

        public bool EnableBadRegistrationSuppressionExtreme { get; set; }

        public bool EnableBadRegistrationSuppressionVoting { get; set; }

        public bool EnableDefectSuppressionOnGridLines { get; set; }

        public int MinimumVotesAcceptanceThreshold { get; set; }

        public int MaximumAcceptableRegOffsetDifferenceForGrids { get; set; }

        public Size VotingWindowRadiusSize { get; set; } = Size.GetSize(1);

        public int ZoneOpacity { get; set; }

        public bool EnableDownSamplingRegistration { get; set; }

        public bool UseSSD { get; set; }

        public int CornersMaxNumber { get; set; }

        public double CornersQualityLevel { get; set; }

        public double CornersMinDistance { get; set; }

        /// <summary>
        /// This is the only corner setting with a non-zero default; the other corner numbers start
        /// at 0.
        /// </summary>
        public int CornersAverageBlockSize { get; set; } = 3;

        public bool CornersUseHarrisDetector { get; set; }

        public double CornersFreeParameterHarrisDetector { get; set; }

        public bool ShowCorners { get; set; } = true;

        public bool BlurFirst { get; set; }

        public bool IsForegroundDarkOnBright { get; set; }

        public bool ApplyRegistrationAfterPreprocessing { get; set; }

        public int PreprocessingErosionDilationRadius { get; set; }

        public bool SuppressBackgroundDefects { get; set; }

        public double BlobsLightTolerancePercentage { get; set; }

        public int BlobsLightTolerance { get; set; }

        /// <summary>
        /// The blob size limits use System.Windows.Size, not the Size type of the grid and
        /// registration settings, so they are not created with Size.GetSize.
        /// </summary>
        public System.Windows.Size BlobSizeMin { get; set; }

        public int BlobMinAreaInPercent { get; set; }

        public System.Windows.Size BlobSizeMax { get; set; }

        public int BlobMaxAreaInPercent { get; set; }

        public int BlurRadius { get; set; }

        /// <summary>
        /// The per-lane arrays start empty rather than null, so code that loops over them sees zero
        /// lanes before any are set.
        /// </summary>
        public int[] MaximumNumberOfFilledHolesPerLane { get; set; } = new int[0];

        public double[] LanesArea { get; set; } = new double[0];

        /// <summary>
        /// Holds the enum's default value until one is chosen.
        /// </summary>
        public SelectedTextureInspectionOverlayImage SelectedOverlayImage { get; set; }
    }
}
