/*
 * Builds the settings window's tab list from the view models registered with the MVVM service.
 * Only those that implement ISettings are kept, each wrapped in QLinkSettingViewModelAdapter.
 * Later registrations and unregistrations add and remove tabs through service events. When the
 * list is not empty, construction selects the first tab. HideWindowCommand can save storage first,
 * then lets every tab hide its child windows, then hides the window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using TubeContracts.Configuration;
using TubeContracts.MVVM;
using TubeContracts.Pattern;
using TubeWpfControls.Commands;

namespace JalbeNix.QLink.UI.Settings
{
    using MVVM;
    using JalbeNix.ServiceRegistry;
    using TubeContracts.IO;
    using TubeWpfControls;

    public class SettingsWindowViewModel : NotifyPropertyChanged
    {
        public ObservableCollection<IQLinkSettingViewModel> Tabs { get; } = new ObservableCollection<IQLinkSettingViewModel>();

        /// <summary>
        /// Both services are resolved once, when the instance is created.
        /// </summary>
        private IMVVMService m_MVVMService = ServiceExtensions.Services[TubeContracts.Infrastructure.ServiceType.MVVM] as IMVVMService;
        private IStorageService m_StorageService = ServiceExtensions.Services[TubeContracts.Infrastructure.ServiceType.Storage] as IStorageService;

        private bool m_SaveOnClose;

        public SettingsWindowViewModel(bool saveOnClose)
        {
            // The view passes the window as the command parameter, and HideWindow hides that
            // window.
            this.HideWindowCommand = new RelayCommand<Window>((p) => this.HideWindow(p));

            // Changes only CurrentSetting. The IsSelected flags of the tabs are not updated here.
            this.ChangeTabCommand = new RelayCommand<IQLinkSettingViewModel>(p => { this.CurrentSetting = p; });

            foreach (IViewModelBase vm in m_MVVMService.GetRegisteredViewModels())
            {
                this.Add(vm);
            }

            // The first tab is selected only at construction. Tabs registered later start
            // unselected.
            if (Tabs.Count > 0)
            {
                Tabs[0].IsSelected = true;
                CurrentSetting = Tabs[0];
            }
            m_SaveOnClose = saveOnClose;

            // Subscribing after the initial loop means view models registered from this point on
            // are added as tabs.
            m_MVVMService.ViewModelRegistered += this.SettingsRegistry_RegisteredEvent;
            m_MVVMService.ViewModelUnregistered += this.SettingsRegistry_UnregisteredEvent;
        }

        private void Add(IViewModelBase vm)
        {
            // View models that do not implement ISettings are skipped, both at startup and on
            // later registration.
            if (vm is ISettings)
                this.Tabs.Add(new QLinkSettingViewModelAdapter(vm));
        }

        private void SettingsRegistry_RegisteredEvent(IViewModelBase vm)
        {
            this.Add(vm);
        }

        private void SettingsRegistry_UnregisteredEvent(IViewModelBase vm)
        {
            // Matches through the adapter's Equals, which compares the wrapped view model with vm.
            IQLinkSettingViewModel setting = Tabs.FirstOrDefault(p => p.Equals(vm));

            if (setting != null)
                Tabs.Remove(setting);
        }

        private static NLog.Logger s_logger = NLog.LogManager.GetCurrentClassLogger();

        private IQLinkSettingViewModel m_CurrentSetting;
        public IQLinkSettingViewModel CurrentSetting
        {
            get { return m_CurrentSetting; }
            set
            {
                if (m_CurrentSetting != value)
                {
                    m_CurrentSetting = value;
                    NotifyPropertyChange();
                }
            }
        }

        public RelayCommand<Window> HideWindowCommand { get; private set; }

        private void HideWindow(Window window)
        {
            // Saving happens before the tabs hide their child windows and before the window itself
            // is hidden.
            if (m_SaveOnClose)
            {
                m_StorageService.Save();
            }

            foreach (IQLinkSettingViewModel vm in Tabs)
                vm.HideChildWindows();

            // Window.Hide keeps the window instance, so the same window and view model can be
            // shown again.
            window.Hide();
        }

        public RelayCommand<IQLinkSettingViewModel> ChangeTabCommand { get; private set; }
    }
}
