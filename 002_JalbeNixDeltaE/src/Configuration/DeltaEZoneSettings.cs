/*
 * Job-level settings that hold the list of DeltaE zones, reached through the service registry
 * under SettingsType.DeltaEZones. Reading Zones never returns null: a missing list is replaced by
 * a new empty one. Assigning Zones swaps the list and raises PropertyChanged only when
 * ZonesHaveChanged finds a different count or an unequal zone at some position. Initialized
 * depends on whether scan-mode inspection settings are registered, not on the zones.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using JalbeNix.ServiceRegistry;
using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.Inspection.Features.DeltaE;
using TubeContracts.IO;

namespace JalbeNix.DeltaE.Configuration
{
    [StoreIn(StoreIn.Job)]
    [ObsoleteFileName("DeltaE_DeltaEZoneSettings.xml")]
    public class DeltaEZoneSettings : INotifyPropertyChanged, IInitializableSettings, ISettings, IDeltaEZoneSettings
    {
        public static DeltaEZoneSettings Instance
        {
            get
            {
                // Because of the as cast, this yields null if the registered entry has another
                // type.
                return ServiceExtensions.Settings[SettingsType.DeltaEZones] as DeltaEZoneSettings;
            }
        }

        public IEnumerable<SettingsType> Types
        {
            get
            {
                return new[] { SettingsType.DeltaEZones };
            }
        }

        public List<IDeltaEZoneData> Zones
        {
            get
            {
                // After the setter stores null, the next read creates a new empty list here.
                if (null == m_Zones)
                {
                    m_Zones = new List<IDeltaEZoneData>();
                }
                return m_Zones;
            }
            set
            {
                // For example, assigning a list of the same length whose zones all match pairwise
                // changes nothing and raises no event.
                if (ZonesHaveChanged(value))
                {
                    m_Zones = value;
                    NotifyPropertyChange();
                }
            }
        }

        public bool Initialized => ServiceExtensions.Settings[SettingsType.ScanModeInspection] != null;

        /// <summary>
        /// The empty starting handler lets NotifyPropertyChange raise the event without a null
        /// check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged =
            new PropertyChangedEventHandler((sender, e) => { });

        private void NotifyPropertyChange([CallerMemberName] string propertyName = "")
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool ZonesHaveChanged(List<IDeltaEZoneData> zones)
        {
            // Reading Zones here goes through the lazy getter, which never yields null.
            if (Zones == null && zones == null)
            {
                return false;
            }
            if (Zones == null && zones != null)
            {
                return true;
            }
            if (Zones != null && zones == null)
            {
                return true;
            }
            if (zones.Count != Zones.Count)
            {
                return true;
            }
            var cnt = zones.Count;
            for (var i = 0; i < cnt; i++)
            {
                // Zones are compared by position, so a reordered list counts as changed. A zone
                // with NaN millimetre values always compares unequal, so it also counts as
                // changed.
                if (!(Zones[i] as DeltaEZoneData).Equals(zones[i] as DeltaEZoneData))
                {
                    return true;
                }
            }
            return false;
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// Starts as an empty list, so the getter's lazy creation matters only after null has been
        /// assigned.
        /// </summary>
        private List<IDeltaEZoneData> m_Zones = new List<IDeltaEZoneData>();
    }
}
