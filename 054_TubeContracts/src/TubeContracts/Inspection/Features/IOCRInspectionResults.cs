/*
 * Per-zone number recognition results, with the active-zone count and error mask from the base.
 */
using TubeContracts.Enums;
using TubeContracts.Inspection.Features.OCR;

namespace TubeContracts.Inspection.Features
{
    public interface IOCRInspectionResults : IFeatureInspectionResultBase<NumberRecognitionErrorId>
    {
        INumberRecognitionResult[] Results { get; set; }
    }

}
