/*
 * Edits the settings of one barcode zone. SetZoneData binds the zone to the window through a
 * DynamicWeakDecorator data context. The buttons rotate the zone or open an evaluation-logic
 * settings window or a zone-details window beside the button that opened it. Closing the window
 * only hides it, so the same instance can be shown again, and hiding it also closes the
 * evaluation-logic window. Before the UI is built, the constructor corrects a default zone that
 * uses database evaluation without a connection, then fills the barcode type list.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using AuxiliaryFunctions;
using JalbeNix.Barcode.Configuration;
using JalbeNix.InspectionFeatureLogic.UI;
using JalbeNix.InspectionFeatureLogic.UI.Converter;
using JalbeNix.ServiceRegistry;
using Brilato.Licensing;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using ListBoxItem = System.Windows.Controls.ListBoxItem;
using TubeContracts.Enums;
using TubeContracts.Inspection.Features;
using TubeContracts.Inspection.Features.Barcode;
using Licenses = Brilato.Licensing.Licenses;

namespace JalbeNix.Barcode.UI
{
    /// <summary>
    /// Interaction logic for BarcodeZoneSettingsWindow.xaml
    /// </summary>
    public partial class BarcodeZoneSettingsWindow : InspectionZoneSettingsWindow
    {
        private Window m_evaluationLogicSettingsWindow;
        private BarcodeZoneDataWindow m_BarcodeZoneDataDetailsWindow;
        private IBarcodeZoneData m_ZoneData;

        /// <summary>
        /// Read from the service registry on each access, so it always reflects the currently
        /// registered barcode zone settings object.
        /// </summary>
        private BarcodeZoneSettings ZoneSettings => ServiceExtensions.Settings[SettingsType.BarcodeZones] as BarcodeZoneSettings;
        private ILicenseService LicenseService => ServiceExtensions.Services[ServiceType.License] as ILicenseService;

        public BarcodeZoneSettingsWindow()
        {
            // A default zone with Database logic but no connection is corrected: with existing
            // zones, the first is marked EqualsDefault; with none, the default falls back to
            // Static logic.
            if (ZoneSettings.DefaultZone.EvaluationLogic == VariableDataEvaluationLogic.Database &&
                ZoneSettings.DefaultZone.DatabaseConnection == null)
            {
                if (ZoneSettings.Zones.Count > 0)
                {
                    ((BarcodeZoneData)ZoneSettings.Zones[0]).EqualsDefault = true;
                }
                else
                {
                    ZoneSettings.DefaultZone.EvaluationLogic = VariableDataEvaluationLogic.Static;
                }
            }

            // The named controls used below, such as cbiCustomizableVariableData and
            // comboBoxBarcodeType, exist only after InitializeComponent has run.
            InitializeComponent();
            // Without the DatamatrixGS1SerialParser license feature, the customizable variable
            // data item keeps the visibility set in XAML.
            if (LicenseService.IsLicenseFeatureEnabled(Licenses.DatamatrixGS1SerialParser))
            {
	            cbiCustomizableVariableData.Visibility = Visibility.Visible;
            }

            // Items are added in BarcodeTypes order, so an item's index in the combo box equals
            // its position in that list.
            BarcodeTypeToIndexConverter.BarcodeTypes.ForEach(b =>
                            {
                                comboBoxBarcodeType.Items.Add(new ListBoxItem { Content = b });
                            });
        }

        private BarcodeSystemSettings Settings => ServiceExtensions.Settings[SettingsType.Barcode] as BarcodeSystemSettings;

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling the close and hiding instead keeps this window usable for later Show
            // calls; the child evaluation window is closed and dropped.
            e.Cancel = true;
            m_evaluationLogicSettingsWindow?.Close();
            m_evaluationLogicSettingsWindow = null;
            Hide();
        }

        private void ButtonEvaluationLogicSettings_Click(object sender, RoutedEventArgs e)
        {
            m_evaluationLogicSettingsWindow?.Close();
            // Any earlier evaluation window is closed first, so at most one exists at a time, and
            // it is built for the zone data current at click time.
            m_evaluationLogicSettingsWindow = EvaluationLogicSettingsWindowFactory.Create(m_ZoneData);

            ShowAdditionalWindowFromButton(buttonEvaluationLogicSettings, m_evaluationLogicSettingsWindow);
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible)
            {
                m_evaluationLogicSettingsWindow?.Close();
                m_evaluationLogicSettingsWindow = null;
            }
        }

        private void ButtonRotate_Click(object sender, RoutedEventArgs e)
        {
            // Rotation cycles in 90-degree steps: 0, 90, 180, 270 and back to 0, since (270 + 90)
            // % 360 is 0.
            m_ZoneData.RotationDegrees = (m_ZoneData.RotationDegrees + 90) % 360;
        }

        private void ComboBoxEvaluationLogic_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire while XAML is still loading, before the button field is
            // assigned, so the state is set only once the button exists.
            if (buttonEvaluationLogicSettings != null)
            {
                SetEvaluationLogicSettingsButtonEnabledState();
            }
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            SetEvaluationLogicSettingsButtonEnabledState();
        }

        private void SetEvaluationLogicSettingsButtonEnabledState()
        {
            // Indexes 0 and 1 disable the settings button; index 2 or higher enables it.
            buttonEvaluationLogicSettings.IsEnabled = comboBoxEvaluationLogic.SelectedIndex > 1;
        }

        internal void SetZoneData(IBarcodeZoneData zoneData)
        {
            m_ZoneData = zoneData;
            if (zoneData == null)
            {
                DataContext = null;
            }
            else if (zoneData is ICanChange canChangeZoneData)
            {
                DataContext = new DynamicWeakDecorator(canChangeZoneData);
            }
        }

        private void btnDetails_Click(object sender, RoutedEventArgs e)
        {
            // A still-loaded earlier details window is closed and its handler detached, so it can
            // no longer call Show on this window.
            if (m_BarcodeZoneDataDetailsWindow != null && m_BarcodeZoneDataDetailsWindow.IsLoaded)
            {
                m_BarcodeZoneDataDetailsWindow.Close();
                m_BarcodeZoneDataDetailsWindow.IsVisibleChanged -= OnBarcodeZoneDataDetailsWindow_IsVisibleChanged;
            }

            // The details window gets the same data context, so both windows edit the same zone
            // through the same decorator.
            m_BarcodeZoneDataDetailsWindow = new BarcodeZoneDataWindow(DataContext);
            m_BarcodeZoneDataDetailsWindow.IsVisibleChanged += OnBarcodeZoneDataDetailsWindow_IsVisibleChanged;
            ShowAdditionalWindowFromButton(btnDetails, m_BarcodeZoneDataDetailsWindow);
        }

        private void OnBarcodeZoneDataDetailsWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This window is shown again when the details window becomes invisible, whether hidden
            // or closed.
            if ((bool)e.NewValue == false)
            {
                Show();
            }
        }
    }
}
