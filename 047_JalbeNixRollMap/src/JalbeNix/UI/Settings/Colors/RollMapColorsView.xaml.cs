/*
 * Provides the colour settings page for the roll map. The view shows a translated title. The view
 * model exposes each defect category's colour as a property that reads and writes straight through
 * to a shared settings object taken from the service registry. When that object reports a change
 * to one of these colours, the view model raises the same property name, so bindings refresh both
 * after edits made through these properties and after the restore-defaults command.
 */
using System.ComponentModel;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using TubeContracts.Configuration;
using TubeContracts.MVVM;
using TubeContracts.Pattern;
using TubeWpfControls;
using TubeWpfControls.Commands;
using Rm = JalbeNix.RollMap;
using ServiceSettings = JalbeNix.ServiceRegistry.ServiceExtensions;
using System.Windows.Media; // For the Color type

namespace JalbeNix.UI.Settings.Colors
{
    /// <summary>
    /// Interaction logic for RollMapColorsView.xaml
    /// </summary>
    public partial class RollMapColorsView : NotifyingUserControl, IViewBase
    {
        public RollMapColorsView()
        {
            InitializeComponent();
        }

        public virtual string Title
        {
            get
            {
                // If DataContext is not a view model, the title falls back to the translated
                // resource, so the page still has a caption before binding.
                var vm = DataContext as IViewModelBase;
                return vm == null
                    ? Rm.Resources.Translations.COLORSSETTINGSTITLE
                    : vm.Title; /* Title model already calls to resource*/
            }
        }
    }

    public class RollMapColorsViewModel : NotifyPropertyChanged, IViewModelBase, IHideChildWindows
    {
        public ICommand Ok
        {
            get { return null; }
        }

        public ICommand Cancel
        {
            get { return null; }
        }

        public string Title
        {
            get
            {
                return Rm.Resources.Translations.COLORSSETTINGSTITLE;
            }
        }

        public ActionCommand CommandRestoreColors { get; private set; }

        /// <summary>
        /// Starting with an empty handler lets the event be raised without a null check.
        /// </summary>
        public event System.Action RequestClose = (() => { });
        /// <summary>
        /// Field initializers run before the constructor body, so the settings object already
        /// exists when the constructor subscribes to it. If the registry entry is not an
        /// IRollMapColorsSettings, the cast gives null and the subscription throws.
        /// </summary>
        private IRollMapColorsSettings m_RollMapColorsSettings = ServiceSettings.Settings[SettingsType.RollMapColors] as IRollMapColorsSettings;

        public RollMapColorsViewModel()
        {
            // The command parameter is ignored, and every use resets all colours on the shared
            // settings object at once.
            CommandRestoreColors = new ActionCommand(p =>
            {
                m_RollMapColorsSettings.RestoreToDefaults();
            });

            m_RollMapColorsSettings.PropertyChanged += RollMapColorsSettingsChanged;
        }

        public void HideChildWindows()
        {
        }

        private void RollMapColorsSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these eight names are forwarded; any other setting change is ignored. Each case
            // string matches a property below, so a binding to that property re-reads its getter.
            switch (e.PropertyName)
            {
                case "SmallDefectColor":
                case "MediumDefectColor":
                case "LargeDefectColor":
                case "AcceptedDefectColor":
                case "BarcodeDefectColor":
                case "OCRDefectColor":
                case "DeltaEDefectColor":
                case "MeasurementDefectColor":
                    NotifyPropertyChange(e.PropertyName);
                    break;
            }
        }

        /// <summary>
        /// The setter raises no notification itself. The change notice comes back through the
        /// settings object's PropertyChanged and the handler above.
        /// </summary>
        public Color SmallDefectColor
        {
            get => m_RollMapColorsSettings.SmallDefectColor;
            set => m_RollMapColorsSettings.SmallDefectColor = value;
        }

        public Color MediumDefectColor
        {
            get => m_RollMapColorsSettings.MediumDefectColor;
            set => m_RollMapColorsSettings.MediumDefectColor = value;
        }

        public Color LargeDefectColor
        {
            get => m_RollMapColorsSettings.LargeDefectColor;
            set => m_RollMapColorsSettings.LargeDefectColor = value;
        }

        public Color AcceptedDefectColor
        {
            get => m_RollMapColorsSettings.AcceptedDefectColor;
            set => m_RollMapColorsSettings.AcceptedDefectColor = value;
        }

        public Color OCRDefectColor
        {
            get => m_RollMapColorsSettings.OCRDefectColor;
            set => m_RollMapColorsSettings.OCRDefectColor = value;
        }
        public Color BarcodeDefectColor
        {
            get => m_RollMapColorsSettings.BarcodeDefectColor;
            set => m_RollMapColorsSettings.BarcodeDefectColor = value;
        }
        public Color DeltaEDefectColor
        {
            get => m_RollMapColorsSettings.DeltaEDefectColor;
            set => m_RollMapColorsSettings.DeltaEDefectColor = value;
        }
        public Color MeasurementDefectColor
        {
            get => m_RollMapColorsSettings.MeasurementDefectColor;
            set => m_RollMapColorsSettings.MeasurementDefectColor = value;
        }
        /// <summary>
        /// The settings window is never requested as topmost.
        /// </summary>
        public bool Topmost => false;
    }
}
