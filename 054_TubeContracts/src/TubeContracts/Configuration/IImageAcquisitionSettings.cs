using System.ComponentModel;

namespace TubeContracts.Configuration
{
  /// <summary>
  /// Acquisition geometry. All values are read-only and are given in lines, encoder impulses or
  /// millimetres, as each name states.
  /// </summary>
  public interface IImageAcquisitionSettings : INotifyPropertyChanged
  {
    /// <summary>
    /// Repeat height after correction, in camera lines.
    /// </summary>
    int CameraRepeatHeightCorrected_lines { get; }

    /// <summary>
    /// The desired (theoretical) height for the overview image [lines].
    /// </summary>
    int TraversingCamera_CorrectedLabelRepeatHeight_Lines { get; }

    /// <summary>
    /// Number of labels per 360 degree camera round.
    /// Traversing camera provides snapshot overview image of a label.
    /// </summary>
    int TraversingCamera_NumberOfLabelsOnCylinder { get; }

    /// <summary>
    /// The same maximum spacing given in three units: encoder impulses, stripe camera lines and
    /// millimetres.
    /// </summary>
    int TraversingCamera_MaxDistanceBetweenImages_EncoderImpulses { get; }
    int TraversingCamera_MaxDistanceBetweenImages_StripeCameraLines { get; }
    double TraversingCamera_MaxDistanceBetweenImages_mm { get; }

    /// <summary>
    /// The actual spacing between images, in matching units.
    /// </summary>
    double TraversingCamera_DistanceBetweenImages_mm { get; }
    int TraversingCamera_DistanceBetweenImages_EncoderImpulses { get; }
    int TraversingCamera_CorrectedDistanceBetweenImages_StripeCameraLines { get; }

    /// <summary>
    /// Tells whether the hardware runs at full resolution.
    /// </summary>
    bool TraversingCamera_IsHardwareFullResolutionMode { get; }

    /// <summary>
    /// Actual height of the acquired overview image [lines]
    /// </summary>
    int LiveSnapshotHeight { get; }
  }
}
