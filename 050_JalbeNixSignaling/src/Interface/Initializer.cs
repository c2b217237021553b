/*
 * The settings adapter is registered explicitly before the queue, output context and configurator
 * are constructed, and no references to those instances are kept here.
 */
using JalbeNix.ServiceRegistry;
using JalbeNix.Signaling.Processing;
using JalbeNix.Signaling.Queue;
using JalbeNix.Signaling.Settings;

namespace JalbeNix.Signaling.Interface
{
    /// <summary>
    /// Registers the services of the signaling process
    /// </summary>
    public static class Initializer
    {
        /// <summary>
        /// Once set, any later call returns without constructing or registering anything again.
        /// </summary>
        static bool s_registered;

        public static void RegisterServices()
        {
            if (!s_registered){                SignalQueueSettingsAdapter instance = new Settings.SignalQueueSettingsAdapter();
                instance.Register();

                new SignalQueue();

                new SignalOutputContext();

                new Settings.SignalConfigurator();

                s_registered = true;
            }
        }
    }
}
