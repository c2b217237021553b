/*
 * Holds four lists of camera status entry strings, for the error, warning and info levels and for
 * entries to ignore, plus a flag for the reset button. All of them are exposed as properties whose
 * setters go through SetProperty.
 */
using JalbeNix.ServiceRegistry;
using JalbeNix.Vision.Contracts;
using System.Collections.Generic;
using System.ComponentModel;
using TubeContracts.Configuration;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace Brilato.Core.SystemSettings
{
    /// <summary>
    /// Which camera status entries the systems monitor reports at which level.
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class CameraStatusSettings : NotifyPropertyChanged, ISettings, ICameraStatusSettings
    {
        public IEnumerable<SettingsType> Types => new[] { SettingsType.CameraStatus };

        /// <summary>
        /// All four lists start as null, not empty, so readers must handle null until something
        /// assigns them.
        /// </summary>
        private List<string> m_ErrorEntries;
        /// <summary>
        /// Adding to or removing from the returned list changes it in place without calling this
        /// setter. Only assigning a whole new list goes through SetProperty.
        /// </summary>
        public List<string> ErrorEntries { get { return m_ErrorEntries; } set { SetProperty(ref m_ErrorEntries, value); } }
        private List<string> m_WarningEntries;
        public List<string> WarningEntries { get { return m_WarningEntries; } set { SetProperty(ref m_WarningEntries, value); } }
        private List<string> m_InfoEntries;
        public List<string> InfoEntries { get { return m_InfoEntries; } set { SetProperty(ref m_InfoEntries, value); } }
        private List<string> m_EntriesToIgnore;
        public List<string> EntriesToIgnore { get { return m_EntriesToIgnore; } set { SetProperty(ref m_EntriesToIgnore, value); } }
        private bool m_ResetButtonIsVisible;
        public bool ResetButtonIsVisible { get { return m_ResetButtonIsVisible; } set { SetProperty(ref m_ResetButtonIsVisible, value); } }
    }
}
