using System.ComponentModel;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.MVVM;
using TubeContracts.Pattern;

namespace JalbeNix.QLink.UI.Settings
{
    /// <summary>
    /// View Model for the defect zoom settings
    /// </summary>
    public class QlinkDefectViewSettinsViewModel : NotifyPropertyChanged, IViewModelBase
    {
        #region Members

        /// <summary>
        /// Both settings objects are fetched when the view model is created; the constructor
        /// subscribes to them without a null check.
        /// </summary>
        TubeContracts.Configuration.IDefectViewSettings m_DefectViewSettings = ServiceExtensions.Settings[SettingsType.DefectView] as TubeContracts.Configuration.IDefectViewSettings;

        IZoneProcessingSystemSettings m_ZoneProcessingSettings = ServiceExtensions.Settings[SettingsType.ZoneProcessing] as IZoneProcessingSystemSettings;

        #endregion

        #region Constructors

        /// <summary>
        /// The Constructor
        /// </summary>
        public QlinkDefectViewSettinsViewModel()
        {
            // The settings objects notify under their own property names; SettingsChanged maps
            // those onto this view model's names.
            m_DefectViewSettings.PropertyChanged += SettingsChanged;
            m_ZoneProcessingSettings.PropertyChanged += SettingsChanged;
        }

        #endregion

        #region IViewModelBase members

        /// <summary>
        /// Not Implemented
        /// </summary>
        public event System.Action RequestClose = () =>
        {
        };

        /// <summary>
        /// Not Implemented
        /// </summary>
        public System.Windows.Input.ICommand Ok
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Not Implemented
        /// </summary>
        public System.Windows.Input.ICommand Cancel
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Title of the view
        /// </summary>
        public string Title
        {
            get
            {
                return "Defect View";
            }
        }

        /// <summary>
        /// Indicates if the view should be displayed on top of other views
        /// </summary>
        public bool Topmost
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Not Implemented
        /// </summary>
        public System.Collections.Generic.IEnumerable<SettingsType> Types
        {
            get
            {
                return null;
            }
        }

        #endregion

        #region View Properties


        /// <summary>
        /// Get or set the autozoom option in DefectViewSettings
        /// </summary>
        public bool DefectAutoZoom
        {
            get
            {
                // Any mode other than None counts as auto zoom being on.
                return m_DefectViewSettings.AutoZoomMode != AutoZoomMode.Off;
            }
            set
            {
                // Turning auto zoom on always selects AdjustZoomSize, so any other stored mode is
                // replaced.
                m_DefectViewSettings.AutoZoomMode = value ? AutoZoomMode.AdjustZoomSize : AutoZoomMode.Off;
            }
        }

        /// <summary>
        /// Get or set the defect autozoom factor in DefectViewSettings
        /// </summary>
        public double DefectAutoZoomFactor
        {
            get
            {
                return m_DefectViewSettings.DefectZoomFactor;
            }
            // The setters raise no notification themselves; the UI is updated through
            // SettingsChanged when the settings object reports the change.
            set
            {
                m_DefectViewSettings.DefectZoomFactor = value;
            }
        }

        /// <summary>
        /// Get or set the defect overlay opacity factor in DefectViewSettings
        /// </summary>
        public double DefectOverlayOpacity
        {
            get
            {
                return m_DefectViewSettings.DefectOverlayOpacity;
            }
            set
            {
                m_DefectViewSettings.DefectOverlayOpacity = value;
            }
        }

        /// <summary>
        /// Get or set the blob color option in ZoneProcessingSystemSettings
        /// </summary>
        public bool DefectZoneColors
        {
            get
            {
                return m_ZoneProcessingSettings.ShowBlobsInZoneColorsAfterSelectionOfRollmapDefect;
            }
            set
            {
                m_ZoneProcessingSettings.ShowBlobsInZoneColorsAfterSelectionOfRollmapDefect = value;
            }
        }
        #endregion

        #region Implementation of IHideChildWindows
        /// <summary>
        /// This view model has no child windows to hide
        /// </summary>
        public void HideChildWindows()
        {
        }
        #endregion
        private void SettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            // The case labels must match the settings' property names exactly, because a name that
            // does not match falls through to default and the UI is not refreshed.
            switch (e.PropertyName)
            {
                case "AutoZoomMode":
                    {
                        NotifyPropertyChange("DefectAutoZoom");
                        break;
                    }
                case "DefectZoomFactor":
                    {
                        NotifyPropertyChange("DefectAutoZoomFactor");
                        break;
                    }
                case "DefectOverlayOpacity":
                    {
                        NotifyPropertyChange("DefectOverlayOpacity");
                        break;
                    }
                case "ShowBlobsInZoneColorsAfterSelectionOfRollmapDefect":
                    {
                        NotifyPropertyChange("DefectZoneColors");
                        break;
                    }
                default:
                    { break; }
            }
        }
    }
}
