/*
 * Maps editor coordinates between calibrated and uncalibrated image space and converts pixel
 * positions to millimeters, using one lazily created shared instance. Each mapping overload first
 * checks the global editor setting. When calibrated images are off, it returns its input as given.
 * Otherwise it sends X values through the distortion service and leaves Y and height as they were.
 * The service and settings are looked up from the shared registries on each property read rather
 * than held in fields.
 */
using JalbeNix.ServiceRegistry;
using TubeContracts;
using System.Windows;
using TubeContracts.Configuration;
using TubeContracts.Hardware;
using TubeContracts.Infrastructure;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace JalbeNix.InspectionFeatureLogic.Calibration
{
    public class ImageCorrectionControl : ICalibrationCalculator
    {
        /// <summary>
        /// Created on the first read of Instance and reused by every later read.
        /// </summary>
        private static ImageCorrectionControl instance;

        // Singleton
        public static ImageCorrectionControl Instance => instance ?? (instance = new ImageCorrectionControl());

        /// <summary>
        /// Read from the settings registry on each access; the as cast gives null if the stored
        /// entry is of another type.
        /// </summary>
        public IGlobalInspectionFeatureSettings GlobalSettings => Settings[SettingsType.GlobalInspectionFeature] as IGlobalInspectionFeatureSettings;

        public static IDistortionService DistortionService => Services[ServiceType.Distortion] as IDistortionService;

        protected static IHardwareSettings HardwareSettings => Settings[SettingsType.Hardware] as IHardwareSettings;

        public Rect FromCalibrated(Rect calibrated)
        {
            if (!GlobalSettings.UseCalibratedImagesInEditor)
            {
                return calibrated;
            }
            // Read once into a local, so both edges are mapped from a single registry lookup.
            var distortionService = DistortionService;
            var x1 = distortionService.Distort(calibrated.Left);
            var x2 = distortionService.Distort(calibrated.Right);
            // Width comes from the two mapped edges, so it follows the distortion. If Distort
            // sends Left 10 to 12 and Right 30 to 35, the result has X 12 and width 23, with Y and
            // height as given.
            return new Rect(x1, calibrated.Y, x2 - x1, calibrated.Height);
        }

        public double FromCalibrated(double calibratedX)
        {
            if (!GlobalSettings.UseCalibratedImagesInEditor)
            {
                return calibratedX;
            }
            var distortionService = DistortionService;
            return distortionService.Distort(calibratedX);
        }

        public Point FromCalibrated(Point calibrated)
        {
            if (!GlobalSettings.UseCalibratedImagesInEditor)
            {
                return calibrated;
            }
            var distortionService = DistortionService;
            // Only X goes through the one-dimensional Distort call; Y is kept, as in the Rect overload.
            return new Point(distortionService.Distort(calibrated.X), calibrated.Y);
        }

        public Rect ToCalibrated(Rect unCalibrated)
        {
            if (!GlobalSettings.UseCalibratedImagesInEditor)
            {
                return unCalibrated;
            }
            var distortionService = DistortionService;
            // Inverse of the Rect overload of FromCalibrated, with Undistort applied to each edge
            // in place of Distort.
            var x1 = distortionService.Undistort(unCalibrated.Left);
            var x2 = distortionService.Undistort(unCalibrated.Right);
            return new Rect(x1, unCalibrated.Y, x2 - x1, unCalibrated.Height);
        }

        public double ToCalibrated(double unCalibratedX)
        {
            if (!GlobalSettings.UseCalibratedImagesInEditor)
            {
                return unCalibratedX;
            }
            var distortionService = DistortionService;
            return distortionService.Undistort(unCalibratedX);
        }

        public Point ToCalibrated(Point unCalibrated)
        {
            if (!GlobalSettings.UseCalibratedImagesInEditor)
            {
                return unCalibrated;
            }
            var distortionService = DistortionService;
            return new Point(distortionService.Undistort(unCalibrated.X), unCalibrated.Y);
        }

        /// <summary>
        /// This function measures x difference between two input positions and then returns
        /// the distance in terms of mm. It only calculates the x difference and does not take
        /// y difference into account.
        /// </summary>
        public double UncalibratedXDistanceToMillimeter(double pixel1position, double pixel2position)
        {
            // Both positions are truncated to int before the call, so 10.7 and 20.2 are measured
            // as 10 and 20.
            return DistortionService.GetDistanceMM((int)pixel1position, (int)pixel2position);
        }

        public double UncalibratedXToMillimeter(double position)
        {
            // Unlike the distance method, the position is passed on as a double without
            // truncation.
            return DistortionService.GetAbsolutePositionInsideMM(position);
        }

        public double UncalibratedYToMillimeter(double position)
        {
            // Y uses a flat scale from hardware settings with no distortion and no check of the
            // editor setting: at 0.1 per pixel, 200 gives 20.
            return position * HardwareSettings.StripeCameraResolutionMM;
        }
    }
}
