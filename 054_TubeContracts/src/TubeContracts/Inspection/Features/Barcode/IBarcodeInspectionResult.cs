/*
 * Result of one barcode read: decoded data, error code, grading text, symbol geometry and
 * measures, the inspected rectangle and lane mask, and the four corner coordinates of the code.
 */
using System.Drawing;
using TubeContracts.Enums;

namespace TubeContracts.Inspection.Features.Barcode
{
    public interface IBarcodeInspectionResult : IFeatureInspectionResult
    {
        string Data { get; set; }
        BarcodeDetectionErrorId DefectCode { get; set; }
        string GradingResult { get; set; }

        void Assign(IBarcodeInspectionResult source);

        double Angle { get; set; }
        double BarcodeWidth { get; set; }
        double BarcodeHeight { get; set; }
        double CellSize { get; set; }
        double ApertureSize { get; set; }
        double GridSizeX { get; set; }
        double GridSizeY { get; set; }

        Rectangle InspectedRect { get; set; }

        LaneImageMask LaneMask { get; set; }

        bool Is1DBarcode { get; set; }
        /// <summary>
        /// Corner points are stored as separate X and Y doubles, in the order top-left, top-right,
        /// bottom-left, bottom-right.
        /// </summary>
        double TopLeftX { get; set; }
        double TopLeftY { get; set; }
        double TopRightX { get; set; }
        double TopRightY { get; set; }
        double BottomLeftX { get; set; }
        double BottomLeftY { get; set; }
        double BottomRightX { get; set; }
        double BottomRightY { get; set; }
    }
}
