/*
 * Presents one editable roll map settings object that stores almost nothing itself. Initialize
 * looks up the shared roll map colours, roll map, inspection and user IO settings from the
 * settings service. After that, most properties read and write straight through to those objects
 * and are kept out of XML serialization. Only ShowLength, ShowImages and the obsolete Metric are
 * held here. AssignAs copies the two visualizing flags from a source and moves an old Metric value
 * into the user IO settings. Selected colour changes in the shared colours object are re-raised so
 * bindings to this object refresh.
 */
using JalbeNix.ServiceRegistry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using TubeContracts.Configuration;
using TubeContracts.IO;
using TubeContracts.MVVM;
using TubeContracts.Pattern;
using ICommand = System.Windows.Input.ICommand;

namespace JalbeNix.QLink.Settings
{
    /// <summary>
    /// StoreIn.System is the only mode AssignAs acts on; any other mode leaves this object unchanged.
    /// </summary>
    [StoreInAttribute(StoreIn.System)]
    public class QLinkEditorRollMapSettings : NotifyPropertyChanged, IInitializableSettings, IViewModelBase, IHideChildWindows, IQLinkEditorRollMapSettings, IRollLengthVisualizingSettings, IAssignableSetting
    {
        /// <summary>
        /// Backing fields for the only two flags this object stores and serializes itself; both
        /// start false.
        /// </summary>
        bool m_showLength;
        bool m_showImages;

        /// <summary>
        /// These stay null until Initialize runs, and every forwarding property dereferences one of
        /// them, so they must not be read or written before Initialize.
        /// </summary>
        private IRollMapColorsSettings m_RollMapColorsSettings;
        private IRollMapSettings m_RollMapSettings;
        private IInspectionSettings m_InspectionSettings;
        private IUserIOSettings m_UserIOSettings;

        #region Constructors

        public QLinkEditorRollMapSettings()
        {

        }

        /// <summary>
        /// Builds a new array on each read. The object answers both as the editor roll map settings
        /// and as the roll length visualizing settings.
        /// </summary>
        public IEnumerable<SettingsType> Types => new SettingsType[] { SettingsType.QLinkEditorRollMap, SettingsType.RollLengthVisualizing };

        public bool Topmost => false;


        /// <summary>
        /// Explicit implementation: the title can be reached only through an IViewModelBase
        /// reference.
        /// </summary>
        string IViewModelBase.Title => "Rollmap";

        #endregion

        #region IRollMapColors

        /// <summary>
        /// Not serialized here: the value lives in the shared roll map colours settings, so a write
        /// changes it for every user of that object.
        /// </summary>
        [XmlIgnore]
        public Color SmallDefectColor
        {
            get
            {
                return m_RollMapColorsSettings.SmallDefectColor;
            }
            set
            {
                m_RollMapColorsSettings.SmallDefectColor = value;
            }
        }

        [XmlIgnore]
        public Color MediumDefectColor
        {
            get
            {
                return m_RollMapColorsSettings.MediumDefectColor;
            }
            set
            {
                m_RollMapColorsSettings.MediumDefectColor = value;
            }
        }

        [XmlIgnore]
        public Color LargeDefectColor
        {
            get
            {
                return m_RollMapColorsSettings.LargeDefectColor;
            }
            set
            {
                m_RollMapColorsSettings.LargeDefectColor = value;
            }
        }
        [XmlIgnore]
        public Color AcceptedDefectColor
        {
            get
            {
                return m_RollMapColorsSettings.AcceptedDefectColor;
            }
            set
            {
                m_RollMapColorsSettings.AcceptedDefectColor = value;
            }
        }
        [XmlIgnore]
        public Color MeasurementDefectColor { get => m_RollMapColorsSettings.MeasurementDefectColor; set => m_RollMapColorsSettings.MeasurementDefectColor = value; }
        [XmlIgnore]
        public Color DeltaEDefectColor { get => m_RollMapColorsSettings.DeltaEDefectColor; set => m_RollMapColorsSettings.DeltaEDefectColor = value; }
        [XmlIgnore]
        public Color BarcodeDefectColor { get => m_RollMapColorsSettings.BarcodeDefectColor; set => m_RollMapColorsSettings.BarcodeDefectColor = value; }
        [XmlIgnore]
        public Color OCRDefectColor { get => m_RollMapColorsSettings.OCRDefectColor; set => m_RollMapColorsSettings.OCRDefectColor = value; }

