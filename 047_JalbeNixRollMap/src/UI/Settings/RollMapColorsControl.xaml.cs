/*
 * A colour-settings control that binds to itself and exposes the eight roll map colours as
 * pass-through properties over the shared colour settings. Setting a property writes the setting.
 * The settings' change event then comes back through RollMapColorsSettingsChanged, which re-raises
 * the same name so the bindings refresh. The restore command resets the settings to their
 * defaults, and the pickers update through those same events. In the designer, or when the
 * DataContext is already an IQLinkEditorRollMapSettings, none of this wiring happens.
 */
using JalbeNix.ServiceRegistry;
using System.Windows;
using System.Windows.Media;
using TubeContracts.Configuration;
using TubeWpfControls;
using TubeWpfControls.Commands;
using TubeWpfControls.Extensions;

namespace JalbeNix.RollMap.UI.Settings
{
    /// <summary>
    /// Interaction logic for RollMapColorsControl.xaml
    /// </summary>
    public partial class RollMapColorsControl : NotifyingUserControl
    {
        /// <summary>
        /// Stays null unless the constructor's wiring branch runs.
        /// </summary>
        public ActionCommand CommandRestoreColors { get; private set; }

        #region Settings 
        IRollMapColorsSettings m_RollMapColorsSettings = ServiceExtensions.Settings[SettingsType.RollMapColors] as IRollMapColorsSettings;
        #endregion



        #region Constructors

        public RollMapColorsControl()
        {
            InitializeComponent();

            // The check runs right after InitializeComponent, so it sees only a DataContext that
            // is in place at that point.
            if (!this.InVisualStudio() && !(this.DataContext is IQLinkEditorRollMapSettings))
            {
                DataContext = this;

                // Restoring does not touch this control's properties; the pickers refresh through
                // the settings' change events that the restore causes.
                CommandRestoreColors = new ActionCommand((p) => { m_RollMapColorsSettings.RestoreToDefaults(); });

                ((System.ComponentModel.INotifyPropertyChanged)m_RollMapColorsSettings).PropertyChanged += RollMapColorsSettingsChanged;                
            }

         }
        #endregion

        /// <summary>
        /// The size, accepted, OCR, barcode, DeltaE and measurement colours are forwarded, so a
        /// change to any of them made elsewhere refreshes this control's pickers.
        /// </summary>
        private void RollMapColorsSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // These strings must equal both the settings property names and this control's
            // property names, because the incoming name is re-raised unchanged; any other name is
            // ignored.
            switch (e.PropertyName)
            {
                case "AcceptedDefectColor":
                case "SmallDefectColor":
                case "MediumDefectColor":
                case "LargeDefectColor":
                case "OCRDefectColor":
                case "BarcodeDefectColor":
                case "DeltaEDefectColor":
                case "MeasurementDefectColor":
                    NotifyPropertyChange(e.PropertyName);
                    break;
            }
        }

        #region Properties

        /// <summary>
        /// Like the other colour properties, this stores nothing locally and has no equality check;
        /// each write goes straight to the shared settings.
        /// </summary>
        public Color SmallDefectColor
        {
            get { return m_RollMapColorsSettings.SmallDefectColor; }
            set { m_RollMapColorsSettings.SmallDefectColor = value; }
        }

        public Color MediumDefectColor
        {
            get { return m_RollMapColorsSettings.MediumDefectColor; }
            set { m_RollMapColorsSettings.MediumDefectColor = value; }
        }

        public Color LargeDefectColor
        {
            get { return m_RollMapColorsSettings.LargeDefectColor; }
            set { m_RollMapColorsSettings.LargeDefectColor = value; }
        }

        public Color AcceptedDefectColor
        {
            get { return m_RollMapColorsSettings.AcceptedDefectColor; }
            set { m_RollMapColorsSettings.AcceptedDefectColor = value; }
        }

        public Color OCRDefectColor
        {
            get { return m_RollMapColorsSettings.OCRDefectColor; }
            set { m_RollMapColorsSettings.OCRDefectColor = value; }
        }

        public Color BarcodeDefectColor
        {
            get { return m_RollMapColorsSettings.BarcodeDefectColor; }
            set { m_RollMapColorsSettings.BarcodeDefectColor = value; }
        }

        public Color DeltaEDefectColor
        {
            get { return m_RollMapColorsSettings.DeltaEDefectColor; }
            set { m_RollMapColorsSettings.DeltaEDefectColor = value; }
        }

        public Color MeasurementDefectColor
        {
            get { return m_RollMapColorsSettings.MeasurementDefectColor; }
            set { m_RollMapColorsSettings.MeasurementDefectColor = value; }
        }
        #endregion
    }
}
