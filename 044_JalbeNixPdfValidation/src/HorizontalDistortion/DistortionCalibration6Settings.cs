using System;
using System.Linq;
using System.Windows;

namespace JalbeNix.PdfValidation.HorizontalDistortion
{
    /// <summary>
    /// distortion calibration that contains the calibration settings for the whole pdf, 
    /// i.e. how the pdf was stretched historically but not relative to any camera!
    /// </summary>
    internal class DistortionCalibration6Settings : IDistortionSettings
    {

        #region data

        /// <summary>
        /// A flat list of pairs: even indices are distorted X, and odd indices are undistorted Y.
        /// </summary>
        public double[] UndistortionArray = 
            new double[] { 1, 1, 100, 100, 500, 500, 40, 40, 55, 55, 600, 600, 70, 70, 81, 81, 910, 910, 10, 10, 11, 11
            };

        /// <summary>
        /// The resolution is in millimetres per pixel, converted here to dots per inch.
        /// </summary>
        public double Dpi => 25.4 / Resolution;

        #endregion

        private double resolution = 0.111;

        #region properties

        /// <summary>
        /// generation capabilities are missing, so we need to record the last calibration date until this has been implemented
        /// </summary>
        public DateTime CalibrationDate { get; set; } = DateTime.MaxValue;

        public double Resolution { get => resolution; set => resolution = value; }

        /// <summary>
        /// The default of MaxValue keeps this false until a real date is assigned.
        /// </summary>
        public bool Calibrated => CalibrationDate < DateTime.Now;


        /// <summary>
        /// A width of 0 gives a DistortedWidth of 0, so UndistortedRight interpolates at -1.
        /// </summary>
        public double CalibrationBitmapWidth;

        /// <summary>
        /// the distorted width incuding the 0x0 point at the current zoom
        /// </summary>
        public int DistortedWidth => (int)Math.Ceiling(CalibrationBitmapWidth);

        /// <summary>
        /// the rightmost undistorted position
        /// </summary>
        public int UndistortedRight => (int)Math.Ceiling(LinearInterpolation.LinearInterpolate(DistortedWidth - 1, UndistortionVectors));

        /// <summary>
        /// the width of the undistorted array in pixel
        /// </summary>
        public int UndistortedWidth => UndistortedRight + 1;

        /// <summary>
        /// array combining the offsetted center positions np in mm @current zoom and the target point undistorted in mm.
        /// points with a sample rate of 5mm
        /// </summary>
        public Vector[] UndistortionVectors => GetUndistortionVectors(UndistortionArray);


        /// <summary>
        /// An odd-length array drops its final unpaired value through integer division.
        /// </summary>
        static Vector[] GetUndistortionVectors(double[] UndistortionArray)
        {
            var result = new Vector[UndistortionArray.Length / 2];

            for (int idx = 0; idx < UndistortionArray.Length / 2; idx++)
            {
                result[idx].X = UndistortionArray[2 * idx];
                result[idx].Y = UndistortionArray[2 * idx + 1];
            }

            // position the distorted points so that the distorted point at pos 0 equals 0!
            double offset = LinearInterpolation.LinearInterpolate(0, result);
            // Shifts Y so that distorted x = 0 maps to 0.
            result = result.Select(v => v.Offset(0, -offset)).ToArray();

            return result;
        }

        public Vector[] DistortionVectors => GetDistortionVectors(UndistortionArray);

        private static Vector[] GetDistortionVectors(double[] UndistortionArray)
        {
            return GetUndistortionVectors(UndistortionArray).Select(v =>
            {
                return new Vector(v.Y, v.X);
            }).ToArray();
        }

        /// <summary>
        /// Each access recomputes the array, and Y is converted from pixels to millimetres by
        /// Resolution. The result is not zero-shifted like UndistortionVectors.
        /// </summary>
        public Vector[] PositionVectors => GetPositionVectors();

        /// <summary>
        /// calculate position vectors from the undistortion array, scaled by the resolution
        /// </summary>
        /// <returns></returns>
        Vector[] GetPositionVectors()
        {
            var result = new Vector[UndistortionArray.Length / 2];

            for (int idx = 0; idx < UndistortionArray.Length / 2; idx++)
            {
                result[idx].X = UndistortionArray[2 * idx];
                result[idx].Y = UndistortionArray[2 * idx + 1] * Resolution;
            }

            return result;
        }

        /// <summary>
        /// going left to right is supported by the current machine setups
        /// </summary>
        public bool LeftToRight => true;

        #endregion

    }
}
