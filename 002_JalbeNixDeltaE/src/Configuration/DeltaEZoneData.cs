/*
 * Holds one DeltaE zone: its center in image pixels, the same center in millimetres, and two color
 * strings taken from the reference image. The millimetre center starts as NaN, and a zone counts
 * as calibrated only once both of its coordinates are numbers. CenterCalibrated converts through
 * the shared calibration calculator. Its setter stores the uncalibrated center and then recomputes
 * the millimetres. Equality compares all four stored values.
 */
using System;
using System.Windows;
using System.Xml.Serialization;
using JalbeNix.InspectionFeatureLogic.Calibration;
using TubeContracts;
using TubeContracts.Inspection;
using TubeContracts.Inspection.Features.DeltaE;

namespace JalbeNix.DeltaE.Configuration
{
    public sealed class DeltaEZoneData : IEquatable<DeltaEZoneData>, IDeltaEZoneData, ICalibratableZone
    {
        public Point Center
        {
            get;
            set;
        }

        /// <summary>
        /// The NaN default keeps IsCalibrated false until SetMillimeterCoordinates has run.
        /// </summary>
        public Point Center_mm { get; set; } = new Point(double.NaN, double.NaN);

        public string ProcessingColorOnReferenceImage
        {
            get;
            set;
        }

        public string ProcessingLabColorOnReferenceImage
        {
            get;
            set;
        }

        public bool IsCalibrated
        {
            get
            {
                return !double.IsNaN(Center_mm.X) && !double.IsNaN(Center_mm.Y);
            }
        }

        /// <summary>
        /// Left out of XML because it is derived from Center on each access.
        /// </summary>
        [XmlIgnore]
        public Point CenterCalibrated
        {
            get
            {
                // A zone that is not yet calibrated returns its raw Center unchanged.
                return !IsCalibrated ? Center : ImageCorrection.ToCalibrated(Center);
            }
            set
            {
                // Center must be written first, because SetMillimeterCoordinates reads it.
                Center = ImageCorrection.FromCalibrated(value);
                SetMillimeterCoordinates();
            }
        }

        public ICalibrationCalculator ImageCorrection => ImageCorrectionControl.Instance;

        public bool Equals(DeltaEZoneData other)
        {
            if (other == null)
            {
                return false;
            }

            // Point equality compares doubles, and NaN never equals NaN, so two zones whose
            // Center_mm is still NaN compare as not equal.
            return (Center == other.Center) && (Center_mm == other.Center_mm)
                   && (ProcessingColorOnReferenceImage == other.ProcessingColorOnReferenceImage)
                   && (ProcessingLabColorOnReferenceImage == other.ProcessingLabColorOnReferenceImage);
        }

        /// <summary>
        /// Millimetres come from the uncalibrated Center, not from CenterCalibrated.
        /// </summary>
        public void SetMillimeterCoordinates()
        {            
            Center_mm = new Point(
                ImageCorrection.UncalibratedXToMillimeter(Center.X), 
                ImageCorrection.UncalibratedYToMillimeter(Center.Y));
        }
    }
}
