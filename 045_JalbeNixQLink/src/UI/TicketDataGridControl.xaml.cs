/*
 * User control around the QueueRolls data grid that lists roll tickets, with a filter panel,
 * optional grouping by OrderID and context-menu commands. The filter object is static and so
 * shared by every instance. While the roll management settings have filtering on, its changes
 * install the SelectedRollTickets_Filter predicate on the grid's default collection view and
 * refresh it. The GroupingEnabled and FilterEnabled dependency properties switch grouping and
 * filtering through static callbacks, and a new WatchingDirectoryQueue data context regroups the
 * rows and decides whether the roll state column shows. Sign, export and package commands hand the
 * selected tickets to the roll service from the service registry.
 */
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.QLink;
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
using TubeWpfControls.Commands;
using TubeSystem.Workflow.DirectoryQueues;
using JalbeNix.ServiceRegistry;

namespace JalbeNix.QLink.UI
{
    /// <summary>
    /// Interaction logic for TicketDataGridControl.xaml
    /// </summary>
    public partial class TicketDataGridControl : global::TubeWpfControls.NotifyingUserControl
    {
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Shows the filter panel; FilterEnabledChangedCallback sets it to match FilterEnabled.
        /// </summary>
        public static readonly DependencyProperty ShowFilterProperty = DependencyProperty.Register("ShowFilter", typeof(bool), typeof(TicketDataGridControl), new PropertyMetadata(false));

        /// <summary>
        /// Changing it groups or ungroups the rows by OrderID through
        /// GroupingEnabledChangedCallback.
        /// </summary>
        public static readonly DependencyProperty GroupingEnabledProperty = DependencyProperty.Register("GroupingEnabled", typeof(bool), typeof(TicketDataGridControl), new PropertyMetadata(false, GroupingEnabledChangedCallback));

        /// <summary>
        /// Changing it shows or hides the filter panel and installs or removes the filter
        /// predicate.
        /// </summary>
        public static readonly DependencyProperty FilterEnabledProperty = DependencyProperty.Register("FilterEnabled", typeof(bool), typeof(TicketDataGridControl), new PropertyMetadata(false, FilterEnabledChangedCallback));

        /// <summary>
        /// Mirrors the grid's selected item. It is written on each selection change and read by
        /// OpenContainingFolder.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(TicketDataGridControl), new PropertyMetadata(null));

        public static readonly DependencyProperty ShowContextMenuProperty = DependencyProperty.Register("ShowContextMenu", typeof(bool), typeof(TicketDataGridControl), new PropertyMetadata(false));

        public ActionCommand CommandResetFilter { get; private set; }
        public RelayCommand<IRollTicket> CommandSignRollViewable { get; private set; }
        public RelayCommand<IRollTicket> CommandSignRollEditable { get; private set; }
        public RelayCommand<IRollTicket> CommandExportRolls { get; private set; }
        public RelayCommand<IRollTicket> CommandPackageRolls { get; private set; }
        public RelayCommand<DirectoryToOpen> CommandOpenContainingFolder { get; private set; }

        /// <summary>
        /// Static, so all instances share one filter and the static predicate
        /// SelectedRollTickets_Filter can read it.
        /// </summary>
        private static RollListFilter m_CurrentFilter = new RollListFilter();
        /// <summary>
        /// Replacing the filter changes it for every instance. The setter moves this control's
        /// change subscription from the old object to the new one, then rebinds only this control's
        /// Filter panel and refreshes only this grid.
        /// </summary>
        public RollListFilter CurrentFilter
        {
            get { return m_CurrentFilter; }
            set
            {
                if (m_CurrentFilter != value)
                {
                    m_CurrentFilter.PropertyChanged -= CurrentFilterChanged;
                    m_CurrentFilter = value;
                    m_CurrentFilter.PropertyChanged += CurrentFilterChanged;
                    Filter.DataContext = m_CurrentFilter;
                    NotifyPropertyChange("CurrentFilter");
                    CollectionViewSource.GetDefaultView(QueueRolls.ItemsSource)?.Refresh();
                }
            }
        }

