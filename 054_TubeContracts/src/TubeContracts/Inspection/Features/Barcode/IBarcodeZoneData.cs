/*
 * Barcode zone settings that extend the variable-data zone settings: symbol size, cell and
 * aperture sizes in pixels with read-only millimetre versions, grading options and results, tilt
 * and detected angle, plus default tracking.
 */
using System.ComponentModel;
using System.Windows;
using TubeContracts.Enums;

namespace TubeContracts.Inspection.Features.Barcode
{
    public interface IBarcodeZoneData : IVariableDataZoneData, INotifyPropertyChanged, ICalibratableZone
    {
        double ApertureSize { get; set; }
        /// <summary>
        /// The millimetre values have no setter, so to change them, change the pixel value instead.
        /// </summary>
        double ApertureSizeMM { get; }
        Size BarcodeSize { get; set; }
        Size BarcodeSizeMM { get; }
        string BarcodeType { get; set; }
        double CellSize { get; set; }
        double CellSizeMM { get; }
        bool CheckQuietZone { get; set; }
        string DetectedGrading { get; set; }
        bool EqualsDefault { get; set; }
        BarcodeGradingAcceptanceLevel GradingAcceptanceLevel { get; set; }
        Size GridSize { get; set; }
        bool Is1DBarcode { get; set; }
        bool IsGradingEnabled { get; set; }
        BarcodeGradingAcceptanceLevel OverallGrade { get; }
        string OverallGradeString { get; }
        bool Tilted { get; set; }
        double DetectedAngle { get; set; }

        void Assign(object src);
        void CheckIsDefault();
        bool Equals(IBarcodeZoneData other);
    }

}
