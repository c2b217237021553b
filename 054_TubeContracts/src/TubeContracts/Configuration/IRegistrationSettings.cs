using System.ComponentModel;
using System.Drawing;
using System.Xml.Serialization;

namespace TubeContracts.Configuration
{
  /// <summary>
  /// Registration parameters, all read-only except the sample zone position.
  /// </summary>
  public interface IRegistrationSettings : INotifyPropertyChanged
  {
    /// <summary>
    /// Coarse registration and synchronisation can be disabled for each axis.
    /// </summary>
    bool CoarseRegistrationEnabled { get; }
    bool DisableXCoarseRegistration { get; }
    bool DisableXSynchronisation { get; }
    bool DisableYCoarseRegistration { get; }
    bool DisableYSynchronisation { get; }

    /// <summary>
    /// Fine tuning switches.
    /// </summary>
    bool EnableRegistrationFineTuning { get; }

    bool EnableRegistrationFineTuningDownsampling_SSD_SAD { get; }

    bool EnableRegistrationFineTuningNCCWeightedAveraging { get; }

    /// <summary>
    /// Histogram area and squaring for each axis.
    /// </summary>
    int HistogramLeft { get; }
    bool HistogramUseSquaresForX { get; }
    bool HistogramUseSquaresForY { get; }
    int HistogramWidth { get; }
    /// <summary>
    /// Y limits of the histogram in pixels.
    /// </summary>
    int HistoYLimitBottom_px { get; }
    int HistoYLimitTop_px { get; }
    /// <summary>
    /// Largest Y registration move in pixels.
    /// </summary>
    int MaxYRegistrationMove_px { get; }
    /// <summary>
    /// Start and stop for Y histogram registration.
    /// </summary>
    int HistoYRegStart { get; }
    int HistoYRegStop { get; }
    /// <summary>
    /// Flags for Y histogram registration.
    /// </summary>
    bool ConsiderHistoYReg { get; }
    bool IsHistoYFullHeight { get; }

    /// <summary>
    /// The method is encoded in the name: 0 is NCC, 1 is SSD, 2 is SAD.
    /// </summary>
    int RegistrationFineTuningMethod_0_NCC_1_SSD_2_SAD { get; }

    /// <summary>
    /// Search radius per axis. RegistrationFineTuningSearchRadius holds both as a Size.
    /// </summary>
    int RegistrationFineTuningSearchRadiusHorizontal { get; }

    int RegistrationFineTuningSearchRadiusVertical { get; }

    /// <summary>
    /// Window size per axis, combined in RegistrationFineTuningWindowSize.
    /// </summary>
    int RegistrationFineTuningWindowSizeHeight { get; }

    int RegistrationFineTuningWindowSizeWidth { get; }

    /// <summary>
    /// Sample zone size in the UI, in millimetres.
    /// </summary>
    double RegistrationSampleZoneUIHeight_mm { get; }
    double RegistrationSampleZoneUIWidth_mm { get; }

    /// <summary>
    /// Sample zone position.
    /// </summary>
    int RegistrationSampleZoneX { get; set; }

    int RegistrationSampleZoneY { get; set; }

    /// <summary>
    /// Web movement limits, in pixels and in millimetres.
    /// </summary>
    double WebMovementLimit_mm { get; }
    int WebMovementXMax { get; }
    double WebMovementXMax_mm { get; }
    int WebMovementXStart { get; }

    /// <summary>
    /// End of the X web movement range.
    /// </summary>
    int WebMovementXStop { get; }

    /// <summary>
    /// Capacity (maximum number of elements) of the sliding median queues holding the X-Tolerance data.
    /// </summary>
    int XTQCapacity { get; }

    /// <summary>
    /// Acceptable tolerance of X-Measurents relative to the sliding median during working phase.
    /// </summary>
    double XTQMedianAcceptableTolerance { get; }

    /// <summary>
    /// Acceptable tolerance of X-Measurements relative to SwitchPoint during start phase.
    /// </summary>
    double XTQStartAcceptableTolerance { get; }

    /// <summary>
    /// Every SwitchCount measurements (number of measurments, not capacity of the queue) the start phase will end, and the calculation will
		/// switch to the regular sliding median.
    /// </summary>
    int XTQSwitchCount { get; }

    /// <summary>
    /// Acceptable tolerance of Y-Measurents relative to the sliding median during working phase.
    /// </summary>
    double YTQMedianAcceptableTolerance { get; }

    /// <summary>
    /// Acceptable tolerance of Y-Measurements relative to SwitchPoint during start phase.
    /// </summary>
    double YTQStartAcceptableTolerance { get; }

    /// <summary>
    /// Every SwitchCount measurements (number of measurments, not capacity of the queue) the start phase will end, and the calculation will
		/// switch to the regular sliding median.
    /// </summary>
    int YTQSwitchCount { get; }

    /// <summary>
    /// Auto-detect for the registration zone.
    /// </summary>
    bool AutoDetectRegistrationZone { get; }
    Size RegistrationFineTuningWindowSize { get; }
    Size RegistrationFineTuningSearchRadius { get; }
  }
}
