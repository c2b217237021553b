/*
 * Wraps the QueueRolls data grid of roll tickets, copies its selection into the SelectedItem
 * dependency property and re-raises its SelectionChanged event, and groups its rows by OrderID
 * through the items' default collection view. Grouping is added when GroupingEnabled turns true,
 * when the data context becomes a WatchingDirectoryQueue while grouping is on, and on each
 * RefreshItemsSource call. Turning grouping off clears every group description. Selected tickets
 * can be signed or exported through the QLinkRoll service from the registry, and a command opens
 * Explorer on the selected ticket's file or directory.
 */
#nullable disable
using NLog;
using JalbeNix.ServiceRegistry;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using TubeContracts.Infrastructure;
using TubeContracts.QLink;
using TubeSystem.Workflow.DirectoryQueues;
using TubeWpfControls;
using TubeWpfControls.Commands;

namespace JalbeNix.QLink.UI
{
  public partial class ArchiverDataGridControl : NotifyingUserControl
  {
    /// <summary>
    /// Takes a DirectoryToOpen parameter and runs OpenContainingFolder, which acts on SelectedItem
    /// rather than on the parameter's target.
    /// </summary>
    public RelayCommand<DirectoryToOpen> CommandOpenContainingFolder { get; private set; }

    public bool GroupingEnabled
    {
      get => (bool)this.GetValue(GroupingEnabledProperty);
      set => this.SetValue(GroupingEnabledProperty, value);
    }

    public event SelectionChangedEventHandler SelectionChanged;

    public object SelectedItem
    {
      get => this.GetValue(SelectedItemProperty);
      set => this.SetValue(SelectedItemProperty, value);
    }

    public bool ShowContextMenu
    {
      get => (bool)this.GetValue(ShowContextMenuProperty);
      set => this.SetValue(ShowContextMenuProperty, value);
    }

    private static NLog.ILogger log = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Defaults to false. Each change runs GroupingEnabledChangedCallback, which adds or clears the
    /// OrderID grouping on the grid's current items.
    /// </summary>
    public static readonly DependencyProperty GroupingEnabledProperty = DependencyProperty.Register(nameof (GroupingEnabled), typeof (bool), typeof (ArchiverDataGridControl), new PropertyMetadata(false, new PropertyChangedCallback(ArchiverDataGridControl.GroupingEnabledChangedCallback)));
    /// <summary>
    /// Set from the grid on every selection change. OpenContainingFolder reads the ticket from
    /// here.
    /// </summary>
    public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(nameof (SelectedItem), typeof (object), typeof (ArchiverDataGridControl), new PropertyMetadata((PropertyChangedCallback)null));
    public static readonly DependencyProperty ShowContextMenuProperty = DependencyProperty.Register(nameof (ShowContextMenu), typeof (bool), typeof (ArchiverDataGridControl), new PropertyMetadata(false));

    public ArchiverDataGridControl()
    {
      this.CommandOpenContainingFolder = new RelayCommand<DirectoryToOpen>(p => this.OpenContainingFolder(p));
      this.InitializeComponent();
      // QueueRolls only exists after InitializeComponent, so the handlers are attached afterwards.
      this.QueueRolls.SelectionChanged += new SelectionChangedEventHandler(this.QueueItemsDataGrid_SelectionChanged);
      this.DataContextChanged += new DependencyPropertyChangedEventHandler(this.ArchiverDataGridControl_DataContextChanged);
    }

    /// <summary>
    /// Signs every selected ticket with the given usage. Does nothing when the registry's QLinkRoll
    /// entry is not an IQLinkRollService.
    /// </summary>
    private void SignRoll(IRollTicket currentRoll, RollTicketUsage usage)
    {
      if (!(ServiceExtensions.Services[ServiceType.QLinkRoll] is IQLinkRollService services))
        return;
      services.Sign(this.SelectedRollTickets, usage);
    }

    /// <summary>
    /// ToArray takes a fixed snapshot, so later changes to the grid's selection do not affect a
    /// call already in progress.
    /// </summary>
    private IEnumerable<IRollTicket> SelectedRollTickets => this.QueueRolls.SelectedItems.Cast<IRollTicket>().ToArray<IRollTicket>();

    private bool IsItemSelected => this.QueueRolls.SelectedItem != null;

    /// <summary>
    /// Exports all selected tickets and passes the package flag on as given.
    /// </summary>
    private void ExportRolls(bool package)
    {
      if (!(ServiceExtensions.Services[ServiceType.QLinkRoll] is IQLinkRollService services))
        return;
      services.Export(this.SelectedRollTickets, true, package);
    }

    /// <summary>
    /// With Ticket the arguments are "/e, /select, " plus the quoted path. For example,
    /// DeserializedFrom C:\q and FileNameWithoutExt r1 give /e, /select, "C:\q\r1.item". With
    /// Database they are "/e, " plus AbsoluteDirectory, unquoted. Any other value leaves just "/e,
    /// ".
    /// </summary>
    private void OpenContainingFolder(DirectoryToOpen directoryToOpen)
    {
      // Both the grid and SelectedItem must hold a ticket; otherwise Explorer is not started.
      if (!this.IsItemSelected || !(this.SelectedItem is IRollTicket selectedItem))
        return;
      try
      {
        ProcessStartInfo processStartInfo = new ProcessStartInfo("explorer.exe");
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.Append("/e, ");
        switch (directoryToOpen)
        {
          case DirectoryToOpen.Ticket:
            stringBuilder.Append("/select, \"");
            stringBuilder.Append(Path.Combine(selectedItem.DeserializedFrom, selectedItem.FileNameWithoutExt + ".item"));
            stringBuilder.Append("\"");
            break;
          case DirectoryToOpen.Database:
            stringBuilder.Append(selectedItem.AbsoluteDirectory);
            break;
        }
        processStartInfo.Arguments = stringBuilder.ToString();
        Process.Start(processStartInfo);
      }
      catch (Exception ex)
      {
        // A failure to start Explorer is only logged and is not rethrown.
        ArchiverDataGridControl.log.Error(ex, "Could not open explorer for roll '{0}'", new object[1]
        {
          selectedItem
        });
      }
    }

