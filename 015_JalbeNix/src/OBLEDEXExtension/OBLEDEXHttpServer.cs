/*
 * Hosts a Grapevine REST server for OBLEDEX requests and forwards inspection events to an OBLEDEX
 * endpoint. Initialize checks the license, registers the settings and ObledexService, starts the
 * server from JSON settings read at class load, and subscribes a REST client to QLinkConnect
 * inspection events; Uninitialize removes the subscription and stops the server. Requests under
 * /MIS/ go through the API key check in OBLEDEXRestResource, are optionally written to the
 * communication directory, and are answered by path. ObledexSimulator feeds JDF files into the
 * workflow, and OBLEDEXWorkflowExtension turns job data into orders and keeps one client per
 * subscribed URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Reflection;
using Grapevine.Client;
using Grapevine.Server;
using Grapevine.Shared;
using Grapevine.Interfaces.Server;
using Grapevine.Server.Attributes;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using TubeContracts.Configuration;
using Newtonsoft.Json;
using JalbeNix.BRIVIVIAExtensions.Jdf.Serialization;
using NLog;
using JalbeNix.BRIVIVIAExtensions.Xml;
using Brilato.Licensing;
using TubeContracts.Infrastructure;
using AuxiliaryFunctions.IO;

namespace JalbeNix.OBLEDEXExtension
{
    public class OBLEDEXHttpServer
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Starts with an empty handler, so FireOnError can invoke it without a null check even
        /// when no one has subscribed.
        /// </summary>
        public static event Action<Exception, string> OnError = (e, message) => { };

        /// <summary>
        /// Read once, when the class is first used; the other classes here read their values
        /// through this shared instance.
        /// </summary>
        public static OBLEDEXWorkflowSettings Settings = ReadSettings();
        /// <summary>
        /// Null while no server runs. Initialize checks it to avoid starting twice, and
        /// Uninitialize resets it.
        /// </summary>
        private static RestServer s_server = null;

        public static void Initialize()
        {
            // Loading is refused only when a license service exists and reports the feature as
            // disabled; with no license service registered, the extension loads.
            var licenseService = ServiceExtensions.Services[ServiceType.License] as ILicenseService;
            if (licenseService != null && !licenseService.IsLicenseFeatureEnabled(Licenses.AutoServerExtension))
            {
                logger.Error("Tried to load " + Assembly.GetExecutingAssembly().GetName().Name + " without license. Not loading it.");
                return;
            }

            // Settings are registered only when the registered settings service implements
            // ISettingsService.
            if (ServiceExtensions.Services[ServiceType.Settings] is ISettingsService)
            {
                Settings.Register();
            }

            // The constructor registers the instance with ServiceExtensions, so the object need
            // not be kept. This runs on every Initialize call, even when the server is already
            // running.
            var _ = new ObledexService();

            // The server start and the inspection subscription happen together and only while no
            // server exists, so a second Initialize does not add a second subscription.
            if (s_server == null)
            {
                StartServer();
                OBLEDEXWorkflowExtension.Subscribe(ServiceExtensions.Services[ServiceType.QLinkConnect] as IQLinkConnectService, Settings.ObledexUrl);
            }
        }

        private static void StartServer()
        {
            // The directory must exist before LogRequest and SendResponse write files into it; a
            // failure to create it is swallowed here.
            if (Settings.LogCommunication)
            {
                try
                {
                     Directory.CreateDirectory(Settings.CommunicationDirectory);
                }
                catch { }
            }
            // Host, port and scheme come from the settings loaded at class load; Port is converted
            // to text because it is assigned as a string.
            s_server = new RestServer
            {
                UseHttps = Settings.UseHttps,
                Host = Settings.HostName,
                Port = Settings.Port.ToString()
            };
            if (OBLEDEXHttpServer.Settings.EnableConsoleLogging)
            {
                s_server.LogToConsole(Grapevine.Interfaces.Shared.LogLevel.Trace);
            }
            s_server.Start();
        }

        public static void Uninitialize()
        {
            // Mirrors Initialize: the inspection subscription for the same URL is removed before
            // the server stops, and s_server is cleared so a later Initialize can start a fresh
            // server.
            if (s_server != null)
            {
                OBLEDEXWorkflowExtension.Unsubscribe(ServiceExtensions.Services[ServiceType.QLinkConnect] as IQLinkConnectService, Settings.ObledexUrl);
                s_server.Stop();
                s_server.Dispose();
                s_server = null;
            }
        }

        internal static void FireOnError(Exception e, string msg)
        {
            OnError(e, msg);
        }

        private static OBLEDEXWorkflowSettings ReadSettings()
        {
            try
            {
                // The file sits next to the assembly. A missing file, a file that deserializes to
                // null, or any read or parse failure all yield default settings; only a failure
                // also logs a warning naming the default endpoint.
                if (File.Exists(ConfigFileName))
                {
                    using (var reader = new StreamReader(File.Open(ConfigFileName, FileMode.Open, FileAccess.Read)))
                    {
                        string content = reader.ReadToEnd();
                        return JsonConvert.DeserializeObject<OBLEDEXWorkflowSettings>(content) ?? new OBLEDEXWorkflowSettings();
                    }
                }
                else
                {
                    return new OBLEDEXWorkflowSettings();
                }
            }
            catch (Exception e)
            {
                var settings = new OBLEDEXWorkflowSettings();
                var scheme = settings.UseHttps ? "https" : "http";
                logger.Warn(e, $"Unable to load settings. Using default: {scheme}://{settings.HostName}:{settings.Port}");
                return settings;
            }
        }

        private static string ConfigFileName
        {
            get
            {
                // CodeBase is a URI, so its path is unescaped to undo encodings such as %20. The
                // result is the assembly's own path with .json appended, for example
                // .../OBLEDEX.dll becomes .../OBLEDEX.dll.json.
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                return Uri.UnescapeDataString(uri.Path) + ".json";
            }
        }
    }

    [RestResource]
    public class OBLEDEXRestResource
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared by all requests and responses. Each log file takes the next value, so the files
        /// sort in the order they were written.
        /// </summary>
        private static int s_MessageCounter = 0;
        /// <summary>
        /// Fixed once, at class load, so every log file from one run shares this timestamp prefix.
        /// </summary>
        private static string s_FilePrefix = DateTime.Now.ToString("yyyyMMddHHmmss");
        private IQLinkConnectService workflow;

        /// <summary>
        /// Throws when no QLinkConnect service is registered, so the routes in this class cannot
        /// run without it.
        /// </summary>
        public OBLEDEXRestResource()
        {
            workflow = ServiceExtensions.Services[ServiceType.QLinkConnect] as IQLinkConnectService;
            if (workflow == null)
            {
                throw new NullReferenceException("QLinkConnect service is null");
            }
        }

        #region Authorization

        /// <summary>
        /// The pattern matches every path under /MIS/, so each such request is logged and
        /// key-checked here before a specific route answers it.
        /// </summary>
        [RestRoute(PathInfo = "/MIS/.*")]
        public IHttpContext KeyCheck(IHttpContext context)
        {
            LogRequest(context);
            try
            {
                if (string.IsNullOrEmpty(OBLEDEXHttpServer.Settings.ApiKey))
                {
                    //no api key configured so all requests pass.
                    return context;
                }
                logger.Trace("Authorization key check");
                // Expects a header of the form "Basic <base64>". The second space-separated part
                // is base64-decoded as UTF-8 and must equal ApiKey exactly. A missing header, a
                // header with no space, or invalid base64 throws and ends in the catch with 403.
                var base64Token = context.Request.Headers.Get("Authorization");
                var token = Encoding.UTF8.GetString(Convert.FromBase64String(base64Token.Split(' ')[1]));
                if (OBLEDEXHttpServer.Settings.ApiKey != token)
                {
                    logger.Info("Authorization key check failed");
                    SendResponse(context, HttpStatusCode.Forbidden);
                }
            }
            catch (Exception e)
            {
                const string message = "Unauthorized access. Basic Authorization required.";
                OBLEDEXHttpServer.FireOnError(e, message);
                logger.Warn(e, message);
                SendResponse(context, HttpStatusCode.Forbidden);
            }
            return context;
        }

        #endregion Authorization

        /// <summary>
        /// Keeps only the last path segment before any ':' and numbers it. With prefix P, PathInfo
        /// "/MIS/1.xml" and a counter of 4 before the call, the name becomes P_005_1.xml.request in
        /// the communication directory; values below 100 are zero-padded to three digits.
        /// </summary>
        private static string GetLogFileName(string pathInfo, string type)
        {
            var path = Path.GetFileName(pathInfo.Split(':')[0]); //ipv6 address
            s_MessageCounter++;
            return Path.Combine(OBLEDEXHttpServer.Settings.CommunicationDirectory,
                s_FilePrefix + $"_{s_MessageCounter:000}_{Files.MakeSafeFileName(path)}." +
                Files.MakeSafeFileName(type));
        }

        private static void LogRequest(IHttpContext context)
        {
            // Writes one file per request, and only while LogCommunication is on; because the name
            // comes from GetLogFileName, each write advances the shared counter.
            if (OBLEDEXHttpServer.Settings.LogCommunication)
            {
                using (var writer = new StreamWriter(GetLogFileName(context.Request.PathInfo, "request")))
                {
                    writer.WriteLine($"Method: {context.Request.HttpMethod}");
                    writer.WriteLine($"Path: {context.Request.PathInfo}");
                    writer.WriteLine();
                    writer.WriteLine($"Payload: {context.Request.Payload}");
                }
            }
        }

        /// <summary>
        /// Both SendResponse overloads log the reply to its own numbered file before sending. The
        /// suffixes http.response and text.response tell status-only replies apart from text
        /// payloads.
        /// </summary>
        private static void SendResponse(IHttpContext context, HttpStatusCode statusCode)
        {
            if (OBLEDEXHttpServer.Settings.LogCommunication)
            {
                using (var writer = new StreamWriter(GetLogFileName(context.Request.PathInfo, "http.response")))
                {
                    writer.WriteLine($"{statusCode}");
                }
            }
            context.Response.SendResponse(statusCode);
        }

        private static void SendResponse(IHttpContext context, string payload)
        {
            if (OBLEDEXHttpServer.Settings.LogCommunication)
            {
                using (var writer = new StreamWriter(GetLogFileName(context.Request.PathInfo, "text.response")))
                {
                    writer.WriteLine($"Payload: {payload}");
                }
            }
            context.Response.SendResponse(payload);
        }

        [RestRoute(HttpMethod = HttpMethod.POST, PathInfo = "/MIS/1.xml")]
        public IHttpContext SetJob(IHttpContext context)
        {
            logger.Info("SetJob Request");
            try
            {
                // A payload that fails to convert to a SetJob message is answered with 500 and
                // reported with the payload through OnError and the log; otherwise the reply is
                // 200 Ok.
                var request = MessageConverter<SetJob>.FromString(context.Request.Payload);
                SendResponse(context, HttpStatusCode.Ok);
            }
            catch (Exception e)
            {
                string err = "Error setting Job: " + context.Request.Payload;
                OBLEDEXHttpServer.FireOnError(e, err);
                logger.Warn(e, err);
                SendResponse(context, HttpStatusCode.InternalServerError);
            }
            return context;
        }

        [RestRoute(HttpMethod = HttpMethod.POST, PathInfo = "/MIS/3.xml")]
        public IHttpContext SetRollID(IHttpContext context)
        {
            logger.Info("SetRollID request");
            try
            {
                // Answers 200 Ok without reading the payload; the catch covers failures while
                // sending.
                SendResponse(context, HttpStatusCode.Ok);
            }
            catch (Exception e)
            {
                string err = "Error setting RollID: " + context.Request.Payload;
                OBLEDEXHttpServer.FireOnError(e, err);
                logger.Warn(e, err);
                SendResponse(context, HttpStatusCode.InternalServerError);
            }
            return context;
        }

        [RestRoute(HttpMethod = HttpMethod.POST, PathInfo = "/MIS/5.xml")]
        public IHttpContext UpdatedRollList(IHttpContext context)
        {
            logger.Info("UpdatedRollList request");
            try
            {
                // The reply body is an empty string sent as text; the error path names the
                // OrderName query parameter.
                string reply = string.Empty;
                SendResponse(context, reply);
            }
            catch (Exception e)
            {
                string err = "Error getting order rolls: " + context.Request.QueryString["OrderName"];
                OBLEDEXHttpServer.FireOnError(e, err);
                logger.Warn(e, err);
                SendResponse(context, HttpStatusCode.InternalServerError);
            }
            return context;
        }

        [RestRoute(HttpMethod = HttpMethod.POST, PathInfo = "/MIS/6.xml")]
        public IHttpContext EndJob(IHttpContext context)
        {
            logger.Info("EndJob request");
            try
            {
                // Like SetRollID, this acknowledges with 200 Ok without inspecting the payload.
                SendResponse(context, HttpStatusCode.Ok);
            }
            catch (Exception e)
            {
                string err = "Error setting NewRoll: " + context.Request.Payload;
                OBLEDEXHttpServer.FireOnError(e, err);
                logger.Warn(e, err);
                SendResponse(context, HttpStatusCode.InternalServerError);
            }
            return context;
        }

        [RestRoute(HttpMethod = HttpMethod.POST, PathInfo = "/MIS/7.xml")]
        public IHttpContext GetOrderRolls(IHttpContext context)
        {
            logger.Info("GetOrderRolls request");
            try
            {
                // Sends an empty text body, the same reply as UpdatedRollList.
                string reply = string.Empty;
                SendResponse(context, reply);
            }
            catch (Exception e)
            {
                string err = "Error getting order rolls: " + context.Request.QueryString["OrderName"];
                OBLEDEXHttpServer.FireOnError(e, err);
                logger.Warn(e, err);
                SendResponse(context, HttpStatusCode.InternalServerError);
            }
            return context;
        }

        /// <summary>
        /// A route with no method or path matches any request, so this answers 501 for requests
        /// that reach it without a reply.
        /// </summary>
        [RestRoute]
        public IHttpContext NotImplemented(IHttpContext context)
        {
            logger.Warn("Not Implemented request: {0}", context.Request.PathInfo);
            SendResponse(context, HttpStatusCode.NotImplemented);
            return context;
        }
    }

    /// <summary>
    /// Registers itself in ServiceExtensions on construction, so creating an instance is enough to
    /// expose it as the ObledexService.
    /// </summary>
    public class ObledexService : JalbeNix.ServiceRegistry.ServiceContracts.IObledexService
    {
        public ServiceType ServiceType => ServiceType.ObledexService;

        public ObledexService()
        {
            ServiceExtensions.Register(this);
        }

        /// <summary>
        /// ShowDialog blocks the caller until the job request window closes.
        /// </summary>
        public void ShowRequestDialog()
        {
            var vm = new UI.JobRequestWindow();
            vm.ShowDialog();
        }
    }

    static class ObledexSimulator
    {
        /// <summary>
        /// Reads the shared settings on each access, so a change to SimulationEnabled takes effect
        /// immediately.
        /// </summary>
        public static bool Enabled => OBLEDEXHttpServer.Settings.SimulationEnabled;

        /// <summary>
        /// Looked up on every access rather than cached, so it reflects the currently registered
        /// service.
        /// </summary>
        private static IQLinkConnectService Workflow => ServiceExtensions.Services[ServiceType.QLinkConnect] as IQLinkConnectService;

        /// <summary>
        /// Looks for SimulationPath/&lt;jobID&gt;.jdf (for example, job "42" gives "42.jdf" in that
        /// folder), deserializes it and hands the job to the workflow. Once the file exists, the
        /// result is true even if deserialization returned null, so the error text must be checked
        /// as well. A missing file returns false.
        /// </summary>
        public static bool Simulate(string jobID, out string error)
        {
            error = "";
            var filename = Path.Combine(OBLEDEXHttpServer.Settings.SimulationPath, jobID + ".jdf");
            if (File.Exists(filename))
            {
                using (var fs = File.OpenRead(filename))
                {
                    var jobData = ObledexExtension.Jdf.JdfExtension.DeserializeFromStream(fs, out var jsonData);
                    if (jobData == null)
                    {
                        error = $"Failed to deserialize job data from '{filename}'!";
                    }
                    else
                    {
                        Workflow.SetJob(jobData);
                    }
                    return true;
                }
            }
            else
            {
                error = $"File '{filename}' does not exist!";
            }

            return string.IsNullOrEmpty(error);
        }
    }

    /// <summary>
    /// XmlIgnore affects XML serialization only. The JSON loader in OBLEDEXHttpServer still reads
    /// these properties.
    /// </summary>
    [JalbeNix.ServiceRegistry.StoreIn(TubeContracts.IO.StoreIn.System)]
    public class OBLEDEXWorkflowSettings : TubeContracts.Pattern.NotifyPropertyChanged, ISettings, JalbeNix.ServiceRegistry.ServiceContracts.ICERMWorkflowSettings
    {
        /// <summary>
        /// These defaults apply whenever the JSON file is missing or unreadable, or when it omits a
        /// property.
        /// </summary>
        string m_ObledexUrl = "http://192.168.2.47:18326";
        string m_SimulationPath = "";
        string m_ApiKey = string.Empty;
        bool m_SimulationEnabled;
        string m_HostName = "localhost";
        int m_Port = 23456;
        bool m_EnableConsoleLogging = false;
        private bool m_UseHttps;
        string m_ObledexDeviceID = "Brilato_camera1";
        private bool m_LogCommunication = false;

        public string ObledexUrl
        {
            get => m_ObledexUrl;
            set
            {
                // Each setter raises the change notification only when the value differs, so
                // assigning the current value is silent.
                if (value != m_ObledexUrl)
                {
                    m_ObledexUrl = value;
                    NotifyPropertyChange();
                }
            }
        }

        public string ObledexDeviceID
        {
            get => m_ObledexDeviceID;
            set
            {
                if (value != m_ObledexDeviceID)
                {
                    m_ObledexDeviceID = value;
                    NotifyPropertyChange();
                }
            }
        }

        public string SimulationPath
        {
            get => m_SimulationPath;
            set
            {
                if (value != m_SimulationPath)
                {
                    m_SimulationPath = value;
                    NotifyPropertyChange();
                }
            }
        }

        public bool SimulationEnabled
        {
            get => m_SimulationEnabled;
            set
            {
                if (value != m_SimulationEnabled)
                {
                    m_SimulationEnabled = value;
                    NotifyPropertyChange();
                }
            }
        }

        /// <summary>
        /// The Uri is built on every access. An invalid ObledexUrl throws here.
        /// </summary>
        public Uri ObledexUri => new Uri(ObledexUrl);

        [System.Xml.Serialization.XmlIgnore]
        public string ApiKey
        {
            get => m_ApiKey;
            set
            {
                if (value != m_ApiKey)
                {
                    m_ApiKey = value;
                    NotifyPropertyChange();
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool EnableConsoleLogging
        {
            get => m_EnableConsoleLogging;
            set
            {
                if (value != m_EnableConsoleLogging)
                {
                    m_EnableConsoleLogging = value;
                    NotifyPropertyChange();
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool LogCommunication
        {
            get => m_LogCommunication;
            set
            {
                if (value != m_LogCommunication)
                {
                    m_LogCommunication = value;
                    NotifyPropertyChange();
                }
            }
        }

        /// <summary>
        /// Computed on each read, with no setter or backing field, so it is never taken from the
        /// JSON file.
        /// </summary>
        public string CommunicationDirectory => Path.Combine(AuxiliaryFunctions.IO.Directories.PathDebug, "OBLEDEXCommunication");

        [System.Xml.Serialization.XmlIgnore]
        public string HostName
        {
            get => m_HostName;
            set
            {
                if (value != m_HostName)
                {
                    m_HostName = value;
                    NotifyPropertyChange();
                }
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public int Port
        {
            get => m_Port;
            set
            {
                if (value != m_Port)
                {
                    m_Port = value;
                    NotifyPropertyChange();
                }
            }
        }

        /// <summary>
        /// Reports this settings object under the Devices category; a new one-element array is
        /// created on each read.
        /// </summary>
        public IEnumerable<SettingsType> Types => new[] { SettingsType.Devices };

        [System.Xml.Serialization.XmlIgnore]
        public bool UseHttps
        {
            get => m_UseHttps;
            set
            {
                if (value != m_UseHttps)
                {
                    m_UseHttps = value;
                    NotifyPropertyChange();
                }
            }
        }
    }

    /// <summary>
    /// Connects QLinkConnect to OBLEDEX in both directions: job data becomes orders, and inspection
    /// events are posted to subscribed URLs.
    /// </summary>
    public static class OBLEDEXWorkflowExtension
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        class OBLEDEXRestClient : RestClient
        {
            /// <summary>
            /// Parsed from the subscribed URL and also used as each request's RequestUri.
            /// </summary>
            public Uri uri;

            /// <summary>
            /// Private, so instances come only from Subscribe. Any earlier client for the same URL
            /// is detached first, then this one attaches its handler and is stored, which keeps at
            /// most one client per URL. A URL that fails to parse or is not http(s) throws before
            /// attaching, after the old client is already gone.
            /// </summary>
            private OBLEDEXRestClient(string url, IQLinkConnectService client)
            {
                Unsubscribe(client, url);

                if (subscribers.ContainsKey(url))
                {
                    client.InspectionEvent -= subscribers[url].OnInspectionEvent;
                    subscribers.Remove(url);
                }

                uri = new Uri(url);
                Host = uri.Host;
                Port = uri.Port;
                Scheme = ToGrapevineScheme(uri);

                client.InspectionEvent += OnInspectionEvent;
                subscribers.Add(url, this);
            }

            /// <summary>
            /// The new instance stays alive through the event handler and the subscribers map, so
            /// the result is discarded.
            /// </summary>
            internal static void Subscribe(IQLinkConnectService client, string url)
            {
                new OBLEDEXRestClient(url, client);
            }

            /// <summary>
            /// Does nothing for a URL with no stored client.
            /// </summary>
            internal static void Unsubscribe(IQLinkConnectService client, string url)
            {
                if (subscribers.ContainsKey(url))
                {
                    client.InspectionEvent -= subscribers[url].OnInspectionEvent;
                    subscribers.Remove(url);
                }
            }

            /// <summary>
            /// Keyed by the exact URL string, so URLs that differ only in case or by a trailing
            /// slash count as separate subscribers.
            /// </summary>
            private static Dictionary<string, OBLEDEXRestClient> subscribers = new Dictionary<string, OBLEDEXRestClient>();

            void OnInspectionEvent(ConnectNotificationBase notification)
            {
                var request = new RestRequest()
                {
                    ContentType = ContentType.XML,
                    HttpMethod = HttpMethod.POST,
                    RequestUri = uri,
                    Resource = "/" + uri.AbsolutePath
                     
                };
                // Only InspectionStart and InspectionStop are forwarded, to /MIS/2.xml and
                // /MIS/4.xml with an XML payload; any other notification type returns without
                // sending.
                switch (notification.NotificationType)
                {
                    case ConnectNotificationType.InspectionStart:
                           request.Resource = "/MIS/2.xml";
                        request.Payload = MessageConverter<InspectionStart>.ToString(new InspectionStart("ABCJob", "AppleJuiceOrder", "setuproll2", "6600.000000"));
                        break;
                    case ConnectNotificationType.InspectionStop:
                        request.Resource = "/MIS/4.xml";
                        request.Payload = MessageConverter<InspectionStop>.ToString(new InspectionStop("ABCJob", "AppleJuiceOrder", "setuproll2", "6600.000000"));
                        break;
                    default:
                        return;
                }

                try
                {
                     logger.Info("Sending {0} notification to {1}", notification.NotificationType, uri);

                    // A send failure is logged with the payload and rethrown, so it surfaces in
                    // whatever code raised InspectionEvent.
                    Execute(request);
                }
                catch (Exception e)
                {
                    logger.Warn(e, "Error sending {0} notification to {1}: {2}", notification.NotificationType, uri, request.Payload);
                    throw;
                }
            }

            static UriScheme ToGrapevineScheme(Uri me)
            {
                // Compares case-insensitively, so "HTTPS" maps to Https; any other scheme throws
                // ArgumentException.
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
        /// The order is added first, with its ID doubling as the description; then a position with
        /// jobData as the article is added under the same OrderID. The returned number is that
        /// position's Pos.
        /// </summary>
        public static int SetJob(this IQLinkConnectService me, ObledexJobData jobData)
        {
            var addOrderRequest = new AddOrderRequest
            {
                OrderID = jobData.OrderID,
                OrderDescription = jobData.OrderID
            };
            var addOrderPositionRequest = new AddOrderPositionRequest
            {
                OrderID = jobData.OrderID,
                Article = jobData
            };
            me.AddOrder(addOrderRequest);
            return me.AddOrderPosition(addOrderPositionRequest).Pos;
        }

        public static void Subscribe(this IQLinkConnectService me, string url)
        {
            OBLEDEXRestClient.Subscribe(me, url);
        }

        public static void Unsubscribe(this IQLinkConnectService me, string url)
        {
            OBLEDEXRestClient.Unsubscribe(me, url);
        }
    }
}
