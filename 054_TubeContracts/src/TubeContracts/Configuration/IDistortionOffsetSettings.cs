/*
 * Distortion offset values in millimetres plus two flags; only WebOffsetMM is writable, and every
 * other member is read-only.
 */
using System.ComponentModel;

namespace TubeContracts.Configuration
{
  public interface IDistortionOffsetSettings : INotifyPropertyChanged
  {
    bool AllowWebMovement { get; }
    double InstallationOffsetMM { get; }
    bool MeasureFromFront { get; }

    double SledWallThicknessMM { get; }

    double StripePosOnCalibrationBarMM { get; }
    double TubeScanWidthMM { get; }

    double WebOffsetMM { get; set; }
  }
}
