/*
 * Names the background overlay choices; None is zero, so it is the default value.
 */
namespace TubeContracts.Configuration
{
    public enum BackgroundOverlay
    {
        None,
        Reference,
        Average,
        AverageMin,
        AverageMax
    }
}
