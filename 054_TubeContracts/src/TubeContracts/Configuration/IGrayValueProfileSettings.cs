/*
 * Adds gray value profile limits to edge detection settings: an evaluation mode and bounds on
 * pixels per line, lines per measurement and zones.
 */
using TubeContracts.Enums;

namespace TubeContracts.Configuration
{
  public interface IGrayValueProfileSettings : IEdgeDetectionSettings
  {
    GrayValueProfileEvaluationMode EvaluationMode { get; }
    int MaximumNumberOfPixelsPerProcessingLine { get; set; }
    int MaximumNumberOfProcessingLinesPerMeasurement { get; set; }
    int MaximumNumberOfZonesAllowed { get; set; }
    int MinimumNumberOfPixelsPerProcessingLine { get; }
  }
}
