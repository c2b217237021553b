/*
 * Presents the digital-IO settings' pin configurations to a settings window. Field initializers
 * take the settings and the license service from the service registry. The constructor then builds
 * one PinConfigViewModel per pin config and subscribes to the settings' collection and property
 * events. Any change to the pin collection rebuilds the whole list. Any change of a pin's View
 * recomputes ShowAdditionalSettingsColumn, which is true when at least one pin has a view.
 * AvailableFunctions is read live from the settings and re-announced whenever the settings report
 * a change under that name.
 */
using JalbeNix.DigitalIO.Resources;
using JalbeNix.ServiceRegistry;
using Brilato.Licensing;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeContracts.MVVM;
using TubeContracts.Pattern;
using ICommand = System.Windows.Input.ICommand;

namespace JalbeNix.DigitalIO.UI.ViewModels
{
    public class DigitalIOViewModel : NotifyPropertyChanged, IViewModelBase, IHideChildWindows
    {
        public event Action RequestClose = () => { };
        /// <summary>
        /// Field initializers run before the constructor body, so this is already set when
        /// GetViewModelCollection enumerates it. If the registry entry is not an
        /// IDigitalIOSettings, the cast yields null and construction throws at that enumeration.
        /// </summary>
        private IDigitalIOSettings m_DigitalIOSettings = ServiceExtensions.Settings[SettingsType.DigitalIO] as IDigitalIOSettings;
        private bool m_ShowAdditionalSettingsColumn;
        private Brilato.Licensing.ILicenseService m_LicenseService = ServiceExtensions.Services[ServiceType.License] as Brilato.Licensing.ILicenseService;

        public DigitalIOViewModel()
        {
            PinConfigs = GetViewModelCollection();

            // With three pins of which only one uses StartNewRoll, one View is non-null and the
            // column is shown.
            ShowAdditionalSettingsColumn = PinConfigs.Any(p => p.View != null);

            m_DigitalIOSettings.PinConfigs.CollectionChanged += OnPinConfigsCollectionChanged;
            m_DigitalIOSettings.PropertyChanged += OnDigitalIOSettingsChanged;
        }

        private void OnDigitalIOSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change named AvailableFunctions is forwarded; every other settings change is
            // ignored here.
            if (e.PropertyName == nameof(AvailableFunctions))
                NotifyPropertyChange(nameof(AvailableFunctions));
        }

        private void OnPinConfigsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove or replace rebuilds every pin view model and raises the change
            // notification for PinConfigs, then recomputes the column visibility.
            PinConfigs = GetViewModelCollection();
            // PinConfigs has a plain private setter that raises nothing, so without this call
            // bindings would keep showing the old collection.
            NotifyPropertyChange(nameof(PinConfigs));
            ShowAdditionalSettingsColumn = PinConfigs.Any(p => p.View != null);
        }

        public bool ShowAdditionalSettingsColumn
        {
            get { return m_ShowAdditionalSettingsColumn; }
            set
            {
                if (value != m_ShowAdditionalSettingsColumn)
                {
                    m_ShowAdditionalSettingsColumn = value;
                    NotifyPropertyChange(nameof(ShowAdditionalSettingsColumn));
                }
            }
        }
        #region ViewModelBase

        public ICommand Ok { get; private set; }
        public ICommand Cancel { get; private set; }
        public string Title
        {
            get { return Descriptions.SettingsTitle; }
        }

        #endregion

        #region MyRegion
        public ObservableCollection<PinConfigViewModel> PinConfigs { get; private set; }
        public IEnumerable<Functions> AvailableFunctions { get { return m_DigitalIOSettings.AvailableFunctions; } }
        #endregion

        #region IHideChildWindows

        public bool Topmost { get; } = true;

        public void HideChildWindows()
        {
        }

        #endregion

        #region private

        /// <summary>
        /// View models follow the order of the settings collection, and each is hooked to
        /// OnPinConfigPropertyChanged. An empty settings collection gives an empty list and a
        /// hidden column.
        /// </summary>
        private ObservableCollection<PinConfigViewModel> GetViewModelCollection()
        {
            var collection = new ObservableCollection<PinConfigViewModel>();
            foreach (var pinConfig in m_DigitalIOSettings.PinConfigs)
            {
                var viewModel = new PinConfigViewModel(pinConfig);
                viewModel.PropertyChanged += OnPinConfigPropertyChanged;
                collection.Add(viewModel);
            }
            return collection;
        }
        private void OnPinConfigPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Of all pin properties, only View affects column visibility.
            if (e.PropertyName == nameof(PinConfigViewModel.View))
                ShowAdditionalSettingsColumn = PinConfigs.Any(p => p.View != null);
        }
        #endregion
    }
}
