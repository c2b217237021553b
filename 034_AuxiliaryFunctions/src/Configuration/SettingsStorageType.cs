/*
 * Names three kinds of settings storage: factory, archive and update.
 */
namespace AuxiliaryFunctions.Configuration
{
    public enum SettingsStorageType
    {
        Factory,
        Archive,
        Update
    }
}
