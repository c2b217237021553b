/*
 * Names the foreground overlay choices; None is zero and the default, while Reference is last.
 */
namespace TubeContracts.Configuration
{
    public enum ForegroundOverlay
    {
        None,
        FeatureMap,
        Average,
        AverageMin,
        AverageMax,
        Reference
    }
}
