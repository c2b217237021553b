/*
 * Returns an ISettings snapshot for the requested SettingsType.
 */
namespace TubeContracts.Configuration
{
    public interface ISettingsLogger
    {
        ISettings GetSnapshot(SettingsType setting);
    }
}
