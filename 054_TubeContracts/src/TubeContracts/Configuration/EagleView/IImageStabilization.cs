/*
 * Groups image stabilization parameters: registration quality limits, averaging grid sizes, search
 * window ratios, column ranges, and hardware signal or sensor switches. Most members accept
 * writes, while FirstColumn, ReferencePatternHeight, SearchWindowHeight and RegistrationArea are
 * get-only and come from the implementation. The search area and skip margin settings are nested
 * ISearchAreaParameters and ISkipMargin objects, so callers reach them through this interface.
 */
namespace TubeContracts.Configuration.EagleView
{
    using System.Drawing;

    public interface IImageStabilization
    {
        bool AllowDynamicCalculationOfYRegistrationZone { get; set; }
        int AveragingGridElementHeight { get; set; }
        int AveragingGridElementWidth { get; set; }
        bool AveragingOptimizeXPosition { get; set; }
        double AveragingOptimizeXPositionMaximumAllowedQualityLossPercentage { get; set; }
        double AveragingSimilarityThreshold { get; set; }
        int CenterXOffset { get; set; }
        bool DynamicXOffsetCalculationMethodAveragingEnabled { get; set; }
        int FirstColumn { get; }
        int FirstDynamicColumn { get; set; }
        double MinRegistrationQuality { get; set; }
        int NumberOfColumns { get; set; }
        int NumberOfRegistrationQualityFailsBeforeTakingANewReferenceImage { get; set; }
        byte PartialLineAverageThreshold { get; set; }
        int ReferencePatternHeight { get; }
        double ReferencePatternHeightToSearchWindowHeightRatio { get; set; }
        /// <summary>
        /// RegistrationArea is a System.Drawing.Rectangle, an integer rectangle, so its bounds are
        /// whole pixel values.
        /// </summary>
        Rectangle RegistrationArea { get; }
        ISearchAreaParameters SearchAreaParameters { get; set; }
        int SearchWindowHeight { get; }
        double SearchWindowHeightToImageHeightRatio { get; set; }
        ISkipMargin SkipMargin { get; set; }
        bool UseHardwareSignal { get; set; }
        bool UseSensor { get; set; }

        double VerticalRegistrationOffsetProportionalPart { get; set; }
    }
}
