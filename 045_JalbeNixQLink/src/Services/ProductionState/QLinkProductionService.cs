/*
 * Tracks the production state, starting at NoWorkflow, and owns a dedicated STA thread that runs a
 * WPF dispatcher for the roll-information input window. The constructor registers the service,
 * starts that thread and blocks until the thread has published its dispatcher. Initialize must run
 * before IsEnabled or RenameRoll, because both read settings and services fetched there.
 * RenameRoll hops to the window thread and opens the parser window with selection flags. When the
 * window reports results, the order, article and roll ID are applied in that order, and then the
 * flags are cleared.
 */
using AuxiliaryFunctions;
using AuxiliaryFunctions.CommandLineParser;
using Brilato.Core;
using Brilato.Licensing;
using JalbeNix.ServiceRegistry;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using TubeContracts.Configuration;
using TubeContracts.Enums.QLink;
using TubeContracts.Infrastructure;
using TubeContracts.IO;
using TubeContracts.Pattern.StateMachine;
using TubeContracts.QLink;
using TubeContracts.QLink.Production;
using TubeResources;
using TubeSystem.Workflow;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace JalbeNix.QLink.Services.ProductionState
{
    public class QLinkProductionService : StateManager<IProductionState>, IInitializableService, IQLinkProductionService
    {
        #region events
        /// <summary>
        /// Raised with the new roll ID when it is to be applied ahead of production rather than to
        /// the running ticket.
        /// </summary>
        public event System.Action<string> PreSetRollID = (d) => { }; // DEFAULT TO AVOID NULLREF.

        #endregion

        private static NLog.Logger log = LogManager.GetCurrentClassLogger();
        private Thread m_Thread;
        private Dispatcher m_WindowDispatcher;
        /// <summary>
        /// Starts unset; the constructor waits on it until ThreadMethod has captured the
        /// dispatcher.
        /// </summary>
        private ManualResetEvent m_DispatcherReadyEvent = new ManualResetEvent(false);

        // init members:
        private bool m_IsLicensed;
        private ILicenseService m_LicenseService;
        private IQLinkSettings m_QLinkSettings;
        /// <summary>
        /// Set by RenameRoll and read by the Change methods to decide which result keys to apply;
        /// reset to None after each results event.
        /// </summary>
        private QLinkRollInfoSelectionFlags m_InfoFlags;
        private QLinkInputParserWindow m_QLinkInputParserWindow;
        private IStorageService m_StorageService;
        private IOrderService m_OrderService;
        private IStatusMessageService m_StatusMessageService;

        public QLinkProductionService()
        {
            this.Register();

            // The state is reset before the thread starts, so CurrentState is NoWorkflow from the
            // start.
            Reset(ProductionStates.NoWorkflow);
            m_Thread = new Thread(() => { ThreadMethod(); });
            // WPF windows require an STA thread.
            m_Thread.SetApartmentState(ApartmentState.STA);
            m_Thread.Name = $"{nameof(QLinkProductionService)}_Thread";
            // A background thread does not keep the process alive at exit.
            m_Thread.IsBackground = true;
            m_Thread.Start();
            // Without this wait, m_WindowDispatcher could still be null when RenameRoll first
            // calls CheckAccess.
            m_DispatcherReadyEvent.WaitOne();
        }

        #region IQLinkProductionService

        public ServiceType ServiceType
        {
            get
            {
                return ServiceType.QLinkProduction;
            }
        }

        public bool IsInProduction
        {
            get { return (CurrentState == ProductionStates.InProduction); }
        }

        public bool IsEnabled
        {
            // Reads m_QLinkSettings, so this throws NullReferenceException if Initialize has not
            // run.
            get { return (m_IsLicensed || m_QLinkSettings.UseProductionWithoutQLink); }
        }

        /// <summary>
        /// Forwards the interface event to the base StateManager event, so subscribers get the same
        /// notifications.
        /// </summary>
        event Action<IProductionState, IRollTicketInfo> IQLinkProductionService.StateChanged
        {
            add { base.StateChanged += value; }
            remove { base.StateChanged -= value; }
        }

        /// <summary>
        /// Shows a modal parser dialog on the calling thread. lane stays int.MaxValue when no lane
        /// key is returned or it does not parse. For example, results RollID "R12" and Lane "x"
        /// give rollID "R12", lane int.MaxValue and a return of true.
        /// </summary>
        public bool TryGetRollAndLanesByBarcode(out string rollID, out int lane, bool parseLane)
        {
            rollID = null;
            lane = int.MaxValue;
            QLinkInputParserWindow window = new QLinkInputParserWindow(RollInfoInput.CreateEmpty(), false, QLinkExpressionInputMode.Text, parseLane);
            var result = window.ShowDialog();
            // ShowDialog returns a nullable bool; null or false counts as cancelled.
            if (result.HasValue && result.Value)
            {
                // A missing roll ID key becomes an empty string, which makes the method return
                // false below.
                rollID = window.Results.ContainsKey(nqConst.KeyName_RollID) ? window.Results[nqConst.KeyName_RollID] : string.Empty;
                int nlane;
                if (window.Results.ContainsKey(nqConst.KeyName_Lane)
                    && int.TryParse(window.Results[nqConst.KeyName_Lane], out nlane)) { lane = nlane; }

                return !string.IsNullOrWhiteSpace(rollID);
            }
            return false;
        }

        public void RenameRoll(IRollInfoInput rollInfo, QLinkRollInfoSelectionFlags flags)
        {
            // if disabled, do not open anything
            if (m_QLinkSettings.RollInfoInputMode == QLinkExpressionInputMode.None) { return; }

            // call on correct thread: take care, because this waitOne would block GUI looping.
            if (!m_WindowDispatcher.CheckAccess())
            {
                // Hops onto the window thread and waits until the window is shown there.
                // The calling thread stays blocked until then, so calling
                // this from a thread that the window thread waits on would deadlock.
                m_WindowDispatcher.Invoke(() => RenameRoll(rollInfo, flags));
                // The recursive call already did the work on the window thread, so the original
                // call must stop here.
                return;
            }

            m_InfoFlags = flags;

            // Only a visible earlier window is closed; in every case the field then points at the
            // new window.
            if (m_QLinkInputParserWindow != null && m_QLinkInputParserWindow.IsVisible) { m_QLinkInputParserWindow.Close(); }

            var argTopMost = Arguments.Instance["Topmost"];
            m_QLinkInputParserWindow = new QLinkInputParserWindow(rollInfo, !IsInProduction, m_QLinkSettings.RollInfoInputMode, false);
            m_QLinkInputParserWindow.ResultsChanged += OnRollInformationChanged;
            // Topmost is dropped under a debugger unless the Topmost argument forces it back on.
            m_QLinkInputParserWindow.Topmost = !Debugger.IsAttached || argTopMost.IsSet;
            m_QLinkInputParserWindow.Show();
            // Set followed by Reset pulses the event and leaves it unset.
            m_DispatcherReadyEvent.Set();
            m_DispatcherReadyEvent.Reset();
        }

        /// <summary>
        /// The roll info was changed just now, re-calc the dependent items.
        /// </summary>
        /// <param name="rollInfo"></param>
        private void OnRollInformationChanged(Dictionary<string, string> rollInfo)
        {
            // Change the OrderID and eventually the current Job before trying to rename
            ChangeOrderID(rollInfo);

            // AddPosition below targets m_OrderService.Current, which is read only after any order
            // change above.
            ChangeArticleID(rollInfo);

            // change the RollID, if it is provided by the input.
            ChangeRollID(rollInfo);

            // Clearing here means a later results event from the same window is checked against
            // None.
            m_InfoFlags = QLinkRollInfoSelectionFlags.None;
        }

        // Set order
        private void ChangeOrderID(Dictionary<string, string> rollInfo)
        {
            // Both the OrderID flag and an OrderID key in the results are needed before any change
            // is tried.
            if (m_InfoFlags.HasFlag(QLinkRollInfoSelectionFlags.OrderID)
                && rollInfo.Keys.Contains(nqConst.KeyName_OrderID))
            {
                // While producing, an order switch needs AllowOrderSwitchOnRollRenaming; without
                // it the user is told, and nothing changes.
                if (IsInProduction && !m_QLinkSettings.AllowOrderSwitchOnRollRenaming)
                {
                    nqMessageBox.Show(UserMessages.ORDER_CHANGE_DURING_PRODUCTION, nqMessageBox.nqMessageBoxButton.OK);
                    return;
                }
                // try to change the order explicitly using it.        
                var orderId = rollInfo[nqConst.KeyName_OrderID];
                try
                {
                    m_OrderService.Change(orderId, true);
                }
                catch (System.Exception e)
                {
                    // A failed switch is reported to the user and logged but not rethrown, so
                    // article and roll ID handling still run.
                    m_StatusMessageService.PopupMessage(string.Format(UserMessages.ORDER_CHANGE_NO_SUCCESS, orderId));
                    log.Warn(e, "Could not properly change to order {0}", orderId);
                }

            }
        }
        private void ChangeArticleID(Dictionary<string, string> rollInfo)
        {
            if (m_InfoFlags.HasFlag(QLinkRollInfoSelectionFlags.ArticleID))
            {
                // In production, there is no possibility to switch the job::
                if (IsInProduction && !m_QLinkSettings.AllowOrderSwitchOnRollRenaming) { return; }

                // Settings are fetched fresh from the registry here instead of using
                // m_QLinkSettings.
                var qLinkSettings = ServiceExtensions.Settings[SettingsType.QLink] as IQLinkSettings;

                // Get the job based upon changes
                string jobName;
                // Three cases: a returned ArticleID is used; if the pattern has no ArticleID
                // capture group, the current job name is used; if the group exists but gave no
                // value, nothing is added.
                if (rollInfo.Keys.Contains(nqConst.KeyName_ArticleID)) jobName = rollInfo[nqConst.KeyName_ArticleID];
                else if (!qLinkSettings.NamedCaptureGroups.Contains(nqConst.KeyName_ArticleID))
                    jobName = m_StorageService.CurrentJobName; // The current job selection was not changed, but then we add the current job name as position. 
                else return;

                // change the IOrderPosition together with the current display job name.
                m_OrderService.Current.AddPosition(jobName, m_StorageService.CurrentDisplayJobName);

            }
        }
        private void ChangeRollID(Dictionary<string, string> rollInfo)
        {
            if (m_InfoFlags.HasFlag(QLinkRollInfoSelectionFlags.RollID) && rollInfo.Keys.Contains(nqConst.KeyName_RollID))
            {
                // While producing without PrenameRolls, the ID goes straight onto the running
                // ticket; otherwise it is handed to PreSetRollID subscribers.
                if (IsInProduction && !m_QLinkSettings.PrenameRolls)
                {
                    // set only taking care to let the production session know.
                    m_OrderService.CurrentRollTicket.RollID = rollInfo[nqConst.KeyName_RollID];
                }
                else // pre-set the RollID
                {
                    PreSetRollID(rollInfo[nqConst.KeyName_RollID]);
                }
            }
        }

        #endregion

        public bool Initialized
        {
            // Checks the five fetched references only; m_IsLicensed does not take part.
            get { return (m_LicenseService != null && m_StorageService != null && m_OrderService != null && m_StatusMessageService != null && m_QLinkSettings != null); }
        }

        public void Initialize()
        {
            // Repeated calls are ignored once every dependency is set.
            if (Initialized) return;

            // initialize:
            m_LicenseService = ServiceExtensions.Services[ServiceType.License] as ILicenseService;
            m_QLinkSettings = ServiceExtensions.Settings[SettingsType.QLink] as IQLinkSettings;
            m_StorageService = ServiceExtensions.Services[ServiceType.Storage] as IStorageService;
            m_OrderService = ServiceExtensions.Services[ServiceType.Order] as IOrderService;
            m_StatusMessageService = ServiceExtensions.Services[ServiceType.StatusMessage] as IStatusMessageService;

            // Licensed means printing or archive is enabled and the license is not a rewinder
            // license.
            m_IsLicensed = (m_LicenseService.IsLicenseFeatureEnabled(Brilato.Licensing.Licenses.QLinkPrinting)
                || m_LicenseService.IsLicenseFeatureEnabled(Brilato.Licensing.Licenses.QLinkArchive))
                && !m_LicenseService.IsQLinkRewinder();
        }

        bool IQLinkProductionService.ChangeState(IRollTicketInfo prev) { return ChangeState(prev); }

        IProductionState IQLinkProductionService.CurrentState => CurrentState;

        /// <summary>
        /// The window thread's body: it captures the dispatcher, optionally adds invoke logging,
        /// releases the constructor and then pumps messages.
        /// </summary>
        private void ThreadMethod()
        {
            m_WindowDispatcher = Dispatcher.CurrentDispatcher;
            // With the LogUIInvokes argument set, a DispatcherInvokeLogger is created for this
            // dispatcher under the thread's name.
            if (Arguments.Instance["LogUIInvokes"].IsSet) new DispatcherInvokeLogger(Dispatcher.CurrentDispatcher, m_Thread.Name);
            m_DispatcherReadyEvent.Set();
            // Run blocks until the dispatcher shuts down, so the Set above must come first or the
            // constructor would wait forever.
            System.Windows.Threading.Dispatcher.Run();
        }
    }
}
