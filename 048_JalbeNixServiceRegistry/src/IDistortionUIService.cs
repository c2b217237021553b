/*
 * Contract for calibration UI: validates a calibration bitmap and raises
 * NewCalibrationImageRequested to ask for a new image.
 */
namespace JalbeNix.ServiceRegistry
{
  using System.Drawing;
  using TubeContracts.Infrastructure;
  using JalbeNix.ServiceRegistry.ServiceContracts;

  public interface IDistortionUIService : IInitializableService, IService
  {
    void ValidateCalibration(Bitmap bitmap);
    event System.Action NewCalibrationImageRequested;
  }
}
