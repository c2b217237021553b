using System;
using System.Windows;
using System.Windows.Input;
using JalbeNix.DefectQueue.Resources;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.MVVM;
using TubeContracts.Pattern;
using TubeResources;
using ICommand = System.Windows.Input.ICommand;

namespace JalbeNix.DefectQueue.Settings
{
    /// <summary>
    ///   The view model for the DefectQueue.
    /// </summary>
    public class DefectQueueSettingsViewModel : NotifyPropertyChanged, IViewModelBase, IHideChildWindows
    {
        #region Events

        /// <summary>
        ///   Occurs when [request close].
        /// </summary>
        public event Action RequestClose = () => { };

        #endregion

        #region Member variables

        /// <summary>
        /// Holds the last value from the waste service. It starts at 0 and is not written to any
        /// settings object.
        /// </summary>
        private int m_MeasuredThreshold;
        private IIOControlSettings m_IOControlSettings;
        private IWasteRemovalDetection m_WasteService;
        private IFlashOffDetectionSettings m_FlashOffSettings;
        private IPlacementSettings m_PlacementSettings;
        private IScanModeInspectionSetting m_scanModeSettings;
        private IDefectQueueSettings m_defectQueueSettings;

        #endregion

        #region Construction

        /// <summary>
        ///   Initializes a new instance of the <see cref="DefectQueueSettingsViewModel" /> class.
        /// </summary>
        public DefectQueueSettingsViewModel()
        {
            // Each lookup must resolve to the expected type. All six are used directly below,
            // so a missing registration throws here.
            m_IOControlSettings = ServiceExtensions.Settings[SettingsType.IOControl] as IIOControlSettings;
            m_WasteService = ServiceExtensions.Services[ServiceType.WasteRemovalDetection] as IWasteRemovalDetection;
            m_FlashOffSettings = ServiceExtensions.Settings[SettingsType.FlashOffDetection] as IFlashOffDetectionSettings;
            m_PlacementSettings = ServiceExtensions.Settings[SettingsType.Placement] as IPlacementSettings;
            m_scanModeSettings = ServiceExtensions.Settings[SettingsType.ScanModeInspection] as IScanModeInspectionSetting;
            m_defectQueueSettings = ServiceExtensions.Settings[SettingsType.DefectQueue] as IDefectQueueSettings;

            // Measurements are only received while a rewind handling is set.
            // OnIOControlSettingsChanged adds or removes this handler when RewindHandling changes
            // later.
            if (m_IOControlSettings.RewindHandling != RewindHandling.None)
            {
                m_WasteService.OnWasteThresholdMeasurement += OnWasteThresholdMeasurement;
            }

            // Changes made elsewhere are re-raised under the settings' own property name. A
            // binding refreshes only where a view model property is named exactly like the
            // settings property.
            m_IOControlSettings.PropertyChanged += OnIOControlSettingsChanged;
            m_PlacementSettings.PropertyChanged += PlacementSettingsChanged;
            m_FlashOffSettings.PropertyChanged += OnFlashOffSettingsChanged;
            m_defectQueueSettings.PropertyChanged += OnDefectQueueSettingsChanged;
            m_scanModeSettings.PropertyChanged += OnScanModeSettingsChanged;

            // WasteDetectionEnabled only reads through to the service, so its binding needs this
            // notification to see a change.
            m_WasteService.EnabledChanged += p => NotifyPropertyChange("WasteDetectionEnabled");
        }

        private void OnDefectQueueSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            NotifyPropertyChange(e.PropertyName);
        }

