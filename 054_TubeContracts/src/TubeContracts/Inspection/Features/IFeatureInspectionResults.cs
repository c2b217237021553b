/*
 * Collects feature results for one inspection: defect types, the measurement, barcode, DeltaE and
 * OCR sets, and defect areas that can be cleared.
 */
using System.Collections;
using TubeContracts.Enums;

namespace TubeContracts.Inspection.Features
{
    public interface IFeatureInspectionResults
    {
        InspectionDefectType DefectTypes { get; set; }
        IMeasurementResults Measurement { get; }
        IBarcodeInspectionResults Barcode { get; }
        IDeltaEInspectionResults DeltaE { get; }
        IOCRInspectionResults OCR { get; }
        IEnumerable DefectAreas { get; }
        /// <summary>
        /// T must be an enum type, as the defect mask requires.
        /// </summary>
        void SetZoneResults<T>(object result, int zoneCount, FlagedMasks<T> defectMask) where T : System.Enum;
        void ClearDefectAreas();
    }
}
