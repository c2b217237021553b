/*
 * Gives the extension tests a QLink connect service that records requests, plus HTTP helpers. Each
 * service method passes its request to Record, which stores "Name {json}" under a lock and returns
 * a fixed answer. Tests read a snapshot through Calls, and TestKit.LastCall parses the newest
 * entry for a name. FreePort, Send and LastCall are used together by the server tests: pick a
 * port, call the extension, inspect what it forwarded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TubeContracts.Infrastructure;

namespace JalbeNix.ExtensionTests
{
    /// <summary>
    /// Stand-in for the QLink connect service, living in the extension's host domain: every request
    /// it is asked is recorded as "Name {request as JSON}"; it answers plainly (positions are always
    /// number 2, GetOrder gives the order the test set). Raise plays an inspection event.
    /// </summary>
    public sealed class QLinkConnectStandIn : MarshalByRefObject, IService, IQLinkConnectService
    {
        /// <summary>
        /// Record and Calls both lock this list, because requests can arrive on server threads
        /// while a test reads.
        /// </summary>
        private readonly List<string> m_calls = new List<string>();

        public ServiceType ServiceType => ServiceType.QLinkConnect;
        public string OrderJson { get; set; }
        public event Action<ConnectNotificationBase> InspectionEvent;

        /// <summary>
        /// The property returns a copy, so callers can enumerate it while new calls are being
        /// added.
        /// </summary>
        public string[] Calls
        {
            get { lock (m_calls) return m_calls.ToArray(); }
        }

        /// <summary>
        /// With no subscribers, the null-conditional call makes Raise a no-op.
        /// </summary>
        public void Raise(string notificationJson) => InspectionEvent?.Invoke(JsonConvert.DeserializeObject<ConnectNotificationBase>(notificationJson));

        /// <summary>
        /// The name and the JSON are separated by a single space, which LastCall relies on when it
        /// splits them.
        /// </summary>
        private T Record<T>(string name, object request, T response)
        {
            lock (m_calls) m_calls.Add(name + " " + JsonConvert.SerializeObject(request));
            return response;
        }

        public bool IsPress() => true;
        public bool IsRewinder() => false;
        public AddOrderResponse AddOrder(AddOrderRequest r) => Record(nameof(AddOrder), r, new AddOrderResponse { OrderID = r.OrderID });
        /// <summary>
        /// Every position is answered as number 2, whatever the request contains.
        /// </summary>
        public AddOrderPositionResponse AddOrderPosition(AddOrderPositionRequest r) => Record(nameof(AddOrderPosition), r, new AddOrderPositionResponse { OrderID = r.OrderID, Pos = 2, ArticleID = r.Article?.ArticleID });
        public SpliceResponse Splice(SpliceRequest r) => Record(nameof(Splice), r, new SpliceResponse());
        public SystemStates ChangeSystemState(SystemStates r) => Record(nameof(ChangeSystemState), r, r);
        public NameRollResponse NameRoll(NameRollRequest r) => Record(nameof(NameRoll), r, new NameRollResponse());
        /// <summary>
        /// When OrderJson is unset, "null" deserializes to a null Order.
        /// </summary>
        public GetOrderResponse GetOrder(GetOrderRequest r) => Record(nameof(GetOrder), r, new GetOrderResponse { Order = JsonConvert.DeserializeObject<ConnectOrder>(OrderJson ?? "null") });
        public GetOrderResponse GetCurrentOrder() => Record(nameof(GetCurrentOrder), null, new GetOrderResponse());
        public LoadRollResponse LoadRoll(LoadRollRequest r) => Record(nameof(LoadRoll), r, new LoadRollResponse());
        public SystemStates GetCurrentSystemState() => Record(nameof(GetCurrentSystemState), null, new SystemStates());
        public RepeatChangeResponse ChangeRepeat(RepeatChangeRequest r) => Record(nameof(ChangeRepeat), r, new RepeatChangeResponse());
        public LaneChangeResponse ChangeLanes(LaneChangeRequest r) => Record(nameof(ChangeLanes), r, new LaneChangeResponse());
        public CounterResetResponse ResetCounters(CounterResetRequest r) => Record(nameof(ResetCounters), r, new CounterResetResponse());
        public JobLoadResponse LoadJob(JobLoadRequest r) => Record(nameof(LoadJob), r, new JobLoadResponse());

        /// <summary>
        /// Returning null gives the remoting lease no expiry, so the proxy stays usable for the
        /// fixture's whole lifetime.
        /// </summary>
        public override object InitializeLifetimeService() => null;
    }

    /// <summary>
    /// HTTP on 127.0.0.1 for the tests: free ports, requests with optional Basic auth, the last
    /// recorded call of a name.
    /// </summary>
    public static class TestKit
    {
        /// <summary>
        /// Binding port 0 lets the OS pick an unused port. The listener is stopped again so the
        /// caller can bind that port.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static (int Status, string Body) Send(string method, string url, string body = null, string basicKey = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.KeepAlive = false;
            // The key alone is Base64-encoded, with no "user:password" pair.
            if (basicKey != null)
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(basicKey));
            if (body != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                using (var stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
            }
            // A non-success status makes GetResponse throw. The filter returns that status with a
            // null body, while errors that have no HTTP response, such as a refused connection,
            // still propagate.
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                    return ((int)response.StatusCode, reader.ReadToEnd());
            }
            catch (WebException e) when (e.Response is HttpWebResponse response)
            {
                using (response)
                    return ((int)response.StatusCode, null);
            }
        }

        public static JObject LastCall(QLinkConnectStandIn qlink, string name)
        {
            // Matching on the name plus a space keeps "AddOrder" from picking up
            // "AddOrderPosition" entries. If no call of that name exists, the method returns null.
            string call = qlink.Calls.LastOrDefault(c => c.StartsWith(name + " "));
            return call == null ? null : JObject.Parse(call.Substring(name.Length + 1));
        }
    }
}
