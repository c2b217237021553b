/*
 * States for settings compatibility and for whether a settings update is needed.
 */
namespace TubeUpdate
{
    internal enum SettingsCompatibilityState
    {
        Unknown,
        Compatible,
        Incompatible,
        Ignore
    }

    public enum UpdateIntention
    {
        NotRequired,
        Required,
        Rejected
    }
}
