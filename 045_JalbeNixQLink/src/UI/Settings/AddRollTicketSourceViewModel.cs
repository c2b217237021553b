/*
 * View model for the dialog that adds or edits a roll ticket source: a name, a folder path, an
 * archive-only flag and a local-press flag. PrepareAddNew or PrepareEdit sets the mode, and
 * PathInputAllowed then tells Confirm whether to call the source service's Add or Edit. Each
 * change to the path, name or local press marks the input invalid and restarts a 1.5 second timer
 * whose tick runs validation once, so Ok is enabled only after typing pauses. SetAvailability
 * recomputes which checkboxes may be used after the path, archive or local-press state changes.
 */
namespace JalbeNix.QLink.UI.Settings
{
    using System;
    using System.IO;
    using System.Windows.Forms;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Brilato.Licensing;
    using JalbeNix.QLink.Services;
    using JalbeNix.ServiceRegistry;
    using TubeContracts.Configuration;
    using TubeContracts.Enums;
    using TubeContracts.Infrastructure;
    using TubeContracts.MVVM;
    using TubeContracts.Pattern;
    using ICommand = System.Windows.Input.ICommand;
    using TubeWpfControls.Commands;
    using TubeWpfControls.Utilities;
    using AuxiliaryFunctions.IO;

    public class AddRollTicketSourceViewModel : NotifyPropertyChanged, IViewModelBase, IHideChildWindows
    {
        private string m_UNCPath = string.Empty;
        private string m_Name = string.Empty;
        private bool m_EditingAllowed;
        private bool m_LocalPress;
        private bool m_LocalPressAvailable;
        private bool m_ArchiveOnlyAvailable = true;
        private SourceKind m_SourceKind;
        /// <summary>
        /// The source being edited. PrepareEdit sets it and Confirm passes it to Edit as the entry
        /// to replace; ResetInfo clears it after a successful confirm.
        /// </summary>
        private IRollTicketSourceInfo m_OldInfo;
        /// <summary>
        /// Resolved once from the service registry when the view model is created. The explicit
        /// cast throws if the registered object has another type.
        /// </summary>
        private IQLinkRollTicketSourceService m_SourceInfoService = (IQLinkRollTicketSourceService)ServiceRegistry.ServiceExtensions.Services[ServiceType.QLinkRollTicketSource];
        private bool m_ArchiveOnly;
        /// <summary>
        /// Debounce timer for validation. ResetValidationTimeOut starts it, and ValidateInput runs
        /// on the first tick and stops it again.
        /// </summary>
        private DispatcherTimer m_ValidationTimer;

        public AddRollTicketSourceViewModel()
        {
            // Ok can execute only while IsValid is true. IsValid changes without a property
            // notification, so each change is followed by
            // CommandManager.InvalidateRequerySuggested to make WPF re-query it.
            this.Ok = new ActionCommand(_ => this.Confirm(), _ => IsValid);
            this.FolderBrowserCommand = new ActionCommand(p => this.ShowBrowser());
            this.CommandShowInfo = new RelayCommand<InfoType>(p => this.ShowInfoText(p));

            // The source kind follows the licence: a rewinder licence gives Rewinder, and a press
            // or directory-queue feature gives Press. Otherwise, including when there is no
            // licence service, m_SourceKind keeps its default value. Only Press lets
            // SetAvailability offer local press.
            ILicenseService service = (ILicenseService)ServiceRegistry.ServiceExtensions.Services[ServiceType.License];
            if (service != null && service.IsQLinkRewinder())
            {
                m_SourceKind = SourceKind.Rewinder;
            }
            else if (service != null)
            {
                if (service.IsLicenseFeatureEnabled(Licenses.Press) || service.IsLicenseFeatureEnabled(Licenses.DirectoryQueue))
                {
                    m_SourceKind = SourceKind.Press;
                }
            }
            m_ValidationTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1500) };
            m_ValidationTimer.Tick += ValidateInput;

