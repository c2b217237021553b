/*
 * Persisted settings that map each roll state to an ArchivingSetting and hold a free-space warning
 * threshold for the destination. Edits inside any subscribed ArchivingSetting, and adds or removes
 * in the dictionary, are both reported as a change of Archiver, so one property name covers the
 * whole table. AssignAs copies from another instance and prefers an older dictionary field when it
 * has entries. The indexer lazily creates entries for the four archivable states.
 */
using JalbeNix.Serialization.Xml;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using TubeContracts.Configuration;
using TubeContracts.IO;
using TubeContracts.QLink;
using TubeContracts.Pattern;
using TubeContracts.Infrastructure;
using JalbeNix.ServiceRegistry;
using System;
using TubeContracts.Infrastructure.Observables;

namespace TubeSystem.Workflow.Archiving
{
    [StoreIn(StoreIn.System)]
    [ObsoleteFileName("TubeSystem_QLinkArchiver_ArchivingSettings.xml")]
    public class ArchivingSettings : NotifyPropertyChanged, ISettings, IAssignableSetting
    {
        #region Properties
        /// <summary>
        /// Older dictionary kept so that previously stored data can still be read; AssignAs moves
        /// its entries into Archiver and then clears it.
        /// </summary>
        [XmlSerializeNonPublic]
        [global::System.Obsolete("Use 'Archiver' instead.")]
        [DefaultValue(null)]
        Dictionary<RollState, ArchivingSetting> m_settings;

        public IEnumerable<SettingsType> Types
        {
            // Reports exactly one settings type, QLinkArchiver.
            get { yield return SettingsType.QLinkArchiver; }
        }

        ObservableDictionaryLogItemChange<RollState, ArchivingSetting> m_Archiver = new ObservableDictionaryLogItemChange<RollState, ArchivingSetting>();
        #endregion Properties

        public ArchivingSettings()
        {
            // allow sending notifications on changed settings
            this.m_Archiver.DictionaryChanged += OnElementsChanged;
        }

        private void OnElementsChanged(object sender, NotifyDictionaryChangedEventArgs e)
        {
            NotifyPropertyChange(nameof(Archiver));
        }

        int m_WarnArchiverDestinationSpaceGB = 100;

        [Description("Value <= 0 prevents size checks.")]
        public int WarnArchiverDestinationSpaceGB
        {
            get { return m_WarnArchiverDestinationSpaceGB; }
            set
            {
                if (value != this.m_WarnArchiverDestinationSpaceGB)
                {
                    this.m_WarnArchiverDestinationSpaceGB = value;
                    NotifyPropertyChange(nameof(WarnArchiverDestinationSpaceGB));
                }
            }
        }

        /// <summary>
        /// Configuration specifying when and how to archive a ticket based on it's state.
        /// </summary>
        public ObservableDictionaryLogItemChange<RollState, ArchivingSetting> Archiver
        {
            get { return m_Archiver; }
            set
            {
                // Raises the notification only when AssignCollection returns true.
                if (this.AssignCollection(m_Archiver, value))
                {
                    NotifyPropertyChange(nameof(Archiver));
                }
            }
        }

        /// <summary>
        /// Only a System-scope source of this same type is copied, and any other call just clears
        /// the obsolete field. Handlers come off the old items before the copy and go onto the new
        /// items after it, followed by a single Archiver notification. The obsolete dictionary wins
        /// when it holds at least one entry; otherwise the source's Archiver is used.
        /// </summary>
        public void AssignAs(object src, StoreIn storeIn)
        {
            if (storeIn == StoreIn.System)
            {
                ArchivingSettings srcSettings = src as ArchivingSettings;
                if (srcSettings != null)
                {
                    // Suppress property changed notifications, otherwise the old objects would be stored...
                    this.m_Archiver.DictionaryChanged -= OnElementsChanged;
                    Unsubscribe(this.m_Archiver.Values);
                    if ((srcSettings.m_settings != null) &&  (srcSettings.m_settings.Count > 0))
                    {
                        // copy obsolete settings
                        this.AssignCollection(this.m_Archiver, srcSettings.m_settings);
                    }
                    else
                    {
                        this.AssignCollection(this.m_Archiver, srcSettings.Archiver);

                    }
                    this.m_Archiver.DictionaryChanged += OnElementsChanged;
                    Subscribe(this.m_Archiver.Values);
                    NotifyPropertyChange(nameof(Archiver));

                    WarnArchiverDestinationSpaceGB = srcSettings.WarnArchiverDestinationSpaceGB;
                }
            }
            // Cleared on every call, whether or not anything was copied.
            m_settings = null;
        }

        [XmlIgnore]
        public virtual ArchivingSetting this[RollState index]
        {
            get
            {
                // Pending, Sealed, Finished and Skipped get a stored entry, created with delay
                // NEVER and an empty folder and then subscribed on first access; adding it also
                // raises the dictionary change event. Any other state gets a new unstored setting
                // on each read, so edits made to it are not kept.
                switch (index)
                {
                    case RollState.Pending:
                    case RollState.Sealed:
                    case RollState.Finished:
                    case RollState.Skipped:
                        if (this.Archiver.ContainsKey(index))
                        {
                            return this.Archiver[index];
                        }
                        else
                        {
                            var arc = new ArchivingSetting();
                            this.Archiver.Add(index, arc);
                            Subscribe(new[] { arc });
                            return arc;
                        }

                    default:
                        return new ArchivingSetting();
                }
            }
        }

        /// <summary>
        /// Unsubscribe and Subscribe have to be paired over the same items, otherwise a handler
        /// could be attached twice and raise duplicate notifications.
        /// </summary>
        void Unsubscribe(IEnumerable<ArchivingSetting> settings)
        {
            foreach (ArchivingSetting item in settings)
            {
                item.PropertyChanged -= OnArchivingSettingChanged;
            }
        }

        void Subscribe(IEnumerable<ArchivingSetting> settings)
        {
            foreach (ArchivingSetting item in settings)
            {
                item.PropertyChanged += OnArchivingSettingChanged;
            }
        }

        private void OnArchivingSettingChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChange(nameof(Archiver));
        }
    }
}
