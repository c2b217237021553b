using Brilato.Core.SystemSettings;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;

namespace TubeScan
{
    /// <summary>
    /// The registered settings the main window reacts to, by the names it uses for them.
    /// </summary>
    public static class TubeScanConfiguration
    {
        public static RegistrationSettings DefectDetectionSettings => ServiceExtensions.Settings[SettingsType.Registration] as RegistrationSettings;

        public static IWebViewingSettings WebViewingSetting => ServiceExtensions.Settings[SettingsType.WebViewing] as IWebViewingSettings;
    }
}
