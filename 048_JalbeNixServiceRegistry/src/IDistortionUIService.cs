namespace JalbeNix.ServiceRegistry
{
  using System.Drawing;
  using TubeContracts.Infrastructure;
  using TubeContracts.ServiceRegistry;

  /// <summary>
  /// UI side of calibration, which checks a captured calibration image.
  /// </summary>
  public interface IDistortionUIService : IInitializableService, IService
  {
    void ValidateCalibration(Bitmap bitmap);
    /// <summary>
    /// Raised when a new calibration image is needed.
    /// </summary>
    event System.Action NewCalibrationImageRequested;
  }
}
