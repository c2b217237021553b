/*
 * Names the pen categories used for defects, from the three sizes to the measurement, colour,
 * barcode and OCR kinds.
 */
namespace TubeContracts.Configuration
{
    public enum DefectPenType
    {
        Small,
        Medium,
        Large,
        Accepted,
        Measurement,
        DeltaE,
        Barcode,
        OCR
    }
}
