/*
 * Binds the DeltaE editor's six default commands (add, remove, select all, open settings, cancel,
 * accept) to handlers that work on ShapeControl's zones. The CanExecute handlers disable most
 * commands while the add-zone toggle is checked. Add also needs room under the zone limit. Most
 * Executed handlers first hide the settings panel. Accept copies the zones to settings before it
 * closes the dialog with a true result, while Cancel closes it with false and does not copy them.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Input;

using Brilato.Licensing;
using JalbeNix.DeltaE.Configuration;
using JalbeNix.DeltaE.Data;
using JalbeNix.DeltaE.Logic;
using JalbeNix.InspectionFeatureLogic;
using TubeContracts.Enums;
using TubeContracts.Inspection;
using JalbeNix.ServiceRegistry;
using JalbeNix.InspectionFeatureLogic.Logic;
using JalbeNix.InspectionFeatureLogic.UI;

namespace JalbeNix.DeltaE.UI
{
  public class CommandHandler
  {
    /// <summary>
    /// The editor whose command bindings, toggle buttons, settings panel and DeltaEControl these
    /// handlers use.
    /// </summary>
    private DeltaEEditor m_DeltaEEditor;

    public CommandHandler( DeltaEEditor deltaEEditor )
    {
      m_DeltaEEditor = deltaEEditor;

      m_DeltaEEditor.CommandBindings.Add( new CommandBinding(
        DefaultCommands.Add,
        HandleAddExecuted,
        HandleAddCanExecute ) );

      m_DeltaEEditor.CommandBindings.Add( new CommandBinding(
        DefaultCommands.Remove,
        HandleRemoveExecuted,
        HandleRemoveCanExecute ) );

      m_DeltaEEditor.CommandBindings.Add( new CommandBinding(
        DefaultCommands.SelectAll,
        HandleSelectAllExecuted,
        HandleSelectAllCanExecute ) );

      m_DeltaEEditor.CommandBindings.Add( new CommandBinding(
        DefaultCommands.OpenSettings,
        HandleOpenSettingsExecuted,
        HandleOpenSettingsCanExecute ) );

      m_DeltaEEditor.CommandBindings.Add( new CommandBinding(
        DefaultCommands.Cancel,
        HandleCancelExecuted,
        HandleCancelCanExecute ) );

      m_DeltaEEditor.CommandBindings.Add( new CommandBinding(
        DefaultCommands.Accept,
        HandleAcceptExecuted,
        HandleAcceptCanExecute ) );

    }

    private DeltaEControl DeltaEControl
    {
      get
      {
        return m_DeltaEEditor.deltaEControl;
      }
    }

    private bool IsAddingZone
    {
      get
      {
        return m_DeltaEEditor.toggleButtonAddZone.IsChecked.Value;
      }
    }

    private DeltaESystemSettings Settings
    {
      get
      {
        return DeltaESystemSettings.Instance;
      }
    }

    void HandleAddCanExecute( object sender, CanExecuteRoutedEventArgs e )
    {
      int numAvailableZones = ShapeControl.Instance.Zones.Count;

      // With a limit of 10 and 9 zones, Add is allowed while select-all is unchecked; while
      // select-all is checked, it is allowed only when there are no zones.
      e.CanExecute = ( numAvailableZones < Settings.MaximumNumberOfZones ) &&
                     ( !m_DeltaEEditor.toggleButtonSelectAll.IsChecked.Value || 
                     numAvailableZones <= 0);
    }

    void HandleAddExecuted( object sender, ExecutedRoutedEventArgs e )
    {
      m_DeltaEEditor.HandleSettingsVisibility( false );
      // Drawing mode follows the add toggle's current state, so the same command turns zone
      // creation on and off.
      DeltaEControl.CanCreateZone = m_DeltaEEditor.toggleButtonAddZone.IsChecked.Value;
    }

    void HandleRemoveCanExecute( object sender, CanExecuteRoutedEventArgs e )
    {
      // Out of the available edgeZones, the IsSelected attribute needs to be true
      if( ShapeControl.Instance.Zones.Count() == 0 || ShapeControl.Instance.Zones.Count( z => ( z.UIZone != null ) ) == 0 )
      {
        e.CanExecute = false;
        return;
      }

      // Return whether there exists even one edgeZone that is selected
      e.CanExecute = ShapeControl.Instance.Zones.Count( z => ( z.UIZone != null && z.UIZone.IsSelected ) ) > 0 && !IsAddingZone;
    }

    void HandleRemoveExecuted( object sender, ExecutedRoutedEventArgs e )
    {
      m_DeltaEEditor.HandleSettingsVisibility( false );
      // The control is passed so the selected zones' shapes can be removed from it as well.
      ShapeControl.Instance.RemoveSelected( DeltaEControl );
    }

    void HandleSelectAllCanExecute( object sender, CanExecuteRoutedEventArgs e )
    {
      e.CanExecute = ShapeControl.Instance.Zones.Count() > 0 && !IsAddingZone;
    }

    void HandleSelectAllExecuted( object sender, ExecutedRoutedEventArgs e )
    {
      m_DeltaEEditor.HandleSettingsVisibility( false );

      // The command source is used as a ToggleButton: its checked state after the click decides
      // between selecting all zones and restoring the saved selection or none.
      var selectInvoker = ( e.Source as ToggleButton );
      if( selectInvoker.IsChecked.Value )
      {
        ShapeControl.Instance.SelectAll();
      }
      else
      {
        ShapeControl.Instance.SelectSavedOrNone();
      }
    }

    void HandleAcceptCanExecute( object sender, CanExecuteRoutedEventArgs e )
    {
      e.CanExecute = !IsAddingZone;
    }

    void HandleAcceptExecuted( object sender, ExecutedRoutedEventArgs e )
    {
      // Zones are written to settings before the dialog closes; the Cancel handler has no such
      // step.
      ShapeControl.Instance.ZonesToSettings();
      m_DeltaEEditor.HandleSettingsVisibility( false );
      DeltaEControl.ZoomFull();
      // In WPF, setting DialogResult closes a window shown with ShowDialog, and HasAccepted
      // records the same outcome.
      m_DeltaEEditor.DialogResult = m_DeltaEEditor.HasAccepted = true;
    }

    void HandleCancelCanExecute( object sender, CanExecuteRoutedEventArgs e )
    {
      e.CanExecute = !IsAddingZone;
    }

    void HandleCancelExecuted( object sender, ExecutedRoutedEventArgs e )
    {
      m_DeltaEEditor.HandleSettingsVisibility( false );
      DeltaEControl.ZoomFull();
      m_DeltaEEditor.DialogResult = m_DeltaEEditor.HasAccepted = false;
    }

    void HandleOpenSettingsCanExecute( object sender, CanExecuteRoutedEventArgs e )
    {
      e.CanExecute = !IsAddingZone;
    }

    void HandleOpenSettingsExecuted( object sender, ExecutedRoutedEventArgs e )
    {
      // Toggles the settings panel from its current visibility.
      m_DeltaEEditor.HandleSettingsVisibility( !m_DeltaEEditor.stackPanelSettings.IsVisible );
    }

  }
}
