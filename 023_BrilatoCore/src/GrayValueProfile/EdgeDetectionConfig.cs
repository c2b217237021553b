using TubeContracts.Configuration;
using TubeContracts.Enums;

namespace Brilato.Core.GrayValueProfile
{
    /// <summary>
    /// Edge detection parameters for one profile evaluation: by default the gray values, smoothed
    /// with a small Gauss filter, with the edge at the inflection point.
    /// </summary>
    public class EdgeDetectionConfig : IEdgeDetectionSettings
    {
        public GrayValueProfileChannelIndex ColorChannel { get; set; } = GrayValueProfileChannelIndex.Gray;

        public GrayValueProfilePreciseEdgeDetectionMethod EdgeDetectionMethod { get; set; } = GrayValueProfilePreciseEdgeDetectionMethod.InflectionPoint;

        public GrayValueProfileFilterType FilterType { get; set; } = GrayValueProfileFilterType.Gauss;

        public int MinimumGradientPerEdgePixel { get; set; } = 20;
    }
}
