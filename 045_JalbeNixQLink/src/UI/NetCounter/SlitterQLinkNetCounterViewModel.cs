/*
 * Drives the slitter net-counter window for the current order. The constructor subscribes to order
 * and roll loads from storage, order position changes, web net-counter updates, net-counter
 * settings, production state and roll ticket changes. It then builds the view model for the
 * current order and starts a two-second background timer. Timer ticks, production state changes
 * and visibility changes re-evaluate the order's counters only while the production service
 * reports production; whether the UI is notified depends on the caller. Dispose stops the timer
 * and removes the same handlers, and does nothing when the storage service was missing.
 */
using System;
using System.Windows;
using System.Windows.Threading;

using AuxiliaryFunctions;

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
using TubeSystem.Workflow.NetCounters;

namespace JalbeNix.QLink.UI.NetCounter
{
    public class SlitterQLinkNetCounterViewModel : NotifyPropertyChanged, IDisposable
    {
        #region Private Fields
        /// <summary>
        /// Volatile flag that makes Dispose unsubscribe only once.
        /// </summary>
        private volatile bool disposed = false;
        private SlitterOrderViewModel m_Order;
        private DispatcherTimer m_UpdateViewTimer;
        /// <summary>
        /// Starts as Hidden; timer ticks notify the UI only while this is Visible.
        /// </summary>
        private Visibility m_WindowVisibility = Visibility.Hidden;

        private readonly IStorageService m_storageService = ServiceExtensions.Services[ServiceType.Storage] as IStorageService;
        private readonly OrderService m_OrderService = ServiceExtensions.Services[ServiceType.Order] as OrderService;
        private readonly IQLinkProductionService m_QLinkProductionService = ServiceExtensions.Services[ServiceType.QLinkProduction] as IQLinkProductionService;

        private readonly IRollSettings m_RollSettings = ServiceExtensions.Settings[SettingsType.Roll] as IRollSettings;
        private readonly ISlitterNetCounterSettings m_QLinkNetCounterSettings = (ServiceExtensions.Settings[SettingsType.QLinkNetCounter] as IQLinkNetCounterSettings).Slitter;
        #endregion

        #region Constructor
        public SlitterQLinkNetCounterViewModel()
        {
            // Without the storage service nothing is subscribed and no timer or order is created,
            // so m_Order stays null and Dispose has nothing to remove.
            if (m_storageService == null)
                return;

            // Set update view timer
            m_UpdateViewTimer = new DispatcherTimer(new TimeSpan(0, 0, 2), DispatcherPriority.Background, UpdateViewTimer_Tick, Dispatcher.CurrentDispatcher);

            // Handlers are wrapped as Invoker delegates; Dispose builds matching wrappers over the
            // same methods to remove them.
            m_storageService.OrderLoad += (Invoker<IStorage>)new Action<IStorage>(this.OnOrderChange);
            m_storageService.RollLoad += (Invoker<IStorage>)new Action<IStorage>(this.OnRollLoad);
            Order.PositionChanged += (Invoker<IOrder>)new Action<IOrder>(this.OnOrderPositionChanged);
            WebNetCountersSupport.CommunicationInstance.WebNetCountersChanged += OnWebNetCountersChanged;

            // The first order is built with the configured physical repeat height, like later
            // orders.
            CurrentOrder = new SlitterOrderViewModel(m_OrderService.Current, m_RollSettings.PhysicalRepeatHeight_mm);

            m_QLinkNetCounterSettings.PropertyChanged += OnSlitterSettingsChanged; //Update UI with new settings values in real time
            m_QLinkProductionService.StateChanged += OnQLinkProductionServiceStateChanged;

            RollTicket.RollTicketChanged += (Invoker<RollTicket, string>)new Action<RollTicket, string>(OnRollTicketChanged);

            m_UpdateViewTimer.Start(); //Start update UI timer
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Both read through m_Order, which exists only if the constructor ran with the storage
        /// service; CurrentArticleID also needs a current position.
        /// </summary>
        public string CurrentOrderID => m_Order.OrderID;
        public string CurrentArticleID => m_Order.CurrentPosition.ArticleID;

        public Visibility WindowVisibility
        {
            get { return m_WindowVisibility; }
            set
            {
                if (value == m_WindowVisibility) return;
                m_WindowVisibility = value;
                EvaluateCounters(value != Visibility.Visible); //Evaluate counters when view gets visible but no notification to UI on order
            }
        }
        public SlitterOrderViewModel CurrentOrder //NetCounters for current order
        {
            get { return m_Order; }
            set
            {
                // Assigning the same instance raises no notification.
                if (value == m_Order) return;
                m_Order = value;
                NotifyPropertyChange(nameof(CurrentOrder));
            }
        }

        public bool ShowRepeatsOrder => m_QLinkNetCounterSettings.ShowOrderRepeats;

        public bool ShowLabelsOrder => m_QLinkNetCounterSettings.ShowOrderLabels;

        public bool ShowLengthNetOKOrder => m_QLinkNetCounterSettings.ShowLengthNetOKOrder;

        public bool ShowLengthDoctorOrder => m_QLinkNetCounterSettings.ShowLengthDoctorOrder;

        public bool ShowLengthNetOrder => m_QLinkNetCounterSettings.ShowOrderLengthNet;

        public bool ShowLengthWasteOrder => m_QLinkNetCounterSettings.ShowLengthWasteOrder;

        public bool ShowLengthTotalOrder => m_QLinkNetCounterSettings.ShowOrderLengthTotal;

        public bool ShowDefectRateOrder => m_QLinkNetCounterSettings.ShowOrderDefectRate;


        public bool ShowRepeatsRoll => m_QLinkNetCounterSettings.ShowRollRepeats;

        public bool ShowLabelsRoll => m_QLinkNetCounterSettings.ShowRollLabels;

        public bool ShowLengthNetRoll => m_QLinkNetCounterSettings.ShowRollLengthNet;

        public bool ShowLengthTotalRoll => m_QLinkNetCounterSettings.ShowRollLengthTotal;

        public bool ShowDefectRateRoll => m_QLinkNetCounterSettings.ShowRollDefectRate;

        public bool ShowDefectsRoll => m_QLinkNetCounterSettings.ShowRollDefects;


        public bool ShowLabelsLanes => m_QLinkNetCounterSettings.ShowLanesLabels;

        public bool ShowLengthNetLanes => m_QLinkNetCounterSettings.ShowLanesLengthNet;

        public bool ShowLengthTotalLanes => m_QLinkNetCounterSettings.ShowLanesLengthTotal;

        public bool ShowDefectsLanes => m_QLinkNetCounterSettings.ShowLanesDefects;

        public bool ShowDefectRateLanes => m_QLinkNetCounterSettings.ShowLanesDefectRate;
        #endregion

        #region Private Methods
        private void OnRollTicketChanged(RollTicket roll, string propertyName)
        {
            // Forwards each roll ticket change, with its property name, to the current order.
            m_Order.FireNotifyRollTicketChanged(roll, propertyName);
        }

        private void OnSlitterSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            NotifyPropertyChange("PropertyName");
        }

