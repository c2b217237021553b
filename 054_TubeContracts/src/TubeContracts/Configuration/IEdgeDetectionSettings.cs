/*
 * Edge detection parameters: color channel and method are read-only, while filter type and minimum
 * gradient per edge pixel are writable.
 */
using TubeContracts.Enums;

namespace TubeContracts.Configuration
{
  public interface IEdgeDetectionSettings
  {
    GrayValueProfileChannelIndex ColorChannel { get; }

    GrayValueProfilePreciseEdgeDetectionMethod EdgeDetectionMethod { get; }

    GrayValueProfileFilterType FilterType { get; set; }
    int MinimumGradientPerEdgePixel { get; set; }
  }
}
