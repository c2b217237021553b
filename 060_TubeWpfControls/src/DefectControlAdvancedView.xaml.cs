/*
 * Settings window for defect signal outputs and roll-counter filters that binds to itself. Each
 * bindable property reads and writes straight through to the IO control or roll counter settings
 * objects, which are looked up from the service registry on every access. A change notification is
 * raised only when the value differs. The constructor hides grid rows for features the license
 * lacks. RefreshValues re-raises every notification on creation and on each activation, so the
 * controls pick up values changed elsewhere. Closing only hides the window, so the same instance
 * can be shown again.
 */
namespace TubeWpfControls
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;

    using JalbeNix.ServiceRegistry;

    using TubeContracts.Configuration;
    using TubeContracts.Enums;
    using TubeContracts.Infrastructure;
    using TubeWpfControls.Commands;

    /// <summary>
    /// Interaction logic for DefectControlAdvanced.xaml
    /// </summary>
    public partial class DefectControlAdvancedView : CleanWindow
    {
        #region Dependency properties

        /// <summary>
        /// Defaults to true until RefreshValues copies OutputSignalsEnabled into it; nothing in
        /// this class writes the value back to the settings.
        /// </summary>
        public static readonly DependencyProperty ActivateSignalOutputProperty = DependencyProperty.Register(
            "ActivateSignalOutput",
            typeof(bool),
            typeof(DefectControlAdvancedView),
            new PropertyMetadata(true));
        #endregion

        #region Public Properties

        public bool ActivateSignalOutput
        {
            get
            {
                return (bool)this.GetValue(ActivateSignalOutputProperty);
            }

            set
            {
                this.SetValue(ActivateSignalOutputProperty, value);
            }
        }

        /// <summary>
        /// Fixed list of sizes taken from LaneDefectSizeExtensions, exposed as a bindable source
        /// list.
        /// </summary>
        public LaneDefectSize[] FilteredNone => LaneDefectSizeExtensions.SizesWithoutNone;

        /// <summary>
        /// Hides instead of closing, matching OnClosing, so the instance stays usable.
        /// </summary>
        public ActionCommand CommandHide { get; private set; }

        public LaneDefectSize InspectionSignalDefectSize
        {
            get
            {
                return m_IOControlSettings.InspectionDefectSize;
            }

            // Writes directly into the shared IO control settings object and notifies only when
            // the stored value actually changes. The IO properties below follow the same pattern,
            // with no separate apply step in this class.
            set
            {
                if (m_IOControlSettings.InspectionDefectSize != value)
                {
                    m_IOControlSettings.InspectionDefectSize = value;
                    this.NotifyPropertyChange("InspectionSignalDefectSize");
                }
            }
        }

        public bool DistanceMonitoringSignal
        {
            get
            {
                return m_IOControlSettings.DistanceMonitoring;
            }

            set
            {
                if (m_IOControlSettings.DistanceMonitoring != value)
                {
                    m_IOControlSettings.DistanceMonitoring = value;
                    this.NotifyPropertyChange("DistanceMonitoringSignal");
                }
            }
        }

        public bool Barcode
        {
            get
            {
                return m_IOControlSettings.Barcode;
            }

            set
            {
                if (m_IOControlSettings.Barcode != value)
                {
                    m_IOControlSettings.Barcode = value;
                    this.NotifyPropertyChange("Barcode");
                }
            }
        }

        public bool DeltaE
        {
            get
            {
                return m_IOControlSettings.DeltaE;
            }

            set
            {
                if (m_IOControlSettings.DeltaE != value)
                {
                    m_IOControlSettings.DeltaE = value;
                    this.NotifyPropertyChange("DeltaE");
                }
            }
        }

        public bool Numbering
        {
            get
            {
                return m_IOControlSettings.Numbering;
            }

            set
            {
                if (m_IOControlSettings.Numbering != value)
                {
                    m_IOControlSettings.Numbering = value;
                    this.NotifyPropertyChange("Numbering");
                }
            }
        }

        public bool QLinkDefectSignal
        {
            get
            {
                return m_IOControlSettings.QLinkDefect;
            }

            set
            {
                if (m_IOControlSettings.QLinkDefect != value)
                {
                    m_IOControlSettings.QLinkDefect = value;
                    this.NotifyPropertyChange("QLinkDefectSignal");
                }
            }
        }

        public bool QLinkWasteSignal
        {
            get
            {
                return m_IOControlSettings.QLinkWaste;
            }

            set
            {
                if (m_IOControlSettings.QLinkWaste != value)
                {
                    m_IOControlSettings.QLinkWaste = value;
                    this.NotifyPropertyChange("QLinkWasteSignal");
                }
            }
        }

        /// <summary>
        /// Uses the same write-through pattern, but backed by the roll counter settings; its
        /// TubeScanCounterFilter value is exposed under the name InspectionCountSize.
        /// </summary>
        public LaneDefectSize InspectionCountSize
        {
            get
            {
                return m_RollCounterSettings.TubeScanCounterFilter;
            }

            set
            {
                if (m_RollCounterSettings.TubeScanCounterFilter != value)
                {
                    m_RollCounterSettings.TubeScanCounterFilter = value;
                    this.NotifyPropertyChange("InspectionCountSize");
                }
            }
        }

        public bool CountMeasurementAsDefect
        {
            get
            {
                return m_RollCounterSettings.CountMeasurementAsDefect;
            }

            set
            {
                if (m_RollCounterSettings.CountMeasurementAsDefect != value)
                {
                    m_RollCounterSettings.CountMeasurementAsDefect = value;
                    this.NotifyPropertyChange("CountMeasurementAsDefect");
                }
            }
        }

        public bool CountDeltaEAsDefect
        {
            get
            {
                return m_RollCounterSettings.CountDeltaEAsDefect;
            }

            set
            {
                if (m_RollCounterSettings.CountDeltaEAsDefect != value)
                {
                    m_RollCounterSettings.CountDeltaEAsDefect = value;
                    this.NotifyPropertyChange("CountDeltaEAsDefect");
                }
            }
        }

        public bool CountBarcodeAsDefect
        {
            get
            {
                return m_RollCounterSettings.CountBarcodeAsDefect;
            }

            set
            {
                if (m_RollCounterSettings.CountBarcodeAsDefect != value)
                {
                    m_RollCounterSettings.CountBarcodeAsDefect = value;
                    this.NotifyPropertyChange("CountBarcodeAsDefect");
                }
            }
        }

        public bool CountNumberingAsDefect
        {
            get
            {
                return m_RollCounterSettings.CountNumberingAsDefect;
            }

            set
            {
                if (m_RollCounterSettings.CountNumberingAsDefect != value)
                {
                    m_RollCounterSettings.CountNumberingAsDefect = value;
                    this.NotifyPropertyChange("CountNumberingAsDefect");
                }
            }
        }
        #endregion

        #region Constructors and Destructors

        public DefectControlAdvancedView()
        {
            this.CommandHide = new ActionCommand(
                p =>
                    {
                        this.Hide();
                    });
            // Set before InitializeComponent so the bindings created from XAML resolve against
            // this window's own properties.
            this.DataContext = this;
            this.InitializeComponent();
            // Without a license service every row stays visible, because the checks below only
            // shrink rows.
            if (m_LicenseService != null)
            {
                // A zero-height row collapses its controls without removing them from the grid.
                GridLength zeroHeight = new GridLength(0);
                // Both QLink rows show only on a QLink rewinder.
                if (!m_LicenseService.IsQLinkRewinder())
                {
                    this.QLinkDefectRow.Height = zeroHeight;
                    this.QLinkWasteRow.Height = zeroHeight;
                }

                // Each optional feature row stays visible if its license feature is enabled or the
                // machine is a QLink rewinder, and is hidden only when both are false. Example: an
                // unlicensed Barcode feature on a non-rewinder hides BarcodeRow, while the same
                // license on a rewinder keeps it.
                if (!m_LicenseService.IsLicenseFeatureEnabled(Brilato.Licensing.Licenses.DISTANCE_MONITORING)
                    && !m_LicenseService.IsQLinkRewinder())
                {
                    this.DistanceMonitoringRow.Height = zeroHeight;
                }

                if (!m_LicenseService.IsLicenseFeatureEnabled(Brilato.Licensing.Licenses.Barcode)
                    && !m_LicenseService.IsQLinkRewinder())
                {
                    this.BarcodeRow.Height = zeroHeight;
                }

                if (!m_LicenseService.IsLicenseFeatureEnabled(Brilato.Licensing.Licenses.DeltaE)
                    && !m_LicenseService.IsQLinkRewinder())
                {
                    this.DeltaERow.Height = zeroHeight;
                }

                if (!m_LicenseService.IsLicenseFeatureEnabled(Brilato.Licensing.Licenses.NumberRecognition)
                    && !m_LicenseService.IsQLinkRewinder())
                {
                    this.NumberingRow.Height = zeroHeight;
                }
            }

            this.Separator.Visibility = Visibility.Collapsed;
            // Refreshes the bound values each time the window becomes active, including after it
            // is hidden and shown again.
            this.Activated += this.DefectControlAdvancedView_Activated;

            // Topmost is always on without a debugger; with a debugger attached, it is on only
            // when the Topmost command-line argument is set.
            this.Topmost = !Debugger.IsAttached || AuxiliaryFunctions.CommandLineParser.Arguments.Instance["Topmost"]
                               .IsSet;
            // Pushes the initial values once the bindings exist, which is after
            // InitializeComponent.
            this.RefreshValues();
        }

        #endregion

        #region Methods

        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancels every close request, including one from the title bar, and hides instead, so
            // the instance survives for reuse.
            e.Cancel = true;
            this.Hide();
        }

        private void DefectControlAdvancedView_Activated(object sender, EventArgs e)
        {
            this.RefreshValues();
        }

        /// <summary>
        /// The properties read through to the settings objects, so raising PropertyChanged for each
        /// name makes the bindings re-read the current values. A property added above must also be
        /// listed here, or it shows stale values after reactivation.
        /// </summary>
        private void RefreshValues()
        {
            this.ActivateSignalOutput = m_IOControlSettings.OutputSignalsEnabled;
            this.NotifyPropertyChange("InspectionSignalDefectSize");
            this.NotifyPropertyChange("DistanceMonitoringSignal");
            this.NotifyPropertyChange("QLinkDefectSignal");
            this.NotifyPropertyChange("QLinkWasteSignal");
            this.NotifyPropertyChange("InspectionCountSize");
            this.NotifyPropertyChange("Numbering");
            this.NotifyPropertyChange("DeltaE");
            this.NotifyPropertyChange("Barcode");
            this.NotifyPropertyChange("CountMeasurementAsDefect");
            this.NotifyPropertyChange("CountNumberingAsDefect");
            this.NotifyPropertyChange("CountDeltaEAsDefect");
            this.NotifyPropertyChange("CountBarcodeAsDefect");
        }
        #endregion

        #region Properties

        /// <summary>
        /// Looked up on each access, so the view works on whatever settings instance the registry
        /// holds now; the as cast yields null if the entry has another type.
        /// </summary>
        private IIOControlSettings m_IOControlSettings => ServiceExtensions.Settings[SettingsType.IOControl] as IIOControlSettings;

        private IRollCounterSettings m_RollCounterSettings
            => ServiceExtensions.Settings[SettingsType.RollCounter] as IRollCounterSettings;

        /// <summary>
        /// Used only by the constructor to decide which rows to hide.
        /// </summary>
        private Brilato.Licensing.ILicenseService m_LicenseService
            => ServiceExtensions.Services[ServiceType.License] as Brilato.Licensing.ILicenseService;

        #endregion
    }
}
