using AuxiliaryFunctions;
using AuxiliaryFunctions.IO;
using Grapevine.Interfaces.Server;
using Grapevine.Server;
using Grapevine.Server.Attributes;
using Grapevine.Shared;
using NLog;
using JalbeNix.ServiceRegistry;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;
using static JalbeNix.ServiceRegistry.ServiceExtensions;

namespace JalbeNix.BRIVIVIAExtensions
{
    /// <summary>
    /// Hosts a REST server allowing for BRIVIVIA classes to be called from external systems.
    /// </summary>
    public class BRIVIVIAHttpServer
    {
        #region Nested Types
        #endregion

        #region Constants
        #endregion

        #region Construction
            /// <summary>
            /// Default Constructor.
            /// </summary>
            public BRIVIVIAHttpServer()
            {
            }
            #endregion

            #region Properties
        /// <summary>
        /// Static fields initialize in the order they are written. This logger must come before
        /// Settings, because ReadSettings logs through it when the settings file cannot be read.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Settings for the BRIVIVIAWorkflowExtensions DLL.
        /// </summary>
        public static BRIVIVIAWorkflowSettings Settings = ReadSettings();
        #endregion

        #region Implementation
    /// <summary>
    /// Initializes the instance.
    /// </summary>
    public static void Initialize()
        {
            // if you want to use Basic authentication dont forget to add user rights from Run as Administrator
            // netsh http add urlacl url=http://+:portnumber/ user="domain\username"

            if (Services[ServiceType.Settings] is ISettingsService)
                Settings.Register();

            // The server is started only once. A later call does nothing until Uninitialize has
            // cleared s_server.
            if (s_server == null)
            {
                try
                {
                    // The first attempt is expected to fail when the current user has no URL
                    // reservation for the listener prefix. The catch block adds one and tries
                    // again.
                    StartServer();
                }
                catch (Exception ex)
                {
                    // StartServer assigns s_server before calling Start. A failed Start therefore
                    // still leaves the server whose ListenerPrefix is used for the reservation
                    // below.
                    logger.Warn(ex, "Couldn't start server. Try to create UserACL");
                    string userRights = WindowsIdentity.GetCurrent().Name;
                    // This registers the prefix for the current Windows account with netsh. A
                    // non-zero exit code is only logged. The retry below still runs.
                    int exitCode = Processes.RunAndWait(@"c:\Windows\system32\netsh.exe", new[] { "http", "add", "urlacl", "url=" + s_server.ListenerPrefix, @"user=" + userRights, "listen=yes" }, true);

                    if (exitCode != 0)
                        logger.Warn("Couldn't execute netsh: ExitCode={0}", exitCode);

                    // The second attempt is not guarded, so a repeated failure propagates to the
                    // caller of Initialize.
                    StartServer();
                }
            }
        }

        /// <summary>
        /// This creates a new RestServer from the current Settings each time, replacing any
        /// previous s_server reference.
        /// </summary>
        static void StartServer()
        {
            // Create Log Directory if needed...
            if (Settings.LogCommunication)
            {
                // A failure to create the log directory is ignored so that it does not keep the
                // server from starting.
                try
                {
                    Directory.CreateDirectory(Settings.CommunicationDirectory);
                }
                catch { }
            }

            // Start Server...
            s_server = new RestServer
            {
                UseHttps = Settings.UseHttps,
                Host = Settings.HostName,
                Port = Settings.Port.ToString()
            };
            // Console logging is attached before Start, so output from startup is included.
            if (Settings.EnableConsoleLogging)
                s_server.LogToConsole(Grapevine.Interfaces.Shared.LogLevel.Trace);
            s_server.Start();
        }

        /// <summary>
        /// Uninitializes the instance.
        /// </summary>
        public static void Uninitialize()
        {
            // The server is stopped, disposed and set to null, in that order. Initialize can then
            // start a fresh server, and a second Uninitialize call does nothing.
            if (s_server != null)
            {
                s_server.Stop();
                s_server.Dispose();
                s_server = null;
            }
        }
        static RestServer s_server = null;

