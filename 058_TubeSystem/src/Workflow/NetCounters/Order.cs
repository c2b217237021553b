/*
 * Represents a production order made of article positions, each holding per-roll counters. It
 * keeps an aggregate OrderNetCounter in step with the rolls of the current position's article.
 * Store writes the order to Order.xml in its directory. Restore reads it back, recomputes the roll
 * net counters and selects the last position as current. AddPosition selects or creates a position
 * and raises the static PositionChanged event. UpdateRollCounters first refreshes one roll's
 * inspection counts and the per-lane order totals, then recomputes every roll's net counts and
 * overwrites the order totals with their sums.
 */
using AuxiliaryFunctions.IO;
using TubeContracts.Infrastructure;
using TubeContracts.QLink;
using TubeResources;
using NLog;
using JalbeNix.Serialization.Xml;
using JalbeNix.ServiceRegistry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using TubeSystem.Objects.Orders;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace TubeSystem.Workflow.NetCounters
{
    public class Order : IOrder
    {
        [XmlSerializeNonPublic]
        public List<OrderPosition> OrderPositions { get; private set; } = new List<OrderPosition>();

        public string OrderID { get; private set; } = string.Empty;

        public string OrderDescription { get; set; } = string.Empty;
        /// <summary>
        /// Starts as an EmptyOrderPosition, so CurrentPosition has a value before any position is
        /// added or restored.
        /// </summary>
        private IOrderPosition m_CurrentPosition = new EmptyOrderPosition();
        private OrderNetCounter m_OrderCounter = new OrderNetCounter();

        private IRollCounterReadService m_RollCounter = Services[ServiceType.RollCounter]
                                                    as IRollCounterReadService;

        static NLog.Logger log = LogManager.GetCurrentClassLogger();

        private Order() { }

        public Order(string orderID) : this()
        {
            OrderID = orderID;
            // The no-order id maps to the default order directory. Any other id becomes a
            // directory under the orders path, named by the safe-file-name form of the id.
            Directory = orderID.Equals(UserMessages.NO_ORDER) ? Directories.PathDefaultOrder :
                                                                Path.Combine(Directories.PathOrders, Files.MakeSafeFileName(orderID));
        }

        public string Directory { get; set; }

        [XmlIgnore]
        public IOrderPosition CurrentPosition
        {
            get { return m_CurrentPosition; }
            private set { m_CurrentPosition = value; }
        }

        /// Returns false if any order position has one or more rolls.
        public bool IsEmpty
        {
            // An order with no positions also counts as empty.
            get { return !OrderPositions.Any((p) => { return p.HasRoll; }); }
        }

        public long TotalNettoLabels
        {
            get { return OrderCounter.NettoLabelCounter; }
        }

        public long TotalNettoRepeats
        {
            get { return OrderCounter.NettoRepeatCounter; }
        }

        public IEnumerable<RollNetCounter> RollCounters
        {
            // Yields lazily, so the positions and the current article are read at enumeration
            // time. Only rolls of positions whose ArticleID equals the current position's
            // ArticleID are returned.
            get
            {
                foreach (var position in OrderPositions)
                {
                    if (position.ArticleID == CurrentPosition.ArticleID)
                        foreach (var rollCounter in position.RollCounters)
                        {
                            yield return rollCounter;
                        }
                }
            }
        }

        [XmlIgnore]
        public OrderNetCounter OrderCounter => m_OrderCounter;

        /// <summary>
        /// Starts with an empty handler, so Invoke works with no subscribers.
        /// </summary>
        public static event Action<IOrder> PositionChanged = a => { };

        public static Order Restore(DirectoryInfo dirInfo)
        {
            string filename = Path.Combine(dirInfo.FullName, "Order.xml");
            try
            {
                if (System.IO.File.Exists(filename))
                {
                    Order order = CustomXmlDeserializer.DeserializeTypeFile<Order>(filename);
                    foreach (var position in order.OrderPositions)
                    {
                        // Each call overwrites the order totals with the sums for that position.
                        // After the loop they hold the sums of the last position that has rolls.
                        if (position.RollCounters.Count() > 0)
                        {
                            order.CalculateRollNetCounters(position.RollCounters);
                        }
                    }
                    order.OrderCounter.UpdateLaneCounterIndices();
                    if (order.OrderPositions.Count > 0)
                        order.CurrentPosition = order.OrderPositions.Last();
                    // The path the order was actually read from replaces the stored one.
                    order.Directory = dirInfo.FullName;
                    return order;
                }
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Couldn't load order {0}. Using empty order instead.", filename);
            }
            // Reached when Order.xml is missing or loading throws. The result is an order without
            // positions, named after the folder. A folder named No_Order maps back to the no-order
            // id.
            return new Order() { OrderID = dirInfo.Name.Equals("No_Order") ? UserMessages.NO_ORDER : dirInfo.Name, Directory = dirInfo.FullName };
        }

        public int GetRollCount(string articleID)
        {
            // Positions with a null ArticleID are skipped. An unknown article gives 0.
            OrderPosition orderPosition = OrderPositions.FirstOrDefault(
                p => p?.ArticleID != null && p.ArticleID.Equals(articleID));
            if (orderPosition == null)
                return 0;
            return orderPosition.CurrentRollCount;
        }

        /// <summary>
        /// Removes all positions of an order and clears all counters.
        /// Leaves an empty order.
        /// </summary>
        public void Reset()
        {
            // The no-order keeps its positions and only drops the current position's roll
            // counters. A real order loses all its positions. CurrentPosition is not reassigned in
            // either case.
            if (IsNoOrder)
            {
                CurrentPosition?.RollCounters.Clear();
            }
            else
            {
                OrderPositions.Clear();
            }
            m_OrderCounter.Reset();
        }

        public bool IsNoOrder
        {
            get { return OrderID == UserMessages.NO_ORDER; }
        }

        public void Store()
        {
            try
            {
                // Creates the directory when it does not exist. Any failure is only logged, so
                // callers such as AddRollToCurrentPosition carry on after a failed save.
                System.IO.Directory.CreateDirectory(Directory);
                string fileName = System.IO.Path.Combine(Directory, "Order.xml");

                CustomXmlSerializer.SerializeToFile(this, fileName, 0,
                    "Order", FileOptions.WriteThrough);
            }
            catch (Exception ex)
            {
                log.Warn(ex, "Could not store order {0} to {1}", OrderID, Directory);
            }
        }

        public void AddPosition(string articleID, string templateName)
        {
            // An existing position for the same article is reused, so each article appears only
            // once.
            OrderPosition result = OrderPositions.FirstOrDefault((p) => { return p.ArticleID.Equals(articleID); });
            if (result == null)
            {
                // A new position receives OrderPositions.Count, taken before the add.
                result = new OrderPosition(articleID, Directory, OrderPositions.Count, templateName);
                OrderPositions.Add(result);
            }

            CurrentPosition = result as IOrderPosition;
            PositionChanged.Invoke(this);
        }

        public void AddRollToCurrentPosition(IRollTicket roll, bool countLabelsAsBadWhenInspectionIsOff)
        {
            CurrentPosition.AddRoll(roll, countLabelsAsBadWhenInspectionIsOff);
            // The order is saved after every added roll.
            Store();
        }

        public void UpdateRollCounters(IRollTicket roll, bool inspectionOffAsDefect)
        {
            CalculateRollInspectionCounters(roll, inspectionOffAsDefect);
            CalculateRollNetCounters();
        }

        public void UpdateRollCounters(IRollTicket roll)
        {
            // Passing null keeps each roll counter's stored InspectionOffAsDefect setting.
            CalculateRollInspectionCounters(roll, null);
            CalculateRollNetCounters();
        }

        /// <summary>
        /// Change counter values of a roll and its parent order.
        /// </summary>
        /// <param name="roll">The roll to change.</param>
        private void CalculateRollInspectionCounters(IRollTicket roll, bool? inspectionOffAsDefect)
        {
            // Copied to an array because the enumerator is lazy and the rolls are read once per
            // lane.
            RollNetCounter[] rollCounters = RollCounters.ToArray();
            RollNetCounter rollCounter = rollCounters.FirstOrDefault((r) => { return r.Roll.IsSameRollAs(roll); });
            // An unknown roll leaves the inspection counts unchanged. The caller still recomputes
            // the net counts.
            if (rollCounter != null)
            {
                rollCounter.UpdateInspectionCounters(inspectionOffAsDefect);
                // The lane count comes from the updated roll, so lanes beyond it are not touched
                // in the order counter.
                int laneCount = rollCounter.Roll.RepeatConfig.LaneCount;
                for (int lane = 0; lane < laneCount; lane++)
                {
                    long inspectionGoodLabelCounterOfLane = 0;
                    int count = rollCounters.Count();
                    for (int i = 0; i < count; i++)
                        inspectionGoodLabelCounterOfLane += rollCounters[i].GetInspectionLabelCounter(lane);

                    m_OrderCounter.SetInspectionCounter(inspectionGoodLabelCounterOfLane, lane);
                }
            }
        }

        private void CalculateRollNetCounters()
        {
            CalculateRollNetCounters(RollCounters);
        }

        /// <summary>
        /// Change counter values of a roll and its parent order.
        /// </summary>
        private void CalculateRollNetCounters(IEnumerable<RollNetCounter> rollCounter)
        {
            double goodLength_m = 0;
            double totalLength_m = 0;

            long goodRepeatCounter = 0;
            long inspectionRepeatCounter = 0;
            long totalRepeatCounter = 0;
            long nettoLabelCounter = 0;

            long inspectionDisabledLabelCounter = 0;
            long inspectionDisabledRepeatCounter = 0;

            foreach (RollNetCounter c in rollCounter)
            {
                c.UpdateNettoCounters();
                goodLength_m += c.GoodLength_m;
                totalLength_m += c.TotalLength_m;
                // The order's net repeat total is built from the rolls' net repeats.
                goodRepeatCounter += c.NettoRepeatCounter;
                inspectionRepeatCounter += c.InspectionGoodRepeatCounter;
                totalRepeatCounter += c.TotalRepeatCounter;
                nettoLabelCounter += c.NettoLabelCounter;
                inspectionDisabledLabelCounter += c.InspectionDisabledLabelCounter;
                inspectionDisabledRepeatCounter += c.InspectionDisabledRepeatCounter;
            }
            m_OrderCounter.SetGoodLength(goodLength_m);
            m_OrderCounter.SetTotalLength(totalLength_m);
            m_OrderCounter.SetNettoRepeatCounter(goodRepeatCounter);
            m_OrderCounter.SetInspectionGoodRepeatCounter(inspectionRepeatCounter);
            m_OrderCounter.SetInspectionTotalRepeatCounter(totalRepeatCounter);
            m_OrderCounter.SetNettoLabelCounter(nettoLabelCounter);
            m_OrderCounter.SetInspectionDisabledRepeatCounter(inspectionDisabledRepeatCounter);
            m_OrderCounter.SetInspectionDisabledLabelsCounter(inspectionDisabledLabelCounter);
        }

        public void UpdateWorkflowCounters(WebNetCountersSupport counter)
        {
            // Only rolls of the current article are searched, and only the first roll with the
            // matching RollUniqueID takes the counters. If none matches, nothing changes.
            foreach (RollNetCounter c in RollCounters)
            {
                if (c.Roll.RollUniqueID == counter.RollInfo.RollUniqueID)
                {
                    c.UpdateWorkflowCounters(counter);
                    return;
                }
            }
        }
    }
}
