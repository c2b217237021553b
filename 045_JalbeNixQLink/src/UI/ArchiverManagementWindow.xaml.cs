/*
 * Shows the tickets listed by the TicketArchiver service, along with free and used space for the
 * orders directory, and lets the user archive the selected entries by hand. Tickets are loaded and
 * archived on thread-pool threads. Each change to SelectedRollTicketQueue, and the Occupied
 * recount that follows it, is marshalled to the window's dispatcher. During a manual run the
 * archiver service is stopped, and m_IsArchivingManually disables the archive command until the
 * run ends. ShowArchiverManager creates and shows a new window on each call.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using TubeWpfControls;
using TubeWpfControls.Commands;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using JalbeNix.ServiceRegistry;
using TubeContracts.Infrastructure;
using TubeContracts.QLink;
using TubeSystem.Workflow.Archiving;
using static TubeSystem.Workflow.Archiving.TicketArchiver;
using TubeContracts.Enums;
using NLog;
using System.Collections.ObjectModel;
using AuxiliaryFunctions;
using AuxiliaryFunctions.IO;
using TubeResources;
using System.Windows.Controls;
using System.Threading.Tasks;
using CommandLineParser = AuxiliaryFunctions.CommandLineParser;

namespace JalbeNix.QLink.UI
{
  public partial class ArchiverManagementWindow : Window, INotifyPropertyChanged
  {
    /// <summary>
    /// The event starts with an empty handler, so it is raised here without a null check.
    /// </summary>
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

    public event PropertyChangedEventHandler PropertyChanged = (d, e) => {};

    public RelayCommand<IList> ArchiveRollCommand { get; private set; }

    public ActionCommand CommandClose { get; private set; }

    /// <summary>
    /// The initial collection comes from this initializer, not the setter, so OnQueueContentChanged
    /// is not attached to it. FillList and ArchiveRoll therefore recompute Occupied themselves
    /// after each change.
    /// </summary>
    private ObservableCollection<IRollTicket> m_SelectedRollTicketQueue = new ObservableCollection<IRollTicket>();

    public ObservableCollection<IRollTicket> SelectedRollTicketQueue
    {
      get => this.m_SelectedRollTicketQueue;
      // Ignores null and the same instance. Otherwise it moves the CollectionChanged handler from
      // the old collection to the new one, so Occupied follows only the current collection, then
      // refreshes all space figures.
      set
      {
        if (value == null)
          return;
        if (this.m_SelectedRollTicketQueue != value)
        {
          if (this.m_SelectedRollTicketQueue != null)
            this.m_SelectedRollTicketQueue.CollectionChanged -= new NotifyCollectionChangedEventHandler(this.OnQueueContentChanged);
          this.m_SelectedRollTicketQueue = value;
          this.m_SelectedRollTicketQueue.CollectionChanged += new NotifyCollectionChangedEventHandler(this.OnQueueContentChanged);
          this.OnPropertyChanged("SelectedRollTicketQueue");
          this.UpdateSpace();
        }
      }
    }

    /// <summary>
    /// Any add, remove or reset recomputes Occupied from the whole collection.
    /// </summary>
    private void OnQueueContentChanged(object sender, NotifyCollectionChangedEventArgs e) => this.UpdateOccupied(SelectedRollTicketQueue);

    public void UpdateSpace()
    {
      ObservableCollection<IRollTicket> selectedRollTicketQueue = this.SelectedRollTicketQueue;
      if (selectedRollTicketQueue == null)
        return;
      long availableSpaceInBytes;
      long freeSpaceBytesMax;
      // If the free-space query for Directories.PathOrders fails, Total and Available keep their
      // previous values. Occupied is recomputed either way.
      if (Directories.GetDirectoryFree(Directories.PathOrders, out string _, out availableSpaceInBytes, out freeSpaceBytesMax))
      {
        this.Total = freeSpaceBytesMax;
        this.Available = availableSpaceInBytes;
      }
      this.UpdateOccupied(selectedRollTicketQueue);
    }

    private void UpdateOccupied(ObservableCollection<IRollTicket> queue)
    {
      if (queue == null)
        return;
      // Occupied is the sum of RollSize over the queue; for example, sizes 100 and 250 give 350.
      // An empty queue gives 0.
      long totalSize = 0;
      foreach (IRollTicket roll in queue)
        totalSize += roll.RollSize;
      this.Occupied = totalSize;
    }

    /// <summary>
    /// Occupied, Available and Total raise PropertyChanged only when the value actually changes.
    /// </summary>
    public long Occupied
    {
      get => this.m_Occupied;
      set
      {
        if (value == this.m_Occupied)
          return;
        this.m_Occupied = value;
        this.NotifyPropertyChange("Occupied");
      }
    }

    private long m_Occupied = 0;

    public long Available
    {
      get => this.m_Available;
      set
      {
        if (value == this.m_Available)
          return;
        this.m_Available = value;
        this.NotifyPropertyChange("Available");
      }
    }

    private long m_Available = 0;

    public long Total
    {
      get => this.m_Total;
      set
      {
        if (value == this.m_Total)
          return;
        this.m_Total = value;
        this.NotifyPropertyChange("Total");
      }
    }

    private long m_Total = 0;

    public static void ShowArchiverManager()
    {
      ArchiverManagementWindow managementWindow = new ArchiverManagementWindow();
      // Without a debugger the window is always topmost. With one attached, it is topmost only
      // when the Topmost command-line argument is set.
      managementWindow.Topmost = !Debugger.IsAttached || CommandLineParser.Arguments.Instance["Topmost"].IsSet;
      managementWindow.Show();
    }

    /// <summary>
    /// Services are resolved from the registry once per window. The QLinkConnect entry is cast
    /// directly; the others become null when the entry has a different type.
    /// </summary>
    private IQLinkConnectNotificationService m_QLinkConnectService = (IQLinkConnectNotificationService) ServiceExtensions.Services[ServiceType.QLinkConnect];
    private IMVVMService m_MVVMService = ServiceExtensions.Services[ServiceType.MVVM] as IMVVMService;
    private IStatusMessageService m_StatusMessageService = ServiceExtensions.Services[ServiceType.StatusMessage] as IStatusMessageService;

    private ArchiverManagementWindow()
    {
      // The window is its own binding source for the commands and the space figures.
      this.DataContext = this;
      // The archive command is enabled only while the grid holds an archivable selection and no
      // manual run is in progress.
      this.ArchiveRollCommand = new RelayCommand<IList>(p => this.ArchiveRoll(p), p => this.CanExecuteProxy(this.CanArchiveRoll(p) && !this.m_IsArchivingManually));
      this.CommandClose = new ActionCommand(p => this.Close(), p => this.CanExecuteProxy());
      this.InitializeComponent();
      this.QueueRolls.GroupingEnabled = true;
      this.QueueRolls.ShowContextMenu = false;
      // FillList returns at once while tickets arrive in the background. UpdateSpace here may
      // therefore see only part of the list, and Occupied is kept current as items are added.
      FillList();
      this.UpdateSpace();
    }

    bool m_IsArchivingManually = false;

    public void FillList()
    {
      var archiverService = ServiceExtensions.Services[ServiceType.TicketArchiver] as global::JalbeNix.ServiceRegistry.ITicketArchiver;
      // Listing runs off the UI thread, and each ticket is added through Dispatcher.Invoke so the
      // bound collection changes on the window's thread. Tickets are appended without clearing, so
      // a second call would add them again.
      Task.Run(() =>
      {        
        var tickets = archiverService.ListArchiveTickets();
        foreach (var ticket in tickets)
        {
          Dispatcher.Invoke(() =>
          {
            SelectedRollTicketQueue.Add(ticket);
            UpdateOccupied(SelectedRollTicketQueue);
          });
        }
      });      
    }

    protected override void OnActivated(EventArgs e)
    {
      // Reapplies grouping and refreshes the view each time the window is activated.
      this.QueueRolls.RefreshItemsSource();
      base.OnActivated(e);
    }

    private void Window_MouseDown(object sender, MouseButtonEventArgs e)
    {
      if (e.ChangedButton != MouseButton.Left)
        return;
      // DragMove is only valid while the left button is down, hence the check.
      this.DragMove();
    }

    private async void ArchiveRoll(IList p)
    {     
      List<ArchivingInfo> selected = new List<ArchivingInfo>();
      var archiverService = ServiceExtensions.Services[ServiceType.TicketArchiver] as global::JalbeNix.ServiceRegistry.ITicketArchiver;
      // Only ArchivingInfo items whose mode is not None are archived; anything else in the list is
      // skipped.
      foreach (object o in p)
      {
        if (o is ArchivingInfo info && info.ArchiveMode != ArchivingMode.None)
          selected.Add(info);
      }

      m_IsArchivingManually = true;
      await Task.Run(()=> 
      {
        // Stop runs before any roll is archived, and Start runs after the loop, including when an
        // exception has ended the loop early. Rolls whose Archive call returns false stay in the
        // queue.
        archiverService.Stop();
        try
        {
          foreach (var roll in selected)
          {
            if (roll.Archive())
            {
              Dispatcher.Invoke(() =>
              {
                SelectedRollTicketQueue.Remove(roll);
                UpdateOccupied(SelectedRollTicketQueue);
              });
            }
          }

        }
        catch (Exception ex)
        {
          // The first failure skips the remaining rolls, shows a popup and is logged.
          m_StatusMessageService.PopupMessage(string.Format(UserMessages.ARCHIVER_ERROR_OCCURED, new object[0]));
          log.Error(ex, "An error occured when trying to archive manually!");
        }

        archiverService.Start();        
      });
      // Runs after the await, back on the window's thread, and re-enables the archive command.
      m_IsArchivingManually = false;
    }

    private bool CanArchiveRoll(IList rolls)
    {
      // Reads the grid's current selection rather than the list passed in. A single archivable
      // item is enough to return true.
      foreach (object item in this.QueueRolls.SelectedItems)
      {
        if (item is ArchivingInfo info && info.ArchiveMode != ArchivingMode.None)
          return true;
      }
      return false;
    }

    /// <summary>
    /// Returns its argument, which defaults to true.
    /// </summary>
    private bool CanExecuteProxy(bool context = true) => context;

    protected override void OnClosing(CancelEventArgs e)
    {
      e.Cancel = false;
      // Hides the window. Cancel stays false, so the close still goes ahead.
      this.Hide();
    }

    private void NotifyPropertyChange([CallerMemberName] string propertyName = "") => this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

    /// <summary>
    /// Looked up in the registry on every access.
    /// </summary>
    private IQLinkProductionService m_QLinkProductionService => ServiceExtensions.Services[ServiceType.QLinkProduction] as IQLinkProductionService;

    private static Logger log = LogManager.GetCurrentClassLogger();
  }
}
