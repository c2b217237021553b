/*
 * A distortion service with no effect: creating it registers it, all coordinate conversions return
 * their input unchanged, and it always reports itself initialized and calibrated with no reasons
 * given. The bitmap methods return clones, so the caller owns a separate copy and can dispose it
 * independently of the input.
 */
using System.Drawing;
using TubeContracts.Inspection;
using TubeContracts.Infrastructure;

namespace JalbeNix.ServiceRegistry
{
    public class NullDistortionService : IDistortionService
    {
        /// <summary>
        /// Creating an instance is enough to register it with ServiceExtensions.
        /// </summary>
        public NullDistortionService()
        {
            ServiceExtensions.Register(this);
        }
        public bool Initialized => true;

        public ServiceType ServiceType => ServiceType.Distortion;

        public void Initialize()
        {
        }

        public double Undistort(double x)
        {
            return x;
        }

        public double Distort(double x)
        {
            return x;
        }

        public bool Calibrated => true;

        public double ResolutionInMillimeterPerPixel => 1;

        /// <summary>
        /// Matches the 1 mm-per-pixel resolution: 25.4 mm per inch ÷ 1 mm per pixel = 25.4 pixels
        /// per inch.
        /// </summary>
        public double Dpi => 25.4;

        public double DeviceMiddlePX => 1;

        public double DeviceMiddleMM => 1;

        public double CameraMiddleMM => 1;

        public double CameraMiddlePX => 1;

        public bool LeftToRight => true;

        public bool MeasuredFromFront => true;

        public bool EquallyOriented => true;

        public string NotCalibratedReasons => string.Empty;

        /// <summary>
        /// Returns a clone rather than the input, so disposing the result never disposes the
        /// caller's bitmap.
        /// </summary>
        public Bitmap Distort(Bitmap bmp, bool pixelsAveraged = true, bool handleRotation = true)
        {
            return (Bitmap)bmp.Clone();
        }

        /// <summary>
        /// Millimetres and pixels are treated as equal here, in line with the 1 mm-per-pixel
        /// resolution.
        /// </summary>
        public double GetAbsolutePositionInsideMM(double posPX)
        {
            return posPX;
        }

        public double GetAbsolutePositionInsidePX(double posMM)
        {
            return posMM;
        }

        public double GetAbsolutePositionOutsideMM(double posPX)
        {
            return posPX;
        }

        public double GetAbsolutePositionOutsidePX(double posMM)
        {
            return posMM;
        }

        public void Load()
        {
        }

        public Bitmap Undistort(Bitmap bmp, bool pixelsAveraged = true, bool handleRotation = true)
        {
            return (Bitmap)bmp.Clone();
        }

        /// <summary>
        /// The lanes are ignored, and the clone comes back unmasked.
        /// </summary>
        public Bitmap MultiplyMask(Bitmap bitmap, IWebLane[] lanes)
        {
            return (Bitmap)bitmap.Clone();
        }

        public void SaveFilmCalibrationData(string filmFile)
        {
        }
    }
}
