/*
 * Keeps a press net-counter display in step with production by holding a PressOrderViewModel as
 * its binding source and raising change notifications when storage, order, settings or production
 * state change. Its services and settings are fetched from the shared registry when the instance
 * is created. The constructor then subscribes to their events and starts a two-second background
 * timer. Order loads replace CurrentOrder, while job loads and position changes only re-announce
 * the order and article IDs. Timer ticks, visibility changes and production state changes refresh
 * the counters, but only while production is running. Dispose stops the timer and detaches the
 * handlers the constructor attached.
 */
namespace JalbeNix.QLink.UI.NetCounter
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Threading;

    using JalbeNix.ServiceRegistry;
    using JalbeNix.Utils;

    using TubeContracts.Configuration;
    using TubeContracts.Configuration.QLink;
    using TubeContracts.Infrastructure;
    using TubeContracts.IO;
    using TubeContracts.Pattern;
    using TubeContracts.QLink;
    using TubeContracts.QLink.Production;

    using TubeSystem.Objects.Orders;
    using TubeSystem.Objects.Storage;
    using TubeSystem.Workflow;
    using TubeSystem.Workflow.NetCounters;

    public class PressQLinkNetCounterViewModel : NotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Set only at the end of Dispose; once true, later Dispose calls return at once without
        /// touching the timer or events.
        /// </summary>
        private volatile bool disposed;
        private PressOrderViewModel m_Order;
        private DispatcherTimer m_UpdateViewTimer;
        private Visibility m_WindowVisibility = Visibility.Hidden;

        /// <summary>
        /// Field initialisers run before the constructor body, so every service is resolved at
        /// creation. This one uses a direct cast, which throws on a wrong type, while the others
        /// below use as and become null instead.
        /// </summary>
        private IStorageService m_storageService =
            (IStorageService)ServiceExtensions.Services[ServiceType.Storage];

        private OrderService m_OrderService = ServiceExtensions.Services[ServiceType.Order] as OrderService;

        private IQLinkProductionService m_QLinkProductionService =
            ServiceExtensions.Services[ServiceType.QLinkProduction] as IQLinkProductionService;

        /// <summary>
        /// Only the Press section of the net-counter settings is kept. Its PropertyChanged event is
        /// what keeps the Show* properties current in the view.
        /// </summary>
        private IPressNetCounterSettings m_PressNetCounterSettings =
            (ServiceExtensions.Settings[SettingsType.QLinkNetCounter] as IQLinkNetCounterSettings).Press;

        public PressQLinkNetCounterViewModel()
        {
            // Without a storage service the constructor stops here, so no timer is made, no event
            // is subscribed and CurrentOrder stays null. Dispose checks the same field before
            // stopping the timer.
            if (m_storageService == null)
            {
                return;
            }

            // The timer is bound to the dispatcher of the constructing thread, so its ticks run
            // there; build this object on the UI thread for ticks to reach its bindings.
            m_UpdateViewTimer = new DispatcherTimer(
                new TimeSpan(0, 0, 2),
                DispatcherPriority.Background,
                this.UpdateViewTimer_Tick,
                Dispatcher.CurrentDispatcher);
            m_storageService.JobLoad += (Action<IStorage>)(Invoker<IStorage>)new Action<IStorage>(OnArticleChanged);
            m_storageService.OrderLoad += (Action<IStorage>)(Invoker<IStorage>)new Action<IStorage>(OnOrderChange);
            m_storageService.RollLoad += (Action<IStorage>)(Invoker<IStorage>)new Action<IStorage>(OnRollLoad);
            Order.PositionChanged += (Action<IOrder>)(Invoker<IOrder>)new Action<IOrder>(OnOrderPositionChanged);
            WebNetCountersSupport.CommunicationInstance.WebNetCountersChanged += OnWebNetCountersChanged;
            // The starting order view model wraps whatever order the order service holds now.
            // OnOrderChange replaces it on every later order load.
            CurrentOrder = new PressOrderViewModel(m_OrderService.Current);
            m_PressNetCounterSettings.PropertyChanged += this.OnQLinkNetCounterSettingsChanged;
            m_QLinkProductionService.StateChanged += this.OnQLinkProductionServiceStateChanged;
            RollTicket.RollTicketChanged += (Action<RollTicket, string>)(Invoker<RollTicket, string>)new Action<RollTicket, string>(OnRollTicketChanged);
            // Started last, so the first tick already finds CurrentOrder set and every handler
            // attached.
            m_UpdateViewTimer.Start();
        }

        /// <summary>
        /// Adds a counter row for a loaded roll only when its ticket reports it is in production;
        /// other rolls are ignored. The storage Info is read as RollStorageEventArgs.
        /// </summary>
        private void OnRollLoad(IStorage rollStorage)
        {
            var rollEventArgs = rollStorage.Info as RollStorageEventArgs;
            if (!((IRollTicketInfo)rollEventArgs.RollTicket).IsInProduction)
            {
                return;
            }

            m_Order.AddNewRollNetCounter(rollEventArgs.RollTicket);
        }

        /// <summary>
        /// Display Order.OrderID in TextBox
        /// </summary>
        public string CurrentOrderID
        {
            get
            {
                return m_Order.OrderID;
            }
        }

        /// <summary>
        /// Display Order.CurrentPosition.ArticleID in TextBox
        /// </summary>
        public string CurrentArticleID
        {
            get
            {
                return m_Order.CurrentPosition.ArticleID;
            }
        }

        /// <summary>
        /// Visible/Hidden property for Window NetCounters must be visible
        /// </summary>
        public Visibility WindowVisibility
        {
            get
            {
                return m_WindowVisibility;
            }

            set
            {
                // Setting the same value is ignored. Any real change asks for a counter refresh,
                // which NotifyCounterChanged performs only during production.
                if (value != m_WindowVisibility)
                {
                    m_WindowVisibility = value;
                    NotifyCounterChanged(value != Visibility.Visible);
                }
            }
        }

        /// <summary>
        /// Datacontext for counter layout
        /// </summary>
        public PressOrderViewModel CurrentOrder
        {
            get
            {
                return m_Order;
            }

            set
            {
                // Assigning the same reference raises no notification, so bindings are not
                // refreshed needlessly.
                if (value == m_Order)
                {
                    return;
                }

                m_Order = value;
                NotifyPropertyChange("CurrentOrder");
            }
        }

        /// <summary>
        /// Repeat col appear must be visible
        /// </summary>
        public bool ShowRepeats
        {
            // The Show* getters read the settings object live rather than a cached copy. Each one
            // has the same name as its setting, which is why forwarding the setting's property
            // name at OnQLinkNetCounterSettingsChanged refreshes the matching binding.
            get
            {
                return m_PressNetCounterSettings.ShowRepeats;
            }
        }

        /// <summary>
        /// Labels col appear must be visible
        /// </summary>
        public bool ShowLabels
        {
            get
            {
                return m_PressNetCounterSettings.ShowLabels;
            }
        }

        /// <summary>
        /// LengthNet col appear must be visible
        /// </summary>
        public bool ShowLengthNet
        {
            get
            {
                return m_PressNetCounterSettings.ShowLengthNet;
            }
        }

        /// <summary>
        /// ShowLengthTotal col appear must be visible
        /// </summary>
        public bool ShowLengthTotal
        {
            get
            {
                return m_PressNetCounterSettings.ShowLengthTotal;
            }
        }

        /// <summary>
        /// Defects col appear must be visible
        /// </summary>
        public bool ShowDefects
        {
            get
            {
                return m_PressNetCounterSettings.ShowDefects;
            }
        }

        /// <summary>
        /// DefectRate col appear must be visible
        /// </summary>
        public bool ShowDefectRate
        {
            get
            {
                return m_PressNetCounterSettings.ShowDefectRate;
            }
        }

        /// <summary>
        /// Passes the roll and the changed property name on to the order view model, which decides
        /// what to refresh.
        /// </summary>
        private void OnRollTicketChanged(RollTicket roll, string propertyName)
        {
            m_Order.FireNotifyRollTicketChanged(roll, propertyName);
        }

        private void OnQLinkNetCounterSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            // Raises the name of the setting that changed.
            NotifyPropertyChange(e.PropertyName);
        }

        /// <summary>
        /// Public, unlike the other handlers, and hands the roll info carried by the web counters
        /// to the order view model's refresh.
        /// </summary>
        public void OnWebNetCountersChanged(WebNetCountersSupport workflowCounters)
        {
            m_Order.FireNotifyPropertiesChanged(workflowCounters.RollInfo);
        }

        /// <summary>
        /// A new order replaces the whole order view model with one built from the order service's
        /// current order. The ID notifications then make the text boxes read from the new instance.
        /// </summary>
        private void OnOrderChange(IStorage obj)
        {
            CurrentOrder = new PressOrderViewModel(m_OrderService.Current);
            NotifyOrderChanged();
        }

        /// <summary>
        /// Job loads and position changes keep the same order view model and only re-announce the
        /// order and article IDs.
        /// </summary>
        private void OnArticleChanged(IStorage obj)
        {
            this.NotifyOrderChanged();
        }

        private void OnOrderPositionChanged(IOrder order)
        {
            this.NotifyOrderChanged();
        }

        private void NotifyOrderChanged()
        {
            NotifyPropertyChange("CurrentOrderID");

            // CurrentArticleID dereferences CurrentPosition, so its notification is raised only
            // when a position exists. This keeps bindings from reading through a null position.
            if (m_Order.CurrentPosition != null)
            {
                NotifyPropertyChange("CurrentArticleID");
            }
        }

        /// <summary>
        /// Runs for timer ticks, visibility changes and production state changes alike. Outside
        /// production all of them leave the counters untouched.
        /// </summary>
        private void NotifyCounterChanged(bool evaluateLanesOnly = false)
        {
            if (m_QLinkProductionService.IsInProduction)
            {
                m_Order.FireNotifyPropertiesChanged();
            }
        }

        private void OnQLinkProductionServiceStateChanged(IProductionState newState, IRollTicketInfo roll)
        {
            NotifyCounterChanged(false);
        }

        /// <summary>
        /// Fires every two seconds at background priority and passes whether the window is
        /// currently not visible.
        /// </summary>
        private void UpdateViewTimer_Tick(object sender, EventArgs e)
        {
            NotifyCounterChanged(m_WindowVisibility != Visibility.Visible);
        }

        /// <summary>
        /// Detaches the handlers in the same order the constructor attached them. The timer and
        /// storage handlers are handled only when a storage service exists, since only then did the
        /// constructor set them up.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            if (m_storageService != null)
            {
                m_UpdateViewTimer.Stop();

                m_storageService.JobLoad -= (Action<IStorage>)(Invoker<IStorage>)new Action<IStorage>(OnArticleChanged);
                m_storageService.OrderLoad -= (Action<IStorage>)(Invoker<IStorage>)new Action<IStorage>(OnOrderChange);
                m_storageService.RollLoad -= (Action<IStorage>)(Invoker<IStorage>)new Action<IStorage>(OnRollLoad);
            }

            Order.PositionChanged -= (Action<IOrder>)(Invoker<IOrder>)new Action<IOrder>(OnOrderPositionChanged);
            WebNetCountersSupport.CommunicationInstance.WebNetCountersChanged -= OnWebNetCountersChanged;
            m_PressNetCounterSettings.PropertyChanged -= this.OnQLinkNetCounterSettingsChanged;
            m_QLinkProductionService.StateChanged -= this.OnQLinkProductionServiceStateChanged;
            RollTicket.RollTicketChanged -= (Action<RollTicket, string>)(Invoker<RollTicket, string>)new Action<RollTicket, string>(OnRollTicketChanged);
            disposed = true;
        }
    }
}
