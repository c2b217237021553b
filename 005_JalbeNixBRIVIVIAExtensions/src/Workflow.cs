/*
 * Bridges a BRIVIVIA-style job, roll and webhook interface onto an IQLinkConnectService through
 * extension methods. Job data becomes an order plus one position, and the returned position number
 * is passed back into SetNewRoll and SetRollID. Roll statistics are read from the first position
 * of an order and converted into BRIVIVIA counts, lengths and states. Webhook subscriptions create
 * one RestClient per URL that listens to the service's InspectionEvent, filters by a flag mask and
 * POSTs JSON. All subscribers live in one static dictionary keyed by URL, which Subscribe and
 * Unsubscribe both edit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grapevine;
using Grapevine.Client;
using Grapevine.Server;
using Grapevine.Server.Attributes;
using Grapevine.Shared;
using Newtonsoft.Json.Linq;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using Newtonsoft.Json;
using NLog;

namespace JalbeNix.BRIVIVIAExtensions
{
    // necessary for automatic json conversion using enumString.ToString()
    // see https://stackoverflow.com/questions/1086356/enum-tostring-custom-attributes/1088747#1088747
    [Flags]
    public enum BRIVIVIAWebHookTypes
    {
        /// <summary>
        /// Each member is its own bit, so types can be combined; for example inspection_start |
        /// production_start is 5, and FromBRIVIVIAWebHook casts the combined number directly.
        /// </summary>
        inspection_start = 1,
        inspection_stop = 2,
        production_start = 4,
        production_stop = 8,
        waste_start = 16,
        waste_stop = 32,
    }

    /// <summary>
    /// Filled only by ToBRIVIVIARollState; ReadyToEdit is what an EditInProgress roll is reported
    /// as.
    /// </summary>
    public enum BRIVIVIARollState {
        InProduction,
        ReadyToEdit,
        Skipped,
        Deleted,
        Sealed,
        Finished
    }

    /// <summary>
    /// Extension methods on IQLinkConnectService, plus the private webhook client and the enum
    /// conversions they depend on.
    /// </summary>
    public static class BRIVIVIAWorkflowExtensions
    {
        #region nlog
        /// <summary>
        /// One logger shared by every method and every subscriber in this class.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();
        #endregion

        #region public member functions

        // returns printedLabelAmount of newly created position
        public static int SetJob(this IQLinkConnectService me, BRIVIVIASetJob jobData)
        {
            // Any exception in this check, including an order with no positions, where index
            // Length - 1 is -1 and throws, is swallowed and leads to creating the order and
            // position below.
            try
            {
                GetOrderResponse orderResponse = me.GetCurrentOrder();
                // Only the last position is compared, so a job is treated as already set when both
                // the order ID and that position's article ID match.
                if (jobData.OrderName == orderResponse.Order.OrderID
                    && jobData.ArticleNumber == orderResponse.Order.Positions[orderResponse.Order.Positions.Length - 1].Article.ArticleID)
                {
                    // Returns the zero-based index of the last position, not a Pos value from the
                    // service.
                    return orderResponse.Order.Positions.Length - 1;
                }
            }
            catch { }

            AddOrderRequest addOrderRequest = new AddOrderRequest()
            {
                OrderID = jobData.OrderName,
                OrderDescription = jobData.CustomerOrderName,
            };

            // Each lane entry is one column's label width plus its gap, not a running sum; a
            // column of width 50 with gap 3 gives 53.
            double[] laneOffsets = new double[jobData.Labels.Length];
            int laneCounter = 0;
            foreach (BRIVIVIAColumn column in jobData.Labels)
            {
                // With an empty Labels array this loop does nothing and the later read of the last
                // element throws IndexOutOfRangeException before anything is added.
                laneOffsets[laneCounter] = column.LabelWidth + column.DistanceBetweenLabelsInX;
                laneCounter++;
            }

            // WebWidth takes the last lane entry; with entries [53, 53, 60] it is 60.
            ConnectArticleBase article = new ConnectArticleBase()
            {
                ArticleID = jobData.ArticleNumber,
                ArticleDescription = "",
                LaneOffset = 0.0,
                WebWidth = laneOffsets[laneOffsets.Length - 1],
                Lanes = laneOffsets,
                RepeatHeight = jobData.RepeatHeight,
                ImagesPerLane = jobData.ImagesPerLane,
                PdfReferences = new string[] { jobData.ReferenceImage }
            };
            AddOrderPositionRequest addOrderPositionRequest = new AddOrderPositionRequest()
            {
                OrderID = jobData.OrderName,
                Article = article
            };

           // The order is added before the position that references its OrderID; the result of
           // AddOrderPosition supplies the returned Pos.
           me.AddOrder(addOrderRequest);
           return me.AddOrderPosition(addOrderPositionRequest).Pos;
        }

        /// <summary>
        /// Only the roll's OrderName is used; the position number normally comes from SetJob.
        /// </summary>
        public static void SetNewRoll(this IQLinkConnectService me, BRIVIVIARollDescription roll, int pos)
        {
            SpliceRequest sr = new SpliceRequest()
            {
                OrderID = roll.OrderName,
                Pos = pos
            };
            me.Splice(sr);
        }

        public static void SetProduction(this IQLinkConnectService me, BRIVIVIAStateChange stateChange)
        {
            // When switching off, Camera, Inspection and Reference are sent as DontChange and only
            // Production is sent as Off.
            SystemState state = SystemState.DontChange;
            if (stateChange.on == true) state = SystemState.On;

            // When switching on, all four states are sent as On.
            SystemStates states = new SystemStates()
            {
                Camera = state,
                Inspection = state,
                Reference = state,
                Production = stateChange.on ? SystemState.On : SystemState.Off
            };

            me.ChangeSystemState(states);
        }

        public static void SetInspection(this IQLinkConnectService me, BRIVIVIAStateChange stateChange)
        {
            // Production is always sent as DontChange here, so switching inspection never requests a
            // production change.
            SystemState state = SystemState.DontChange;
            if (stateChange.on == true) state = SystemState.On;

            // When switching on, Camera, Reference and Inspection are On; when switching off, only
            // Inspection is sent as Off.
            SystemStates states = new SystemStates()
            {
                Camera = state,
                Production = SystemState.DontChange,
                Reference = state,
                Inspection = stateChange.on ? SystemState.On : SystemState.Off,
            };

            me.ChangeSystemState(states);
        }
        public static void SetRollID(this IQLinkConnectService me, BRIVIVIARollDescription roll, int pos)
        {
            // Press machines name the roll within an order position, while other machines only
            // load it by ID and machine name, so pos is unused in that branch.
            if (me.IsPress())
            {
                NameRollRequest nameRollRequest = new NameRollRequest()
                {
                    OrderID = roll.OrderName,
                    Pos = pos,
                    RollDescription = string.Empty,
                    RollID = roll.RollID,
                    InspectionMachineName = roll.PressName,
                    ArticleID = roll.ArticleNumber
                };
                me.NameRoll(nameRollRequest);
            }
            else
            {
                LoadRollRequest loadRoll = new LoadRollRequest()
                {
                    RollID = roll.RollID,
                    InspectionMachineName = roll.PressName
                };
                me.LoadRoll(loadRoll);
            }
        }

        /// <summary>
        /// Only position 0 of the order is read, so rolls on later positions are not reported.
        /// </summary>
        public static BRIVIVIAOrderInfo GetOrderRolls(this IQLinkConnectService me, string orderName)
        {
            GetOrderRequest getOrderRequest = new GetOrderRequest()
            {
                OrderID = orderName
            };
            GetOrderResponse orderResponse = me.GetOrder(getOrderRequest);

            ConnectPosition position;
            ConnectArticleBase article;

            if (orderResponse.Order.Positions.Length > 0)
            {
                position = orderResponse.Order.Positions[0];
                article = position.Article;

                // A missing article is replaced by an empty one, so ArticleNumber is null and
                // RepeatHeight 0 makes every length below 0.
                if (article == null)
                {
                    logger.Warn("Position 0 doesn't have article. Returning empty Article instead.");
                    article = new ConnectArticleBase();
                }
            }
            else
            {
                // An order without positions yields an empty roll list rather than an error.
                position = new ConnectPosition()
                {
                    Rolls = new ConnectRollBase[] { }
                };
                article = new ConnectArticleBase();
            }

            BRIVIVIAOrderInfo ret = new BRIVIVIAOrderInfo()
            {
                CustomerOrderName = orderResponse.Order.OrderDescription,
                OrderName = orderResponse.Order.OrderID,
                ArticleNumber = article.ArticleID,
                OrderRollList = new BRIVIVIARollInfo[position.Rolls.Length]
            };

            // Repeat counts are scaled by RepeatHeight / 1000; a RepeatHeight of 5000 gives a
            // factor of 5, so 200 repeats become a length of 1000.
            double mmPerRepeat = article.RepeatHeight / 1000.0;

            for (int ii = 0; ii < position.Rolls.Length; ii++)
            {
                ConnectRollBase roll = position.Rolls[ii];

                ret.OrderRollList[ii] = new BRIVIVIARollInfo()
                {
                     RollID = roll.RollID,
                     PrintedLabelsCount = roll.TotalLabelCount,
                     GoodLabelsCount = roll.GoodLabelCount,
                     NotInspectedLabelsCount = roll.NotInspectedLabelCount,
                     BadLabelsCount = roll.BadLabelCount,
                     TotalLength = roll.TotalRepeatCount * mmPerRepeat,
                     GoodLength = roll.GoodRepeatCount * mmPerRepeat,
                     BadLength = roll.BadRepeatCount * mmPerRepeat,
                     NotInspectedLength = roll.NotInspectedRepeatCount * mmPerRepeat,
                     EditStatus = roll.State.ToBRIVIVIARollState(),
                     IsWaste = roll.State == ConnectRollState.Deleted,
                     InProduction = roll.State == ConnectRollState.InProduction,
                };
            }

            return ret;

        }

        public static void Subscribe(this IQLinkConnectService me, BRIVIVIAWebHookSubscription subscriptionInfo)
        {
            // Each URL gets its own client; the constructor stores it in the static dictionary and
            // attaches it to the event, which keeps it alive though the new object is not
            // assigned.
            foreach (string url in subscriptionInfo.url)
            {
                new BRIVIVIARestClient(url, subscriptionInfo, me);
            }
        }

        /// <summary>
        /// Removes the given types from every subscriber at once, whatever URL it was registered
        /// with.
        /// </summary>
        public static void Unsubscribe(this IQLinkConnectService me, BRIVIVIAWebHookTypes types)
        {
            BRIVIVIARestClient.Unsubscribe(me, types);
        }
        #endregion

        // essential Grapevine client implementation for sending notifications
        private class BRIVIVIARestClient : RestClient
        {
            /// <summary>
            /// Target of every POST; Host, Port and Scheme of the RestClient are taken from it in
            /// the constructor.
            /// </summary>
            public Uri uri;
            /// <summary>
            /// Bit mask of wanted notification types; once it becomes 0 the client is detached and
            /// removed from the dictionary.
            /// </summary>
            public ConnectNotificationType subscriptionTypes;

            public BRIVIVIARestClient(string url, BRIVIVIAWebHookSubscription subscriptionInfo, IQLinkConnectService client)
            {
                // eventually remove existing handler matching this URL
                if (subscribers.ContainsKey(url))
                {
                    // A fresh delegate removes the old handler because delegates compare equal by
                    // target and method.
                    client.InspectionEvent -= new Action<ConnectNotificationBase>(subscribers[url].OnInspectionEvent);
                    subscribers.Remove(url);
                }

                // An invalid URL throws here and a non-http(s) scheme throws in ToGrapevineScheme,
                // both after any earlier subscriber for this URL was already detached.
                uri = new Uri(url);
                Host = uri.Host;
                Port = uri.Port;
                Scheme = ToGrapevineScheme(uri);
                // The BRIVIVIA flags are cast number for number into Connect flags, which relies
                // on both enums using the same bit values.
                subscriptionTypes = subscriptionInfo.EventTypes.FromBRIVIVIAWebHook();

                // register handler for filtered events
                client.InspectionEvent += new Action<ConnectNotificationBase>(OnInspectionEvent);

                // remember (but remove above) to allow for additional subscriptions with different URLs
                subscribers.Add(url, this);
            }

            // generic InspectionEvent handler for all subscriptions
            private void OnInspectionEvent(ConnectNotificationBase notification) 
            {
                // skip event types this subscriber did not ask for...
                if ((subscriptionTypes & notification.NotificationType) == 0) return;

                // ...before doing the (comparatively) work
                BRIVIVIAWebHookTypes eventType = notification.NotificationType.ToBRIVIVIAWebHook();

                // The payload holds only the event type and the roll's total label and repeat
                // counts.
                BRIVIVIAWebHookNotification message = new BRIVIVIAWebHookNotification()
                {
                    m_event = eventType,
                    LabelCount = notification.Roll.TotalLabelCount,
                    RepeatCount = notification.Roll.TotalRepeatCount
                };

                // Host, port and scheme come from the constructor, so the request only names the
                // path.
                RestRequest postRequest = new RestRequest
                {
                    ContentType = ContentType.JSON,
                    HttpMethod = HttpMethod.POST,
                    RequestUri = uri,
                    Resource = uri.AbsolutePath
                };
                try
                {
                    logger.Info("Sending {0} notification to {1}", notification.NotificationType, uri);

                    // note to self: Newtonsoft.Json recursively evaluates JsonProperty attributes on serialization so let's keep HTTP stuff in this file separate
                    postRequest.Payload = JsonConvert.SerializeObject(message);

                    // HTTP POST
                    this.Execute(postRequest);
                }
                catch (Exception e)
                {
                    // If serialization threw, Payload was never assigned and the log shows its
                    // prior value.
                    logger.Warn(e, "Error sending {0} notification to {1}: {2}", notification.NotificationType, uri, postRequest.Payload);
                    // The failure is only logged so that whoever raised InspectionEvent and the
                    // handlers invoked after this one are not affected.
                }
            }

            /// <summary>
            /// Clearing bits that were never set leaves the mask unchanged, so unsubscribing
            /// unrelated types does nothing.
            /// </summary>
            public void Unsubscribe(IQLinkConnectService client, ConnectNotificationType toBeRemoved)
            {
                // remove mask flags (see e.g. https://stackoverflow.com/a/5254105 for a simpler negation-based approach than doing full bit logic)
                subscriptionTypes &= ~toBeRemoved;

                // finally don't handle notifications as this one just tried to get rid of all its subscription types
                if (subscriptionTypes == 0)
                    client.InspectionEvent -= new Action<ConnectNotificationBase>(OnInspectionEvent);
            }

            // iterate existing subscribers to eventually remove some event types - handling eventual removal of entire restclient in the first place
            internal static void Unsubscribe(IQLinkConnectService client, BRIVIVIAWebHookTypes types)
            {
                // iterate values in addition to the keys to allow for in-iteration removal (otherwise as subscriber removes N types to stop receiving, it would get queried N times instead of just once)
                // ToArray for ride "free" enumeration - eventually there could be a separate list for removal...
                foreach (string url in subscribers.Keys.ToArray())
                {
                    // Reads the subscriber by key from the copied key array, so removing the entry
                    // below does not disturb the loop.
                    BRIVIVIARestClient subscriber = subscribers[url];

                    // With types 3, a subscriber holding 7 keeps only 4 (production_start) and
                    // stays registered.
                    subscriber.Unsubscribe(client, types.FromBRIVIVIAWebHook());

                    // no subscription left for this client, remove it
                    if (subscriber.subscriptionTypes == 0)
                        subscribers.Remove(url);
                }
            }

            /// <summary>
            /// Shared by all service instances, so one URL has at most one subscriber even across
            /// different services.
            /// </summary>
            private static System.Collections.Generic.Dictionary<String, BRIVIVIARestClient> subscribers = new System.Collections.Generic.Dictionary<String, BRIVIVIARestClient>();

            private static UriScheme ToGrapevineScheme(Uri me)
            {
                // Only http and https map to a Grapevine scheme; anything else, such as ftp,
                // throws ArgumentException.
                switch (me.Scheme.ToLowerInvariant())
                {
                    case "http":
                        return UriScheme.Http;
                    case "https":
                        return UriScheme.Https;
                    default:
                        throw new ArgumentException("only http(s) supported");
                }
            }
        }

        /// <summary>
        /// Plain numeric cast; a Connect value with bits beyond those named in BRIVIVIAWebHookTypes
        /// passes through as an unnamed flag value.
        /// </summary>
        private static BRIVIVIAWebHookTypes ToBRIVIVIAWebHook(this ConnectNotificationType me)
        {
            return (BRIVIVIAWebHookTypes)me;
        }

        /// <summary>
        /// Inverse of ToBRIVIVIAWebHook, used for both subscription masks and unsubscription.
        /// </summary>
        private static ConnectNotificationType FromBRIVIVIAWebHook(this BRIVIVIAWebHookTypes me)
        {
            return (ConnectNotificationType)me;
        }

        private static BRIVIVIARollState ToBRIVIVIARollState(this ConnectRollState me)
        {
            // Pending has no counterpart of its own and is reported as InProduction.
            switch (me)
            {
                case ConnectRollState.Pending:
                    return BRIVIVIARollState.InProduction;
                case ConnectRollState.InProduction:
                    return BRIVIVIARollState.InProduction;
                case ConnectRollState.Finished:
                    return BRIVIVIARollState.Finished;
                case ConnectRollState.Deleted:
                    return BRIVIVIARollState.Deleted;
                case ConnectRollState.EditInProgress:
                    return BRIVIVIARollState.ReadyToEdit;
                case ConnectRollState.Sealed:
                    return BRIVIVIARollState.Sealed;
                case ConnectRollState.Skipped:
                    return BRIVIVIARollState.Skipped;
            }
            // Any Connect state not listed above also falls back to InProduction.
            return BRIVIVIARollState.InProduction;
        }
    }
}
