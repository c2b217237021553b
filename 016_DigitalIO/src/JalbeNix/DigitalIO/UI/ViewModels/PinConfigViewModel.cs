/*
 * Wraps one IPinConfig for a row in the settings grid. Most properties read and write straight
 * through to the wrapped config. DistanceMM and Color reach into FunctionConfig only when it has
 * the matching concrete type. The wrapper weakly listens to both the pin config and its current
 * function config, re-raising each change under the same property name. When FunctionConfig is
 * replaced, it re-subscribes to the new object and picks a new editor View. View is a
 * DistanceConfigView for the four roll and flag functions and null otherwise, which the parent
 * uses to show or hide its extra column.
 */
using JalbeNix.DigitalIO.UI.Views;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using TubeContracts.Configuration;
using TubeContracts.Pattern;
using TubeContracts.MVVM;
using TubeContracts;
using ICommand = System.Windows.Input.ICommand;

namespace JalbeNix.DigitalIO.UI.ViewModels
{
    public class PinConfigViewModel : NotifyPropertyChanged, IPinConfig, IViewModelBase, IHideChildWindows
    {
        public event Action RequestClose = () => { };
        private IViewBase m_View;
        private IPinConfig m_PinConfig;
        public PinConfigViewModel(IPinConfig pinConfig)
        {
            m_PinConfig = pinConfig;

            // Init view after model is initialized
            UpdateFunctionConfigView();
            // The weak event manager keeps the pin config from holding this view model alive. The
            // parent discards and recreates these view models on every collection change.
            WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.AddHandler(m_PinConfig, nameof(INotifyPropertyChanged.PropertyChanged), OnPinConfigChanged);
            // Listening on the function config too means edits inside it, such as DistanceMM,
            // surface as notifications on this view model.
            WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.AddHandler(m_PinConfig.FunctionConfig, nameof(INotifyPropertyChanged.PropertyChanged), OnPinConfigChanged);
        }

        public void HideChildWindows()
        {
        }
        private void UpdateFunctionConfigView()
        {
            // Leaves View = null if it is not needed since then visibility of the column 
            // should be reset to not visible
            switch (m_PinConfig.Function)
            {
                case Functions.StartNewRoll:
                case Functions.InsertGreenFlag:
                case Functions.InsertRedFlag:
                case Functions.InsertYellowFlag:
                    View = new DistanceConfigView(m_PinConfig.FunctionConfig);
                    break;
                default:
                    View = null;
                    break;
            }
        }
        public ICommand Ok
        {
            get { return null; }
        }

        public ICommand Cancel
        {
            get { return null; }
        }
        

        public string Title
        {
            get { return null; }
        }

        public int Channel
        {
            get { return m_PinConfig.Channel; }
            // These setters raise nothing themselves. Any notification comes from
            // OnPinConfigChanged re-raising the wrapped config's event.
            set { m_PinConfig.Channel = value; }
        }

        public double DistanceMM
        {
            // If FunctionConfig is not a DistanceConfig, including null, the getter returns 0 and
            // the setter does nothing.
            get { return (FunctionConfig as DistanceConfig)?.DistanceMM ?? 0; }
            set { if (FunctionConfig is DistanceConfig c) c.DistanceMM = value;   }
        }


        public bool Enabled
        {
            get { return m_PinConfig.Enabled; }
            set { m_PinConfig.Enabled = value; }
        }

        public Functions Function
        {
            get { return m_PinConfig.Function; }
            set { m_PinConfig.Function = value; }
        }

        public Triggers Trigger
        {
            get { return m_PinConfig.Trigger; }
            set { m_PinConfig.Trigger = value; }
        }

        public int DebouncingTimeoutMS
        {
            get { return m_PinConfig.DebouncingTimeoutMS; }
            set { m_PinConfig.DebouncingTimeoutMS = value; }
        }

        public Color Color
        {
            // Mirrors DistanceMM: a non-ColoredDistanceConfig yields default(Color), and writes
            // are dropped.
            get { return (FunctionConfig as ColoredDistanceConfig)?.Color ?? default(Color); }
            set { if (FunctionConfig is ColoredDistanceConfig c) c.Color = value; }
        }

        public IFunctionConfig FunctionConfig
        {
            get { return m_PinConfig.FunctionConfig; }
        }

        public IViewBase View
        {
            get { return m_View; }
            set
            {
                // The comparison is by reference, so a newly created DistanceConfigView always
                // notifies, even when the function is unchanged.
                if (!ReferenceEquals(value, m_View))
                {
                    m_View = value;
                    NotifyPropertyChange(nameof(View));
                }
            }
        }

        public bool Topmost { get; } = true;
        public long LastTriggeredTicks { get; set; }
        public bool CanTrigger(long ticks)
        {
            return false;
        }
        private void OnPinConfigChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every name is re-raised as-is, including FunctionConfig itself, before the
            // re-subscription below.
            NotifyPropertyChange(e.PropertyName);
            if (e.PropertyName == nameof(FunctionConfig))
            {
                // Removing first, then adding on the current function config, leaves it holding
                // exactly one subscription from this view model.
                WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.RemoveHandler(m_PinConfig.FunctionConfig, nameof(INotifyPropertyChanged.PropertyChanged), OnPinConfigChanged);
                WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.AddHandler(m_PinConfig.FunctionConfig, nameof(INotifyPropertyChanged.PropertyChanged), OnPinConfigChanged);
                // The view is rebuilt after re-subscribing, so the new DistanceConfigView wraps
                // the same object now being listened to.
                UpdateFunctionConfigView();
            }
        }
    }
}
