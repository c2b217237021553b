namespace TubeContracts.Configuration.Inspection
{
    using System.ComponentModel;

    using TubeContracts.DataClasses;

    public interface IZoneInspectionSettingsGeneration0 : INotifyPropertyChanged
    {
        bool IsEnabled { get; set; }

        InspectionTolerance LightTolerances { get; set; }

        InspectionTolerance ColorTolerances { get; set; }

        Size GridSize { get; set; }

        Size RegistrationBoxSize { get; set; }

        Size RegistrationSearchRadius { get; set; }

        int ErosionSize { get; set; }

        int DilationSize { get; set; }

        bool ApplyBlurring { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [enable bad registration suppression extreme].
        /// Marks defects as "good" if possible, that are cut at the border of the zone.
        /// I.e. the whole tube is shifted too high or too low.
        /// </summary>
        bool EnableBadRegistrationSuppressionExtreme { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [enable bad registration suppression voting].
        /// Marks defects as "good" if the nearer neighbor grids are OK.
        /// I.e. all "false" positive detections of a local defect because of grid cutting issues are prevented here.
        /// </summary>
        bool EnableBadRegistrationSuppressionVoting { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [enable defect suppression on grid lines].
        /// Suppresses defect signals that are caused by grid cut lines.
        /// </summary>
        bool EnableDefectSuppressionOnGridLines { get; set; }

        /// <summary>
        /// Gets or sets the minimum votes acceptance threshold.
        /// If the number of "good" votes from the grid neighbor blocks is besser than this parameter, the voting is succesful.
        /// </summary>
        int MinimumVotesAcceptanceThreshold { get; set; }

        /// <summary>
        /// Gets or sets the maximum acceptable offset difference for grids.
        /// The maximum acceptable difference in registration between neighbor blocks.
        /// But, cannot be larger than 1!
        /// </summary>
        int MaximumAcceptableRegOffsetDifferenceForGrids { get; set; }

        /// <summary>
        /// Gets or sets the size of the voting window radius.
        /// If bad registration voting suppression is used this parameter defines where the voting boundaries are.
        /// I.e. voting in the range of the grid size divided by this parameter.
        /// </summary>
        /// <value>
        /// The size of the voting window radius.
        /// </value>
        Size VotingWindowRadiusSize { get; set; }

        /// <summary>
        /// Gets or sets the zone opacity.
        /// </summary>
        int ZoneOpacity { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [enable down sampling registration].
        /// </summary>
        bool EnableDownSamplingRegistration { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [co/ss subtract images].
        /// </summary>
        bool UseSSD { get; set; }

        /// <summary>
        /// Gets or sets the corners maximum number.
        /// </summary>
        int CornersMaxNumber { get; set; }

        /// <summary>
        /// These parameters tune the corner search, whose maximum count is CornersMaxNumber.
        /// </summary>
        double CornersQualityLevel { get; set; }

        double CornersMinDistance { get; set; }

        int CornersAverageBlockSize { get; set; }

        bool CornersUseHarrisDetector { get; set; }

        /// <summary>
        /// Used only together with CornersUseHarrisDetector.
        /// </summary>
        double CornersFreeParameterHarrisDetector { get; set; }
    }
}
