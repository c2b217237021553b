using System.Drawing;
using TubeContracts.Enums;

namespace TubeContracts.Configuration
{
  /// <summary>
  /// Settings for measurement functionality.
  /// </summary>
  public interface IDistanceMonitoringSettings : IGrayValueProfileSettings, IEdgeDetectionSettings
  {
    /// <summary>
    /// Read-only switch for the measurement feature.
    /// </summary>
    bool Enabled { get; }

    /// <summary>
    /// Width of processing area after creation of new measurement job.
    /// </summary>
    int InitialProcessingAreaWidth { get; set; }

    /// <summary>
    /// Height of processing area after creation of new measurement job.
    /// </summary>
    int InitialProcessingAreaHeight { get; set; }

    /// <summary>
    /// Filling color of the processing area.
    /// </summary>
    Color ProcessingAreaColor { get; }

    /// <summary>
    /// Alpha component (i.e. the transparancy)  of the filling color.
    /// </summary>
    byte ProcessingAreaAlpha { get; }

    /// <summary>
    /// Count of measurements to skip.
    /// </summary>
    int SkipMeasurements { get; set; }
    InspectionResultFileEntryFrequency ProtocolEntryFrequency { get; set; }
    /// <summary>
    /// Upsampling scales for X and Y are set separately.
    /// </summary>
    int IconBasedUpSamplingScaleX { get; set; }
    int IconBasedUpSamplingScaleY { get; set; }
    /// <summary>
    /// The Debug flags below switch off parts of the pipeline and leave the rest running.
    /// </summary>
    bool DebugDisableInspection { get; set; }
    bool DebugHideResults { get; set; }
    bool DebugShowGrayValueProfileInEditor { get; set; }
    bool DebugDisableMeasurement { get; set; }
    /// <summary>
    /// Edited in the settings UI, while ProcessingAreaColor and ProcessingAreaAlpha are read-only
    /// values.
    /// </summary>
    int ProcessingAreaTransparency { get; set; }
    string ProcessingAreaColorName { get; set; }
  }
}
