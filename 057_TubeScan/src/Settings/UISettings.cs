/*
 * Holds the user-interface options of the application as one settings object that reports
 * SettingsType.UI, with each option kept in a private field behind a property. Every setter
 * compares the new value with the stored one and raises a change notification only when they
 * differ, so assigning the same value again stays silent. TeamViewerURL also folds null and blank
 * input to an empty string before comparing. The two crash-report options stop notifying once
 * DisableCrashSettingsNotification has been called, but they still store new values.
 */
using JalbeNix.ServiceRegistry;
using System;
using System.Windows;
using TubeContracts.Configuration;
using TubeContracts.IO;
using TubeContracts.Infrastructure;
using TubeContracts.Pattern;
using DrawingPoint = System.Drawing.Point;

namespace TubeScan.Settings
{
    [StoreIn(StoreIn.Job)]
    internal class UISettings : NotifyPropertyChanged, ISettings, IUISettings
    {
        /// <summary>
        /// Matches the DefaultValue attribute on SettingsDlgCode; changing one without the other
        /// makes them disagree.
        /// </summary>
        private string m_SettingsDlgCode = "N27T";
        private string m_ZoomRectangleColorName = "Cyan";
        private DrawingPoint m_MainWindowPosition = new DrawingPoint(0, 0);
        private string m_TeamViewerURL = String.Empty;
        private bool m_AdvancedPermissions = false;
        private bool m_SendCrashReport = true;
        /// <summary>
        /// Gates the SendCrashReport and CrashReportQuestionDisabled notifications; it starts true
        /// and only DisableCrashSettingsNotification changes it.
        /// </summary>
        private bool m_CrashSettingsNotificationEnabled = true;
        /// <summary>
        /// Backing field of AutoSaveOnExit; the notification raised for it uses the property name,
        /// not this field name.
        /// </summary>
        private bool m_AuotSaveOnExit = true;
        private bool m_ShowCoarseRegistrationSettings = false;
        private bool m_MovableMainWindow = false;
        private bool m_HideCameraBufferStatus = false;
        private bool m_AllowReferenceMoveDuringInspection = false;
        /// <summary>
        /// A default Rect sits at 0,0 with zero width and height until a position is stored.
        /// </summary>
        private Rect m_StrobeWindowPosition = new Rect();
        private bool m_CrashReportQuestionDisabled = false;
        private bool m_HideableControlPanel = true;

        /// <summary>
        /// Builds a new one-element array on every read, so this object answers only to
        /// SettingsType.UI.
        /// </summary>
        public System.Collections.Generic.IEnumerable<SettingsType> Types => new SettingsType[]
        {
            SettingsType.UI,
        };

        public bool AdvancedPermissions
        {
            get => m_AdvancedPermissions;
            set
            {
                // Notification names in this class are string literals, so renaming a property
                // means also updating the string passed to NotifyPropertyChange.
                if (value != m_AdvancedPermissions)
                {
                    m_AdvancedPermissions = value;
                    NotifyPropertyChange("AdvancedPermissions");
                }
            }
        }

        [System.ComponentModel.Description("Allow moving reference image zone during inspection")]
        public bool AllowReferenceMoveDuringInspection
        {
            get => m_AllowReferenceMoveDuringInspection;
            set
            {
                if (value != m_AllowReferenceMoveDuringInspection)
                {
                    m_AllowReferenceMoveDuringInspection = value;
                    NotifyPropertyChange("AllowReferenceMoveDuringInspection");
                }
            }
        }

        [System.ComponentModel.DefaultValue("N27T")]
        public string SettingsDlgCode
        {
            get => m_SettingsDlgCode;
            set
            {
                if (value != m_SettingsDlgCode)
                {
                    m_SettingsDlgCode = value;
                    NotifyPropertyChange("SettingsDlgCode");
                }
            }
        }

        [System.ComponentModel.Description("Save all settings on shutdown automatically.")]
        public bool AutoSaveOnExit
        {
            get => m_AuotSaveOnExit;
            set
            {
                if (value != m_AuotSaveOnExit)
                {
                    m_AuotSaveOnExit = value;
                    NotifyPropertyChange("AutoSaveOnExit");
                }
            }
        }