        /// <summary>
        /// Event to be fired when an error occurs.
        /// </summary>
        public static event Action<Exception, string> OnError = (e, m) => { };

        /// <summary>
        /// OnError starts with an empty handler, and that handler cannot be unsubscribed. The
        /// invocation below therefore never meets a null delegate, even with no subscribers.
        /// </summary>
        internal static void FireOnError(Exception e, string msg)
        {
            OnError(e, msg);
        }
        /// <summary>
        /// Reads the settings or generates the defaults.
        /// </summary>
        /// <returns></returns>
        static BRIVIVIAWorkflowSettings ReadSettings()
        {
            // Any failure, such as a missing file, a locked file or invalid JSON, falls back to a
            // default settings object. The log line shows the URL those defaults will listen on.
            try
            {
                // Read in the setings...
                using (StreamReader rdr = new StreamReader(File.Open(ConfigFileName, FileMode.Open, FileAccess.Read)))
                {
                    // Members absent from the JSON keep the initial values declared in
                    // BRIVIVIAWorkflowSettings.
                    return JsonConvert.DeserializeObject<BRIVIVIAWorkflowSettings>(rdr.ReadToEnd());
                }
            }
            catch (Exception ex)
            {
                BRIVIVIAWorkflowSettings settings = new BRIVIVIAWorkflowSettings();
                string schema = settings.UseHttps ? "https" : "http";
                logger.Warn(ex, $"Unable to load settings. Using default: {schema}://{settings.HostName}:{settings.Port}");
                return settings;
            }
        }

        /// <summary>
        /// This is the executing assembly's own file path with ".json" appended. For example,
        /// "C:/Bin/X.dll" becomes "C:/Bin/X.dll.json".
        /// </summary>
        private static string ConfigFileName
        {
            get
            {
                // CodeBase is a file URI. Its Path is percent-escaped, so it is unescaped to turn
                // sequences such as "%20" back into spaces.
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return path + ".json";
            }
        }

        #endregion
    }

    /// <summary>
    /// Label column data.
    /// </summary>
    public class BRIVIVIAColumn
    {
        /// <summary>
        /// Width of the label.
        /// </summary>
        public double LabelWidth;
        /// <summary>
        /// Distance between the last label in this column and the label to the right.
        /// </summary>
        public double DistanceBetweenLabelsInX;
    }

    /// <summary>
    /// Job data to be set.
    /// </summary>
    public class BRIVIVIASetJob
    {
        /// <summary>
        /// Customer order name
        /// </summary>
        public string CustomerOrderName;
        /// <summary>
        /// Order Name
        /// </summary>
        public string OrderName;
        /// <summary>
        /// Articlenumber
        /// </summary>
        public string ArticleNumber;
        /// <summary>
        /// Labels properties.
        /// </summary>
        public BRIVIVIAColumn[] Labels;
        /// <summary>
        /// Height of a repeat.
        /// </summary>
        public double RepeatHeight;
        /// <summary>
        /// Collector mode started.
        /// </summary>
        public bool Collector = false;
        /// <summary>
        /// Reference image.
        /// </summary>
        public string ReferenceImage;
        /// <summary>
        /// Images per lane
        /// </summary>
        public int ImagesPerLane;
    }

    /// <summary>
    /// New roll data to be set.
    /// </summary>
    public class BRIVIVIARollDescription
    {
        /// <summary>
        /// Customer order name
        /// </summary>
        public string CustomerOrderName;
        /// <summary>
        /// Order name
        /// </summary>
        public string OrderName;
        /// <summary>
        /// Articlenumber
        /// </summary>
        public string ArticleNumber;
        /// <summary>
        /// RollID
        /// </summary>
        public string RollID;
        /// <summary>
        /// PressName
        /// </summary>
        public string PressName;
    }

