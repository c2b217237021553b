using System.Collections.Generic;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.IO;
using TubeContracts.Pattern;

namespace Brilato.Core
{
    /// <summary>
    /// System settings of zone processing (SettingsType.ZoneProcessing).
    /// </summary>
    [StoreIn(StoreIn.System)]
    public class ZoneProcessingSettings : NotifyPropertyChanged, ISettings
    {
        public IEnumerable<SettingsType> Types => new SettingsType[] { SettingsType.ZoneProcessing };

        private bool m_TeachingEnabled;
        /// <summary>
        /// Whether a selected defect may be taught out from the roll map.
        /// </summary>
        public bool TeachingEnabled
        {
            get { return m_TeachingEnabled; }
            set
            {
                if (value != m_TeachingEnabled)
                {
                    m_TeachingEnabled = value;
                    NotifyPropertyChange(nameof(TeachingEnabled));
                }
            }
        }
    }
}
