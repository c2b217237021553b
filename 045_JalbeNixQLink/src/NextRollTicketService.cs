/*
 * Holds the ID, description and inspection machine name to use for the next roll, and builds roll
 * tickets from them. The values come either from an explicit request, which turns off automatic
 * updates until Reset, or from the previous roll's ID by incrementing its trailing number whenever
 * a ticket's RollID changes or UpdateNextRollInfo is called. Initialize fetches the production
 * service and subscribes to ticket, production-state and pre-set events, and
 * GenerateNextRollTicket reads that service, so it needs Initialize to have found it first.
 * Entering the make-ready state clears all values.
 */
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;

using JalbeNix.ServiceRegistry;
using JalbeNix.QLink.Services;

using TubeContracts;
using TubeContracts.IO;
using TubeContracts.QLink;
using TubeContracts.QLink.Production;
using TubeContracts.Infrastructure;
using TubeContracts.Configuration;

using Brilato.Licensing;
using Brilato.Core.SystemSettings;

using AuxiliaryFunctions.IO;

using TubeSystem.Workflow;
using TubeSystem.Objects.Orders;
using TubeSystem.Workflow.NetCounters;

using JalbeNix.ServiceRegistry.ServiceContracts;

using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace JalbeNix.QLink
{
    public class NextRollTicketService : IInitializableService, INextRollService
    {
        #region Constructors ====================================================================
        /// <summary>
        /// Construction only calls the registry's Register extension; fetching the production
        /// service and subscribing to events happen later in Initialize.
        /// </summary>
        public NextRollTicketService() => this.Register();
        #endregion Constructors

        #region Properties ======================================================================
        public string RollID { get; private set; }
        public string RollDescription { get; private set; }
        public string InspectionMachineName { get; private set; }
        public bool IsSet => !string.IsNullOrWhiteSpace(RollID);
        /// <summary>
        /// False after Set(NameRollRequest) until Reset clears the flag, so an explicitly requested
        /// name is not overwritten by the auto increment.
        /// </summary>
        public bool CanAutoSet => !m_SetByQLinkInterface;
        #endregion Properties

        #region IService ====================================================================
        public ServiceType ServiceType => ServiceType.NextRollTicket;
        public bool Initialized { get; private set; }
        #endregion IService


        #region Methods =====================================================================
        public void Reset()
        {
            // Clearing RollID makes IsSet false, and clearing the flag re-enables automatic
            // updates.
            RollDescription = RollID = InspectionMachineName = string.Empty;
            m_SetByQLinkInterface = false;
        }

        public IRollTicket GenerateNextRollTicket(IOrder currentOrder, string root)
        {
            // Only in production is the counter updated, a writer registration attempted and
            // operator defaults applied; otherwise one ticket is built without any registration.
            var updateCounter = m_QLinkProductionService.IsInProduction;

            RollTicket newTicket;
            RollUserList rollUserList = null;

            // Works on a local copy so the "-" substitution below never alters the stored RollID.
            var rollIDString = RollID;

            // Check if roll ID needs to be set from PDF parsing
            if (rollIDString == "-")
            {
                // If RollID is used in PDF input match parse group configuration, don't use this. 
                if (!QLinkSettings.InputGroupNames.Any(x => x.Equals("RollID", System.StringComparison.OrdinalIgnoreCase)))
                {
                    // A "-" is passed on unchanged only when a parse group named RollID (any case)
                    // is configured; otherwise the ticket gets an empty roll ID.
                    rollIDString = string.Empty;
                }
            }

            // Generates new roll tickets if unable to lock in pre-existing tickets 
            do
            {
                // A machine name taken from a request or from the previous roll wins over the
                // configured press name.
                var pressName = string.IsNullOrWhiteSpace(InspectionMachineName) ? QLinkSettings.PressName : InspectionMachineName;

                newTicket = new RollTicket(LicenseService.LicenseSystemSN,
                                           pressName,
                                           updateCounter,
                                           currentOrder,
                                           rollIDString,
                                           root,
                                           Path.Combine(Directories.PathOrders, Directories.PathTicketQueueProduction),
                                           StorageService.CurrentDisplayJobName);

                newTicket.UpdateRepeatConfig();

                if (updateCounter)
                {
                    // Each pass builds a fresh ticket and a fresh user list; the loop repeats
                    // until RegisterWriter succeeds, called with a 3000 timeout argument.
                    rollUserList = new(newTicket);
                }
            }
            while (updateCounter && !rollUserList.RegisterWriter("TubeScanRollCreator", 3000));


            if (updateCounter)
            {
                // First entry of the recent operators, or null when that list is empty.
                var defaultOperator = PdfReportSettings.RecentOperators.ElementAtOrDefault(0);

                newTicket.CountNotInsepctedAsBad = RollCounterSettings.CountNotInspectedAsDefect;
                newTicket.Operator = defaultOperator;
            }

            return newTicket;
        }

        private void OnRollTicketChanged(RollTicket roll, string propertyName)
        {
            if (propertyName == "RollID")
            {
                // When the values were set through the request, CanAutoSet is false, TryAutoSet is
                // skipped and Reset clears them along with the flag, so a requested name applies
                // to one roll only.
                if (!(CanAutoSet && TryAutoSet(roll)))
                {
                    Reset();
                }
            }
        }

        public void Set(NameRollRequest request)
        {
            RollID = request.RollID;
            RollDescription = request.RollDescription;
            InspectionMachineName = request.InspectionMachineName;
            m_SetByQLinkInterface = true;
        }

        private bool TryAutoSet(IRollTicket roll)
        {
            // Copied before parsing, so it is set even when parsing fails; the callers then call
            // Reset, which clears it.
            InspectionMachineName = roll.InspectionMachineName;
            // Falls back to the current RollID when the ticket carries none; if both are empty,
            // parsing fails.
            var aoi = string.IsNullOrWhiteSpace(roll.RollID) ? RollID : roll.RollID;

            if (TryParseRollInfoFromRollID(aoi, out var rollInfo))
            {
                // "Roll_7" parses to prefix "Roll_" and counter 7, giving "Roll_8"; D0 adds no
                // padding, so "Roll_009" becomes "Roll_10".
                RollID = $"{rollInfo.Letter}{(rollInfo.counter + 1):D0}";
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike the request overload, this leaves the flag alone, so automatic updates can still
        /// replace the value.
        /// </summary>
        public void Set(string rollID)
        {
            RollID = rollID;
        }

        public bool TryParseRollInfoFromRollID(string rollID, out (string Letter, int counter) rollInfo)
        {
            // (null, -1) is what the caller gets whenever false is returned.
            rollInfo = (null, -1);

            // The prefix must end with a non-word character or underscore, followed by digits up
            // to the end; the greedy prefix makes "A-1-5" split into "A-1-" and 5, while "AB12"
            // fails. A digit run too large for int makes TryParse fail.
            Regex rx = new(@"(?<Prefix>.+(\W|_))(?<RollNumber>\d+$)");
            var m = rx.Match(rollID);

            if (m.Success && int.TryParse(m.Groups["RollNumber"].Value, out var number))
            {
                rollInfo = (m.Groups["Prefix"].Value, number);

                return true;
            }

            return false;
        }

        #endregion Methods


        #region IInitializableService
        public void Initialize()
        {
            // Repeated calls after a successful one do nothing, which keeps handlers from being
            // subscribed twice.
            if (Initialized) return;

            m_QLinkProductionService = ServiceExtensions.Services[ServiceType.QLinkProduction] as IQLinkProductionService;

            // Initialized stays false when extension settings or the production service are
            // missing, so a later call tries again.
            if (ServiceExtensions.Settings[SettingsType.Extension] is ExtensionSettings && m_QLinkProductionService != null)
            {
                Reset();

                // Subscriptions
                RollTicket.RollTicketChanged += this.OnRollTicketChanged;
                m_QLinkProductionService.StateChanged += this.OnProductionStateChanged;
                m_QLinkProductionService.PreSetRollID += this.OnPreSetRollID;

                Initialized = true;
            }
        }

        private void OnPreSetRollID(string aoi)
        {
            // Overrides RollID without setting the flag, so a later automatic update can still
            // replace it.
            RollID = aoi;
        }

        public void UpdateNextRollInfo(IRollTicket newRoll)
        {
            // Same rule as for a RollID change: increment the previous roll's number, or clear
            // everything when that is not possible.
            if (!(CanAutoSet && TryAutoSet(newRoll)))
            {
                Reset();
            }            
        }

        private void OnProductionStateChanged(IProductionState arg1, IRollTicketInfo arg2)
        {
            // Compared by reference against the shared MakeReady instance, not by value.
            if (ReferenceEquals(arg1, Services.ProductionState.ProductionStates.MakeReady))
            {
                Reset();
            }
        }
        #endregion

        #region Private static helpers =========================
        /// <summary>
        /// Each of these is looked up anew on every access, and the "as" casts give null when the
        /// entry is missing or of another type.
        /// </summary>
        private static IQLinkSettings QLinkSettings => ServiceExtensions.Settings[SettingsType.QLink] as IQLinkSettings;
        private static IRollCounterSettings RollCounterSettings => ServiceExtensions.Settings[SettingsType.RollCounter] as IRollCounterSettings;
        private static IPdfReportSettings PdfReportSettings => ServiceExtensions.Settings[SettingsType.PdfReport] as IPdfReportSettings;
        private static ILicenseService LicenseService => ServiceExtensions.Services[ServiceType.License] as ILicenseService;
        private static IStorageService StorageService => ServiceExtensions.Services[ServiceType.Storage] as IStorageService;
        #endregion

        #region Fields

        /// <summary>
        /// True only between Set(NameRollRequest) and the next Reset.
        /// </summary>
        private bool m_SetByQLinkInterface;

        /// <summary>
        /// Null until Initialize finds the production service.
        /// </summary>
        private IQLinkProductionService m_QLinkProductionService;
        #endregion Fields
    }
}