        [System.ComponentModel.Description("URL of downloaded TeamViewer")]
        public string TeamViewerURL
        {

            get => m_TeamViewerURL;
            set
            {
                // Null, empty and whitespace-only input all become String.Empty, so setting "  "
                // while the field already holds String.Empty compares equal below and raises no
                // notification.
                if (String.IsNullOrWhiteSpace(value))
                {
                    value = String.Empty; // shorten empty string in settings-XML
                }
                if (value != m_TeamViewerURL)
                {
                    m_TeamViewerURL = value;
                    NotifyPropertyChange("TeamViewerURL");
                }
            }
        }
        [System.ComponentModel.Description("Sending crash report automatically if crash report question is disabled. ")]
        public bool SendCrashReport
        {
            get => m_SendCrashReport;
            set
            {
                if (value != m_SendCrashReport)
                {
                    m_SendCrashReport = value;
                    // The field changes regardless; only the notification is skipped, so listeners
                    // miss the change once notifications are disabled.
                    if (m_CrashSettingsNotificationEnabled)
                    {
                        NotifyPropertyChange("SendCrashReport");
                    }
                }
            }
        }
        [System.ComponentModel.Description("Don't ask for crash report.")]
        public bool CrashReportQuestionDisabled
        {
            get => m_CrashReportQuestionDisabled;
            set
            {
                if (value != m_CrashReportQuestionDisabled)
                {
                    m_CrashReportQuestionDisabled = value;
                    if (m_CrashSettingsNotificationEnabled)
                    {
                        NotifyPropertyChange("CrashReportQuestionDisabled");
                    }
                }
            }
        }
        /// <summary>
        /// One-way switch: nothing here sets the flag back to true, so the suppression lasts for
        /// the rest of this object's life.
        /// </summary>
        public void DisableCrashSettingsNotification()
        {
            m_CrashSettingsNotificationEnabled = false;
        }
        public string ZoomRectangleColorName
        {
            get => m_ZoomRectangleColorName;
            set
            {
                if (value != m_ZoomRectangleColorName)
                {
                    m_ZoomRectangleColorName = value;
                    NotifyPropertyChange("ZoomRectangleColorName");
                }
            }
        }
        public bool ShowCoarseRegistrationSettings
        {
            get => m_ShowCoarseRegistrationSettings;
            set
            {
                if (value != m_ShowCoarseRegistrationSettings)
                {
                    m_ShowCoarseRegistrationSettings = value;
                    NotifyPropertyChange("ShowCoarseRegistrationSettings");
                }
            }
        }

        public bool MovableMainWindow
        {
            get => m_MovableMainWindow;
            set
            {
                if (value != m_MovableMainWindow)
                {
                    m_MovableMainWindow = value;
                    NotifyPropertyChange("MovableMainWindow");
                }
            }
        }

        [System.ComponentModel.Description("allow hiding of control panel in main window by right click above it")]
        public bool HideableControlPanel
        {
            get => m_HideableControlPanel;
            set
            {
                if (value != m_HideableControlPanel)
                {
                    m_HideableControlPanel = value;
                    NotifyPropertyChange("HideableControlPanel");
                }
            }
        }


        [NoLogging]
        public DrawingPoint MainWindowPosition
        {
            get => m_MainWindowPosition;
            set
            {
                // System.Drawing.Point compares by X and Y, so storing the same coordinates again
                // raises nothing.
                if (value != m_MainWindowPosition)
                {
                    m_MainWindowPosition = value;
                    NotifyPropertyChange("MainWindowPosition");
                }
            }
        }

        [System.ComponentModel.Description("If set to 'true', the camera buffer status control on the main window will not be displayed.")]
        public bool HideCameraBufferStatus
        {
            get => m_HideCameraBufferStatus;
            set
            {
                if (value != m_HideCameraBufferStatus)
                {
                    m_HideCameraBufferStatus = value;
                    NotifyPropertyChange("HideCameraBufferStatus");
                }
            }
        }


        [NoLogging]
        public Rect StrobeWindowPosition
        {
            get => m_StrobeWindowPosition;
            set
            {
                // Rect equality compares both position and size, so only a real move or resize
                // notifies.
                if (value != m_StrobeWindowPosition)
                {
                    m_StrobeWindowPosition = value;
                    NotifyPropertyChange("StrobeWindowPosition");
                }
            }
        }
    }
}
