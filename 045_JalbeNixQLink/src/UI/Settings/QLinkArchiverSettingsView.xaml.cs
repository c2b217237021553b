/*
 * Shows archiving settings as grid rows, one per roll state. The constructor resolves the settings
 * and license services and chooses which roll states to list from the archiving license feature.
 * It then wraps the stored archiver settings in adapters and assigns them to ArchiverSettings. The
 * control is its own DataContext, so the XAML binds to that property. A left click puts a
 * non-template cell straight into edit mode, and a button opens a folder browser for the selected
 * row's destination folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brilato.Licensing;
using JalbeNix.ServiceRegistry;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.QLink;
using TubeSystem.Workflow.Archiving;
using TubeWpfControls.Utilities;
using TubeWpfControls;
using TubeContracts.Enums;
using Path = System.IO.Path;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace JalbeNix.QLink.UI.Settings
{
    /// <summary>
    /// Interaction logic for QLinkArchiverSettingsView.xaml
    /// </summary>
    public partial class QLinkArchiverSettingsView : UserControl, INotifyPropertyChanged
    {
        private ArchivingSettings m_Settings;

        //List of Archiver queues
        private ObservableCollection<ArchivingSettingAdapter> m_archiverSettings;

        // We use this event for external binding.
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns the archiving settings of the displayed roll states
        /// </summary>
        public ObservableCollection<ArchivingSettingAdapter> ArchiverSettings
        {
            get
            {
                return m_archiverSettings;
            }
            set
            {
                m_archiverSettings = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// This runs before the constructor body; if the registry yields no settings service, the
        /// constructor stops early.
        /// </summary>
        private ISettingsService m_SettingService = (ISettingsService)ServiceExtensions.Services[ServiceType.Settings];

        public QLinkArchiverSettingsView()
        {
            // Set before InitializeComponent so bindings created from the XAML already resolve
            // against this control.
            DataContext = this;

            InitializeComponent();

            var service = ServiceExtensions.Services[ServiceType.License] as ILicenseService;
            if (m_SettingService == null || service == null)
            {
                // Leaving here keeps m_Settings and ArchiverSettings null, so the grid has no
                // rows.
                return;
            }

            // Instead of using IsEnabled - would involve a lot of redundant code - just filter the states
            // that are to displayed..
            IEnumerable<RollState> states;
            if (service.IsLicenseFeatureEnabled(Brilato.Licensing.Licenses.ArchivingEnabled))
            {
                // only enabled archiving is allowed - rest not supported - See EditorSystem
                states = Enum.GetValues(typeof(RollState)).Cast<RollState>().Where((state) => state == RollState.Deleted);
            }
            else
            {
                // full archiving is enabled..
                states = Enum.GetValues(typeof(RollState)).Cast<RollState>().Where((state) => !(state == RollState.None || state == RollState.Repaired || state == RollState.Recovery || state == RollState.Delivered));
            }

            // The adapters write into this instance directly, so grid edits change the object held
            // by the settings service.
            m_Settings = (ArchivingSettings)m_SettingService[SettingsType.QLinkArchiver];

            // Assigning through the property raises PropertyChanged, so the grid, already bound by
            // InitializeComponent, picks up the new list.
            ArchiverSettings = ArchivingSettingAdapter.GetList(m_Settings, states);
        }

        // http://msdn.microsoft.com/de-de/library/system.windows.forms.folderbrowserdialog.folderbrowserdialog.aspx
        private static string ChooseDirectory(string result)
        {
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                dlg.RootFolder = Environment.SpecialFolder.MyComputer;

                Uri uriResult;
                // With UriKind.Absolute a rooted path such as C:\Archive parses and LocalPath
                // gives C:\Archive back; a relative or empty value fails and the dialog opens with
                // no preselection.
                dlg.SelectedPath = Uri.TryCreate(result, UriKind.Absolute, out uriResult) ? uriResult.LocalPath : string.Empty;
                System.Windows.Forms.DialogResult showDialog = dlg.ShowDialog();
                // On cancel the incoming path is returned unchanged, so the caller writes back the
                // same value.
                if (showDialog == System.Windows.Forms.DialogResult.OK)
                {
                    result = dlg.SelectedPath;
                }
            }

            return result;
        }

        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            EditCell(cell, e);
        }

        private void EditCell(DataGridCell cell, RoutedEventArgs e)
        {
            // Cells already editing or read-only keep the click's normal behavior.
            if (cell == null || cell.IsEditing || cell.IsReadOnly)
            {
                return;
            }

            // Template columns are left to handle the click with their own content.
            if (cell.Column is DataGridTemplateColumn)
            {
                return;
            }

            if (!cell.IsFocused)
            {
                cell.Focus();
            }

            // The triggering event args are passed so the grid can hand the click to the editing
            // element.
            DataGridQueues.BeginEdit(e);
            // Invoking an empty action at Background priority blocks until the dispatcher has run
            // queued work of higher priority, such as layout of the new editing element.
            cell.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { return; }));
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (DataGridQueues.SelectedItem is ArchivingSettingAdapter setting)
            {
                // No dialog is shown for a row whose DestinationFolder is null.
                if (setting.DestinationFolder != null)
                {
                    setting.DestinationFolder = ChooseDirectory(setting.DestinationFolder);
                }
            }
        }
    }
}