        #endregion

        #region IRollMapSettings

        /// <summary>
        /// Raises a change only when the value differs. AssignAs goes through this setter, so an
        /// assignment that changes nothing stays silent.
        /// </summary>
        public bool ShowLength
        {
            get
            {
                return m_showLength;
            }
            set
            {
                if (value != m_showLength)
                {
                    m_showLength = value;
                    NotifyPropertyChange();
                }
            }
        }
        public bool ShowImages
        {
            get
            {
                return m_showImages;
            }
            set
            {
                if (value != m_showImages)
                {
                    m_showImages = value;
                    NotifyPropertyChange();
                }
            }
        }

        /// <summary>
        /// True once Initialize found the colours, roll map and user IO objects. An 'as' cast
        /// yields null for a missing or wrong-typed entry, which keeps this false.
        /// </summary>
        public bool Initialized { get => m_RollMapColorsSettings != null && m_RollMapSettings != null && m_UserIOSettings != null; }
        [XmlIgnore]
        public string RollmapDirection { get => m_RollMapSettings.RollmapDirection; set => m_RollMapSettings.RollmapDirection = value; }
        [XmlIgnore]
        public bool AutoFullScaleEnabledOnStartUp { get => m_RollMapSettings.AutoFullScaleEnabledOnStartUp; set => m_RollMapSettings.AutoFullScaleEnabledOnStartUp = value; }
        [XmlIgnore]
        public int AutoFullScaleMaximumNumberOfDefects { get => m_RollMapSettings.AutoFullScaleMaximumNumberOfDefects; set => m_RollMapSettings.AutoFullScaleMaximumNumberOfDefects = value; }
        [XmlIgnore]
        public double UserPreferredRepeatWidthInScreenPixel { get => m_RollMapSettings.UserPreferredRepeatWidthInScreenPixel; set => m_RollMapSettings.UserPreferredRepeatWidthInScreenPixel = value; }
        [XmlIgnore]
        public int FlushIntervalSeconds { get => m_RollMapSettings.FlushIntervalSeconds; set => m_RollMapSettings.FlushIntervalSeconds = value; }
        [XmlIgnore]
        public bool HideWebDisplacementIndicator { get => m_RollMapSettings.HideWebDisplacementIndicator; set => m_RollMapSettings.HideWebDisplacementIndicator = value; }
        [XmlIgnore]
        public string LaneArrangement { get => m_RollMapSettings.LaneArrangement; set => m_RollMapSettings.LaneArrangement = value; }
        [XmlIgnore]
        public int MinimumUpdateIntervalInMilliseconds { get => m_RollMapSettings.MinimumUpdateIntervalInMilliseconds; set => m_RollMapSettings.MinimumUpdateIntervalInMilliseconds = value; }
        [XmlIgnore]
        public int MinimumVisualDefectSize { get => m_RollMapSettings.MinimumVisualDefectSize; set => m_RollMapSettings.MinimumVisualDefectSize = value; }
        [XmlIgnore]
        public bool IconizeOnInspectionOff { get => m_RollMapSettings.IconizeOnInspectionOff; set => m_RollMapSettings.IconizeOnInspectionOff = value; }
        /// <summary>
        /// The size classification values come from the inspection settings rather than the roll
        /// map settings.
        /// </summary>
        [XmlIgnore]
        public int LargeSizeFactor { get => m_InspectionSettings.LargeSizeFactor; set => m_InspectionSettings.LargeSizeFactor = value; }
        [XmlIgnore]
        public int MediumSizeFactor { get => m_InspectionSettings.MediumSizeFactor; set => m_InspectionSettings.MediumSizeFactor = value; }
        [XmlIgnore]
        public bool UseRelativeDefectSizeClassification { get => m_InspectionSettings.UseRelativeDefectSizeClassification; set => m_InspectionSettings.UseRelativeDefectSizeClassification = value; }
        [XmlIgnore]
        public int MediumSizeAbsoluteMM2 { get => m_InspectionSettings.MediumSizeAbsoluteMM2; set => m_InspectionSettings.MediumSizeAbsoluteMM2 = value; }
        [XmlIgnore]
        public int LargeSizeAbsoluteMM2 { get => m_InspectionSettings.LargeSizeAbsoluteMM2; set => m_InspectionSettings.LargeSizeAbsoluteMM2 = value; }
        /// <summary>
        /// The pixel thresholds are read-only here; only the mm² thresholds can be written through
        /// this object.
        /// </summary>
        public int MediumSizeAbsolutePX => m_InspectionSettings.MediumSizeAbsolutePX;
        public int LargeSizeAbsolutePX => m_InspectionSettings.LargeSizeAbsolutePX;

