/*
 * Wraps an order for the slitter net counter view and implements IOrder by passing every member to
 * the wrapped order. It also keeps one order-level counter view model and a Counter collection of
 * roll view models. That collection is filled from the order's roll counters at construction and
 * extended by AddNewRollNetCounter. The evaluation methods refresh the lane counters of one roll,
 * taken as the last entry when no roll is given. When notify is true they also recompute the order
 * totals over every roll in Counter with the stored repeat length. FireNotifyRollTicketChanged
 * sends roll ticket changes to the matching roll rows by property name.
 */
namespace JalbeNix.QLink.UI.NetCounter
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    using TubeContracts.Pattern;

    using TubeContracts.QLink;

    using TubeSystem.Workflow;
    using TubeSystem.Workflow.NetCounters;

    public class SlitterOrderViewModel : NotifyPropertyChanged, IOrder
    {
        /// <summary>
        /// Passed unchanged as repeatLength whenever the order-level counters are recomputed.
        /// </summary>
        private double m_RepeatLength;
        private IOrder m_Order;
        private SlitterOrderNetCounterViewModel m_OrderNetCounterVM;

        public ObservableCollection<SlitterOrderNetCounterViewModel> OrderNetCounter { get; } = new ObservableCollection<SlitterOrderNetCounterViewModel>();
        /// <summary>
        /// Roll rows in the order they were added; the evaluation methods take the last entry as
        /// the latest roll.
        /// </summary>
        public ObservableCollection<SlitterRollNetCounterViewModel> Counter { get; } = new ObservableCollection<SlitterRollNetCounterViewModel>();

        /// <summary>
        /// OrderViewModel Constructor.
        /// </summary>
        public SlitterOrderViewModel(IOrder order, double repeatHeight)
        {
            m_RepeatLength = repeatHeight;
            m_Order = order;
            m_OrderNetCounterVM = new SlitterOrderNetCounterViewModel(order);
            // The single order-level counter is put in a collection so the view can bind to it
            // like a list.
            this.OrderNetCounter.Add(m_OrderNetCounterVM);
            foreach (var rollnetCounter in order.RollCounters)
            {
                Counter.Add(new SlitterRollNetCounterViewModel(rollnetCounter));
            }
        }

        /// <summary>
        /// Expects CurrentPosition to be set, since each position's ArticleID is compared with it.
        /// It searches every position of the current article and appends a row for each roll
        /// counter whose roll is the same roll. Nothing checks Counter first, so a repeated call
        /// for the same roll adds further rows.
        /// </summary>
        public void AddNewRollNetCounter(IRollTicket roll)
        {
            foreach (var position in OrderPositions)
            {
                if (position.ArticleID != CurrentPosition.ArticleID)
                {
                    continue;
                }

                foreach (var rollCounter in position.RollCounters)
                {
                    if (rollCounter.Roll.IsSameRollAs(roll))
                    {
                        Counter.Add(new SlitterRollNetCounterViewModel(rollCounter));
                    }
                }
            }
        }

        /// <summary>
        /// Evaluates the counters.
        /// </summary>
        internal void EvaluateCounters(IRollTicketInfo roll, bool notify)
        {
            // A null roll selects the latest row; otherwise the first row whose Description equals
            // the roll description is used. If no row is found, the lane step is skipped but the
            // order totals can still be recomputed.
            SlitterRollNetCounterViewModel rollCounter = GetRollCounter(roll);
            if (rollCounter != null)
            {
                rollCounter.EvaluateLaneCounters(notify);
            }

            // With notify false only the roll's lane counters are evaluated and the order totals
            // stay as they are.
            if (notify)
            {
                m_OrderNetCounterVM.EvaluateCounters(Counter, m_RepeatLength, true);
            }
        }

        /// <summary>
        /// Evaluate all counters of ActTotal and OrderTotal
        /// </summary>
        public void Evaluate(bool notify = false)
        {
            // Counter[...] is a SlitterRollNetCounterViewModel, so the public overload below runs.
            // An empty Counter makes this do nothing.
            int latestRollIndex = Counter.Count;
            if (latestRollIndex > 0)
            {
                EvaluateCounters(Counter[latestRollIndex - 1], notify);
            }
        }

        /// <summary>
        /// Gets the roll counter.
        /// </summary>
        /// <param name="rollInfo">The roll info.</param>
        /// <returns></returns>
        private SlitterRollNetCounterViewModel GetRollCounter(IRollTicketInfo rollInfo)
        {
            // Returns the last row when no roll is given and the first row with a matching
            // description otherwise. It returns null when Counter is empty or nothing matches.
            if (rollInfo == null)
            {
                int latestRollIndex = Counter.Count;
                if (latestRollIndex > 0)
                {
                    return Counter[latestRollIndex - 1];
                }
            }
            else
            {
                foreach (var counter in Counter)
                {
                    if (rollInfo != null && counter.Description == rollInfo.RollDescription)
                    {
                        return counter;
                    }
                }
            }

            return null;
        }
        
        /// <summary>
        /// The roll row is notified first, then the order-level row; a null roll notifies only the
        /// order-level row.
        /// </summary>
        private void NotifyChanges(SlitterRollNetCounterViewModel rollCounter = null)
        {
            if (rollCounter != null)
            {
                rollCounter.NotifyChanges();
            }

            m_OrderNetCounterVM.NotifyChanges();
        }

        /// <summary>
        /// Evaluates the counters.
        /// </summary>
        public void EvaluateCounters(SlitterRollNetCounterViewModel rollCounter, bool notify = false)
        {
            if (rollCounter != null)
            {
                rollCounter.EvaluateLaneCounters(notify);
            }

            // The changes are announced before the order totals are recomputed over all rows in
            // Counter, and that recomputation then raises its own notifications.
            if (notify)
            {
                NotifyChanges(rollCounter);
                m_OrderNetCounterVM.EvaluateCounters(Counter, m_RepeatLength, true);
            }
        }

        /// <summary>
        /// Notifies the order is changed.
        /// </summary>
        /// <param name="order">The order.</param>
        public void NotifyOrderChanged(IOrder order)
        {
            // Only the stored description text is replaced; no change notification is raised here,
            // and the lengths stay as they are until the next evaluation.
            m_OrderNetCounterVM.SetDescription(order);
        }

        public void FireNotifyRollTicketChanged(IRollTicket roll, string propertyName)
        {
            // Property names not listed below are ignored. The ID and description cases and the
            // lane-state case touch only the rows for the same roll, while State refreshes every
            // row that has a roll, whichever roll it is.
            switch (propertyName)
            {
                case "RollID":
                case "RollDescription":
                    foreach (var rollCounter in Counter)
                    {
                        if (rollCounter.Roll != null && rollCounter.Roll.IsSameRollAs(roll))
                        {
                            rollCounter.NotifyDescriptionChanged();
                        }
                    }

                    break;

                case "LanesStates":
                    foreach (var rollCounter in Counter)
                    {
                        if (rollCounter.Roll != null && rollCounter.Roll.IsSameRollAs(roll))
                        {
                            rollCounter.FireNotifyLaneStateChanged();
                        }
                    }

                    break;

                case "State":
                    foreach (var rollCounter in Counter)
                    {
                        if (rollCounter.Roll != null)
                        {
                            rollCounter.FireNotifyRollStateChanged();
                        }
                    }

                    break;
            }
        }

        #region implementation of TubeSystem.Workflow.NetCounters.IOrder

        /// <summary>
        /// Every IOrder member below reads from or forwards to the wrapped order. OrderCounter and
        /// RollCounters are therefore read live, while Counter changes only through the constructor
        /// and AddNewRollNetCounter.
        /// </summary>
        public string OrderID
        {
            get
            {
                return m_Order.OrderID;
            }
        }

        public string OrderDescription
        {
            get
            {
                return m_Order.OrderDescription;
            }

            set
            {
                m_Order.OrderDescription = value;
            }
        }

        public string Directory
        {
            get
            {
                return m_Order.Directory;
            }
        }

        public OrderNetCounter OrderCounter
        {
            get
            {
                return m_Order.OrderCounter;
            }
        }

        public List<OrderPosition> OrderPositions
        {
            get
            {
                return m_Order.OrderPositions;
            }
        }

        public IOrderPosition CurrentPosition
        {
            get
            {
                return m_Order.CurrentPosition;
            }
        }

        public IEnumerable<RollNetCounter> RollCounters
        {
            get
            {
                return m_Order.RollCounters;
            }
        }

        public long TotalNettoLabels
        {
            get
            {
                return m_Order.TotalNettoLabels;
            }
        }

        public long TotalNettoRepeats
        {
            get
            {
                return m_Order.TotalNettoRepeats;
            }
        }

        public bool IsNoOrder { get => m_Order.IsNoOrder; }

        public int GetRollCount(string articleName)
        {
            return m_Order.GetRollCount(articleName);
        }

        public void AddPosition(string articleName, string templateName)
        {
            m_Order.AddPosition(articleName, templateName);
        }

        public void Reset()
        {
            m_Order.Reset();
        }

        public void Store()
        {
            m_Order.Store();
        }

        /// <summary>
        /// The flag is handed on unchanged; how it affects counting is decided by the wrapped
        /// order.
        /// </summary>
        public void UpdateRollCounters(IRollTicket roll, bool InspectionOffAsDefect)
        {
            m_Order.UpdateRollCounters(roll, InspectionOffAsDefect);
        }

        public void UpdateRollCounters(IRollTicket roll)
        {
            m_Order.UpdateRollCounters(roll);
        }

        public void UpdateWorkflowCounters(WebNetCountersSupport workflowCounters)
        {
            m_Order.UpdateWorkflowCounters(workflowCounters);
        }

        public void AddRollToCurrentPosition(IRollTicket roll, bool countLabelsAsBadWhenInspectionIsOff)
        {
            m_Order.AddRollToCurrentPosition(roll, countLabelsAsBadWhenInspectionIsOff);
        }
        #endregion implementation of TubeSystem.Workflow.NetCounters.IOrder
    }
}
