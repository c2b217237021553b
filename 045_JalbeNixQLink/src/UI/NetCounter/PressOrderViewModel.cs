namespace JalbeNix.QLink.UI.NetCounter
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;


    using TubeContracts.Pattern;
    using TubeContracts.QLink;

    using TubeSystem.Workflow;
    using TubeSystem.Workflow.NetCounters;

    /// <summary>
    /// Model corallary of <see cref="Order"/> that also holds the data that it need to be visualized.
    /// </summary>
    public class PressOrderViewModel : NotifyPropertyChanged, IOrder
    {
        private IOrder m_Order;
        private PressOrderNetCounterViewModel m_OrderNetCounterVM;

        public ObservableCollection<NetCounterBaseViewModel> Counter { get; } = new ObservableCollection<NetCounterBaseViewModel>();

        public PressOrderViewModel(IOrder order)
        {
            this.m_Order = order;
            this.m_OrderNetCounterVM = new PressOrderNetCounterViewModel(order.OrderCounter);
            this.Counter.Add(this.m_OrderNetCounterVM);
            foreach (var roll in order.RollCounters)
            {
                this.Counter.Add(new PressRollNetCounterViewModel(roll));
            }
        }

        /// <summary>
        /// Adds a view model for each roll counter of the current article that matches the roll.
        /// This does not guard against duplicates, so calling it twice for one roll adds two rows.
        /// </summary>
        public void AddNewRollNetCounter(IRollTicket roll)
        {
            foreach (var position in OrderPositions)
            {
                if (position.ArticleID == CurrentPosition.ArticleID)
                {
                    foreach (var rollNetCounter in position.RollCounters)
                    {
                        if (rollNetCounter.Roll.IsSameRollAs(roll))
                        {
                            Counter.Add(new PressRollNetCounterViewModel(rollNetCounter));
                        }
                    }
                }
            }
        }

        public void FireNotifyPropertiesChanged()
        {
            this.NotifyPropetiesChanged(null);
        }
        /// <summary>
        /// With no roll info, the last row is refreshed, taken as the newest roll. When only the
        /// order row exists, only it is refreshed.
        /// </summary>
        public void FireNotifyPropertiesChanged(IRollTicketInfo rollInfo)
        {
            NetCounterBaseViewModel changed = null;
            if (rollInfo == null)
            {
                var max = Counter.Count;
                if (max > 1)
                    changed = Counter[max - 1];

            }
            else
            {

                foreach (var rollCounter in Counter)
                {
                    // A roll's row is found by matching its description text, so two rolls with
                    // the same description resolve to the first.
                    if (rollInfo != null && rollCounter.Description == rollInfo.RollDescription)
                    {
                        changed = rollCounter; break;
                    }
                }
            }

            this.NotifyPropetiesChanged(changed);
        }
        private void NotifyPropetiesChanged(NetCounterBaseViewModel rollCounter)
        {
            if (rollCounter != null)
                rollCounter.NotifyChanges();

            // The order total row is always refreshed, whether or not a roll row matched.
            this.m_OrderNetCounterVM.NotifyChanges();
        }

        public void FireNotifyRollTicketChanged(IRollTicket roll, string propertyName)
        {
            // Only the roll ID or description affects the displayed description, so other property
            // changes are ignored.
            if (propertyName == "RollID" || propertyName == "RollDescription")
            {
                foreach (var rc in this.Counter)
                {
                    // The order total row has no Roll; this check skips it.
                    if (rc.Roll != null)
                    {
                        if (rc.Roll.IsSameRollAs(roll))
                        {
                            rc.NotifyDescriptionChanged();
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Gets the order ID.
        /// </summary>
        public string OrderID => m_Order.OrderID;

        /// <summary>
        /// Gets or sets the order description.
        /// </summary>
        public string OrderDescription
        {
            get => this.m_Order.OrderDescription;

            set => this.m_Order.OrderDescription = value;
        }

        /// <summary>
        /// Gets the directory for order statistics.
        /// </summary>
        public string Directory => this.m_Order.Directory;

        /// <summary>
        /// Gets the total order counters.
        /// </summary>
        public OrderNetCounter OrderCounter => this.m_Order.OrderCounter;

        /// <summary>
        /// Gets a list of the order positions.
        /// </summary>
        public List<OrderPosition> OrderPositions => this.m_Order.OrderPositions;

        /// <summary>
        /// Gets the current position of this order.
        /// </summary>
        public IOrderPosition CurrentPosition => this.m_Order.CurrentPosition;

        /// <summary>
        /// Gets at list of <see cref="NetCounter">net counters</see> where each holds the net counter for the particular roll.
        /// </summary>
        public IEnumerable<RollNetCounter> RollCounters => this.m_Order.RollCounters;

        /// <summary>
        /// Gets the total netto labels produced.
        /// </summary>
        public long TotalNettoLabels => this.m_Order.TotalNettoLabels;

        /// <summary>
        /// Gets the total netto repeats produced.
        /// </summary>
        public long TotalNettoRepeats => this.m_Order.TotalNettoRepeats;

        /// <summary>
        /// Gets a value indicating whether this is a no order.
        /// </summary>
        public bool IsNoOrder => this.m_Order.IsNoOrder;

        /// <summary>
        /// Gets the number of rolls for a particular article.
        /// </summary>
        /// <param name="articleName">The name of the article to get roll count for.</param>
        /// <returns>The number of rolls the specified article has.</returns>
        public int GetRollCount(string articleName)
        {
            return this.m_Order.GetRollCount(articleName);
        }

        /// <summary>
        /// Adds a new order position.
        /// </summary>
        /// <param name="articleName">The article name.</param>
        /// <param name="templateName">The template name.</param>
        public void AddPosition(string articleName, string templateName)
        {
            this.m_Order.AddPosition(articleName, templateName);
        }

        /// <summary>
        /// Resets this order and subordinates.
        /// </summary>
        public void Reset()
        {
            this.m_Order.Reset();
        }

        /// <summary>
        /// Stores all counters.
        /// </summary>
        public void Store()
        {
            this.m_Order.Store();
        }

        /// <summary>
        /// Adds the bad and good labels to the roll's counter.
        /// </summary>
        /// <param name="roll">The roll ticket.</param>
        /// <param name="inspectionOffAsDefect">if set to <c>true</c> the counting module does not propagate the inspectionLabelCounter.</param>
        public void UpdateRollCounters(IRollTicket roll, bool inspectionOffAsDefect)
        {
            this.m_Order.UpdateRollCounters(roll, inspectionOffAsDefect);
        }

        /// <summary>
        /// Adds the bad labels to the roll's counter.
        /// </summary>
        /// <param name="roll">The roll ticket.</param>
        public void UpdateRollCounters(IRollTicket roll)
        {
            this.m_Order.UpdateRollCounters(roll);
        }

        /// <summary>
        /// Force the order to accept the <see cref="WebNetCountersSupport"/> information as totals.
        /// </summary>
        /// <param name="workflowCounters">New total order counters.</param>
        public void UpdateWorkflowCounters(WebNetCountersSupport workflowCounters)
        {
            this.m_Order.UpdateWorkflowCounters(workflowCounters);
        }
        public void AddRollToCurrentPosition(IRollTicket roll, bool countLabelsAsBadWhenInspectionIsOff)
        {
            this.m_Order.AddRollToCurrentPosition(roll, countLabelsAsBadWhenInspectionIsOff);
        }
    }
}
