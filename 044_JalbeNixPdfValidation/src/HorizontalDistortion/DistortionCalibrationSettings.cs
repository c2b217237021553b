/*
 * Holds one camera's horizontal distortion calibration: an array of pixel positions taken to lie 5
 * mm apart, from which it derives resolution, position vectors and undistortion and distortion
 * lookup vectors. The constructor copies those positions from another IDistortionSettings, and
 * Init must then run, because it recomputes Resolution before building vectors that depend on it.
 * The vector properties are excluded from XML serialization, so only the raw array, offsets and
 * bounds are written out, and Init rebuilds the rest. Static helpers derive the XML and bitmap
 * file names from a serial number and move files from an older naming scheme.
 */
using Brilato.Core.SystemSettings;
using JalbeNix.ServiceRegistry;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;

namespace JalbeNix.PdfValidation.HorizontalDistortion
{
    public class DistortionCalibrationSettings:IDistortionSettings
    {
        public string SerialNumber { get; set; } = string.Empty;
        public double Resolution { get; set; } = 0.111;
        /// <summary>
        /// MaxValue keeps Calibrated false until a real calibration date is set.
        /// </summary>
        public DateTime CalibrationDate { get; set; } = DateTime.MaxValue;

        public double AbsolutePos;
        public bool MeasuredFromLeft;
        public DistortionCalibrationSettings() { }

        public DistortionCalibrationSettings(IDistortionSettings current, double absolutePositionOfDarkYellowStripeMM)
        {
            SerialNumber = @"SC00000001";
            Resolution = current.Resolution;
            MeasuredFromLeft = current.LeftToRight;
            // Only X of each source vector is kept; UpdateResolution and GetUndistortionVectors
            // treat consecutive entries as 5 mm steps.
            UndistortionArray = current.PositionVectors.Select(s=> s.X).ToArray();
            // The offset is measured against array entries in UpdatePositionVectors.
            AbsolutePos = current.PositionVectors[0].Y - current.PositionVectors[0].X - absolutePositionOfDarkYellowStripeMM;
            CalibrationDate = DateTime.Now;
            // The outermost sample positions, truncated toward zero.
            CalibrationLeft = (int)UndistortionArray[0];
            CalibrationRight = (int)UndistortionArray[UndistortionArray.Length - 1];
            // CalibrationBitmapWidth stays 0 unless the registered scan-mode setting implements
            // this interface.
            if(ServiceExtensions.Settings[SettingsType.ScanModeInspection] is IScanModeInspectionSetting scanModeInspections)
            {
                CalibrationBitmapWidth = scanModeInspections.StripeWidthTotalNumberOfUsedPixels;
            }
        }

        public bool LeftToRight => MeasuredFromLeft;
        public double[] UndistortionArray;
        [System.Xml.Serialization.XmlIgnore]
        public Vector[] UndistortionVectors { get; private set; }
        [System.Xml.Serialization.XmlIgnore]
        public Vector[] DistortionVectors { get; private set; }
        [System.Xml.Serialization.XmlIgnore]
        public Vector[] PositionVectors { get; private set; }
        public int CalibrationLeft { get; set; }
        public int CalibrationRight { get; set; }
        public double CalibrationBitmapWidth;

        public string FileName => GetFileName(SerialNumber);

        public string CalibrationBitmapName => GetImageFileName(SerialNumber);

        /// <summary>
        /// All three must hold; DistortedWidth comes from the DistortionOffset settings, and
        /// UndistortedRight needs UndistortionVectors from Init.
        /// </summary>
        public bool Calibrated => CalibrationDate < DateTime.Now && DistortedWidth > 0 && UndistortedRight > 0;

        private void UpdatePositionVectors(int padding, double AbsolutePositionOfDarkYellowStripeMM)
        {
            // index becomes the first entry greater than AbsolutePos, and LowerIndex the one
            // before it. For example, with [100,150,200] and AbsolutePos 160, index is 2 and
            // LowerIndex is 1.
            int index = 0;
            for (; index < UndistortionArray.Length; index++)
            {
                if (UndistortionArray[index] > AbsolutePos)
                {
                    break;
                }
            }

            var LowerIndex = index;
            if (index < UndistortionArray.Length && LowerIndex>0)
            {
                LowerIndex--;
            }

            PositionVectors = new Vector[UndistortionArray.Length];
            // A negative offset skips interpolation: Y is just 5 mm per step relative to index.
            if (AbsolutePos < 0)
            {
                for (int i = 0; i < UndistortionArray.Length; i++)
                {
                    PositionVectors[i].X = (UndistortionArray[i] - padding);
                    PositionVectors[i].Y = (i - index) * 5;
                }
                return;
            }
            // When no entry exceeds AbsolutePos, the method returns here and PositionVectors keeps
            // default zero vectors.
            if (LowerIndex >= UndistortionArray.Length) return;
            double d0 = UndistortionArray[LowerIndex];
            double d1 = UndistortionArray[index] - d0;
            // Fraction of a 5 mm step past d0; in the example, (160-150)*5/50 gives 1. Equal
            // neighbours give 0.
            double o = d1 != 0 ? ((AbsolutePos - d0) * 5d) / d1 : 0;
            if (MeasuredFromLeft) o *= -1;

            for (int i = 0; i < UndistortionArray.Length; i++)
            {
                PositionVectors[i].X = (UndistortionArray[i] - padding);
                // The step count runs up from LowerIndex when measured from the left, otherwise
                // down.
                PositionVectors[i].Y = (MeasuredFromLeft ? i - LowerIndex : LowerIndex - i) * 5 + o+ AbsolutePositionOfDarkYellowStripeMM;
            }          
        }

