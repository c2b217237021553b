/*
 * Presents roll map, inspection-size, auto-waste and defect-view settings as one flat set of
 * bindable properties. Each property reads and writes the shared settings objects taken from the
 * service registry. The view model also creates the colour and defect-category filter sub-pages
 * and forwards HideChildWindows to them. It subscribes to the roll map, auto-waste and inspection
 * settings and re-raises their change names so that bindings refresh. AutoSave and the sign of
 * FlushIntervalSeconds work together: a positive interval means autosave is on, and turning
 * autosave off negates the interval so its magnitude can be restored later.
 */
using JalbeNix.RollMap;
using JalbeNix.RollMap.UI.Settings.Filter;
using JalbeNix.UI.Settings.Colors;
using JalbeNix.RollMap.UI.Settings;
using JalbeNix.ServiceRegistry;
using System;
using System.ComponentModel;
using TubeContracts.Configuration;
using TubeContracts.MVVM;

namespace JalbeNix.RollMap.UI.Settings
{
    /// <summary>
    /// ViewModel of the RollMapSettingsView
    /// </summary>
    public class RollMapSettingsViewModel : ViewModelBase, IRollMapSettings
    {
        /// <summary>
        /// Taken from the interval's sign at construction and afterwards changed only by the
        /// AutoSave setter; an interval change made elsewhere raises AutoSave but does not update
        /// this field.
        /// </summary>
        private bool m_AutoSave;

        #region Settings
        /// <summary>
        /// These settings are resolved once per instance; the defect-view enhancement settings are
        /// not subscribed to, so outside changes to StoreDefectAreas raise no notification here.
        /// </summary>
        IRollMapSettings m_RollMapSettings = ServiceExtensions.Settings[SettingsType.RollMap] as IRollMapSettings;
        IAutoWasteSettings m_AutoWasteSettings = ServiceExtensions.Settings[SettingsType.AutoWaste] as IAutoWasteSettings;
        IDefectViewEnhancementSettings m_DefectViewEnhancementSettings = ServiceExtensions.Settings[SettingsType.DefectViewEnhancement] as IDefectViewEnhancementSettings;
        IInspectionSettings m_InspectionSettings = ServiceExtensions.Settings[SettingsType.Inspection] as IInspectionSettings;
        #endregion

        #region ctor
        public RollMapSettingsViewModel()
        {
            // add 2 SubSettingsPages
            RollMapColorsViewModel = new RollMapColorsViewModel();
            DefectCategoryFilterViewModel = new DefectCategoryFilterViewModel();
            ((INotifyPropertyChanged)m_RollMapSettings).PropertyChanged += OnRollMapSettingsChanged;
            ((INotifyPropertyChanged)m_AutoWasteSettings).PropertyChanged += OnAutoWasteSettingsChanged;
            ((INotifyPropertyChanged)m_InspectionSettings).PropertyChanged += OnInspectionSettingsChanged;
            // Zero counts as off: an interval of 300 gives true, while 0 or -300 gives false.
            m_AutoSave = FlushIntervalSeconds > 0;
        }

        private void OnInspectionSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null or empty name, which by convention means that all properties changed, is
            // passed on unchanged, so every binding re-reads.
            switch (e.PropertyName)
            {
                case null:
                case "":
                case nameof(LargeSizeAbsoluteMM2):
                case nameof(MediumSizeAbsoluteMM2):
                case nameof(LargeSizeAbsolutePX):
                case nameof(MediumSizeAbsolutePX):
                case nameof(LargeSizeFactor):
                case nameof(MediumSizeFactor):
                case nameof(UseRelativeDefectSizeClassification):
                    NotifyPropertyChange(e.PropertyName);
                    break;
                default: break;
            }
        }

        #endregion
        /// <summary>
        /// This view model has no windows of its own; it only forwards the call to the two
        /// sub-pages.
        /// </summary>
        public override void HideChildWindows()
        {
            RollMapColorsViewModel.HideChildWindows();
            DefectCategoryFilterViewModel.HideChildWindows();
        }