        private Visibility m_RollStateVisibility = Visibility.Collapsed;
        /// <summary>
        /// Read from the settings on each get; RollManagementSettingsChanged raises its
        /// notification when ShowRollNumber changes.
        /// </summary>
        public Visibility RollNumberVisibility
        {
            get
            {
                if (m_RollManagementSettings.ShowRollNumber)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Set by ListViewEx_DataContextChanged: visible only when the bound queue's linked state
        /// is InProduction.
        /// </summary>
        public Visibility RollStateVisibility
        {
            get { return m_RollStateVisibility; }
            set
            {
                if (value != m_RollStateVisibility)
                {
                    m_RollStateVisibility = value;
                    NotifyPropertyChange("RollStateVisibility");
                }
            }
        }

        public bool ShowFilter
        {
            get { return (bool)GetValue(ShowFilterProperty); }
            set { SetValue(ShowFilterProperty, value); }
        }

        public bool GroupingEnabled
        {
            get { return (bool)GetValue(GroupingEnabledProperty); }
            set { SetValue(GroupingEnabledProperty, value); }
        }

        public bool FilterEnabled
        {
            get { return (bool)GetValue(FilterEnabledProperty); }
            set { SetValue(FilterEnabledProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }
        public bool ShowContextMenu
        {
            get { return (bool)GetValue(ShowContextMenuProperty); }
            set { SetValue(ShowContextMenuProperty, value); }
        }

        /// <summary>
        /// Initialized before the constructor body runs. It is null when the registry entry is not
        /// IRollManagementSettings, which the constructor and CurrentFilterChanged check.
        /// </summary>
        private IRollManagementSettings m_RollManagementSettings = ServiceRegistry.ServiceExtensions.Settings[SettingsType.RollManagement] as IRollManagementSettings;

        public TicketDataGridControl()
        {
            // Reset acts on the shared filter, so its property changes reach CurrentFilterChanged
            // and refilter the grid.
            CommandResetFilter = new ActionCommand(p => m_CurrentFilter.Reset(), p => true);

            CommandSignRollViewable = new RelayCommand<IRollTicket>(p => SignRoll(p, RollTicketUsage.Viewable));
            CommandSignRollEditable = new RelayCommand<IRollTicket>(p => SignRoll(p, RollTicketUsage.Editable));
            // The command parameter is ignored; export and package both act on all selected rows.
            CommandExportRolls = new RelayCommand<IRollTicket>(p => ExportRolls(false));
            CommandPackageRolls = new RelayCommand<IRollTicket>(p => ExportRolls(true));

            CommandOpenContainingFolder = new RelayCommand<DirectoryToOpen>(p => OpenContainingFolder(p));

            // QueueRolls and Filter come from the XAML, so InitializeComponent must run before the
            // lines below use them.
            InitializeComponent();

            QueueRolls.SelectionChanged += QueueItemsDataGrid_SelectionChanged;
            this.DataContextChanged += ListViewEx_DataContextChanged;

            if (m_RollManagementSettings != null)
            {
                m_RollManagementSettings.PropertyChanged += RollManagementSettingsChanged;
            }
            Filter.DataContext = CurrentFilter;
            m_CurrentFilter.PropertyChanged += CurrentFilterChanged;
            // The handler is removed before it is added, so the shared filter holds at most one
            // subscription from this control. Construction adds one, Loaded keeps one, Unloaded
            // drops it, and a later Loaded restores it. Loading also reapplies grouping and
            // refreshes the view.
            this.Loaded += (s, e) =>
            {
                m_CurrentFilter.PropertyChanged -= CurrentFilterChanged;
                m_CurrentFilter.PropertyChanged += CurrentFilterChanged;
                Filter.DataContext = m_CurrentFilter;
                RefreshItemsSource();
            };
            this.Unloaded += (s, e) => m_CurrentFilter.PropertyChanged -= CurrentFilterChanged;
        }

        /// <summary>
        /// The currentRoll argument is not used: every selected row is signed with the given usage.
        /// Nothing happens when the roll service is not registered.
        /// </summary>
        private void SignRoll(IRollTicket currentRoll, RollTicketUsage usage)
        {
            IQLinkRollService service = ServiceRegistry.ServiceExtensions.Services[ServiceType.QLinkRoll] as IQLinkRollService;
            if (service != null)
            {
                service.Sign(SelectedRollTickets, usage);
            }
        }

        /// <summary>
        /// Cast throws if a selected row is not an IRollTicket. ToArray takes a snapshot, so later
        /// selection changes do not affect a running call.
        /// </summary>
        private IEnumerable<IRollTicket> SelectedRollTickets => QueueRolls.SelectedItems.Cast<IRollTicket>().ToArray();
        private bool IsItemSelected => QueueRolls.SelectedItem != null;

        private void ExportRolls(bool package)
        {
            IQLinkRollService service = ServiceRegistry.ServiceExtensions.Services[ServiceType.QLinkRoll] as IQLinkRollService;
            if (service != null)
            {
                service.Export(SelectedRollTickets, useWaitScreen: true, package: package);
            }
        }

        /// <summary>
        /// Gated on the roll management setting, not on the FilterEnabled dependency property. It
        /// makes sure a predicate is installed, then refreshes so the new criteria apply.
        /// </summary>
        private void CurrentFilterChanged(object sender, PropertyChangedEventArgs e)
        {
            if (m_RollManagementSettings != null && m_RollManagementSettings.FilterEnabled)
            {
                EvaluateFilterSettings(true, this);
                RefreshItemsSource();
            }
        }

        /// <summary>
        /// Starts Explorer for the selected ticket. For Ticket it selects the .item file:
        /// DeserializedFrom D:\Rolls and name R1 give the arguments /e, /select,
        /// "D:\Rolls\R1.item". For Database it opens AbsoluteDirectory, unquoted, and any other
        /// value passes only /e,. Errors are logged and not rethrown.
        /// </summary>
        private void OpenContainingFolder(DirectoryToOpen directoryToOpen)
        {
            // Requires both a grid selection and a SelectedItem that is an IRollTicket; otherwise
            // nothing happens.
            if (IsItemSelected)
            {
                IRollTicket current = SelectedItem as IRollTicket;
                if (current != null)
                {
                    try
                    {
                        ProcessStartInfo psi = new ProcessStartInfo("explorer.exe");
                        StringBuilder argBuilder = new StringBuilder();
                        argBuilder.Append("/e, ");
                        switch (directoryToOpen)
                        {
                            case DirectoryToOpen.Ticket:
                                argBuilder.Append("/select, \"");
                                argBuilder.Append(Path.Combine(current.DeserializedFrom, current.FileNameWithoutExt + ".item"));
                                argBuilder.Append("\"");
                                break;
                            case DirectoryToOpen.Database:
                                argBuilder.Append(current.AbsoluteDirectory);
                                break;
                        }
                        psi.Arguments = argBuilder.ToString();
                        Process.Start(psi);
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex, "Could not open explorer for roll '{0}'", current);
                    }
                }
            }
        }

        void RollManagementSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ShowRollNumber")
            {
                NotifyPropertyChange("RollNumberVisibility");
            }
        }

        /// <summary>
        /// Only a WatchingDirectoryQueue context is handled; any other context leaves grouping and
        /// RollStateVisibility as they were. Grouping is cleared first, so exactly one OrderID
        /// description remains for the new items.
        /// </summary>
        void ListViewEx_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            WatchingDirectoryQueue queue = this.DataContext as WatchingDirectoryQueue;
            if (queue != null)
            {
                if (GroupingEnabled)
                {
                    this.UnGroup();
                    this.Group("OrderID");

                    if (QueueRolls.ItemsSource != null)
                    {
                        CollectionViewSource.GetDefaultView(QueueRolls.ItemsSource).Refresh();
                    }
                }
                RollStateVisibility = queue.LinkedState == RollState.InProduction ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Static callback for GroupingEnabled. True adds the OrderID group, while false clears
        /// every group description, not just OrderID.
        /// </summary>
        private static void GroupingEnabledChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TicketDataGridControl currentControl = d as TicketDataGridControl;
            if (currentControl == null)
                return;

            object enabled = e.NewValue;
            if (enabled is bool)
            {
                bool isEnabled = (bool)enabled;
                if (isEnabled)
                {
                    currentControl.Group("OrderID");
                }
                else
                {
                    currentControl.UnGroup();
                }
            }
        }

        /// <summary>
        /// Static callback for FilterEnabled: it copies the value to ShowFilter and applies it to
        /// the grid's view.
        /// </summary>
        private static void FilterEnabledChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TicketDataGridControl currentControl = d as TicketDataGridControl;
            if (currentControl == null)
                return;

            object enabled = e.NewValue;
            if (enabled is bool)
            {
                bool isEnabled = (bool)enabled;
                currentControl.ShowFilter = isEnabled;

                EvaluateFilterSettings(isEnabled, currentControl);
            }
        }

        /// <summary>
        /// Does nothing when the grid has no items source. Enabling installs the predicate only if
        /// the view has no filter yet, so repeated calls add nothing; disabling removes any filter
        /// from the view.
        /// </summary>
        private static void EvaluateFilterSettings(bool filterEnabled, TicketDataGridControl ticketControl)
        {
            var colView = CollectionViewSource.GetDefaultView(ticketControl.QueueRolls.ItemsSource);
            if (colView == null)
                return;

            if (filterEnabled)
            {
                if (colView.Filter == null)
                {
                    colView.Filter += new Predicate<object>(SelectedRollTickets_Filter);
                }
            }
            else
            {
                colView.Filter = null;
            }
        }

        /// <summary>
        ///     Allows grouping by the the indicated column name, or disables if none is passed
        /// </summary>
        /// <param name="groupDescription">Name of the column to use for grouping</param>
        public void Group(string groupDescription)
        {
            if (!string.IsNullOrWhiteSpace(groupDescription))
            {
                var view = CollectionViewSource.GetDefaultView(this.QueueRolls.ItemsSource) as CollectionView;
                if (view != null)
                {
                    // A description is added only if none exists for the same property name,
                    // compared ignoring case. This way Group("OrderID") can run on every refresh
                    // without nesting duplicate groups.
                    if (view.GroupDescriptions?.OfType<PropertyGroupDescription>().FirstOrDefault(pgd => pgd.PropertyName.Equals(groupDescription, StringComparison.InvariantCultureIgnoreCase)) == null)
                    {
                        view.GroupDescriptions.Add(new PropertyGroupDescription(groupDescription));
                    }
                }
            }
        }

        /// <summary>
        ///     UnGroups by the indicated column name, or if no description is passed, will clear all of the GroupDescriptions.
        /// </summary>
        /// <param name="groupDescription"></param>
        public void UnGroup(string groupDescription = null)
        {
            var view = CollectionViewSource.GetDefaultView(this.QueueRolls.ItemsSource) as CollectionView;
            if (view != null)
            {
                // A null, empty or whitespace name clears every group description.
                if (string.IsNullOrWhiteSpace(groupDescription))
                {
                    view.GroupDescriptions.Clear();
                    return;
                }

                var groupDescriptions = view.GroupDescriptions?.OfType<PropertyGroupDescription>().FirstOrDefault(pgd => pgd.PropertyName.Equals(groupDescription, StringComparison.InvariantCultureIgnoreCase));
                if (groupDescriptions != null)
                {
                    view.GroupDescriptions.Remove(groupDescriptions);
                }
            }
        }

        private void QueueItemsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Copies the selection into the SelectedItem dependency property first, then re-raises
            // the event to this control's subscribers with the grid as sender.
            this.SelectedItem = QueueRolls.SelectedItem;
            SelectionChanged?.Invoke(sender, e);
        }

