/*
 * Contract for lens distortion correction and position conversion. Whole bitmaps or single
 * coordinates can be distorted or undistorted, and positions can be converted between pixels and
 * millimetres, inside or outside. It also reports resolution, DPI, middle positions, orientation
 * flags, and whether calibration holds, with reasons as text when it does not.
 */
namespace JalbeNix.ServiceRegistry
{
  using System.Drawing;
  using TubeContracts.Infrastructure;
  using TubeContracts.Inspection;

  public interface IDistortionService : IInitializableService, IService
  {
      bool Calibrated { get; }
      void Load();
      double ResolutionInMillimeterPerPixel { get; }
      double Dpi { get; }
      /// <summary>
      /// Both flags default to true, so a plain Distort(bmp) averages pixels and handles rotation.
      /// </summary>
      Bitmap Distort(Bitmap bmp, bool pixelsAveraged = true, bool handleRotation = true);
      double Distort(double x);
      Bitmap Undistort(Bitmap bmp, bool pixelsAveraged = true, bool handleRotation = true);
      double Undistort(double x);

      //PositionConverter
      double GetAbsolutePositionInsideMM(double posPX);
      double GetAbsolutePositionInsidePX(double posMM);
      double GetAbsolutePositionOutsideMM(double posPX);
      double GetAbsolutePositionOutsidePX(double posMM);
      Bitmap MultiplyMask(Bitmap zoneMap, IWebLane[] lanes);
      void SaveFilmCalibrationData(string filmFile);
      double DeviceMiddlePX { get; }
      double DeviceMiddleMM { get; }
      double CameraMiddleMM { get; }
      double CameraMiddlePX { get; }
      bool LeftToRight { get; }
      bool MeasuredFromFront { get; }
      bool EquallyOriented { get; }
      string NotCalibratedReasons { get; }
  }
}
