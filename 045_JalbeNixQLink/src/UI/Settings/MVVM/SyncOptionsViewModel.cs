namespace JalbeNix.QLink.UI.Settings.MVVM
{
    using System;
    using System.Windows.Input;

    using JalbeNix.ServiceRegistry;
    using JalbeNix.Utils;

    using TubeContracts.Configuration;
    using TubeContracts.MVVM;
    using TubeContracts.Pattern;
    using ICommand = System.Windows.Input.ICommand;

    /// <summary>
    /// View model for the synchronization options.
    /// </summary>
    public class SyncOptionsViewModel : NotifyPropertyChanged, IViewModelBase
    {
        /// <summary>
        /// The ersap settings.
        /// </summary>
        private IQLinkRewinderSettings m_RewinderSettings = ServiceExtensions.Settings[SettingsType.QLinkRewinder] as IQLinkRewinderSettings;

        /// <summary>
        /// Initializes a new instance of the <see cref="SyncOptionsViewModel"/> class.
        /// </summary>
        public SyncOptionsViewModel()
        {
        }

        /// <summary>
        /// Gets a value indicating whether the window is topmost.
        /// </summary>
        public bool Topmost => false;

        /// <summary>
        /// Gets the title of the view.
        /// </summary>
        public string Title => Resources.Translations.SYNC_OPTIONS;

        /// <summary>
        /// Gets or sets the synchronization offset.
        /// </summary>
        public long SyncOffset
        {
            get
            {
                return this.m_RewinderSettings.SynchronizationOffset;
            }

            set
            {
                // Writing the same value again does not touch the settings or raise a
                // notification.
                if (value != this.m_RewinderSettings.SynchronizationOffset)
                {
                    this.m_RewinderSettings.SynchronizationOffset = value;
                    this.NotifyPropertyChange();
                }
            }
        }

        public ICommand Ok => null;

        public ICommand Cancel => null;

        public event Action RequestClose = delegate { };

        public void HideChildWindows()
        {
            // Do nothing. This class doesn't have any child windows
        }
    }
}