        private void UpdateResolution(int padding, int width)
        {
            // Keeps entries inside [padding, width+padding]. With padding 10, width 100 and
            // [5,12,40,70,105,115], the kept entries are 12 to 105: four entries, 15 mm over 93
            // pixels, so Resolution is about 0.161 mm per pixel. With no kept entries, First
            // throws.
            var validUndistortions = UndistortionArray.Where(d => d>=padding && d<=(width+padding)).ToArray();
            var newPixelCountInUndistortionArray = validUndistortions.Length;
            var distortedWidth = validUndistortions.First();
            var undistortedWidth = validUndistortions.Last();

            var undistortedWidthMM = (newPixelCountInUndistortionArray - 1) * 5;
            var distortedWidthPixels = undistortedWidth - distortedWidth;
            Resolution = undistortedWidthMM / distortedWidthPixels;
        }

        public void Init(int padding, int width, double AbsolutePosition)
        {
            // Order matters: GetUndistortionVectors divides by Resolution, so UpdateResolution
            // must run first.
            UpdateResolution(padding, width);
            UpdatePositionVectors(padding, AbsolutePosition);
            var undistortionVectors = GetUndistortionVectors();
            var offset = LinearInterpolation.LinearInterpolate(padding, undistortionVectors);
            // Shifts all vectors so that the value interpolated at padding maps to the origin.
            UndistortionVectors = undistortionVectors.Select(v => v.Offset(-padding, -offset)).ToArray();
            // Swapping X and Y gives the reverse lookup.
            DistortionVectors = UndistortionVectors.Select(v => new Vector(v.Y, v.X)).ToArray();
        }

        public int DistortedWidth 
        {
            get
            {
                // Looks up this camera by serial number and returns its stored right edge, or 0 if
                // none matches.
                var distortionSettings = ((ServiceExtensions.Services[ServiceType.Settings] as ISettingsService)[SettingsType.DistortionOffset] as DistortionOffsetSettings);
                for (int i = 0; i < distortionSettings.CameraCount; i++)
                {
                    var info = distortionSettings.CameraInfo[i];
                    if (info.sn == SerialNumber)
                        return info.calibrationRight;
                }
                return 0;
            }
        }
        /// <summary>
        /// Maps the last distorted pixel through UndistortionVectors and rounds up.
        /// </summary>
        public int UndistortedRight => (int)Math.Ceiling(LinearInterpolation.LinearInterpolate(DistortedWidth - 1, UndistortionVectors));
        public int UndistortedWidth => UndistortedRight + 1;

        public static string GetFilePrefix(string serialNumber) => @"DistortionCalibrationSettings_" + serialNumber;
        public static string GetFileName(string serialNumber) => GetFilePrefix(serialNumber) + @".xml";

        private static string GetImageFileName(string serialNumber) => GetFilePrefix(serialNumber) + @".bmp"; 

        public static void CorrectOldFileName(string path, string serialNumber)
        {
            void Rename(string src, string dest)
            {
                src = Path.Combine(path, src);
                dest = Path.Combine(path, dest);
                try
                {
                    if (File.Exists(src))
                    {
                        // If the new name already exists, the old file is removed rather than
                        // overwriting; any IO error is ignored.
                        if (File.Exists(dest))
                        {
                            File.Delete(src);
                        }
                        else
                        {
                            File.Move(src, dest);
                        }
                    }
                }
                catch { }
            }
            string xmlFileName = @"PDFValidation_DistortionCalibration_" + serialNumber + @"_DistortionSettings2.xml";
            string bmpFileName = @"PDFValidation_DistortionCalibration_" + serialNumber + @"_CameraImage.bmp";
            Rename(xmlFileName, GetFileName(serialNumber));
            Rename(bmpFileName, GetImageFileName(serialNumber));

        }

        private Vector[] GetUndistortionVectors()
        {
            var vectors = new Vector[UndistortionArray.Length];
            for (int i = 0; i < UndistortionArray.Length; i++)
            {
                vectors[i].X = UndistortionArray[i];
                // Y is the undistorted pixel position: i steps of 5 mm divided by mm per pixel.
                vectors[i].Y = i * 5 / Resolution;
            }
            return vectors;
        }
    }
}
