/*
 * Wraps a settings view model as a tab entry and adds the tab's own selection state. Title,
 * Topmost, the OK and Cancel commands and child-window hiding are forwarded to the wrapped view
 * model. Close requests and property changes from it are relayed. Equals and GetHashCode go to the
 * wrapped view model, so comparing an adapter with the view model it wraps returns true.
 * SettingsWindowViewModel relies on that to find the tab to remove.
 */
namespace JalbeNix.QLink.UI.Settings.MVVM
{
    using System;
    using System.ComponentModel;
    using System.Windows.Input;

    using TubeContracts.MVVM;
    using TubeContracts.Pattern;
    using ICommand = System.Windows.Input.ICommand;

    /// <summary>
    /// Adapter from <see cref="IViewModelBase"/> to <see cref="IQLinkSettingViewModel"/> used in settings window.
    /// </summary>
    internal class QLinkSettingViewModelAdapter : NotifyPropertyChanged, IQLinkSettingViewModel
    {
        private IViewModelBase m_VM;
        /// <summary>
        /// Selection belongs to the adapter alone and is not passed to the wrapped view model.
        /// </summary>
        private bool m_IsSelected;

        /// <summary>
        /// The close and property-change subscriptions are made only when vm is not null.
        /// </summary>
        public QLinkSettingViewModelAdapter(IViewModelBase vm)
        {
            m_VM = vm;
            if (m_VM != null)
            {
                m_VM.RequestClose += () => RequestClose?.Invoke();
                // Re-raises with the original event arguments, so bindings on the adapter for
                // names such as Title refresh when the wrapped view model changes them.
                if (m_VM is INotifyPropertyChanged t)
                    t.PropertyChanged += (o, e) => NotifyPropertyChange(e);
            }
        }

        public bool Topmost => m_VM.Topmost;

        public string Title => m_VM.Title;

        public bool IsSelected
        {
            get => m_IsSelected;
            set
            {
                if (m_IsSelected != value)
                {
                    m_IsSelected = value;
                    NotifyPropertyChange();
                }
            }
        }

        public ICommand Ok => m_VM.Ok;

        public ICommand Cancel => m_VM.Cancel;

        public event Action RequestClose = delegate { };

        public override bool Equals(object obj)
        {
            // The argument goes to the wrapped view model's Equals. An adapter compared with its
            // own view model therefore matches, as the unregister lookup in the settings window
            // needs.
            return m_VM.Equals(obj);
        }

        public override int GetHashCode()
        {
            return m_VM.GetHashCode();
        }

        public void HideChildWindows()
        {
            m_VM.HideChildWindows();
        }
    }
}
