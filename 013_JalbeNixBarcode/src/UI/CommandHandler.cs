/*
 * Binds the barcode editor's Add, Remove, SelectAll, OpenSettings, Cancel and Accept commands to
 * the handlers below through the editor's CommandBindings. The CanExecute handlers check the
 * shared ShapeControl zone list, the maximum zone count in the barcode settings and whether
 * zone-adding mode is on. Most Execute handlers first hide the settings panel or clear the
 * selection. Accept and Cancel close the editor only when the settings panel was not open, and
 * only Accept writes the zones back to settings.
 */
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using JalbeNix.Barcode.Configuration;
using JalbeNix.Barcode.Logic;
using JalbeNix.InspectionFeatureLogic.UI;
using JalbeNix.ServiceRegistry;
using ImageUI.WpfControls.Shapes;
using TubeContracts.Configuration;

namespace JalbeNix.Barcode.UI
{
    public class CommandHandler
    {
        private readonly BarcodeEditor m_BarcodeEditor;

        public CommandHandler(BarcodeEditor barcodeEditor)
        {
            m_BarcodeEditor = barcodeEditor;

            m_BarcodeEditor.CommandBindings.Add(new CommandBinding(DefaultCommands.Add, HandleAddExecuted,
                                                                   HandleAddCanExecute));
            m_BarcodeEditor.CommandBindings.Add(new CommandBinding(
                                                    DefaultCommands.Remove, HandleRemoveExecuted,
                                                    HandleRemoveCanExecute));
            m_BarcodeEditor.CommandBindings.Add(new CommandBinding(DefaultCommands.SelectAll, HandleSelectAllExecuted,
                                                                   HandleSelectAllCanExecute));
            m_BarcodeEditor.CommandBindings.Add(new CommandBinding(
                                                    DefaultCommands.OpenSettings, HandleOpenSettingsExecuted,
                                                    HandleOpenSettingsCanExecute));
            m_BarcodeEditor.CommandBindings.Add(new CommandBinding(DefaultCommands.Cancel, HandleCancelExecuted,
                                                                   HandleCancelCanExecute));
            m_BarcodeEditor.CommandBindings.Add(new CommandBinding(DefaultCommands.Accept, HandleAcceptExecuted,
                                                                   HandleAcceptCanExecute));
        }

        private BarcodeControl BarcodeControl => m_BarcodeEditor.barcodeControl;
        private bool IsAddingZone => m_BarcodeEditor.toggleButtonAddZone.IsChecked.Value;
        private BarcodeSystemSettings Settings => ServiceExtensions.Settings[SettingsType.Barcode] as BarcodeSystemSettings;

        private void HandleAddCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var totalZones = ShapeControl.Instance.Zones.Count;
            // With a maximum of 4, four existing zones disable Add; it is also disabled while
            // select-all is checked and any zone exists.
            e.CanExecute = totalZones < Settings.MaximumNumberOfZones && !(m_BarcodeEditor.toggleButtonSelectAll.IsChecked.Value && totalZones > 0);
        }

        private void HandleAddExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            m_BarcodeEditor.HandleSettingsVisibility(false);
            m_BarcodeEditor.UnselectZones();
            // The toggle has already changed state when the command runs, so the same command
            // switches zone drawing on and off.
            BarcodeControl.CanCreateZone = m_BarcodeEditor.toggleButtonAddZone.IsChecked.Value;
        }

        private void HandleRemoveCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Remove needs at least one zone with a UI shape that is selected, and is unavailable
            // while a zone is being added.
            if (ShapeControl.Instance.Zones.Count() == 0 || ShapeControl.Instance.Zones.Count(z => z.UIZone != null) == 0)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = ShapeControl.Instance.Zones.Count(z => z.UIZone != null && z.UIZone.IsSelected) > 0 && !IsAddingZone;
        }

        private void HandleRemoveExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            m_BarcodeEditor.HandleSettingsVisibility(false);
            // Zones are removed before the selection is cleared, because the selection identifies
            // which zones to remove.
            ShapeControl.Instance.RemoveSelected(BarcodeControl);
            m_BarcodeEditor.UnselectZones();
        }

        private void HandleSelectAllCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ShapeControl.Instance.Zones.Count() > 0 && !IsAddingZone;
        }

        private void HandleSelectAllExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            m_BarcodeEditor.HandleSettingsVisibility(false);
            // The selection is cleared first, so unchecking select-all leaves nothing selected and
            // checking it selects every zone afresh.
            var isChecked = (e.Source as ToggleButton).IsChecked.Value;
            m_BarcodeEditor.UnselectZones();
            if (isChecked)
            {
                BarcodeControl.SelectAll();
            }
        }

        private void HandleAcceptCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Accept stays disabled while any zone still has the barcode type "Unknown".
            e.CanExecute = !IsAddingZone && ShapeControl.Instance.Zones.Where(z => z.ZoneData.BarcodeType == "Unknown").Count() == 0;
        }

        private void HandleAcceptExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (CheckCanClose())
            {
                // Setting DialogResult ends the editor dialog, so the zones are stored and the
                // view reset before that.
                m_BarcodeEditor.ClearSettings();
                ShapeControl.Instance.ZonesToSettings();
                BarcodeControl.ZoomFull();
                Settings.CanChangeDetailSettings = false;
                m_BarcodeEditor.DialogResult = m_BarcodeEditor.HasAccepted = true;
            }
        }

        private void HandleCancelCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsAddingZone;
        }

        private void HandleCancelExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (CheckCanClose())
            {
                // Unlike Accept, ZonesToSettings is not called, so zone edits are not written to
                // settings.
                m_BarcodeEditor.ClearSettings();
                BarcodeControl.ZoomFull();
                Settings.CanChangeDetailSettings = false;
                m_BarcodeEditor.DialogResult = m_BarcodeEditor.HasAccepted = false;
            }
        }

        private void HandleOpenSettingsCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsAddingZone;
        }

        private void HandleOpenSettingsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            m_BarcodeEditor.UnselectZones();
            // Toggles the settings panel: it opens when hidden and closes when shown.
            m_BarcodeEditor.HandleSettingsVisibility(!m_BarcodeEditor.stackPanelSettings.IsVisible);
        }

        /// <summary>
        /// Returns false if the settings panel was visible but always collapses it, so with the
        /// panel open, the first Accept or Cancel only closes the panel and a second one closes the
        /// editor.
        /// </summary>
        private bool CheckCanClose()
        {
            var canClose = !m_BarcodeEditor.stackPanelSettings.IsVisible;
            m_BarcodeEditor.stackPanelSettings.Visibility = System.Windows.Visibility.Collapsed;
            return canClose;
        }
    }
}
