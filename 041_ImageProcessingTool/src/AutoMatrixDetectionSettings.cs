namespace ImageProcessingTool
{
    #region uses

    using TubeContracts.Configuration;
    using TubeContracts.Enums;

    #endregion

    /// <summary>The auto matrix detection settings.</summary>
    internal class AutoMatrixDetectionSettings : IZoneProcessingAutoMatrixDetectionSystemSettings
    {
        /// <summary>Gets the contour neighbour hood detection maximum distance in pixels.</summary>
        public int ContourNeighbourhoodDetectionMaximumDistanceInPixel => 10;

        /// <summary>Gets the minimum matrix detection threshold in gray values.</summary>
        public byte MinimumMatrixDetectionThresholdInGrayValues => 10;

        /// <summary>Gets the maximum matrix detection threshold in gray values.</summary>
        public byte MaximumMatrixDetectionThresholdInGrayValues => 240;

        /// <summary>Gets a value indicating whether auto detection enabled.</summary>
        public bool Enabled => true;

        /// <summary>Gets the continuous line quality percentage.</summary>
        public double ContinuousLineQualityPercentage => 0.8;

        /// <summary>Gets the minimum label width in pixels.</summary>
        public int MinimumLabelWidthInPixel => 50;

        /// <summary>Gets the label top shift in pixels.</summary>
        public int LabelTopShiftInPixel => 0;

        /// <summary>Gets the label top correction minimum vertical shift in pixels.</summary>
        public int LabelTopCorrectionMinimumVerticalShiftInPixel => 5;

        /// <summary>Gets a value indicating whether label top correction enabled.</summary>
        public bool LabelTopCorrectionEnabled => false;

        /// <summary>Gets a value indicating whether lane detection enabled.</summary>
        public bool LaneDetectionEnabled => false;

        /// <summary>Gets the expansion size in pixels.</summary>
        public int ExpansionSizeInPixel => 0;

        /// <summary>Gets the filling hole size in pixels.</summary>
        public int FillingHoleSizeInPixel => 0;

        /// <summary>Gets the threshold as gray value.</summary>
        public byte ThresholdAsGrayValue => 40;

        /// <summary>Gets a value indicating whether label extraction blob exclusion criterion width or height.</summary>
        public bool LabelExtractionBlobExclusionCriterionWidthOrHeight => false;

        /// <summary>Gets the label extraction blob minimum size.</summary>
        public int LabelExtractionBlobMinimumSize => 50;

        /// <summary>Gets the equidistance lane tolerance.</summary>
        public double EquidistanceLaneTolerance => 0.1;

        /// <summary>Gets a value indicating whether boundary detection enabled.</summary>
        public bool BoundaryDetectionEnabled => false;

        /// <summary>Gets a value indicating whether web detection enabled.</summary>
        public bool WebDetectionEnabled => false;

        /// <summary>Gets or sets the zone type.</summary>
        public ZoneType ZoneType { get; set; }
    }
}
