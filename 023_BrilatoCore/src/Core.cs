using System.Linq;
using JalbeNix.ServiceRegistry;
using TubeContracts.IO;

namespace Brilato.Core
{
    /// <summary>
    /// Work on the settings of the application as a whole.
    /// </summary>
    public static class Core
    {
        /// <summary>
        /// Reloads the registered settings from their files after the files changed on disk (a
        /// compatibility update rewrote them, or a job was loaded). The settings objects are
        /// filled in place through the settings service, so holders of a settings reference see
        /// the new values. Job settings, and the job part of split system settings, are always
        /// reloaded; the system settings only when the default configuration changed. A type map
        /// set on the deserializer during a compatibility update stays in force for the reload.
        /// </summary>
        /// <param name="defaultConfiguration">True when the default configuration (the system
        /// settings directory) changed, so the system settings are reloaded too.</param>
        /// <param name="firstStart">True from the calibration tool's first start; the reload is
        /// the same either way.</param>
        public static void ReInitFromDirectory(bool defaultConfiguration, bool firstStart)
        {
            var settingsService = ServiceExtensions.Settings;
            var reloaded = defaultConfiguration ? StoreIn.Job | StoreIn.System : StoreIn.Job;

            // The list is taken first, because reloading must not change what is enumerated.
            foreach (var setting in settingsService.InitializedSettings.ToList())
            {
                var storeType = setting.GetStoreType();
                if (storeType == StoreIn.Job || storeType == StoreIn.System && (defaultConfiguration || setting.IsSplitable()))
                {
                    settingsService.ReloadSetting(setting.GetMainType());
                }
            }

            // What was just read from the files holds no unsaved changes.
            settingsService.Validate(reloaded);
        }
    }
}
