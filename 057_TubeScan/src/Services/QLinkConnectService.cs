/*
 * Connects outside order and machine requests to TubeScan. Order and roll requests are answered
 * through the order service. Requests that change the machine raise one of the events, and most of
 * them then build their reply from the state the handlers left, since the handlers run
 * synchronously before the reply. InspectionEvent only forwards what RaiseInspectionEvent is
 * given. The License, Orders, RollSettings and Lanes properties look up the registry on each use.
 */
using System;
using System.Linq;
using Brilato.Core;
using Brilato.Licensing;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using TubeSystem.Workflow;
using TubeSystem.Workflow.NetCounters;

namespace TubeScan.Services
{
    /// <summary>
    /// The QLink connection of TubeScan as the outside (job management, MES extensions) sees it:
    /// orders and positions are kept through the order service, requests that change the machine
    /// (splice, system state, repeat, lanes, counter reset, job or roll load) are handed to the
    /// program through the notification events, and what happens to the roll in production is
    /// sent to the subscribers through InspectionEvent.
    /// </summary>
    public class QLinkConnectService : IService, IQLinkConnectService, IQLinkConnectNotificationService
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        public QLinkConnectService()
        {
            this.Register();
        }

        public ServiceType ServiceType => ServiceType.QLinkConnect;

        /// <summary>
        /// Events default to an empty delegate so they can be raised without subscribers;
        /// LoadRollRequest has no default and is invoked null-conditionally instead.
        /// </summary>
        public event Action<ConnectNotificationBase> InspectionEvent = delegate { };
        public event Action<double, int, double, double, double[]> RepeatConfigurationChangeRequest = delegate { };
        public event Action SpliceRequest = delegate { };
        public event Action<SystemStates> SystemStateRequest = delegate { };
        public event Func<string, string, bool> LoadRollRequest;
        public event Action<string> LoadTemplateRequest = delegate { };
        public event Action<bool, bool> ResetRoll = delegate { };

        /// <summary>
        /// Each access looks the service up again, and a missing or differently typed entry yields
        /// null.
        /// </summary>
        private static ILicenseService License => ServiceExtensions.Services[ServiceType.License] as ILicenseService;
        private static IOrderService Orders => ServiceExtensions.Services[ServiceType.Order] as IOrderService;
        private static IRollSettings RollSettings => ServiceExtensions.Settings[SettingsType.Roll] as IRollSettings;
        private static ILaneService Lanes => ServiceExtensions.Services[ServiceType.Lane] as ILaneService;

        /// <summary>
        /// Any licence that is not a QLink rewinder counts as a press.
        /// </summary>
        public bool IsPress() => !IsRewinder();

        public bool IsRewinder() => License.IsQLinkRewinder();

        public void RaiseInspectionEvent(ConnectNotificationBase notification)
        {
            InspectionEvent(notification);
        }

        public AddOrderResponse AddOrder(AddOrderRequest request)
        {
            log.Info(request);
            // An unknown ID goes through Change and is then looked up again. A known order keeps
            // its positions and only gets the new description stored.
            if (Orders.FindOrder(request.OrderID) == null)
                Orders.Change(request.OrderID);
            var order = Orders.FindOrder(request.OrderID);
            order.OrderDescription = request.OrderDescription;
            order.Store();
            return new AddOrderResponse { OrderID = order.OrderID };
        }

        public AddOrderPositionResponse AddOrderPosition(AddOrderPositionRequest request)
        {
            log.Info(request);
            var order = Orders.FindOrder(request.OrderID);
            if (order == null)
            {
                // An unknown order is answered with Pos -1, and nothing is stored.
                return new AddOrderPositionResponse { OrderID = request.OrderID, Pos = -1, ArticleID = request.Article?.ArticleID };
            }

            order.AddPosition(request.Article.ArticleID, request.Article.TemplateName);
            var position = order.CurrentPosition;
            position.ArticleDescription = request.Article.ArticleDescription;
            position.PdfReference = request.Article.PdfReferences;
            position.DieCut = request.Article.PdfDiecut;
            order.Store();
            // Pos is the index of the current position in the list, the same numbering
            // ToConnectOrder uses.
            return new AddOrderPositionResponse { OrderID = order.OrderID, Pos = order.OrderPositions.IndexOf((OrderPosition)position), ArticleID = position.ArticleID };
        }

        /// <summary>
        /// The roll in production is finished and a new one begins.
        /// </summary>
        public SpliceResponse Splice(SpliceRequest request)
        {
            log.Info(request);
            // The handlers run before the count is read, so the count reflects whatever they
            // changed. Without an article ID, the current position's article is used.
            SpliceRequest();
            var order = Orders.Current;
            return new SpliceResponse { RollCount = order.GetRollCount(request.ArticleID ?? order.CurrentPosition?.ArticleID) };
        }

        public SystemStates ChangeSystemState(SystemStates request)
        {
            log.Info(request);
            SystemStateRequest(request);
            // The reply is the state after the handlers ran, not the state that was requested.
            return GetCurrentSystemState();
        }

