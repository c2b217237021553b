/*
 * Holds the persisted digital-input settings (device index, master enable and the pin list) and
 * raises change notifications only when a value actually changes. Initialize asks the license
 * service which functions pins may be given. Assign copies stored values onto this same instance,
 * so objects listening to it keep working.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using AuxiliaryFunctions.Extensions;
using Brilato.Licensing;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.IO;
using TubeContracts.Pattern;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace JalbeNix.DigitalIO
{
    [StoreIn(StoreIn.System)]
    public class DigitalIOSettings : NotifyPropertyChanged, IInitializableSettings, IDigitalIOSettings
    {
        private int m_DeviceIndex;
        private bool m_Enabled = true;
        private Brilato.Licensing.ILicenseService m_LicenseService;
        /// <summary>
        /// Until Initialize finds a license service, only StartNewRoll is offered.
        /// </summary>
        private IEnumerable<Functions> m_AvailableFunctions = new List<Functions> { Functions.StartNewRoll };

        public int DeviceIndex
        {
            get => m_DeviceIndex;
            set
            {
                if (value != m_DeviceIndex)
                {
                    m_DeviceIndex = value;
                    NotifyPropertyChange();
                }
            }
        }

        public bool Enabled
        {
            get => m_Enabled;
            set
            {
                if (value != m_Enabled)
                {
                    m_Enabled = value;
                    NotifyPropertyChange();
                }
            }
        }
        private ObservableCollection<IPinConfig> m_PinConfigs = new ObservableCollection<IPinConfig>();
        /// <summary>
        /// The backing field is never reassigned, so the collection DigitalIO subscribes to stays
        /// the same object; null values are ignored and others go through Assign onto it.
        /// </summary>
        public ObservableCollection<IPinConfig> PinConfigs
        {
            get => m_PinConfigs;
            set
            {
                if (value != null &&
                    m_PinConfigs.ContentDifferent(value))
                {
                    m_PinConfigs.Assign(value);
                    NotifyPropertyChange();
                }
            }
        }

        IEnumerable<SettingsType> ISettings.Types => new[] { SettingsType.DigitalIO };

        /// <summary>
        /// XmlIgnore keeps this license-derived list out of the stored settings; Initialize
        /// rebuilds it.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<Functions> AvailableFunctions
        {
            get => m_AvailableFunctions;
            set
            {
                // Only reference equality is checked, so a new list with the same contents still
                // raises a change.
                if (ReferenceEquals(value, m_AvailableFunctions))
                    return;

                m_AvailableFunctions = value;
                NotifyPropertyChange();
            }
        }

        public bool Initialized => m_LicenseService != null;

        public void Initialize()
        {
            // Without a license service Initialized stays false and the default function list is
            // kept.
            m_LicenseService = Services[ServiceType.License] as Brilato.Licensing.ILicenseService;

            if (Initialized)
            {
                // Four functions are offered once a license service exists; DIGITALIO adds the
                // three flags and CAMERA adds inspection off and on, so with both features the
                // list holds nine entries.
                var list = new List<Functions> { Functions.StartNewRoll, Functions.ShutDown, Functions.SkipNextDefect, Functions.ResetDefectQueue };

                if (m_LicenseService.IsLicenseFeatureEnabled(Licenses.DIGITALIO))
                {
                    list.Add(Functions.InsertRedFlag);
                    list.Add(Functions.InsertYellowFlag);
                    list.Add(Functions.InsertGreenFlag);
                }
                if (m_LicenseService.IsLicenseFeatureEnabled(Licenses.CAMERA))
                {
                    list.Add(Functions.InspectionOff);
                    list.Add(Functions.InspectionOn);
                }

                AvailableFunctions = list;
            }
        }

        public void Assign(object source)
        {
            // Only persisted values are copied; AvailableFunctions and the license service stay as
            // they are, and other source types are ignored. Pins are copied before Enabled, so pin
            // handlers run before the enable handler.
            if (source is DigitalIOSettings dio)
            {
                PinConfigs = dio.PinConfigs;
                DeviceIndex = dio.DeviceIndex;
                Enabled = dio.Enabled;
            }
        }
    }
}