        #endregion


        #region IUserIOSettings

        /// <summary>
        /// Null by default. XmlSerializer skips writing a member that equals its DefaultValue, and
        /// HandleObsoleteSettings ignores a null value.
        /// </summary>
        [Obsolete("Moved to IUserIOSettings. Use 'SettingsType.UserIO' from SettingsService")]
        [DefaultValue(null)]
        public bool? Metric { get; set; }

        #endregion

        /// <summary>
        /// Ok and Cancel return null, and RequestClose starts with an empty handler, so raising the
        /// event needs no null check.
        /// </summary>
        public ICommand Ok => null;

        public ICommand Cancel => null;

        public event Action RequestClose = () => { return; };

        #region IAssignableSetting

        public void HideChildWindows()
        {
        }

        public void AssignAs(object source, StoreIn storeIn)
        {
            if (storeIn == StoreIn.System)
            {
                // The two flags are copied from any source that implements the visualizing
                // interface, not only from this class.
                if (source is IRollLengthVisualizingSettings rslvs)
                {
                    ShowImages = rslvs.ShowImages;
                    ShowLength = rslvs.ShowLength;
                }

                // Runs even when the source lacks the visualizing interface; only the type test
                // inside decides whether a Metric is carried over.
                HandleObsoleteSettings(source);
            }
        }

        private void HandleObsoleteSettings(object source)
        {
            // Only another instance of this class can carry the obsolete Metric. A non-null value
            // is moved into the user IO settings, so Initialize must have run on this object
            // first.
            if (source is QLinkEditorRollMapSettings other)
            {
                if (other.Metric != null)
                    m_UserIOSettings.Metric = other.Metric.Value;
            }
        }

        #endregion

        /// <summary>
        /// Looks up the four shared settings objects by type. The colour subscription is made only
        /// when Initialized holds, so no colour changes are forwarded without the colours object.
        /// Each call adds another handler with +=, so a second call would raise each colour change
        /// twice.
        /// </summary>
        public void Initialize()
        {
            m_RollMapColorsSettings = ServiceExtensions.Settings[SettingsType.RollMapColors] as IRollMapColorsSettings;
            m_RollMapSettings = ServiceExtensions.Settings[SettingsType.RollMap] as IRollMapSettings;
            m_InspectionSettings = ServiceExtensions.Settings[SettingsType.Inspection] as IInspectionSettings;
            m_UserIOSettings = ServiceExtensions.Settings[SettingsType.UserIO] as IUserIOSettings;

            if (Initialized)
                m_RollMapColorsSettings.PropertyChanged += RollMapColorsSettingsChanged;
        }

        private void RollMapColorsSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            // Re-raises each change under the same name, which is also the name of this class's
            // forwarding property. Changes to other colours, such as MeasurementDefectColor, are
            // not passed on.
            switch (e.PropertyName)
            {
                case nameof(SmallDefectColor):
                case nameof(MediumDefectColor):
                case nameof(LargeDefectColor):
                case nameof(AcceptedDefectColor):
                    NotifyPropertyChange(e.PropertyName);
                    break;
            }
        }
    }
}