        public NameRollResponse NameRoll(NameRollRequest request)
        {
            log.Info(request);
            Orders.NameProductionRoll(request);
            return new NameRollResponse { OrderID = request.OrderID, Pos = request.Pos, ArticleID = request.ArticleID, RollID = request.RollID, InspectionMachineName = request.InspectionMachineName };
        }

        public GetOrderResponse GetOrder(GetOrderRequest request)
        {
            log.Info(request);
            var order = Orders.FindOrder(request.OrderID);
            return new GetOrderResponse { Order = order == null ? null : ToConnectOrder(order) };
        }

        public GetOrderResponse GetCurrentOrder()
        {
            return new GetOrderResponse { Order = ToConnectOrder(Orders.Current) };
        }

        public LoadRollResponse LoadRoll(LoadRollRequest request)
        {
            log.Info(request);
            // Having no subscriber counts as not loaded, and a null RollID in the reply reports
            // that.
            bool loaded = LoadRollRequest?.Invoke(request.RollID, request.InspectionMachineName) ?? false;
            return new LoadRollResponse { RollID = loaded ? request.RollID : null, InspectionMachineName = request.InspectionMachineName };
        }

        public SystemStates GetCurrentSystemState()
        {
            // A service that is not registered reports Off, because the null-conditional result
            // equals true only when the service says so.
            return new SystemStates
            {
                Camera = ToState(tsProductionData.Instance.CameraAcquisitionEnabled),
                Reference = ToState((ServiceExtensions.Services[ServiceType.ReferenceImage] as IReferenceImageService)?.ReferenceImagePresent == true),
                Inspection = ToState((ServiceExtensions.Services[ServiceType.Inspection] as IInspectionService)?.InspectionEnabled == true),
                Production = ToState((ServiceExtensions.Services[ServiceType.QLinkProduction] as IQLinkProductionService)?.IsInProduction == true),
            };
        }

        /// <summary>
        /// The lanes stay as they are; only repeat height and images per lane change.
        /// </summary>
        public RepeatChangeResponse ChangeRepeat(RepeatChangeRequest request)
        {
            var lanes = Lanes.GetWebLanes();
            // Lane offset and total width come from the current lanes: LeftMM 10 and RightMM 310
            // give offset 10 and width 300, passed along with the current lane widths. The reply
            // reads RollSettings afterwards, so it shows what the handlers applied.
            RepeatConfigurationChangeRequest(request.RepeatHeight, request.ImagesPerLane, Lanes.LeftMM, Lanes.RightMM - Lanes.LeftMM, lanes.Select(l => l.WidthMM).ToArray());
            return new RepeatChangeResponse { RepeatHeight = RollSettings.PhysicalRepeatHeight_mm, ImagesPerLane = RollSettings.ImagesPerLane };
        }

        /// <summary>
        /// Repeat height and images per lane stay as they are; only the lanes change.
        /// </summary>
        public LaneChangeResponse ChangeLanes(LaneChangeRequest request)
        {
            // The total web width is the sum of the requested widths, so lanes of 100, 100 and 50
            // mm give 250. The reply reads the lanes back after the handlers ran.
            RepeatConfigurationChangeRequest(RollSettings.PhysicalRepeatHeight_mm, RollSettings.ImagesPerLane, request.LaneOffset, request.Lanes.Sum(), request.Lanes);
            return new LaneChangeResponse { LaneOffset = Lanes.LeftMM, Lanes = Lanes.GetWebLanes().Select(l => l.WidthMM).ToArray() };
        }

        public CounterResetResponse ResetCounters(CounterResetRequest request)
        {
            var counter = ServiceExtensions.Services[ServiceType.RollCounter] as IRollCounterReadService;
            // The old count is read before the reset. Success only mirrors the request, and
            // NewRepeatCount is the count after the handlers ran.
            var response = new CounterResetResponse { OldRepeatCount = counter.RepeatCount };
            if (request.Reset)
            {
                ResetRoll(false, false);
            }
            response.NewRepeatCount = counter.RepeatCount;
            response.Success = request.Reset;
            return response;
        }

        public JobLoadResponse LoadJob(JobLoadRequest request)
        {
            // The job name is echoed whether or not a handler loaded the job.
            LoadTemplateRequest(request.JobName);
            return new JobLoadResponse { JobName = request.JobName };
        }

        private static SystemState ToState(bool on) => on ? SystemState.On : SystemState.Off;

        private static ConnectOrder ToConnectOrder(IOrder order)
        {
            // Positions are numbered by list index. The article's repeat comes from the roll of
            // the current roll counter, and null is passed when the position has no current
            // counter.
            return new ConnectOrder
            {
                OrderID = order.OrderID,
                OrderDescription = order.OrderDescription,
                Positions = order.OrderPositions.Select((p, i) => new ConnectPosition
                {
                    Pos = i,
                    Article = ConnectNotification.WithRepeat(new ConnectArticleBase { ArticleID = p.ArticleID, ArticleDescription = p.ArticleDescription, TemplateName = p.TemplateName, PdfReferences = p.PdfReference, PdfDiecut = p.DieCut }, p.CurrentRollCounter?.Roll.RepeatConfig),
                    Rolls = p.RollCounters.Select(c => ConnectNotification.ToConnectRoll(c.Roll)).ToArray(),
                }).ToArray(),
            };
        }
    }
}