        public void OnWebNetCountersChanged(WebNetCountersSupport workflowCounters)
        {
            // Evaluates the pushed RollInfo without the production check that EvaluateCounters
            // applies.
            m_Order.EvaluateCounters(workflowCounters.RollInfo,true); //true since this method is always called from clients
        }

        private void OnRollLoad(IStorage rollStorage)
        {
            var roll = (rollStorage.Info as RollStorageEventArgs).RollTicket;
            // Rolls that are not in production are ignored, so only productive rolls get a net
            // counter in the current order.
            if (!roll.IsInProduction) return;

            m_Order.AddNewRollNetCounter(roll);
        }

        private void OnOrderChange(IStorage obj)
        {
            var order = (obj.Info as OrderStorageEventArgs).Order;
            // A newly loaded order replaces the current view model, built with the current
            // physical repeat height, before the ID and position notifications are raised.
            CurrentOrder = new SlitterOrderViewModel(order, m_RollSettings.PhysicalRepeatHeight_mm);
            NotifyOrderChanged(order);
        }

        private void OnOrderPositionChanged(IOrder order)
        {
            NotifyOrderChanged(order);
        }

        private void NotifyOrderChanged(IOrder order)
        {
            NotifyPropertyChange(nameof(CurrentOrderID));
            // Without a current position, only the order ID is refreshed; the article ID and the
            // order's own notification are skipped.
            if (m_Order.CurrentPosition != null)
            {
                NotifyPropertyChange(nameof(CurrentArticleID));
                m_Order.NotifyOrderChanged(order);
            }
        }

        private void EvaluateCounters(bool notify = false)
        {
            // Outside production the counters keep their last values.
            if (!m_QLinkProductionService.IsInProduction)
                return;

            m_Order.Evaluate(notify);
        }

        private void OnQLinkProductionServiceStateChanged(IProductionState newState, IRollTicketInfo roll)
        {
            EvaluateCounters(true); //notify changes instantly in GUI
        }

        private void UpdateViewTimer_Tick(object sender, EventArgs e)
        {
            // Ticks notify the UI only while the window is visible; hidden ticks still update the
            // values.
            EvaluateCounters(m_WindowVisibility == Visibility.Visible);
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            // An instance built without the storage service has no timer or subscriptions, so it
            // returns at once, as does any call after the first.
            if (disposed || m_storageService == null)
                return;

            m_UpdateViewTimer.Stop();
            m_storageService.OrderLoad -= (Invoker<IStorage>)new Action<IStorage>(this.OnOrderChange);
            m_storageService.RollLoad -= (Invoker<IStorage>)new Action<IStorage>(this.OnRollLoad);
            Order.PositionChanged -= (Invoker<IOrder>)new Action<IOrder>(this.OnOrderPositionChanged);
            WebNetCountersSupport.CommunicationInstance.WebNetCountersChanged -= OnWebNetCountersChanged;

            m_QLinkNetCounterSettings.PropertyChanged -= OnSlitterSettingsChanged;
            m_QLinkProductionService.StateChanged -= OnQLinkProductionServiceStateChanged;

            RollTicket.RollTicketChanged -= (Invoker<RollTicket, string>)new Action<RollTicket, string>(OnRollTicketChanged);

            // Set last, so the flag is only raised once all handlers have been removed.
            disposed = true;
        }
        #endregion
    }
}