        /// <summary>
        ///     Causes a refresh of the data displayed in the list.
        /// </summary>
        public void RefreshItemsSource()
        {
            if (QueueRolls.ItemsSource != null)
            {
                // Group adds nothing when OrderID grouping is already present, so this only
                // restores grouping on a view that has lost it, such as the view of a new items
                // source.
                if (this.GroupingEnabled)
                {
                    this.Group("OrderID");
                }
                // Refresh re-runs the filter predicate and rebuilds the groups.
                CollectionViewSource.GetDefaultView(QueueRolls.ItemsSource).Refresh();
            }
        }

        /// <summary>
        /// Walks up the visual tree from the clicked element to the nearest DataGridRow and toggles
        /// its details; if no row is found, nothing changes.
        /// </summary>
        private void ShowHideDetails(object sender, RoutedEventArgs e)
        {
            Visual visual = sender as Visual;
            while (visual != null)
            {
                var dataGridRow = visual as DataGridRow;
                if (dataGridRow != null)
                {
                    dataGridRow.DetailsVisibility = dataGridRow.DetailsVisibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
                    return;
                }
                visual = VisualTreeHelper.GetParent(visual) as Visual;
            }
        }

        public ItemCollection Items
        {
            get { return this.QueueRolls.Items; }
        }

        public int SelectedIndex
        {
            get
            {
                return QueueRolls.SelectedIndex;
            }
            set
            {
                QueueRolls.SelectedIndex = value;
            }
        }

        public IList SelectedItems
        {
            get
            {
                return QueueRolls.SelectedItems;
            }
        }

        /// <summary>
        /// Static predicate that reads the shared filter. An empty filter shows every row;
        /// otherwise only IRollTicket rows accepted by HasMatch are shown.
        /// </summary>
        private static bool SelectedRollTickets_Filter(object item)
        {
            var current = m_CurrentFilter;
            if (current.IsEmpty())
                return true;

            IRollTicket rollTicket = item as IRollTicket;
            if (rollTicket == null)
                return false;

            return current.HasMatch(rollTicket);
        }

        /// <summary>
        /// Raised after SelectedItem has been updated, once for each grid selection change.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged;
    }
}
