/*
 * Exposes the enhanced-zone inspection settings as a service. The constructor calls Register, and
 * Initialize then fetches the text, texture, zone and HR defect settings and the reference image
 * service from the shared Settings and Services registries. Only when all five are found does it
 * mark itself initialized, create the settings window and call AssignHandler on three of the
 * settings objects. ShowSettingsWindow reuses that window and creates a new one only after its
 * Closed event has cleared the field. The settings windows read IsGrayScaleCamera when they
 * refresh, and FireSettingsChanged raises EnhancedZoneTypeChanged to its subscribers.
 */
using Brilato.Core;
using Brilato.Core.InspectionConfig;
using JalbeNix.EnhancedZoneInspection.Configuration;
using JalbeNix.EnhancedZoneInspection.Resources;
using JalbeNix.EnhancedZoneInspection.UI;
using JalbeNix.ServiceRegistry;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.DataClasses;
using TubeContracts.Infrastructure;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace JalbeNix.EnhancedZoneInspection
{
    public class EnhancedZoneInspectionService : IEnhancedZoneInspectionService
    {
        #region Constructors and Destructors
        public EnhancedZoneInspectionService()
        {
            this.Register();
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Set only by Initialize. It stays false while any registry entry is missing, so a later
        /// Initialize call tries the lookups again.
        /// </summary>
        public bool Initialized
        {
            get; 
            private set;
        }
        public ServiceType ServiceType
        {
            get { return ServiceType.EnhancedZoneInspection; }
        }

        /// <summary>
        /// The settings windows read this each time they refresh, to switch tolerance controls
        /// between one gray channel and three color channels.
        /// </summary>
        public bool IsGrayScaleCamera
        {
            get; 
            set;
        }


        /// <summary>
        /// Both events start with an empty handler, so raising them needs no subscriber.
        /// </summary>
        public event Action AdvancedDefectInspectionSettingsAccepted = () => { };

        public event Action EnhancedZoneTypeChanged = () => { };

        #endregion

        #region Public Methods
        /// <summary>
        /// Once a run has succeeded, later calls return at once, so the window and the
        /// AssignHandler calls happen only once.
        /// </summary>
        public void Initialize()
        {
            if (Initialized)
            {
                return;
            }

            m_TextInspectionSettings = Settings[SettingsType.TextInspection] as TextInspectionSettings;
            m_TextureInspectionSettings = Settings[SettingsType.TextureInspection] as TextureInspectionSettings;
            m_ZoneSettings = Settings[SettingsType.Zone] as ZoneSettings;
            m_HRDefectInspectionSettings = Settings[SettingsType.HRDefectInspection] as HRDefectInspectionSettings;
            m_ReferenceImageService = Services[ServiceType.ReferenceImage] as IReferenceImageService;

            m_ReferenceImageService = (Services[ServiceType.ReferenceImage] as IReferenceImageService);

            // The HR defect settings are part of this check, so the AssignHandler calls below
            // only run when every settings object is present.
            Initialized = (m_TextInspectionSettings != null)
                          && (m_TextureInspectionSettings != null)
                          && (m_ZoneSettings != null)
                          && (m_HRDefectInspectionSettings != null)
                          && (m_ReferenceImageService != null);

            if (Initialized)
            {
                m_settingsWindow = new EnhancedZoneInspectionSettingsWindow();
                m_settingsWindow.Closed += OnSettingsWindowClosed;
                m_TextInspectionSettings.AssignHandler();
                m_TextureInspectionSettings.AssignHandler();
                m_HRDefectInspectionSettings.AssignHandler();
            }
        }

        /// <summary>
        /// Clearing the field makes the next ShowSettingsWindow call build a new window. The
        /// window's own Closing handler cancels and hides, so this runs only when a close is not
        /// cancelled.
        /// </summary>
        private void OnSettingsWindowClosed(object sender, EventArgs e)
        {
            m_settingsWindow = null;
        }

        public void ShowSettingsWindow(IntPtr handle)
        {
            if (m_settingsWindow == null)
            {
                // This window gets the same Closed handler as the one created in Initialize.
                m_settingsWindow = new EnhancedZoneInspectionSettingsWindow();
                m_settingsWindow.Closed += OnSettingsWindowClosed;
            }
            // Setting Owner through WindowInteropHelper parents the WPF window to a native window
            // handle; IntPtr.Zero leaves the owner unset.
            if (handle != IntPtr.Zero)
            {
                var w = new WindowInteropHelper(m_settingsWindow) { Owner = handle };
            }
            m_settingsWindow.Show();
        }

        public void FireSettingsChanged()
        {
            // Inform all inspections that the settings have changed.
            EnhancedZoneTypeChanged?.Invoke();
        }


        #endregion

        #region Fields
        #region PrivateFields
        private TextInspectionSettings m_TextInspectionSettings;
        private TextureInspectionSettings m_TextureInspectionSettings;
        private EnhancedZoneInspectionSettingsWindow m_settingsWindow;
        private HRDefectInspectionSettings m_HRDefectInspectionSettings;
        private ZoneSettings m_ZoneSettings;
        private IReferenceImageService m_ReferenceImageService;
        #endregion
        #endregion
    }
}