            // Computes the initial checkbox availability; with the path still empty, local press
            // starts unavailable.
            this.SetAvailability();
        }

        private void ShowInfoText(InfoType p)
        {
            string text = string.Empty;
            // An info type without a case opens the info window with empty text.
            switch (p)
            {
                case InfoType.Archive:
                    text = "Use this option, if the selected folder\n- contains rolls/roll tickets which have been archived or exported\n- has no sub folder structure of press or rewinder (Pending, Sealed, Finished, ...)";
                    break;
                case InfoType.DestinationFolder:
                    text = "The path to the folder that contains the rolls/roll tickets.";
                    break;
                case InfoType.NameOfConnection:
                    text = "This name will be displayed in the roll management window so that you can identify your connection.";
                    break;
                case InfoType.LocalPress:
                    text = "Use this option if you want to activate live editing while the currently produced reel is active. Only works if the selected folder is 'C:\\RENLATIXOrders'.";
                    break;
            }

            InteractionWindow window = new InteractionWindow(text, InteractionWindowStatus.Info);
            window.Show();
        }

        public string UNCPath
        {
            get { return m_UNCPath; }
            set
            {
                if (m_UNCPath != value)
                {
                    m_UNCPath = value;
                    NotifyPropertyChange("UNCPath");
                    // The path decides whether local press can be offered, so availability is
                    // recomputed on each change.
                    SetAvailability();
                    ResetValidationTimeOut();
                }
            }
        }

        public string Name
        {
            get { return m_Name; }
            set
            {
                if (m_Name != value)
                {
                    m_Name = value;
                    NotifyPropertyChange("Name");
                    ResetValidationTimeOut();
                }
            }
        }

        public bool LocalPress
        {
            get { return m_LocalPress; }
            set
            {
                if (m_LocalPress != value)
                {
                    m_LocalPress = value;
                    NotifyPropertyChange("LocalPress");
                    SetAvailability();
                    ResetValidationTimeOut();
                }
            }
        }

        /// <summary>
        /// Called from the input setters. IsValid drops to false at once, disabling Ok, and Stop
        /// followed by Start restarts the full 1500 ms interval. Example: keystrokes at 0, 500 and
        /// 1000 ms lead to a single validation at 2500 ms.
        /// </summary>
        private void ResetValidationTimeOut()
        {
            this.IsValid = false;
            CommandManager.InvalidateRequerySuggested();
            m_ValidationTimer.Stop();
            m_ValidationTimer.Start();
        }

        public bool PathInputAllowed
        {
            get { return m_EditingAllowed; }
            set
            {
                if (m_EditingAllowed != value)
                {
                    m_EditingAllowed = value;
                    NotifyPropertyChange("PathInputAllowed");
                }
            }
        }

        public bool LocalPressAvailable
        {
            get { return m_LocalPressAvailable; }
            set
            {
                if (m_LocalPressAvailable != value)
                {
                    m_LocalPressAvailable = value;
                    NotifyPropertyChange("LocalPressAvailable");
                }
            }
        }

        public bool ArchiveOnlyAvailable
        {
            get { return m_ArchiveOnlyAvailable; }
            set
            {
                if (m_ArchiveOnlyAvailable != value)
                {
                    m_ArchiveOnlyAvailable = value;
                    NotifyPropertyChange("ArchiveOnlyAvailable");
                }
            }
        }

        public bool ArchiveOnly
        {
            get
            {
                return m_ArchiveOnly;
            }
            set
            {
                if (value != m_ArchiveOnly)
                {
                    m_ArchiveOnly = value;
                    NotifyPropertyChange("ArchiveOnly");
                    // Switching archive only on withdraws local-press availability. This setter
                    // recomputes availability but does not restart the validation timer.
                    SetAvailability();
                }
            }
        }

        public ActionCommand FolderBrowserCommand { get; private set; }
        public RelayCommand<InfoType> CommandShowInfo { get; private set; }

        public ICommand Ok { get; private set; }
        public ICommand Cancel { get; private set; }

        public event Action RequestClose = () => { };

        public string Title => "Connect to QLinkNAS / Fileserver";

        public bool Topmost => true;

        /// <summary>
        /// Written only by ResetValidationTimeOut, which sets it to false, and by ValidateInput.
        /// </summary>
        public bool IsValid { get; private set; }

        public void PrepareAddNew()
        {
            this.PathInputAllowed = true;
            // For a new source, local press is offered only when the service has no local-press
            // source yet and the licence gave Press.
            this.LocalPressAvailable = !m_SourceInfoService.HasLocalPress && m_SourceKind == SourceKind.Press;
            this.ArchiveOnlyAvailable = true;
        }

        /// <summary>
        /// Loads an existing source into the form. The setters above each may run SetAvailability
        /// and restart validation, so the three availability flags are set last to override what
        /// SetAvailability computed, which locks path, archive and local press while editing.
        /// </summary>
        internal void PrepareEdit(IRollTicketSourceInfo info)
        {
            m_OldInfo = info;
            UNCPath = info.UNCPath;
            Name = info.Name;
            ArchiveOnly = info.SourceKind == SourceKind.Archive;
            PathInputAllowed = false;
            LocalPress = info.IsLocalPress;
            LocalPressAvailable = false;
            ArchiveOnlyAvailable = false;
        }

        private void ValidateInput(object sender, EventArgs e)
        {
            // An edit keeps its path, which the source it replaces holds; Edit checks it against
            // the other sources on confirm.
            IsValid = this.PathInputAllowed ? m_SourceInfoService.Validate(m_UNCPath, m_Name, m_SourceKind, this.m_LocalPress) : !string.IsNullOrWhiteSpace(m_Name);
            // Re-querying lets Ok reflect the new result, and stopping the timer makes each reset
            // produce exactly one validation.
            CommandManager.InvalidateRequerySuggested();
            m_ValidationTimer.Stop();
        }

        private void Confirm()
        {
            // Archive only overrides the licence-derived kind, so an archive source is stored as
            // SourceKind.Archive on any installation.
            RollTicketSourceInfo info = new RollTicketSourceInfo(m_Name, m_UNCPath, m_ArchiveOnly ? SourceKind.Archive : m_SourceKind, this.m_LocalPress);
            // PathInputAllowed is true after PrepareAddNew and false after PrepareEdit, so it
            // chooses between adding and replacing m_OldInfo.
            bool result = this.PathInputAllowed ? m_SourceInfoService.Add(info) : m_SourceInfoService.Edit(m_OldInfo, info);
            // On failure the form keeps its input so it can be corrected.
            if (result)
            {
                ResetInfo();
            }
        }

        /// <summary>
        /// Clears the form for another entry. The setters restart the validation timer, so Ok stays
        /// disabled until the next tick validates the cleared input.
        /// </summary>
        private void ResetInfo()
        {
            Name = string.Empty;
            UNCPath = string.Empty;
            LocalPress = false;
            m_OldInfo = null;
            this.LocalPressAvailable = !m_SourceInfoService.HasLocalPress;
        }

        private void ShowBrowser()
        {
            using (FolderBrowserDialog folderDialog = new FolderBrowserDialog())
            {
                folderDialog.RootFolder = Environment.SpecialFolder.Desktop;
                Uri currentUri;
                // Only an absolute path parses. For example, C:\Data becomes a file URI whose
                // LocalPath is C:\Data again, while an empty or relative path opens the dialog
                // with no preselection.
                bool isValidUri = Uri.TryCreate(m_UNCPath, UriKind.Absolute, out currentUri);
                folderDialog.SelectedPath = isValidUri ? currentUri.LocalPath : string.Empty;
                if (folderDialog.ShowDialog() == DialogResult.OK)
                {
                    // Assigning through the setter recomputes availability and restarts
                    // validation, just as typing does.
                    this.UNCPath = folderDialog.SelectedPath;
                }
            }
        }

        public void HideChildWindows()
        {

        }

        public void SetAvailability()
        {
            // Archive only and local press exclude each other: archive only can be chosen only
            // while local press is off, and local press only while archive only is off.
            this.m_ArchiveOnlyAvailable = !this.m_LocalPress;
            this.NotifyPropertyChange("ArchiveOnlyAvailable");

            bool localPressAvailable = false;
            // Local press needs all of the following: a non-blank path, archive only off, no
            // existing local-press source in the service, the Press kind, and an existing
            // directory whose full path contains Directories.PathOrders (a case-sensitive
            // substring test).
            if (!string.IsNullOrWhiteSpace(m_UNCPath) && !this.m_ArchiveOnly && !m_SourceInfoService.HasLocalPress && m_SourceKind == SourceKind.Press)
            {
                DirectoryInfo info = new DirectoryInfo(m_UNCPath);
                if (!string.IsNullOrWhiteSpace(m_UNCPath) && info.Exists && info.FullName.Contains(Directories.PathOrders))
                {
                    localPressAvailable = true;
                }
            }

            // Both flags are written to their fields directly and notified unconditionally, so the
            // UI is told even when a value did not change.
            this.m_LocalPressAvailable = localPressAvailable;
            this.NotifyPropertyChange("LocalPressAvailable");
        }
    }
}
