/*
 * Keeps the list of orders, the selected order and the roll ticket currently being produced, and
 * connects them to the storage, license, roll counter, next-roll and production services found in
 * the service registry. Initialize resolves those services, restores the roll ticket queues, seeds
 * the list with a placeholder order and then loads saved orders on a background task, so IsReady
 * stays false until that load ends and the queues report ready. Most reads and changes of the
 * order list go through m_lock. FinishRoll writes the final counters into the current ticket, and
 * GenerateNewRollTicket replaces that ticket and tells the counter, queues and storage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NLog;
using Brilato.Core.Services;
using Brilato.Licensing;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using JalbeNix.QLink.RollManagement;
using JalbeNix.QLink.Services;
using AuxiliaryFunctions.IO;
using System.Threading.Tasks;
using TubeContracts;
using TubeContracts.Configuration;
using TubeContracts.Enums;
using TubeContracts.Infrastructure;
using TubeContracts.IO;
using TubeContracts.QLink;
using TubeRecorder.DefectFile;
using TubeSystem.Objects.Orders;
using TubeSystem.Workflow;
using TubeSystem.Workflow.NetCounters;
using TubeResources;

namespace JalbeNix.QLink
{
    public class OrderService : IInitializableService, IOrderService
    {
        private Order currentOrder;
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Index 0 holds the placeholder order added in Initialize; LoadOrders appends restored
        /// orders from a worker thread and Add appends new ones.
        /// </summary>
        private List<Order> m_Orders = new List<Order>();
        /// <summary>
        /// Set to true only as the last step of LoadOrders.
        /// </summary>
        private bool m_IsReady;
        private PressRollTicketQueues m_RollTicketProductionQueues;
        private StorageService m_StorageService;
        private ILicenseService m_LicenseService;
        private IFactoryService m_FactoryService;

        /// <summary>
        /// Guards m_Orders and currentOrder in Change, Reset, UpdateRollWorkflowCounters,
        /// OnRemoteRollTicketChanged and the appends in LoadOrders.
        /// </summary>
        private object m_lock = new object();

        public IRollTicket CurrentRollTicket { get; set; }

        public IOrder[] Orders => m_Orders.ToArray();

        public IOrder Current => currentOrder;
        public bool HasOrders => m_Orders.Count > 1; // Wenn 1, dann ist daneben nur der leere Order.
        /// <summary>
        /// Only meaningful after Initialize has created the production queues.
        /// </summary>
        public bool IsReady => m_IsReady && m_RollTicketProductionQueues.IsReady;
        /// <summary>
        /// Starts with an empty handler, so Change can raise it without a null check.
        /// </summary>
        public event Action<IOrder> OrderChanged = (d) => { };

        public bool Initialized {get; private set;}

        public ServiceType ServiceType => ServiceType.Order;

        public OrderService()
        {
            this.Register();
        }


        public void Initialize()
        {
            // Initialized is set only when all four services resolve, so a call that finds one
            // missing leaves it false and a later call tries again.
            if (Initialized)
                return;

            m_StorageService = ServiceRegistry.ServiceExtensions.Services[ServiceType.Storage] as StorageService;
            m_LicenseService = ServiceRegistry.ServiceExtensions.Services[ServiceType.License] as ILicenseService;
            m_FactoryService = ServiceRegistry.ServiceExtensions.Services[ServiceType.Factory] as IFactoryService;

            if ((m_StorageService != null)
                && (m_LicenseService != null)
                && (this.GetRegistry()[ServiceType.RollCounter] != null)
                && (m_FactoryService != null))
            {
                m_RollTicketProductionQueues = new PressRollTicketQueues(m_LicenseService != null
                    && m_LicenseService.IsLicenseFeatureEnabled(Licenses.RollCounter));

                // CheckRepeatCount is passed as the callback that decides whether a restored roll
                // can be finished.
                m_RollTicketProductionQueues.RestoreProduction(
                    archiveOnly: m_LicenseService.IsLicenseFeatureEnabled(Licenses.QLinkGFMUI),
                    CanFinish: this.CheckRepeatCount);

                // HasOrders counts this entry, which is why it needs more than one order.
                var initialOrder = new Order(UserMessages.NO_ORDER);
                m_Orders.Add(initialOrder);
                currentOrder = initialOrder;

                m_StorageService.JobNameChanged += this.OnJobNameChanged;

                // Loading runs on the thread pool so Initialize does not wait for disk access.
                Task.Run(() => { this.LoadOrders(initialOrder); });

                Initialized = true;
            }

            // This subscription is outside the success block, so it is made even when the services
            // were not found.
            WebNetCountersSupport.CommunicationInstance.WebNetCountersChanged += UpdateRollWorkflowCounters;
        }

        public void UpdateRollWorkflowCounters(WebNetCountersSupport workflowCounters)
        {
            Order order;
            // Only the lookup is locked; the counter and lane state updates run after the lock is
            // released.
            lock (m_lock)
            {
                order = m_Orders
                    .FirstOrDefault(o => o.OrderID == workflowCounters.RollInfo.OrderID);
            }
            if (order != null)
            {
                order.UpdateWorkflowCounters(workflowCounters);
                var rollTicketSent = workflowCounters.RollInfo as IRollTicket;
                // Lane states are copied only when the sent roll info is an IRollTicket for the
                // same roll as the current ticket.
                if (rollTicketSent != null && CurrentRollTicket != null && CurrentRollTicket.IsSameRollAs(rollTicketSent))
                {
					CurrentRollTicket.ChangeLaneStates(rollTicketSent.GetLaneStates());
                }
            }
        }


        #region Finish Roll

        public void FinishRoll()
        {
            // The repeat count is read once and passed to the defect count, so both numbers
            // describe the same point in the roll.
            var repeats = RollCounter.RepeatCount;
            var defects = RollCounter.GetDefectiveRepeatCount(
                inspectionOffAsDefect: false,
                filter: LaneDefectSize.None,
                repeatCount: repeats);
            // Counters are written before the roll ID check, so a ticket without an ID still gets
            // them but is not queued or backed up.
            CurrentRollTicket.UpdateCounter(
                repeats: repeats,
                defects: defects,
                notInspected: RollCounter.NotInspectedRepeats);

            var rollId = CurrentRollTicket.RollID;
            if (string.IsNullOrWhiteSpace(rollId))
                return;

            logger.Info("Finishing roll {0}.", rollId);
            // Flushing makes the start entry reach the log before the queue work that follows.
            LogManager.Flush();

            m_RollTicketProductionQueues.FinishRoll(CurrentRollTicket, QLinkProductionService.IsInProduction, m_LicenseService.IsLicenseFeatureEnabled(Licenses.QLinkGFMUI));

            CurrentRollTicket.BackUpToDataDirectory();
            logger.Info("Finished roll {0}.", rollId);
        }

        #endregion

        public void NameProductionRoll(NameRollRequest request)
        {
            m_NextRollService.Set(request);
        }

        /// <summary>
        /// Applies the repeat configuration to the current ticket through the extension method,
        /// doing nothing while no ticket exists.
        /// </summary>
        public void UpdateRepeatConfig(bool settingsChanged)
        {
            if (CurrentRollTicket != null)
                global::JalbeNix.QLink.Services.IRollTicketExtensions.UpdateRepeatConfig(CurrentRollTicket);
        }

        public void GenerateNewRollTicket()
        {
            if (QLinkSettings == null)
                return;

            // Read once before the new ticket exists, so the same value chooses the branch further
            // down.
            var isInProduction = QLinkProductionService.IsInProduction;

            // When the service is ready the ticket goes under the default order path, otherwise
            // under the debug path.
            var nextRollTicket = m_NextRollService.GenerateNextRollTicket(
                Current,
                IsReady
                    ? Directories.PathDefaultOrder
                    : Directories.PathDebug);

            // Lost meters are reported for the outgoing ticket before it is replaced.
            if ((CurrentRollTicket != null) &&
                (CurrentRollTicket.LostMeters > 0))
            {
                logger.Warn(
                    "Lost {0:0.0} repeats ({1:0.00} meters) due to camera errors for roll {2}",
                    CurrentRollTicket.LostRepeats,
                    CurrentRollTicket.LostMeters,
                    CurrentRollTicket);
            }

            CurrentRollTicket = nextRollTicket;

            // tell the Rollcounter to set the current RollNumber for next Roll (new rollnumber from storage)
            IRollCounterWriteService rollCounter = RollCounter;
            if (rollCounter != null)
                rollCounter.RollNumber = nextRollTicket.RollNumber;

            // In production the new roll enters the queues and is added to the current position of
            // the current order; otherwise the next-roll service is only reset.
            if (isInProduction)
            {
                m_RollTicketProductionQueues.StartNewRoll(nextRollTicket);
                m_NextRollService.UpdateNextRollInfo(nextRollTicket);

                Current.CurrentPosition.AddRoll(nextRollTicket, RollCounterSettings.CountNotInspectedAsDefect);
            }
            else
            {
                m_NextRollService.Reset();
            }

            var clearable = ServiceExtensions.Services[ServiceType.QLinkCommon] as IClearable;
            if (clearable != null)
                clearable.Clear();

            // Storage hears about the roll last, after CurrentRollTicket already points to the new
            // ticket.
            m_StorageService.RollChanged(nextRollTicket);
        }


        #region Storage (Loading) Support

        public void Change(string orderID, bool storeCurrent = true)
        {
            // OrderChanged and the storage notice are raised while m_lock is held, so handlers run
            // inside the lock.
            lock (m_lock)
            {
                // A null or empty ID selects the placeholder order.
                if (string.IsNullOrEmpty(orderID))
                    orderID = UserMessages.NO_ORDER;

                var current = Current;
                if (current != null)
                {
                    // The current order is stored before the comparison, so choosing the order
                    // that is already current stores it but raises no event.
                    if (storeCurrent)
                        current.Store();

                    // Matching ignores case, so "a1" and "A1" are the same order.
                    if (current.OrderID.Equals(orderID, System.StringComparison.InvariantCultureIgnoreCase))
                        return;
                }

                var order = m_Orders.FirstOrDefault(p => orderID.Equals(p.OrderID, System.StringComparison.InvariantCultureIgnoreCase));

                // An unknown ID creates a new order through Add, which also makes it current.
                if (order != null)
                    currentOrder = order;
                else
                    Add(orderID);

                OrderChanged(currentOrder);
                m_StorageService.OrderChanged(currentOrder);
            }
        }

        public Order FindOrder(string orderID)
        {
            // Returns null for a blank ID, for no match, and when the search throws; it does not
            // take m_lock.
            if (string.IsNullOrWhiteSpace(orderID))
                return null;

            try
            {
                return m_Orders.FirstOrDefault(p => orderID.Equals(p.OrderID, System.StringComparison.InvariantCultureIgnoreCase));
            }
            catch
            {
                return null;
            }
        }

        public void Reset()
        {
            lock (m_lock)
            {
                // Set calls Change, which locks m_lock again; a C# lock can be re-entered by the
                // thread that holds it.
                Set(m_Orders.FirstOrDefault(p => p.IsNoOrder), storeCurrent: true);
            }
        }

        private void Set(Order order, bool storeCurrent = true)
        {
            if (null == order)
                return;

            Change(order.OrderID, storeCurrent);
        }

        private void LoadOrders(Order initalOrder)
        {
            string[] dirs;
            while (true)
            {
                try
                {
                    // storeCurrent is false here, so the placeholder order is not written to
                    // storage.
                    Set(initalOrder, storeCurrent: false);

                    // DirectoryNotFoundException derives from IOException, so a missing orders
                    // folder makes this loop retry once per second until it appears.
                    dirs = GetDirectories();

                    break;
                }
                catch (System.IO.IOException)
                {
                    System.Threading.Thread.Sleep(1000);
                }
            }

            var empties = new List<DirectoryInfo>();
            foreach (var dir in dirs)
            {
                try
                {
                    var directory = new DirectoryInfo(dir);
                    // These two folder names are skipped and never restored as orders.
                    if ((!directory.Name.Equals("TicketSystem", StringComparison.InvariantCultureIgnoreCase))
                        && (!directory.Name.Equals("No_Order", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        var order = Order.Restore(directory);
                        // An order that restores empty and has no subfolders is deleted after the
                        // loop instead of being listed.
                        if (order.IsEmpty && directory.GetDirectories().Length == 0)
                        {
                            empties.Add(directory);
                            continue;
                        }
                        lock (m_lock)
                        {
                            m_Orders.Add(order);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A folder that fails to restore is logged and skipped, and loading continues
                    // with the rest.
                    logger.Warn(ex, "Error loading Order {0}", dir);
                }
            }

            DeleteEmptyOrderDirectories(empties);

            m_IsReady = true;
        }

        private static string[] GetDirectories()
        {
            string path = Directories.PathOrders;
            try
            {
                // If the orders path is a symbolic link, its target is listed; any failure while
                // resolving it falls back to the configured path.
                var realPath = SymbolicLink.GetTarget(Directories.PathOrders);
                if (realPath != null)
                    path = realPath;
            }
            catch { }
            return Directory.EnumerateDirectories(path).ToArray();
        }

        private void DeleteEmptyOrderDirectories(List<DirectoryInfo> dirs)
        {
            foreach (var dir in dirs)
            {
                try
                {
                    // Deletes recursively; a failure is logged and the remaining folders are still
                    // tried.
                    Directory.Delete(dir.FullName, true);
                }
                catch (Exception ex)
                {
                    logger.Warn(ex, "Could not delete empty order directory {0}", dir.Name);
                }
            }
        }

        private void Add(string orderID)
        {
            // Callers hold m_lock when this runs, and the new order also becomes current.
            currentOrder = new Order(orderID);
            m_Orders.Add(currentOrder);
        }

        #endregion

        public void OnRemoteRollTicketChanged(IRollTicket data)
        {
            if (data == null)
                return;

            lock (m_lock)
            {
                // Order IDs are compared case-sensitively here, unlike in Change.
                var order = m_Orders.FirstOrDefault(p => p.OrderID == data.OrderID);
                if (order != null)
                {
					// Looks only at positions with the ticket's article ID and takes the first
					// roll counter whose roll is the same roll as the ticket.
					var matchingRoll = order
                        .OrderPositions
                        .Where(s => s.ArticleID == data.ArticleID)
                        .Select(s => s.RollCounters)
                        .SelectMany(x => x.Where(s => data.IsSameRollAs(s.Roll))
                            .Select(s => s.Roll))
                        .FirstOrDefault();
                    if (matchingRoll != null)
                    {
                        matchingRoll.ChangeState(data.State);
                        matchingRoll.ChangeLaneStates(data.GetLaneStates());
                    }
                }
            }
        }

        public void OnJobNameChanged(IStorage old, IStorage @new)
        {
            // The placeholder order keeps no template name.
            if ((Current != null) && (!Current.IsNoOrder))
                Current.CurrentPosition.TemplateName = m_StorageService.CurrentDisplayJobName;
        }

        public bool CanChangeOrder()
        {
            // True only when a real order with at least one position is selected.
            var hasOrder = !Current.IsNoOrder;
            var orderPositions = Current.OrderPositions.Count > 0;
            return hasOrder && orderPositions;
        }

        /// <summary>
        /// This property and the four after it query the registry on every access, so each can
        /// return null if nothing is registered.
        /// </summary>
        private IRollCounterSettings RollCounterSettings
        {
            get { return ServiceExtensions.Settings[SettingsType.RollCounter] as IRollCounterSettings; }
        }

        private IQLinkSettings QLinkSettings
        {
            get { return ServiceExtensions.Settings[SettingsType.QLink] as IQLinkSettings; }
        }

        private IRollCounterWriteService RollCounter
        {
            get { return ServiceRegistry.ServiceExtensions.Services[ServiceType.RollCounter] as IRollCounterWriteService; }
        }

        private IQLinkProductionService QLinkProductionService
        {
            get { return ServiceExtensions.Services[ServiceType.QLinkProduction] as IQLinkProductionService; }
        }

        private INextRollService m_NextRollService
        {
            get { return ServiceExtensions.Services[ServiceType.NextRollTicket] as INextRollService; }
        }

		private bool CheckRepeatCount(IRollTicket roll)
		{
			var rollUserList = new RollUserList(roll);
			// If writer registration fails within the 3000 timeout, the roll is reported as not
			// finishable.
			if (!rollUserList.RegisterWriter("TubeScanRollCreator", 3000))
			{
				return false;
			}
			try
			{
				var path = Path.GetFullPath(Path.Combine(roll.DeserializedFrom, roll.RelativeDirectory, "rollmap.tdf"));
				var defectFileHeader = nqDefectFile.ReadHeader(path);
				// Counters come from the rollmap header only when the ticket has none yet; a read
				// failure is logged and the roll still counts as finishable.
				if (roll.RepeatCounter == 0)
				{
					roll.RepeatCounter = defectFileHeader.RepeatCount;
					roll.InspectionOffCounter = defectFileHeader.NotInspectedCount;
					roll.DefectCounter = (int)defectFileHeader.DefectEntries;
				}
			}
			catch (Exception e)
			{
				logger.Warn(e, "Couldn't read rollmap header");
			}

			return true;
		}
    }
}