    /// <summary>
    /// Information about a roll.
    /// </summary>
    public class BRIVIVIARollInfo
    {
        /// <summary>
        /// Roll Id.
        /// </summary>
        public string RollID;
        /// <summary>
        /// Printed Labels of the roll so far.
        /// </summary>
        public Int64 PrintedLabelsCount;
        /// <summary>
        /// Good Labels of the roll so far.
        /// </summary>
        public Int64 GoodLabelsCount;
        /// <summary>
        /// Not Inspected Labels of the roll so far.
        /// </summary>
        public Int64 NotInspectedLabelsCount;
        /// <summary>
        /// Bad Labels of the roll so far.
        /// </summary>
        public Int64 BadLabelsCount;
        /// <summary>
        /// Total Length of the roll so far in mm
        /// </summary>
        public double TotalLength;
        /// <summary>
        /// Good Length of the roll so far in mm
        /// </summary>
        public double GoodLength;
        /// <summary>
        /// Bad Length of the roll so far in mm
        /// </summary>
        public double BadLength;
        /// <summary>
        /// Not Inspected Length of the roll so far in mm
        /// </summary>
        public double NotInspectedLength;
        /// <summary>
        /// Roll State
        /// </summary>
        public BRIVIVIARollState EditStatus;
        /// <summary>
        /// True if roll was marked as waste
        /// </summary>
        public bool IsWaste;
        /// <summary>
        /// True if roll is in production.
        /// </summary>
        public bool InProduction;
    }

    /// <summary>
    /// Information about an order including associated rolls.
    /// </summary>
    public class BRIVIVIAOrderInfo
    {
        /// <summary>
        /// Customer order name
        /// </summary>
        public string CustomerOrderName;
        /// <summary>
        /// Order Name
        /// </summary>
        public string OrderName;
        /// <summary>
        /// Articlenumber
        /// </summary>
        public string ArticleNumber;

        /// <summary>
        /// List of the Rolls belonging to the ordefr.
        /// </summary>
        public BRIVIVIARollInfo[] OrderRollList;
    }

    /// <summary>
    /// State that a mode has changed.
    /// </summary>
    public class BRIVIVIAStateChange
    {
        /// <summary>
        /// If true, the mode is turned on.
        /// </summary>
        public bool on;
    }

    /// <summary>
    /// WebHook List
    /// </summary>
    public class BRIVIVIAWebHookSubscription
    {
        /// <summary>
        /// URL to be called on event.
        /// </summary>
        public string[] url;
        /// <summary>
        /// Event types to be called for.
        /// </summary>
        public BRIVIVIAWebHookTypes EventTypes;

        /// <summary>
        /// Event Types in string form.
        /// </summary>
        public string[] event_types { get => EventTypes.ToStringArray(); set => EventTypes = BRIVIVIAExtensions.FromStringArray(value); }
    }

    /// <summary>
    /// Web Hook Notification object.
    /// </summary>
    public class BRIVIVIAWebHookNotification
    {
        internal BRIVIVIAWebHookTypes m_event;

        /// <summary>
        /// Event Type is a s tring
        /// </summary>
        public string @event { get => m_event.ToStringArray()[0]; set => m_event = BRIVIVIAExtensions.FromStringArray(new [] {value}); }
        /// <summary>
        /// The repeat count if this is a result of an event.
        /// </summary>
        public Int64 RepeatCount;
        /// <summary>
        /// The label count if this is a result of an event.
        /// </summary>
        public Int64 LabelCount;
    }

