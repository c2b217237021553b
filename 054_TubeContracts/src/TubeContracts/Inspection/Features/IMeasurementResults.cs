/*
 * Per-zone measurement results, with the active-zone count and failure mask from the base.
 */
using TubeContracts.Enums;
using TubeContracts.Inspection.Features.Measurement;

namespace TubeContracts.Inspection.Features
{
    public interface IMeasurementResults : IFeatureInspectionResultBase<MeasurementFailure>
    {
        IMeasurementResult[] Results { get; set; }
    }
}
