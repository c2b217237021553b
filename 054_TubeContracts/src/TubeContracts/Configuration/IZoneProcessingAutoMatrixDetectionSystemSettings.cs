/*
 * Read-only parameters for automatic matrix, label, lane, boundary and web detection in zone
 * processing; ZoneType is the only member callers can set. Gray-value thresholds are bytes, so
 * they stay within 0 to 255. Sizes, shifts and distances are integer pixel counts, and quality and
 * tolerance are doubles.
 */
namespace TubeContracts.Configuration
{
    using TubeContracts.Enums;

    public interface IZoneProcessingAutoMatrixDetectionSystemSettings
    {
        bool LabelExtractionBlobExclusionCriterionWidthOrHeight { get; }

        int LabelExtractionBlobMinimumSize { get; }

        bool Enabled { get; }

        double ContinuousLineQualityPercentage { get; }

        byte ThresholdAsGrayValue { get; }

        int MinimumLabelWidthInPixel { get; }

        int LabelTopShiftInPixel { get; }

        int LabelTopCorrectionMinimumVerticalShiftInPixel { get; }

        bool LabelTopCorrectionEnabled { get; }

        bool LaneDetectionEnabled { get; }

        int ExpansionSizeInPixel { get; }

        int FillingHoleSizeInPixel { get; }

        int ContourNeighbourhoodDetectionMaximumDistanceInPixel { get; }

        byte MinimumMatrixDetectionThresholdInGrayValues { get; }

        byte MaximumMatrixDetectionThresholdInGrayValues { get; }

        double EquidistanceLaneTolerance { get; }

        bool BoundaryDetectionEnabled { get; }

        bool WebDetectionEnabled { get; }

        ZoneType ZoneType { get; set; }
    }
}