        private void OnFlashOffSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            NotifyPropertyChange(e.PropertyName);
        }

        private void PlacementSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            NotifyPropertyChange(e.PropertyName);
            if (e.PropertyName == "CameraToTarget")
            {
                NotifyPropertyChange("CurrentCameraToTarget");
            }
        }

        private void OnScanModeSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PlacementOffset_mm")
            {
                NotifyPropertyChange("CurrentCameraToTarget");
            }
        }
        #endregion
        
        #region Properties

        /// <summary>
        ///   Gets the title.
        /// </summary>
        /// <value> The title. </value>
        public string Title
        {
            get { return "SETTINGSVIEWTITLE"; }
        }

        /// <summary>
        ///   Gets a value indicating whether this view is topmost.
        /// </summary>
        /// <value> <c>true</c> if topmost; otherwise, <c>false</c> . </value>
        public bool Topmost
        {
            get { return true; }
        }

        /// <summary>
        ///   Gets or sets the range of the camera view.
        /// </summary>
        /// <value> The range of the visible web. </value>
        public double VisibleWebRange
        {
            // Like most properties here, this holds no state of its own. Each set writes straight
            // into the shared settings object, and with UpdateSourceTrigger=PropertyChanged the
            // value applies as it is typed.
            get { return m_defectQueueSettings.VisibleWebRange; }
            set { m_defectQueueSettings.VisibleWebRange = value; }
        }

        /// <summary>
        ///   Gets or sets a value indicating the flow direction.
        /// </summary>
        /// <value> The flow direction. </value>
        public FlowDirections FlowDirection
        {
            get { return m_defectQueueSettings.FlowDirection; }
            set { m_defectQueueSettings.FlowDirection = value; }
        }

        /// <summary>
        ///   Gets or sets a value indicating which queue should be used.
        /// </summary>
        /// <value> The defect queue. </value>
        public UsedDefectQueue UsedQueue
        {
            get { return m_defectQueueSettings.UsedQueue; }
            set { m_defectQueueSettings.UsedQueue = value; }
        }

        /// <summary>
        ///   Gets or sets a value indicating whether to show the queue.
        /// </summary>
        /// <value> <c>true</c> if this instance defect queue is shown; otherwise, <c>false</c> . </value>
        public bool Show
        {
            get { return m_defectQueueSettings.Show; }
            set { m_defectQueueSettings.Show = value; }
        }

        /// <summary>
        ///   Gets or sets a value indicating whether to show the defect on target.
        /// </summary>
        /// <value> <c>true</c> if [show defect on target]; otherwise, <c>false</c> . </value>
        public bool ShowDefectOnTarget
        {
            get { return m_defectQueueSettings.ShowDefectOnTarget; }
            set { m_defectQueueSettings.ShowDefectOnTarget = value; }
        }

        /// <summary>
        ///   Gets or sets a value indicating whether to show the next defect to be placed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show next defect to be placed]; otherwise, <c>false</c> .
        /// </value>
        public bool ShowNextDefectToBePlaced
        {
            get { return m_defectQueueSettings.ShowNextDefectToBePlaced; }
            set { m_defectQueueSettings.ShowNextDefectToBePlaced = value; }
        }

        /// <summary>
        ///   Gets or sets the camera to target.
        /// </summary>
        /// <value> The camera to target. </value>
        public int CameraToTarget
        {
            get { return m_PlacementSettings.CameraToTarget; }
            set { m_PlacementSettings.CameraToTarget = value; }
        }

        /// <summary>
        ///   Gets or sets the camera to the defect.
        /// </summary>
        /// <value> The camera to defect. </value>
        public int CameraToDefect
        {
            get { return m_PlacementSettings.CameraToDefect; }
            set { m_PlacementSettings.CameraToDefect = value; }
        }

        /// <summary>
        ///   Gets a value indicating whether [waste detection enabled].
        /// </summary>
        /// <value> <c>true</c> if [waste detection enabled]; otherwise, <c>false</c> . </value>
        public bool WasteDetectionEnabled
        {
            get { return m_WasteService.Enabled; }
        }

        /// <summary>
        ///   The current distance between camera and target. The camera have moved by the value of the placement offset.
        /// </summary>
        public double CurrentCameraToTarget
        {
            // This value is derived, not stored. For example, CameraToTarget 1200 plus
            // PlacementOffset_mm 35 shows as 1235, which the view labels mm.
            get { return m_PlacementSettings.CameraToTarget + m_scanModeSettings.PlacementOffset_mm; }
        }

        /// <summary>
        ///   Gets or sets the start count for reinspection before the next defect.
        /// </summary>
        /// <value> The start reinspection before defect. </value>
        public int StartReinspectionBeforeDefect_repeats
        {
            get { return m_PlacementSettings.StartReinspectionBeforeDefect_repeats; }
            set { m_PlacementSettings.StartReinspectionBeforeDefect_repeats = value; }
        }

        /// <summary>
        ///   Gets a value indicating whether pharma control option is available.
        /// </summary>
        /// <value> <c>true</c> if pharma mode; otherwise, <c>false</c> . </value>
        public bool PharmaMode
        {
            // This is true only for PHARMA. The view binds it through BoolToVisibility, so false
            // collapses the pharma options.
            get { return m_IOControlSettings.RewindHandling == RewindHandling.Pharma; }
        }

        /// <summary>
        ///   Gets a value indicating whether TB control option is available.
        /// </summary>
        /// <value> <c>true</c> if rewind reverse; otherwise, <c>false</c> . </value>
        public bool RewindReverse
        {
            get { return m_IOControlSettings.RewindHandling == RewindHandling.RewindReverse; }
        }

        /// <summary>
        ///   Gets or sets the value for the measured threshold.
        /// </summary>
        /// <value> The measured threshold. </value>
        public int MeasuredThreshold
        {
            get { return m_MeasuredThreshold; }
            set
            {
                // The equality check keeps repeated identical measurements from raising change
                // notifications.
                if (m_MeasuredThreshold != value)
                {
                    m_MeasuredThreshold = value;
                    NotifyPropertyChange("MeasuredThreshold");
                }
            }
        }

        /// <summary>
        ///   Gets or sets the black threshold.
        /// </summary>
        /// <value> The black threshold. </value>
        public int BlackThreshold
        {
            // This is written to the flash-off settings. The read-only value beside it in the view
            // comes from MeasuredThreshold instead.
            get { return m_FlashOffSettings.BlackThreshold; }
            set { m_FlashOffSettings.BlackThreshold = value; }
        }

        #region PharmaSettings

        /// <summary>
        ///   Gets or sets a value indicating whether the pharma interface should stop the web at first defect.
        /// </summary>
        /// <value> <c>true</c> if [pharma stop inspection at first defect]; otherwise, <c>false</c> . </value>
        public bool PharmaStopInspectionAtFirstDefect
        {
            get { return m_PlacementSettings.PharmaStopInspectionAtFirstDefect; }
            set { m_PlacementSettings.PharmaStopInspectionAtFirstDefect = value; }
        }

        /// <summary>
        ///   Gets or sets a value indicating whether the pharma interface should slow down inspection at the first defect.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [pharma slow down at first defect]; otherwise, <c>false</c> .
        /// </value>
        public bool PharmaSlowDownAtFirstDefect
        {
            get { return m_PlacementSettings.PharmaSlowDownAtFirstDefect; }
            set { m_PlacementSettings.PharmaSlowDownAtFirstDefect = value; }
        }

        /// <summary>
        ///   Gets or sets a value indicating whether the pharma interface should accelerate on reverse.
        /// </summary>
        /// <value> <c>true</c> if [pharma accelerate on reverse]; otherwise, <c>false</c> . </value>
        public bool PharmaAccelerateOnReverse
        {
            get { return m_PlacementSettings.PharmaAccelerateOnReverse; }
            set { m_PlacementSettings.PharmaAccelerateOnReverse = value; }
        }

        #endregion

        /// <summary>
        ///   Gets or sets the visible web range before camera.
        /// </summary>
        /// <value> The visible web range before camera. </value>
        public double VisibleWebRangeBeforeCamera
        {
            get { return m_defectQueueSettings.VisibleWebRangeBeforeCamera; }
            set { m_defectQueueSettings.VisibleWebRangeBeforeCamera = value; }
        }

        /// <summary>
        ///   Gets or sets a value indicating whether a new stop signal is placed after re-start from machine stop. Otherwise, a stop signal is placed at every machine stop
        ///   as long as there exists a connected stop signal
        /// </summary>
        /// <value> <c>true</c> if [new stop signal only after machine stop] [the specified value]; otherwise, <c>false</c> . </value>
        public bool NewStopSignalOnlyAfterMachineStop
        {
            get { return m_PlacementSettings.NewStopSignalOnlyAfterMachineStop; }
            set { m_PlacementSettings.NewStopSignalOnlyAfterMachineStop = value; }
        }

        /// <summary>
        ///   Gets the Ok command.
        /// </summary>
        /// <value> The Ok command. </value>
        public ICommand Ok
        {
            get { return null; }
        }

        /// <summary>
        ///   Gets the Cancel command.
        /// </summary>
        /// <value> The Cancel command. </value>
        public ICommand Cancel
        {
            get { return null; }
        }

        #endregion

        #region IHideChildWindows Members

        /// <summary>
        ///   Hides the child windows.
        /// </summary>
        public void HideChildWindows()
        {
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Keeps the measurement subscription and the derived flags in line with the IO control
        /// settings.
        /// </summary>
        private void OnIOControlSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "RewindHandling":
                    // The subscription follows RewindHandling: it is added for any value other
                    // than NONE and removed for NONE.
                    if (m_IOControlSettings.RewindHandling != RewindHandling.None)
                    {
                        m_WasteService.OnWasteThresholdMeasurement += OnWasteThresholdMeasurement;
                    }
                    else
                    {
                        m_WasteService.OnWasteThresholdMeasurement -= OnWasteThresholdMeasurement;
                    }
                    // PharmaMode and RewindReverse are computed from RewindHandling, so they are
                    // re-raised with it.
                    NotifyPropertyChange("PharmaMode");
                    NotifyPropertyChange("RewindReverse");
                    NotifyPropertyChange("CameraToTarget");
                    NotifyPropertyChange("CameraToDefect");
                    break;
                // A change to either distance re-raises both, so both fields refresh together.
                case "CameraToTarget":
                case "CameraToDefect":
                    NotifyPropertyChange("CameraToTarget");
                    NotifyPropertyChange("CameraToDefect");
                    break;
            }
        }

        private void OnWasteThresholdMeasurement(int value)
        {
            // Goes through the setter so the view is notified only when the value actually
            // changes.
            MeasuredThreshold = value;
        }

        #endregion
    }
}
