/*
 * Binds the zone editor's six commands (add, remove, select all, open settings, cancel, accept) to
 * handlers on the editor window. The can-execute handlers block most actions while the add-zone
 * toggle is checked and check zone counts, selection and the configured maximum. Accept and cancel
 * close the dialog only when the settings panel was hidden; the first press on an open panel just
 * hides it. Accept also saves the drawn zones to settings before closing.
 */
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SettingsType = TubeContracts.Configuration.SettingsType;
using JalbeNix.ServiceRegistry;
using JalbeNix.InspectionFeatureLogic.UI;
using JalbeNix.NumberRecognition.Configuration;
using JalbeNix.NumberRecognition.Logic;

namespace JalbeNix.NumberRecognition.UI
{
    /// <summary>
    /// Registers its bindings in the constructor, so one instance per editor is enough and it holds
    /// only the editor reference.
    /// </summary>
    public class CommandHandler
    {
        private readonly NumberRecognitionEditor m_NumberRecognitionEditor;

        public CommandHandler(NumberRecognitionEditor numberRecognitionEditor)
        {
            m_NumberRecognitionEditor = numberRecognitionEditor;
            // Add command

            m_NumberRecognitionEditor.CommandBindings.Add(new CommandBinding(DefaultCommands.Add, HandleAddExecuted, HandleAddCanExecute));

            // Remove command
            m_NumberRecognitionEditor.CommandBindings.Add(new CommandBinding(DefaultCommands.Remove, HandleRemoveExecuted, HandleRemoveCanExecute));

            // SelectAll command
            m_NumberRecognitionEditor.CommandBindings.Add(new CommandBinding(DefaultCommands.SelectAll, HandleSelectAllExecuted, HandleSelectAllCanExecute));

            // OpenSettings command
            m_NumberRecognitionEditor.CommandBindings.Add(new CommandBinding(DefaultCommands.OpenSettings, HandleOpenSettingsExecuted, HandleOpenSettingsCanExecute));

            // Cancel command
            m_NumberRecognitionEditor.CommandBindings.Add(new CommandBinding(DefaultCommands.Cancel, HandleCancelExecuted, HandleCancelCanExecute));

            // Accept command
            m_NumberRecognitionEditor.CommandBindings.Add(new CommandBinding(DefaultCommands.Accept, HandleAcceptExecuted, HandleAcceptCanExecute));
        }

        private NumberRecognitionControl NumberRecognitionControl
        {
            get
            {
                return m_NumberRecognitionEditor.numberRecognitionControl;
            }
        }

        private bool IsAddingZone
        {
            get
            {
                // Reads the add-zone toggle button; while it is checked, remove, select all,
                // settings, accept and cancel are disabled.
                return m_NumberRecognitionEditor.toggleButtonAddZone.IsChecked.Value;
            }
        }

        private NumberRecognitionSystemSettings Settings
        {
            get
            {
                // Looked up from the settings registry on each access rather than stored.
                return ServiceExtensions.Settings[SettingsType.NumberRecognition] as NumberRecognitionSystemSettings;
            }
        }

        private void HandleAddCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var half_count = ShapeControl.Instance.Zones.Count;
            // Allowed while the zone count is below the configured maximum and select-all is not
            // checked, unless there are no zones yet; with a maximum of 10 and 10 zones it is
            // disabled.
            e.CanExecute = half_count < Settings.MaximumNumberOfZones && (!m_NumberRecognitionEditor.toggleButtonSelectAll.IsChecked.Value || half_count <= 0);
        }

        private void HandleAddExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            m_NumberRecognitionEditor.HandleSettingsVisibility(false);
            m_NumberRecognitionEditor.UnselectZones();
            // The command is bound to the toggle, so its checked state turns zone drawing on or
            // off; settings are hidden and selection cleared first.
            NumberRecognitionControl.CanCreateZone = m_NumberRecognitionEditor.toggleButtonAddZone.IsChecked.Value;
        }

        private void HandleRemoveCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Disabled when there are no zones or none of them has a UI shape, since only UI
            // shapes can be selected.
            if (ShapeControl.Instance.Zones.Count() == 0 || ShapeControl.Instance.Zones.Count(z => z.UIZone != null) == 0)
            {
                e.CanExecute = false;
                return;
            }

            // Needs at least one selected UI shape and no zone drawing in progress.
            e.CanExecute = ShapeControl.Instance.Zones.Count(z => z.UIZone != null && z.UIZone.IsSelected) > 0 && !IsAddingZone;
        }

        private void HandleRemoveExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            m_NumberRecognitionEditor.HandleSettingsVisibility(false);
            ShapeControl.Instance.RemoveSelected(NumberRecognitionControl);
            m_NumberRecognitionEditor.UnselectZones();
        }

        private void HandleSelectAllCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ShapeControl.Instance.Zones.Count() > 0 && !IsAddingZone;
        }

        private void HandleSelectAllExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            m_NumberRecognitionEditor.HandleSettingsVisibility(false);

            // Reads the state from the toggle that raised the command: selection is always cleared
            // first, and only a checked toggle selects all zones again, so unchecking just
            // deselects.
            var isSelected = (e.Source as ToggleButton).IsChecked.Value;

            m_NumberRecognitionEditor.UnselectZones();

            if (isSelected)
            {
                NumberRecognitionControl.SelectAll();
            }
        }

        private void HandleAcceptCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsAddingZone;
        }

        private void HandleAcceptExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Closes only when the settings panel was hidden; drawn zones are saved to settings
            // and the view is reset before the dialog result is set.
            if (CheckCanClose())
            {
                m_NumberRecognitionEditor.ClearSettings();
                ShapeControl.Instance.ZonesToSettings();
                NumberRecognitionControl.ZoomFull();
                m_NumberRecognitionEditor.DialogResult = m_NumberRecognitionEditor.HasAccepted = true;
            }
        }

        private void HandleCancelCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsAddingZone;
        }

        private void HandleCancelExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Same as accept but without saving zones, so edits since opening are not written to
            // settings.
            if (CheckCanClose())
            {
                m_NumberRecognitionEditor.ClearSettings();
                NumberRecognitionControl.ZoomFull();
                m_NumberRecognitionEditor.DialogResult = m_NumberRecognitionEditor.HasAccepted = false;
            }
        }

        private void HandleOpenSettingsCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsAddingZone;
        }

        private void HandleOpenSettingsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            m_NumberRecognitionEditor.UnselectZones();
            // Toggles the settings panel, clearing the zone selection first.
            m_NumberRecognitionEditor.HandleSettingsVisibility(!m_NumberRecognitionEditor.stackPanelSettings.IsVisible);
        }

        private bool CheckCanClose()
        {
            // Takes the panel's visibility before hiding it, so with the panel open the first
            // accept or cancel only hides it and a second one closes the dialog.
            var canClose = !m_NumberRecognitionEditor.stackPanelSettings.IsVisible;
            m_NumberRecognitionEditor.stackPanelSettings.Visibility = System.Windows.Visibility.Hidden;
            return canClose;
        }
    }
}
