/*
 * Per-zone barcode results, with the active-zone count and defect mask from the base.
 */
using TubeContracts.Enums;
using TubeContracts.Inspection.Features.Barcode;

namespace TubeContracts.Inspection.Features
{
    public interface IBarcodeInspectionResults : IFeatureInspectionResultBase<BarcodeDetectionErrorId>
    {
        IBarcodeInspectionResult[] Results { get; set; }
    }

}
