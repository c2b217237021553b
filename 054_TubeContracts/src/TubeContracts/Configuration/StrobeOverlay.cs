/*
 * Strobe view overlay choices, with None first and so the default value zero.
 */
namespace TubeContracts.Configuration
{
    public enum StrobeOverlay
    {
        None,
        FeatureMap,
        Average,
        AverageMin,
        AverageMax,
        Reference,
    }
}