    /// <summary>
    /// These convert between the webhook enum and its wire names, where an underscore in an enum
    /// name becomes a dot. For example, production_start maps to "production.start".
    /// </summary>
    static class BRIVIVIAExtensions
    {
        public static string[] ToStringArray(this BRIVIVIAWebHookTypes me)
        {
            // A combined flags value formats as "a_b, c_d". Splitting on ", " gives one dotted
            // name per set flag, for example {"a.b", "c.d"}.
            return me.ToString().Replace('_', '.').Split(new [] { ", " }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static BRIVIVIAWebHookTypes FromStringArray(string[] values)
        {
            // The names are joined back into Enum.Parse's comma-separated form. Unknown names and
            // an empty array make Enum.Parse throw.
            string value = string.Join(", ", values).Replace('.', '_');
            // A single "*" entry stands for all six event types. A "*" combined with other names
            // is not treated as a wildcard.
            if (value == "*")
                return BRIVIVIAWebHookTypes.inspection_start | BRIVIVIAWebHookTypes.inspection_stop | BRIVIVIAWebHookTypes.production_start | BRIVIVIAWebHookTypes.production_stop | BRIVIVIAWebHookTypes.waste_start | BRIVIVIAWebHookTypes.waste_stop;
            return (BRIVIVIAWebHookTypes)Enum.Parse(typeof(BRIVIVIAWebHookTypes), value);
        }
    }

    /// <summary>
    /// Source for web hook Events
    /// </summary>
    [RestResource]
    public class BRIVIVIARestResource
    {
        #region Nested Types
        #endregion

        #region Constants
        #endregion

        #region Construction
        /// <summary>
        /// Default Constructor.
        /// </summary>
        public BRIVIVIARestResource()
        {
            // The resource cannot work without the QLinkConnect service, so construction fails
            // immediately when it is not registered.
            workflow = Services[ServiceType.QLinkConnect] as IQLinkConnectService;
            if (workflow == null)
            {
                throw new NullReferenceException("QLinkConnect service is null");
            }
        }
        #endregion

        #region Properties
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// This service provides access to the BRIVIVIA.Workflow.Service.
        /// </summary>
        private IQLinkConnectService workflow;
        #endregion

        #region Implementation
        /// <summary>
        /// This is shared by every request. SetJob stores the value returned for the job, and
        /// SetRollID and SetNewRoll pass it on. Before the first successful set_job it is 0.
        /// </summary>
        static int pos;

        /// <summary>
        /// This is a pre-route handler for all api routes
        /// </summary>
        /// <param name="context">The current Http context</param>
        [RestRoute(PathInfo = "/api/.*")]
        public IHttpContext KeyCheck(IHttpContext context)
        {
            // The request is logged before the key check, so rejected requests are recorded as
            // well.
            LogRequest(context);
            // validate basic authentication key...
            try
            {
                logger.Trace("Authorization key check");
                // The header is expected as "<scheme> <base64>". The token after the first space
                // is decoded as UTF-8 and must equal ApiKey exactly. A missing header or bad
                // Base64 throws, and the catch below turns that into 403.
                var authorizationKey = context.Request.Headers.Get("Authorization");
                var authorizationString = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(authorizationKey.Split(' ')[1]));
                if (BRIVIVIAHttpServer.Settings.ApiKey != authorizationString)
                {
                    logger.Info("Authorization key check failed");
                    // Sending a response ends handling of the request. When the key matches, the
                    // context is returned unanswered so routing continues to the matching API
                    // route.
                    SendResponse(context, HttpStatusCode.Forbidden);
                }
            }
            catch (Exception ex)
            {
                string msg = "Unauthorized access. Basic Authorization required.";
                BRIVIVIAHttpServer.FireOnError(ex, msg);
                logger.Warn(ex, msg);
                SendResponse(context, HttpStatusCode.Forbidden);
            }
            return context;
        }

        /// <summary>
        /// This counts every log file of the process and is never reset. The "000" format pads to
        /// three digits and simply widens past 999.
        /// </summary>
        static int s_MessageCounter = 0;

        /// <summary>
        /// This is fixed once per process, so all files from one run share this prefix and sort in
        /// message order.
        /// </summary>
        static string s_FilePrefix = DateTime.Now.ToString("yyyyMMddHHmmss");

        static string GetLogFileName(string pathInfo, string type)
        {
            // Only the last path segment before any ':' is used. For example,
            // "/api/v1/webhooks:waste.stop" gives "webhooks", and "/api/v1/set_job" gives
            // "set_job".
            string fileName = Path.GetFileName(pathInfo.Split(':')[0]);
            s_MessageCounter++;
            return Path.Combine(BRIVIVIAHttpServer.Settings.CommunicationDirectory, s_FilePrefix + $"_{s_MessageCounter:000}_{Files.MakeSafeFileName(fileName, null, '_')}.{Files.MakeSafeFileName(type, null, '_')}");
        }


        /// <summary>
        /// This writes one file per request when communication logging is on. The indented form is
        /// added only if the payload parses as JSON. Otherwise only the raw payload line remains.
        /// </summary>
        static void LogRequest(IHttpContext context)
        {
            if (BRIVIVIAHttpServer.Settings.LogCommunication)
            {
                using (StreamWriter log = new StreamWriter(GetLogFileName(context.Request.PathInfo, "request")))
                {
                    log.WriteLine($"Method: {context.Request.HttpMethod}");
                    log.WriteLine("Path: " + context.Request.PathInfo);
                    log.WriteLine();
                    log.WriteLine("Payload: " + context.Request.Payload);
                    try
                    {
                        object obj = JsonConvert.DeserializeObject(context.Request.Payload);
                        log.WriteLine("Indented Payload: " + Environment.NewLine + JsonConvert.SerializeObject(obj, Formatting.Indented));
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// The status code is logged before it is sent. The "http.response" extension keeps these
        /// files apart from text responses.
        /// </summary>
        static void SendResponse(IHttpContext context, HttpStatusCode statusCode)
        {
            if (BRIVIVIAHttpServer.Settings.LogCommunication)
            {
                using (StreamWriter log = new StreamWriter(GetLogFileName(context.Request.PathInfo, "http.response")))
                {
                    log.WriteLine(statusCode);
                }
            }
            context.Response.SendResponse(statusCode);
        }

        /// <summary>
        /// The text payload is logged before it is sent, indented when it is valid JSON.
        /// </summary>
        static void SendResponse(IHttpContext context, string payload)
        {
            if (BRIVIVIAHttpServer.Settings.LogCommunication)
            {
                using (StreamWriter log = new StreamWriter(GetLogFileName(context.Request.PathInfo, "text.response")))
                {
                    log.WriteLine("Payload: " + payload);
                    try
                    {
                        object obj = JsonConvert.DeserializeObject(payload);
                        log.WriteLine("Indented Payload: " + Environment.NewLine + JsonConvert.SerializeObject(obj, Formatting.Indented));
                    }
                    catch { }
                }
            }
            context.Response.SendResponse(payload);
        }

        /// <summary>
        /// Set the job information before printing a roll.
        /// </summary>
        /// <param name="context">The current Http content</param>
        // route for SetJob
        [RestRoute(HttpMethod = HttpMethod.POST, PathInfo = "/api/v1/set_job")]
        public IHttpContext SetJob(IHttpContext context)
        {
            logger.Info("SetJob Request");
            try
            {
                // Deserialize payload data...
                BRIVIVIASetJob jobData = JsonConvert.DeserializeObject<BRIVIVIASetJob>(context.Request.Payload);

                // The value returned here is kept for the following set_roll_id and set_new_roll
                // calls.
                pos = BRIVIVIAWorkflowExtensions.SetJob(workflow, jobData);

                SendResponse(context, HttpStatusCode.Ok);
            }
            catch (Exception ex)
            {
                string msg = "Error setting Job: " + context.Request.Payload;
                BRIVIVIAHttpServer.FireOnError(ex, msg);
                logger.Warn(ex, msg);
                SendResponse(context, HttpStatusCode.InternalServerError);
            }
            return context;
        }

        /// <summary>
        /// Set the roll id
        /// </summary>
        /// <param name="context">The current Http content</param>
        // route for SetRollID
        [RestRoute(HttpMethod = HttpMethod.POST, PathInfo = "/api/v1/set_roll_id")]
        public IHttpContext SetRollID(IHttpContext context)
        {
            logger.Info("SetRollID request");
            try
            {
                // Deserialize payload data...
                BRIVIVIARollDescription rollData = JsonConvert.DeserializeObject<BRIVIVIARollDescription>(context.Request.Payload);
                // This uses the value stored by the most recent set_job, from any client.
                BRIVIVIAWorkflowExtensions.SetRollID(workflow, rollData, pos);
                SendResponse(context, HttpStatusCode.Ok);
            }
            catch (Exception ex)
            {
                string msg = "Error setting RollID: " + context.Request.Payload;
                BRIVIVIAHttpServer.FireOnError(ex, msg);
                logger.Warn(ex, msg);
                SendResponse(context, HttpStatusCode.InternalServerError);
            }
            return context;
        }

        /// <summary>
        /// Signal start of new roll to workflow
        /// </summary>
        /// <param name="context">The current Http content</param>
        // route for SetNewRoll
        [RestRoute(HttpMethod = HttpMethod.POST, PathInfo = "/api/v1/set_new_roll")]
        public IHttpContext SetNewRoll(IHttpContext context)
        {
            logger.Info("SetNewRoll request");
            try
            {
                // Deserialize payload data...
                BRIVIVIARollDescription rollData = JsonConvert.DeserializeObject<BRIVIVIARollDescription>(context.Request.Payload);
                // This uses the value stored by the most recent set_job, from any client.
                BRIVIVIAWorkflowExtensions.SetNewRoll(workflow, rollData, pos);
                SendResponse(context, HttpStatusCode.Ok);
            }
            catch (Exception ex)
            {
                string msg = "Error setting NewRoll: " + context.Request.Payload;
                BRIVIVIAHttpServer.FireOnError(ex, msg);
                logger.Warn(ex, msg);
                SendResponse(context, HttpStatusCode.InternalServerError);
            }
            return context;
        }

        /// <summary>
        /// Get a list of all rolls associated with an order.
        /// </summary>
        /// <param name="context">The current Http content</param>
        [RestRoute(HttpMethod = HttpMethod.GET, PathInfo = "/api/v1/get_order_rolls")]
        public IHttpContext GetOrderRolls(IHttpContext context)
        {
            logger.Info("GetOrderRolls request");
            try
            {
                // If the OrderName parameter is missing, null is passed on.
                string name = context.Request.QueryString["OrderName"];
                BRIVIVIAOrderInfo info = BRIVIVIAWorkflowExtensions.GetOrderRolls(workflow, name);

                // return order information...
                SendResponse(context, JsonConvert.SerializeObject(info));
            }
            catch (Exception ex)
            {
                string msg = "Error getting order rolls: " + context.Request.QueryString["OrderName"];
                BRIVIVIAHttpServer.FireOnError(ex, msg);
                logger.Warn(ex, msg);
                SendResponse(context, HttpStatusCode.InternalServerError);
            }
            return context;
        }


        /// <summary>
        /// Set Production State
        /// </summary>
        /// <param name="context">The current Http content</param>
        [RestRoute(HttpMethod = HttpMethod.POST, PathInfo = "/api/v1/set_production")]
        public IHttpContext SetProduction(IHttpContext context)
        {
            logger.Info("SetProduction request");
            try
            {
                // deserialize data...
                BRIVIVIAStateChange change = JsonConvert.DeserializeObject<BRIVIVIAStateChange>(context.Request.Payload);
                BRIVIVIAWorkflowExtensions.SetProduction(workflow, change);

                // return (empty) response
                SendResponse(context, HttpStatusCode.Ok);
            }
            catch (Exception ex)
            {
                string msg = "Error setting Production: " + context.Request.Payload;
                BRIVIVIAHttpServer.FireOnError(ex, msg);
                logger.Warn(ex, msg);
                SendResponse(context, HttpStatusCode.InternalServerError);
            }
            return context;
        }

        /// <summary>
        /// Set Inspection State
        /// </summary>
        /// <param name="context">The current Http content</param>
        // route for SetInspection
        [RestRoute(HttpMethod = HttpMethod.POST, PathInfo = "/api/v1/set_inspection")]
        public IHttpContext SetInspection(IHttpContext context)
        {
            logger.Info("SetInspection request");
            try
            {
                BRIVIVIAStateChange change = JsonConvert.DeserializeObject<BRIVIVIAStateChange>(context.Request.Payload);

                BRIVIVIAWorkflowExtensions.SetInspection(workflow, change);

                SendResponse(context, HttpStatusCode.Ok);
            }
            catch (Exception ex)
            {
                string msg = "Error setting inspection: " + context.Request.Payload;
                BRIVIVIAHttpServer.FireOnError(ex, msg);
                logger.Warn(ex, msg);
                SendResponse(context, HttpStatusCode.InternalServerError);
            }
            return context;
        }

        /// <summary>
        /// Set the web hook URL.
        /// </summary>
        /// <param name="context">The current Http content</param>
        [RestRoute(HttpMethod = HttpMethod.POST, PathInfo = "/api/v1/set_webhooks")]
        public IHttpContext SetWebHooks(IHttpContext context)
        {
            logger.Info("SetWebHooks request");
            try
            {
                // Store url...
                BRIVIVIAWebHookSubscription data = JsonConvert.DeserializeObject<BRIVIVIAWebHookSubscription>(context.Request.Payload);
                // Both the url list and the event types of the payload are passed on. event_types
                // accepts dotted names or "*".
                BRIVIVIAWorkflowExtensions.Subscribe(workflow, data);

                // Send response
                SendResponse(context, HttpStatusCode.Ok);
            }
            catch (Exception ex)
            {
                string msg = $"Error setting web hooks: {context.Request.Payload}";
                BRIVIVIAHttpServer.FireOnError(ex, msg);
                logger.Warn(ex, msg);
                SendResponse(context, HttpStatusCode.InternalServerError);
            }
            return context;
        }

        /// <summary>
        /// Remove web hook subscriptions.
        /// </summary>
        /// <param name="context">The current Http content</param>
        [RestRoute(HttpMethod = HttpMethod.DELETE, PathInfo = "/api/v1/webhooks:*")]
        [RestRoute(HttpMethod = HttpMethod.DELETE, PathInfo = @"/api/v1/webhooks:.*")]
        public IHttpContext DeleteWebHooks(IHttpContext context)
        {
            logger.Info("DeleteWebHooks request");
            try
            {
                // The text after this prefix names the event type to remove. For example,
                // "/api/v1/webhooks:production.start" unsubscribes production_start, and "*"
                // removes all six types.
                string loc = "/api/v1/webhooks:";
                if (context.Request.PathInfo.StartsWith(loc))
                {
                    string str = context.Request.PathInfo.Substring(loc.Length).Trim();

                    BRIVIVIAWebHookTypes data = BRIVIVIAExtensions.FromStringArray(new[] { str });
                    BRIVIVIAWorkflowExtensions.Unsubscribe(workflow, data);

                    // Send response
                    SendResponse(context, HttpStatusCode.Ok);
                    return context;
                }
                // This answers paths that matched the route pattern but lack the "webhooks:"
                // prefix.
                SendResponse(context, HttpStatusCode.NotImplemented);
            }
            catch (Exception ex)
            {
                string msg = $"Error setting web hooks: {context.Request.PathInfo}";
                BRIVIVIAHttpServer.FireOnError(ex, msg);
                logger.Warn(ex, msg);
                SendResponse(context, HttpStatusCode.InternalServerError);
            }
            return context;
        }

        /// <summary>
        /// Route for 501 Not Implemented
        /// </summary>
        /// <param name="context">The current Http context</param>
        [RestRoute]
        public IHttpContext NotImplemented(IHttpContext context)
        {
            // This route matches any method and path, so a request still unanswered when it is
            // reached gets 501.
            logger.Warn("Not Implemented request: {0}", context.Request.PathInfo);
            SendResponse(context, HttpStatusCode.NotImplemented);
            return context;
        }
        #endregion
    }
}