    private void ArchiverDataGridControl_DataContextChanged(
      object sender,
      DependencyPropertyChangedEventArgs e)
    {
      // Regrouping runs only for a WatchingDirectoryQueue context with grouping on. Other contexts
      // keep whatever grouping the view already has.
      if (!(this.DataContext is WatchingDirectoryQueue) || !this.GroupingEnabled)
        return;
      // Clearing first drops group descriptions left from the previous items. OrderID is then
      // added again and the view refreshed so rows are regrouped.
      this.UnGroup(null);
      this.Group("OrderID");
      if (this.QueueRolls.ItemsSource == null)
        return;
      CollectionViewSource.GetDefaultView(this.QueueRolls.ItemsSource).Refresh();
    }

    private static void GroupingEnabledChangedCallback(
      DependencyObject d,
      DependencyPropertyChangedEventArgs e)
    {
      if (!(d is ArchiverDataGridControl gridControl) || !(e.NewValue is bool newValue))
        return;
      if (newValue)
      {
        gridControl.Group("OrderID");
      }
      else
      {
        gridControl.UnGroup(null);
      }
    }

    public void Group(string groupDescription)
    {
      // Returns when the name is blank or no CollectionView is found for the bound items.
      if (string.IsNullOrWhiteSpace(groupDescription) || !(CollectionViewSource.GetDefaultView(this.QueueRolls.ItemsSource) is CollectionView defaultView) || !(defaultView is CollectionView))
        return;
      // A name already present is not added twice. The match ignores case, so an existing
      // "orderid" blocks "OrderID".
      if ((defaultView.GroupDescriptions?.OfType<PropertyGroupDescription>().FirstOrDefault<PropertyGroupDescription>(pgd => pgd.PropertyName.Equals(groupDescription, StringComparison.InvariantCultureIgnoreCase))) != null)
        return;
      defaultView.GroupDescriptions.Add(new PropertyGroupDescription(groupDescription));
    }

    public void UnGroup(string groupDescription = null)
    {
      if (!(CollectionViewSource.GetDefaultView(this.QueueRolls.ItemsSource) is CollectionView defaultView) || !(defaultView is CollectionView collectionView))
        return;
      // A null or blank name removes every group description. Otherwise only the first one whose
      // property name matches, ignoring case, is removed, and an unknown name changes nothing.
      if (string.IsNullOrWhiteSpace(groupDescription))
      {
        collectionView.GroupDescriptions.Clear();
      }
      else
      {
        PropertyGroupDescription elementToRemove = collectionView.GroupDescriptions?.OfType<PropertyGroupDescription>().FirstOrDefault<PropertyGroupDescription>(pgd => pgd.PropertyName.Equals(groupDescription, StringComparison.InvariantCultureIgnoreCase));
        if (elementToRemove == null)
          return;
        collectionView.GroupDescriptions.Remove(elementToRemove);
      }
    }

    private void QueueItemsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // The selection is copied before the event is forwarded, so SelectionChanged handlers
      // already see the new SelectedItem.
      this.SelectedItem = this.QueueRolls.SelectedItem;
      SelectionChangedEventHandler selectionChanged = this.SelectionChanged;
      if (selectionChanged == null)
        return;
      // The grid's sender and arguments are passed on unchanged.
      selectionChanged(sender, e);
    }

    public void RefreshItemsSource()
    {
      // Returns early when no items are bound. Re-adding OrderID is a no-op when it is already
      // present, so the call mostly just refreshes.
      if (this.QueueRolls.ItemsSource == null)
        return;
      if (this.GroupingEnabled)
        this.Group("OrderID");
      CollectionViewSource.GetDefaultView(this.QueueRolls.ItemsSource).Refresh();
    }

    private void ShowHideDetails(object sender, RoutedEventArgs e)
    {
      // Walks up from the clicked element to the nearest DataGridRow and toggles its details. The
      // walk stops at the first ancestor that is not a Visual.
      for (Visual reference = sender as Visual; reference != null; reference = VisualTreeHelper.GetParent(reference) as Visual)
      {
        if (reference is DataGridRow dataGridRow)
        {
          dataGridRow.DetailsVisibility = dataGridRow.DetailsVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
          break;
        }
      }
    }

    /// <summary>
    /// Items, SelectedIndex and SelectedItems pass straight through to the inner grid.
    /// </summary>
    public ItemCollection Items => this.QueueRolls.Items;

    public int SelectedIndex
    {
      get => this.QueueRolls.SelectedIndex;
      set => this.QueueRolls.SelectedIndex = value;
    }

    public IList SelectedItems => this.QueueRolls.SelectedItems;
  }
}