        private void OnAutoWasteSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
                // The cases use nameof on this class's own properties, so they match only while
                // these names equal the auto-waste settings' names; AutoWasteEnabled is read-only
                // here but still refreshes.
                case nameof(ActivationCount):
                case nameof(StoreSamples):
                case nameof(SampleDistance):
                case nameof(AutoWasteEnabled):
                case nameof(AutoWasteMode):
                    NotifyPropertyChange(e.PropertyName);
                    break;
            }
        }

        private void OnRollMapSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change to the stored interval also makes the bound AutoSave and minute views
            // re-read their values.
            if(e.PropertyName == nameof(FlushIntervalSeconds))
            {
                NotifyPropertyChange(nameof(AutoSave));
                NotifyPropertyChange(nameof(FlushIntervalMinutes));
            }

            // Every roll map setting name is re-raised unchanged, including names that this class
            // does not expose.
            NotifyPropertyChange(e.PropertyName);
        }

        #region DataSources
        /// <summary>
        /// These are the display names for the lane choice; LaneArrangement converts between them
        /// and the stored string through explicit casts.
        /// </summary>
        public string[] LaneArrangements
        {
            get { return JalbeNix.RollMap.LaneArrangement.GUINames(); }
        }

        public string[] Directions
        {
            get { return RollDirection.GUINames(); }
        }

        public RollMapColorsViewModel RollMapColorsViewModel { get; private set; }

        public DefectCategoryFilterViewModel DefectCategoryFilterViewModel { get; private set; }
        #endregion


        #region Properties
        public override string Title
        {
            get
            {
                return RollMap.Resources.Translations.SETTINGSWINDOWTITLE;
            }
        }

        public string LaneArrangement
        {
            // The incoming display string is cast to LaneArrangement and stored in its ToString
            // form, while the getter casts the stored string back and returns ToGuiString.
            set { m_RollMapSettings.LaneArrangement = ((LaneArrangement)value).ToString(); }
            get { return ((LaneArrangement)m_RollMapSettings.LaneArrangement).ToGuiString(); }
        }
        public string RollmapDirection
        {
            // This property round-trips the same way as LaneArrangement, using RollDirection in
            // place of LaneArrangement.
            set { m_RollMapSettings.RollmapDirection = ((RollDirection)value).ToString(); }
            get { return ((RollDirection)m_RollMapSettings.RollmapDirection).ToGuiString(); }
        }


        #endregion

        #region IRollMapSettings Members

        /// <summary>
        /// These roll map members read and write the shared settings directly, with no local copy
        /// or equality check; their notifications arrive through OnRollMapSettingsChanged.
        /// </summary>
        public bool AutoFullScaleEnabledOnStartUp
        {
            get { return m_RollMapSettings.AutoFullScaleEnabledOnStartUp; }
            set { m_RollMapSettings.AutoFullScaleEnabledOnStartUp = value; }
        }

        public int AutoFullScaleMaximumNumberOfDefects
        {
            get { return m_RollMapSettings.AutoFullScaleMaximumNumberOfDefects; }
            set { m_RollMapSettings.AutoFullScaleMaximumNumberOfDefects = value; }
        }

        public double UserPreferredRepeatWidthInScreenPixel
        {
            get { return m_RollMapSettings.UserPreferredRepeatWidthInScreenPixel; }
            set { m_RollMapSettings.UserPreferredRepeatWidthInScreenPixel = value; }
        }

        /// <summary>
        /// The incoming value is in seconds; its magnitude is stored, negated while autosave is
        /// off. For example, 300 or -300 with autosave on stores 300, with autosave off -300.
        /// </summary>
        public int FlushIntervalSeconds
        {
            set
            {
                // Writing 0 stores 0 whether autosave is on or off, since -0 is 0.
                int seconds = Math.Abs(value);

                if(AutoSave)
                {
                    m_RollMapSettings.FlushIntervalSeconds = seconds;
                }
                else
                {
                    m_RollMapSettings.FlushIntervalSeconds = -seconds;
                }
            }
            get { return m_RollMapSettings.FlushIntervalSeconds; }
        }

        public int FlushIntervalMinutes
        {
            // Goes through FlushIntervalSeconds, so the stored sign follows the AutoSave state.
            set { FlushIntervalSeconds = value * 60; }
            // Integer division truncates toward zero before the sign is removed: -330 gives -5 and
            // then 5, and 90 gives 1.
            get { return Math.Abs(FlushIntervalSeconds / 60); }
        }

        public bool HideWebDisplacementIndicator
        {
            get { return m_RollMapSettings.HideWebDisplacementIndicator; }
            set { m_RollMapSettings.HideWebDisplacementIndicator = value; }
        }

        public int MinimumUpdateIntervalInMilliseconds
        {
            get { return m_RollMapSettings.MinimumUpdateIntervalInMilliseconds; }
            set { m_RollMapSettings.MinimumUpdateIntervalInMilliseconds = value; }
        }

        public int MinimumVisualDefectSize
        {
            get { return m_RollMapSettings.MinimumVisualDefectSize; }
            set { m_RollMapSettings.MinimumVisualDefectSize = value; }
        }

        public bool IconizeOnInspectionOff
        {
            get { return m_RollMapSettings.IconizeOnInspectionOff; }
            set { m_RollMapSettings.IconizeOnInspectionOff = value; }
        }
        public bool AsyncRollmapWriting
        {
            get { return m_RollMapSettings.AsyncRollmapWriting; }
            set { m_RollMapSettings.AsyncRollmapWriting = value; }
        }

        /// <summary>
        /// The inspection-size members refresh only for the names listed in
        /// OnInspectionSettingsChanged.
        /// </summary>
        public int LargeSizeFactor
        {
            get => m_InspectionSettings.LargeSizeFactor;
            set => m_InspectionSettings.LargeSizeFactor = value;
        }
        public int MediumSizeFactor
        {
            get => m_InspectionSettings.MediumSizeFactor;
            set => m_InspectionSettings.MediumSizeFactor = value;
        }
        public bool UseRelativeDefectSizeClassification
        {
            get => m_InspectionSettings.UseRelativeDefectSizeClassification;
            set => m_InspectionSettings.UseRelativeDefectSizeClassification = value;
        }
        public int MediumSizeAbsoluteMM2 
        {
            get => m_InspectionSettings.MediumSizeAbsoluteMM2;
            set => m_InspectionSettings.MediumSizeAbsoluteMM2 = value;
        }
        public int LargeSizeAbsoluteMM2 
        { 
            get => m_InspectionSettings.LargeSizeAbsoluteMM2;
            set => m_InspectionSettings.LargeSizeAbsoluteMM2 = value;
        }

        /// <summary>
        /// The pixel thresholds are read-only here, but they still refresh through
        /// OnInspectionSettingsChanged.
        /// </summary>
        public int MediumSizeAbsolutePX => m_InspectionSettings.MediumSizeAbsolutePX;
        public int LargeSizeAbsolutePX => m_InspectionSettings.LargeSizeAbsolutePX;

        public bool UseDynamicRollMap
        {
            get { return m_RollMapSettings.UseDynamicRollMap; }
            set { m_RollMapSettings.UseDynamicRollMap = value; }
        }

        public bool ShowCameraErrors
        {
            get { return m_RollMapSettings.ShowCameraErrors; }
            set { m_RollMapSettings.ShowCameraErrors = value; }
        }

        public bool ShowFeaturesOnDefectLanes
        {
            get { return m_RollMapSettings.ShowFeaturesOnDefectLanes; }
            set { m_RollMapSettings.ShowFeaturesOnDefectLanes = value; }
        }
        #endregion

        #region IAutoWasteActivation
        /// <summary>
        /// This is read-only in this view model; enabling auto-waste happens elsewhere.
        /// </summary>
        public bool AutoWasteEnabled => m_AutoWasteSettings.AutoWasteEnabled;

        public AutoWasteMode AutoWasteMode
        {
            get => m_AutoWasteSettings.AutoWasteMode;
            set => m_AutoWasteSettings.AutoWasteMode = value;
        }
        public int ActivationCount
        {
            get => m_AutoWasteSettings.ActivationCount;
            set => m_AutoWasteSettings.ActivationCount = value;
        }
        public bool StoreSamples
        {
            get => m_AutoWasteSettings.StoreSamples;
            set => m_AutoWasteSettings.StoreSamples = value;
        }
        public int SampleDistance
        {
            get => m_AutoWasteSettings.SampleDistance;
            set => m_AutoWasteSettings.SampleDistance = value;
        }
        #endregion
        /// <summary>
        /// This member is not covered by any subscription, so only writes made through this view
        /// model are reflected, and they raise no PropertyChanged from here.
        /// </summary>
        public bool StoreDefectAreas
        {
            get => m_DefectViewEnhancementSettings.StoreDefectAreas;
            set => m_DefectViewEnhancementSettings.StoreDefectAreas = value;
        }

        public bool AutoSave 
        {
            get => m_AutoSave; 
            set 
            {
                // A trace: -300 becomes 300. The -1 marker becomes 1, which is below 6, so it is
                // stored as 0; autosave is then on with an interval of 0, and a newly constructed
                // view model reads AutoSave as false.
                if(value)
                {
                    // if previously the save operations where disabled, we set a negative FlushIntervalSeconds
                    // when the operation is reenabled, we need to create a new positive FlushIntervalSeconds
                    var intevall = Math.Abs(m_RollMapSettings.FlushIntervalSeconds);

                    //we do not allow an intervall smaller than 6 seconds
                    if(intevall < 6)
                    {
                        intevall = 0;
                    }
                    m_RollMapSettings.FlushIntervalSeconds = intevall;
                }
                else
                {
                    // if the operations are disabled, the value of seconds is negative (-value) so it can be restored later on
                    m_RollMapSettings.FlushIntervalSeconds = -Math.Abs(m_RollMapSettings.FlushIntervalSeconds);

                    // however - if it is zero - we cannot set it to a negative value - so we set it a -1 (which is not possible
                    // by the UI directly (since it is not a valid number for say a combobox item )
                    if (m_RollMapSettings.FlushIntervalSeconds == 0)
                    {
                        m_RollMapSettings.FlushIntervalSeconds = -1;
                    }
                }
                // The field is updated only after the interval has been written, so any
                // FlushIntervalSeconds notification raised during that write still reports the old
                // AutoSave; the explicit notification below reports the new value.
                m_AutoSave = value;
                NotifyPropertyChange(nameof(AutoSave));
            }
        }

        /// <summary>
        /// This is a plain pass-through to the roll map settings, and it refreshes through
        /// OnRollMapSettingsChanged.
        /// </summary>
        public bool ShowBookmarkInfo
        {
            get { return m_RollMapSettings.ShowBookmarkInfo; }
            set { m_RollMapSettings.ShowBookmarkInfo = value; }
        }
    }
}
