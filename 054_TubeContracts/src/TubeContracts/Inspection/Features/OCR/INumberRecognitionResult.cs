/*
 * Holds a recognition outcome as an error code, the read text, the inspected rectangle and a lane
 * mask; Assign takes another result as its source.
 */
using System.Drawing;
using TubeContracts.Enums;

namespace TubeContracts.Inspection.Features.OCR
{
    public interface INumberRecognitionResult : IFeatureInspectionResult
    {
        NumberRecognitionErrorId DefectCode { get; set; }

        string Data { get; set; }

        Rectangle InspectedRect { get; set; }

        LaneImageMask LaneMask { get; set; }

        void Assign(INumberRecognitionResult source);
    }
}
