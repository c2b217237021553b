using System.ComponentModel;
using System.Windows;
using System.Xml.Serialization;
using TubeContracts.Enums;
using TubeContracts.Inspection;

namespace TubeContracts.Configuration
{
  /// <summary>
  /// Core inspection settings, serialised as XML.
  /// </summary>
  public interface IInspectionSettings : INotifyPropertyChanged
  {
    /// <summary>
    /// Extra lines shown before and after each repeat.
    /// </summary>
    int NumberOfVisibleExtraLinesBeforeAndAfterRepeat { get; }

    /// <summary>
    /// Size of the ring buffer, in lines. FitsInBuffer checks a line count against this limit.
    /// </summary>
    long StripedBitmapRingBufferLines { get; }

    /// <summary>
    /// Selects which Canny implementation is used.
    /// </summary>
    CannyImplementation CannyImplementationUsed { get; set; }

    /// <summary>
    /// Switch for the 24V8 erosion variant.
    /// </summary>
    bool Use24V8Erosion { get; set; }

    /// <summary>
    /// RepeatsInReferenceImageMinus1 is derived from this value.
    /// </summary>
    int RepeatsInReferenceImage { get; set; }

    /// <summary>
    /// Exclusion radii around camera and lane intersections.
    /// </summary>
    int CameraIntersectionExclusionRegionRadius { get; set; }

    int LaneIntersectionExclusionRegionRadius { get; set; }

    /// <summary>
    /// Controls whether the lane defect area signal is asserted for the starting repeat.
    /// </summary>
    bool AssertLaneDefectAreaSignalForStartingRepeat { get; set; }

    /// <summary>
    /// Derived from RepeatsInReferenceImage and left out of the XML. For example, a value of 3
    /// gives 2.
    /// </summary>
    [XmlIgnore]
    int RepeatsInReferenceImageMinus1 { get; }

    /// <summary>
    /// Coarse and fine inspection are switched on separately.
    /// </summary>
    bool UseCoarseInspection { get; set; }

    bool UseFineInspection { get; set; }

    bool EdgeTolerantMode { get; set; }

    /// <summary>
    /// Number of parallel feeds used in the algorithms.
    /// </summary>
    int NumberOfParallelFeedsInAlgorithms { get; set; }

    /// <summary>
    /// Read-only flag, separate from the horizontal and vertical subsampling factors.
    /// </summary>
    bool SubsamplingIsEnabled { get; }
    /// <summary>
    /// Returns whether the given line count fits in the buffer.
    /// </summary>
    bool FitsInBuffer(long lines);

    /// <summary>
    /// Subsampling factors for each axis.
    /// </summary>
    int SubsamplingHorizontal { get; set; }
    int SubsamplingVertical { get; set; }

    #region color-to-gray processing settings

    /// <summary>
    /// Per-channel weights, read-only, used when weighted averaging is enabled.
    /// </summary>
    double RGB_to_Grayscale_WeightForRedChannel { get; }

    double RGB_to_Grayscale_WeightForGreenChannel { get; }

    double RGB_to_Grayscale_WeightForBlueChannel { get; }

    /// <summary>
    /// Switches weighted averaging on or off.
    /// </summary>
    bool EnableRGBtoGrayWeightedAveraging { get; set; }

    #endregion color-to-gray processing settings

    /// <summary>
    /// Switch for blurring.
    /// </summary>
    bool EnableBlurring { get; set; }

    #region recurring defect detection setttings

    /// <summary>
    /// Number of repeats on the cylinder, used to find recurring defects.
    /// </summary>
    int NumberOfCylinderRepeats { get; set; }

    /// <summary>
    /// Grid cell size used to match recurring defects.
    /// </summary>
    int RecurringDefectsGridSizeWidth { get; set; }

    int RecurringDefectsGridSizeHeight { get; set; }

    /// <summary>
    /// Read-only switch for recurring defect detection.
    /// </summary>
    bool RecurringDefectsDetectionEnabled { get; }

    /// <summary>
    /// History length, with a minimum number of hits within it.
    /// </summary>
    int RecurringDefectsHistory { get; set; }

    /// <summary>
    /// Least number of occurrences in the history.
    /// </summary>
    int MinNoRecurringDefectsInHistory { get; set; }

    #endregion recurring defect detection setttings

    #region debug image generation

    /// <summary>
    /// Flags that write debug images for features, for teaching and in general.
    /// </summary>
    bool GenerateDebugInspectionFeatureImages { get; set; }

    bool GenerateDebugTeachingImages { get; set; }

    bool GenerateDebugImages { get; set; }

    #endregion debug image generation

    /// <summary>
    /// Number of threads for blob filtering.
    /// </summary>
    int NumberOfBlobFilterThreads { get; set; }

    #region defect size classification

    /// <summary>
    /// Factor of defect size in respect to camera focus distance for large defects.
    /// </summary>
    int LargeSizeFactor { get; set; }

    /// <summary>
    /// Factor of defect size in respect to camera focus distance for medium size defects.
    /// </summary>
    int MediumSizeFactor { get; set; }

    /// <summary>
    /// Defines whather defect size classification is relative or absolute.
    /// When true, large and medium size factores are used to classify defects.
    /// When false, absolute values are used.
    /// </summary>
    bool UseRelativeDefectSizeClassification { get; set; }

    /// <summary>
    /// Defect size [mm²] to classify small-medium defects - used only if <see cref="UseRelativeDefectSizeClassification"/> is false.
    /// </summary>
    int MediumSizeAbsoluteMM2 { get; set; }

    /// <summary>
    /// Defect size [mm²] to classify medium-large defects - used only if <see cref="UseRelativeDefectSizeClassification"/> is false.
    /// </summary>
    int LargeSizeAbsoluteMM2 { get; set; }

    /// <summary>
    ///  Defect size [pixel] to classify small-medium defects - used only if <see cref="UseRelativeDefectSizeClassification"/> is false.
    /// </summary>
    int MediumSizeAbsolutePX { get; }

    /// <summary>
    /// Defect size [pixel] to classify medium-large defects - used only if <see cref="UseRelativeDefectSizeClassification"/> is false.
    /// </summary>
    int LargeSizeAbsolutePX { get; }
    #endregion defect size classification
  }
}
