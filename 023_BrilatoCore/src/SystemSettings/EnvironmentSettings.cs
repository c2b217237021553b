/*
 * Holds three environment values, a shutdown command string, a tick count and a restart flag, each
 * behind a setter that goes through SetProperty.
 */
using JalbeNix.ServiceRegistry;
using System.Collections.Generic;
using System.ComponentModel;
using TubeContracts.Configuration;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace Brilato.Core.SystemSettings
{
    /// <summary>
    /// Environment of the installation (EnvironmentSettings.xml).
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class EnvironmentSettings : NotifyPropertyChanged, ISettings, IEnvironmentSettings
    {
        public IEnumerable<SettingsType> Types => new[] { SettingsType.Environment };

        /// <summary>
        /// This starts as null, and the string is kept exactly as assigned, with no parsing here.
        /// </summary>
        private string m_ShutDownCommandString;
        public string ShutDownCommandString { get { return m_ShutDownCommandString; } set { SetProperty(ref m_ShutDownCommandString, value); } }
        /// <summary>
        /// This is stored as a raw long that starts at 0, and no conversion to a time happens in
        /// this class.
        /// </summary>
        private long m_SaveTicks;
        public long SaveTicks { get { return m_SaveTicks; } set { SetProperty(ref m_SaveTicks, value); } }
        private bool m_AllowRestartAfterScanModeChange;
        public bool AllowRestartAfterScanModeChange { get { return m_AllowRestartAfterScanModeChange; } set { SetProperty(ref m_AllowRestartAfterScanModeChange, value); } }
    }
}
