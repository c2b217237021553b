/*
 * Serves a Grapevine REST interface that turns JSON requests under /qlink/v1 and /tubescan/v1 into
 * calls on the QLinkConnect service. A route covering both prefixes checks the Basic Authorization
 * header against the configured API key and writes the request backup. Most operation routes
 * deserialize the payload into a request contract, call the matching service method and reply with
 * the serialized result. Exceptions in the key check or an operation go to
 * HotFolderWatcher.FireOnError, are logged and get 500, and a catch-all route answers 501. With
 * StoreCommunicationBackup set, requests and replies are also saved as numbered files in
 * BackupFolder.
 */
using System;
using System.IO;
using System.Text;
using AuxiliaryFunctions.IO;
using NLog;
using Grapevine.Server.Attributes;
using Grapevine.Interfaces.Server;
using Grapevine.Server;
using Grapevine.Shared;
using Newtonsoft.Json;
using JalbeNix.ServiceRegistry;
using JalbeNix.ServiceRegistry.ServiceContracts;
using TubeContracts.Configuration;
using TubeContracts.Infrastructure;

namespace HotFolderExtension
{
  /// <summary>
  /// Grapevine finds this class through the RestResource attribute and dispatches requests to its
  /// RestRoute methods by HTTP method and path regular expression.
  /// </summary>
  [RestResource]
  public class RestResource
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RestResource"/> class.
    /// </summary>
    public RestResource()
    {
      // Dependencies come from the ServiceExtensions registries and are cast with as, so a missing
      // or differently typed entry gives null here rather than an exception.
      m_QLinkConnectService = ServiceExtensions.Services[ServiceType.QLinkConnect] as IQLinkConnectService;
      m_HotFolderExtensionSettings = ServiceExtensions.Settings[SettingsType.Hotfolder] as HotFolderExtensionSettings;
      m_HotFolderMasterService = ServiceExtensions.Services[ServiceType.HotFolderMaster] as HotFolderMasterService;
      // Only the QLinkConnect service is checked, because every operation handler calls it; the
      // settings are first read when a request is logged.
      if (m_QLinkConnectService == null)
      {
        throw new NullReferenceException("QLinkConnect service is null");
      }
    }

    /// <summary>
    /// KeyCheck request.
    /// </summary>
    /// <param name="context">RestServer context.</param>
    [RestRoute(PathInfo = @"/qlink/.*")]
    [RestRoute(PathInfo = @"/tubescan/.*")]
    public IHttpContext KeyCheck(IHttpContext context)
    {
      // LogRequest is called only from here, so request backups exist only for paths under /qlink/
      // and /tubescan/, and they are written before the key is checked, so rejected requests are
      // recorded too.
      LogRequest(context);
      try
      {
        log.Trace("Authorization key check");
        // The header is expected as a scheme, one space and a Base64 token, and Split(' ')[1]
        // takes the token; a missing header (null), a header without a space or invalid Base64 all
        // throw and end in the catch below with 403.
        string authBase64 = context.Request.Headers.Get("Authorization");
        string authDecoded = Encoding.UTF8.GetString(Convert.FromBase64String(authBase64.Split(' ')[1]));
        // The whole decoded text must equal ApiKey, so for Basic credentials of the form
        // user:password the key has to hold both parts and the colon.
        if (m_HotFolderExtensionSettings.ApiKey != authDecoded)
        {
          log.Info("Authorization key check failed");
          // On a match nothing is sent, which leaves the context unanswered so the route for the
          // specific path can still respond; on a mismatch the reply is 403 here.
          SendResponse(context, HttpStatusCode.Forbidden);
        }
      }
      catch (Exception e)
      {
        String message = "Unauthorized access. Basic Authorization required.";
        HotFolderWatcher.FireOnError(e, message);
        log.Warn(e, message);
        SendResponse(context, HttpStatusCode.Forbidden);
      }
      return context;
    }

    /// <summary>
    /// Builds a backup path in BackupFolder from the timestamp prefix, the next message number and
    /// the last path segment before any colon. Example: for PathInfo /qlink/v1/unsubscribe:42 with
    /// the counter at 6, the text before the colon is /qlink/v1/unsubscribe. Its file name part is
    /// unsubscribe, the counter becomes 7 and is written 007. Both name parts pass through
    /// Files.MakeSafeFileName. Numbers above 999 keep all their digits.
    /// </summary>
    private string GetLogFileName(string pathInfo, string type)
    {
      string prefix = Path.GetFileName(pathInfo.Split(':')[0]);
      // The counter is static, so numbering is shared by all instances and by request and response
      // files alike.
      s_MessageCounter++;
      return Path.Combine(m_HotFolderExtensionSettings.BackupFolder,
        s_FilePrefix + String.Format("_{0:000}_{1}.", s_MessageCounter, Files.MakeSafeFileName(prefix)) + Files.MakeSafeFileName(type));
    }

    /// <summary>
    /// Writes the method, path and raw payload to a new request backup file, plus an indented copy
    /// when the payload parses as JSON; nothing is written while StoreCommunicationBackup is off.
    /// </summary>
    private void LogRequest(IHttpContext context)
    {
      if (!m_HotFolderExtensionSettings.StoreCommunicationBackup)
        return;
      // StreamWriter on a path creates the file, or overwrites an existing file of that name.
      using (StreamWriter requestLogFile = new StreamWriter(GetLogFileName(context.Request.PathInfo, "request")))
      {
        requestLogFile.WriteLine(string.Format("Method: {0}", context.Request.HttpMethod));
        requestLogFile.WriteLine("Path: " + context.Request.PathInfo);
        requestLogFile.WriteLine();
        requestLogFile.WriteLine("Payload: " + context.Request.Payload);
        // Parsing here only adds a readable copy: a payload that is not JSON throws, the exception
        // is swallowed, and the file keeps just the raw line.
        try
        {
          object o = JsonConvert.DeserializeObject(context.Request.Payload);
          requestLogFile.WriteLine("Indented Payload: " + Environment.NewLine + JsonConvert.SerializeObject(o, Formatting.Indented));
        }
        catch
        {
          // ignored
        }
      }
    }

    /// <summary>
    /// Status-only reply: when backups are on, it writes the status enum name, such as Forbidden,
    /// to a .http.response file, then sends the code.
    /// </summary>
    private void SendResponse(IHttpContext context, HttpStatusCode statusCode)
    {
      if (m_HotFolderExtensionSettings.StoreCommunicationBackup)
      {
        using (StreamWriter responseLogFile = new StreamWriter(GetLogFileName(context.Request.PathInfo, "http.response")))
        {
          responseLogFile.WriteLine(statusCode);
        }
      }
      context.Response.SendResponse(statusCode);
    }

    /// <summary>
    /// Body reply: when backups are on, it saves the payload raw and, if it parses as JSON,
    /// indented in a .text.response file, then sends the text as the response body.
    /// </summary>
    private void SendResponse(IHttpContext context, string payload)
    {
      if (m_HotFolderExtensionSettings.StoreCommunicationBackup)
      {
        using (StreamWriter responseLogFile = new StreamWriter(GetLogFileName(context.Request.PathInfo, "text.response")))
        {

          responseLogFile.WriteLine("Payload: " + payload);
          try
          {
            object o = JsonConvert.DeserializeObject(payload);
            responseLogFile.WriteLine("Indented Payload: " + Environment.NewLine + JsonConvert.SerializeObject(o, Formatting.Indented));
          }
          catch
          {
            // ignored
          }
        }
      }
      context.Response.SendResponse(payload);
    }

    /// <summary>
    /// AddOrder request.
    /// </summary>
    /// <param name="context">RestServer context.</param>
    [RestRoute(HttpMethod = HttpMethod.POST, PathInfo = @"/qlink/v1/add_order")]
    public IHttpContext AddOrder(IHttpContext context)
    {
      log.Info("AddOrderRequest");
      try
      {
        // The POST operations below share this shape: deserialize the payload into the request
        // contract, pass it to the QLinkConnect service and send the result back as JSON.
        // Malformed JSON or a service exception lands in the catch and becomes 500.
        AddOrderRequest request = JsonConvert.DeserializeObject<AddOrderRequest>(context.Request.Payload);
        AddOrderResponse response = m_QLinkConnectService.AddOrder(request);
        SendResponse(context, JsonConvert.SerializeObject(response));
      }
      catch (Exception e)
      {
        // The error text includes the raw payload, so both FireOnError and the log show what the
        // client sent.
        String message = "AddOrder error: " + context.Request.Payload;
        HotFolderWatcher.FireOnError(e, message);
        log.Warn(e, message);
        SendResponse(context, HttpStatusCode.InternalServerError);
      }
      return context;
    }

    /// <summary>
    /// RepeatChange request.
    /// </summary>
    /// <param name="context">RestServer context.</param>
    [RestRoute(HttpMethod = HttpMethod.POST, PathInfo = @"/tubescan/v1/repeat_change")]
    public IHttpContext RepeatChange(IHttpContext context)
    {
      log.Info("RepeatChangeRequest");
      try
      {
        RepeatChangeRequest request = JsonConvert.DeserializeObject<RepeatChangeRequest>(context.Request.Payload);
        // Same pattern under the /tubescan/v1 prefix, which KeyCheck also covers; the route
        // repeat_change maps to the service method ChangeRepeat.
        RepeatChangeResponse response = m_QLinkConnectService.ChangeRepeat(request);
        SendResponse(context, JsonConvert.SerializeObject(response));
      }
      catch (Exception e)
      {
        String message = "RepeatChange error: " + context.Request.Payload;
        HotFolderWatcher.FireOnError(e, message);
        log.Warn(e, message);
        SendResponse(context, HttpStatusCode.InternalServerError);
      }
      return context;
    }

    /// <summary>
    /// JobLoad request.
    /// </summary>
    /// <param name="context">RestServer context.</param>
    [RestRoute(HttpMethod = HttpMethod.POST, PathInfo = @"/tubescan/v1/job_load")]
    public IHttpContext JobLoad(IHttpContext context)
    {
      log.Info("JobLoadRequest");
      try
      {
        var request = JsonConvert.DeserializeObject<JobLoadRequest>(context.Request.Payload);
        JobLoadResponse response = m_QLinkConnectService.LoadJob(request);
        SendResponse(context, JsonConvert.SerializeObject(response));
      }
      catch (Exception e)
      {
        String message = "JobLoad error: " + context.Request.Payload;
        HotFolderWatcher.FireOnError(e, message);
        log.Warn(e, message);
        SendResponse(context, HttpStatusCode.InternalServerError);
      }
      return context;
    }

    /// <summary>
    /// LaneChange request.
    /// </summary>
    /// <param name="context">RestServer context.</param>
    [RestRoute(HttpMethod = HttpMethod.POST, PathInfo = @"/tubescan/v1/lane_change")]
    public IHttpContext LaneChange(IHttpContext context)
    {
      log.Info("LaneChangeRequest");
      try
      {
        LaneChangeRequest request = JsonConvert.DeserializeObject<LaneChangeRequest>(context.Request.Payload);
        LaneChangeResponse response = m_QLinkConnectService.ChangeLanes(request);
        SendResponse(context, JsonConvert.SerializeObject(response));
      }
      catch (Exception e)
      {
        String message = "LaneChange error: " + context.Request.Payload;
        HotFolderWatcher.FireOnError(e, message);
        log.Warn(e, message);
        SendResponse(context, HttpStatusCode.InternalServerError);
      }
      return context;
    }

    /// <summary>
    /// ResetCounter request.
    /// </summary>
    /// <param name="context">RestServer context.</param>
    [RestRoute(HttpMethod = HttpMethod.POST, PathInfo = @"/tubescan/v1/counter_reset")]
    public IHttpContext ResetCounter(IHttpContext context)
    {
      log.Info("ResetCounterRequest");
      try
      {
        CounterResetRequest request = JsonConvert.DeserializeObject<CounterResetRequest>(context.Request.Payload);
        CounterResetResponse response = m_QLinkConnectService.ResetCounters(request);
        SendResponse(context, JsonConvert.SerializeObject(response));
      }
      catch (Exception e)
      {
        String message = "ResetCounter error: " + context.Request.Payload;
        HotFolderWatcher.FireOnError(e, message);
        log.Warn(e, message);
        SendResponse(context, HttpStatusCode.InternalServerError);
      }
      return context;
    }

    /// <summary>
    /// AddOrderPosition request.
    /// </summary>
    /// <param name="context">RestServer context.</param>
    [RestRoute(HttpMethod = HttpMethod.POST, PathInfo = @"/qlink/v1/add_order_position")]
    public IHttpContext AddOrderPosition(IHttpContext context)
    {
      log.Info("AddOrderPositionRequest");
      try
      {
        AddOrderPositionRequest request = JsonConvert.DeserializeObject<AddOrderPositionRequest>(context.Request.Payload);
        AddOrderPositionResponse response = m_QLinkConnectService.AddOrderPosition(request);
        SendResponse(context, JsonConvert.SerializeObject(response));
      }
      catch (Exception e)
      {
        String message = "AddOrderPosition error: " + context.Request.Payload;
        HotFolderWatcher.FireOnError(e, message);
        log.Warn(e, message);
        SendResponse(context, HttpStatusCode.InternalServerError);
      }
      return context;
    }

    /// <summary>
    /// SystemState request.
    /// </summary>
    /// <param name="context">RestServer context.</param>
    [RestRoute(HttpMethod = HttpMethod.POST, PathInfo = @"/qlink/v1/system_state")]
    [RestRoute(HttpMethod = HttpMethod.POST, PathInfo = @"/tubescan/v1/system_state")]
    public IHttpContext SystemState(IHttpContext context)
    {
      log.Info("SystemStateRequest");
      try
      {
        // SystemStates is both the request and the response type, and this one handler serves both
        // the /qlink/v1 and the /tubescan/v1 routes.
        SystemStates request = JsonConvert.DeserializeObject<SystemStates>(context.Request.Payload);
        SystemStates response = m_QLinkConnectService.ChangeSystemState(request);
        SendResponse(context, JsonConvert.SerializeObject(response));
      }
      catch (Exception e)
      {
        String message = "SystemState error: " + context.Request.Payload;
        HotFolderWatcher.FireOnError(e, message);
        log.Warn(e, message);
        SendResponse(context, HttpStatusCode.InternalServerError);
      }
      return context;
    }

    /// <summary>
    /// NameRoll request.
    /// </summary>
    /// <param name="context">RestServer context.</param>
    [RestRoute(HttpMethod = HttpMethod.POST, PathInfo = @"/qlink/v1/name_roll")]
    public IHttpContext NameRoll(IHttpContext context)
    {
      log.Info("NameRollRequest");
      try
      {
        NameRollRequest request = JsonConvert.DeserializeObject<NameRollRequest>(context.Request.Payload);
        NameRollResponse response = m_QLinkConnectService.NameRoll(request);
        SendResponse(context, JsonConvert.SerializeObject(response));
      }
      catch (Exception e)
      {
        String message = "NameRoll error: " + context.Request.Payload;
        HotFolderWatcher.FireOnError(e, message);
        log.Warn(e, message);
        SendResponse(context, HttpStatusCode.InternalServerError);
      }
      return context;
    }

    /// <summary>
    /// Splice request.
    /// </summary>
    /// <param name="context">RestServer context.</param>
    [RestRoute(HttpMethod = HttpMethod.POST, PathInfo = @"/qlink/v1/splice")]
    public IHttpContext Splice(IHttpContext context)
    {
      log.Info("SpliceRequest");
      try
      {
        SpliceRequest request = JsonConvert.DeserializeObject<SpliceRequest>(context.Request.Payload);
        SpliceResponse response = m_QLinkConnectService.Splice(request);
        SendResponse(context, JsonConvert.SerializeObject(response));
      }
      catch (Exception e)
      {
        String message = "Splice error: " + context.Request.Payload;
        HotFolderWatcher.FireOnError(e, message);
        log.Warn(e, message);
        SendResponse(context, HttpStatusCode.InternalServerError);
      }
      return context;
    }

    /// <summary>
    /// GetOrder request.
    /// </summary>
    /// <param name="context">RestServer context.</param>
    [RestRoute(HttpMethod = HttpMethod.POST, PathInfo = @"/qlink/v1/get_order")]
    public IHttpContext GetOrder(IHttpContext context)
    {
      log.Info("GetOrderRequest");
      try
      {
        GetOrderRequest request = JsonConvert.DeserializeObject<GetOrderRequest>(context.Request.Payload);
        GetOrderResponse response = m_QLinkConnectService.GetOrder(request);
        SendResponse(context, JsonConvert.SerializeObject(response));
      }
      catch (Exception e)
      {
        String message = "GetOrder error: " + context.Request.Payload;
        HotFolderWatcher.FireOnError(e, message);
        log.Warn(e, message);
        SendResponse(context, HttpStatusCode.InternalServerError);
      }
      return context;
    }

    /// <summary>
    /// GetCurrentOrder request.
    /// </summary>
    /// <param name="context">RestServer context.</param>
    [RestRoute(HttpMethod = HttpMethod.GET, PathInfo = @"/qlink/v1/get_current_order")]
    public IHttpContext GetCurrentOrder(IHttpContext context)
    {
      log.Info("GetCurrentOrderRequest");
      try
      {
        // GET route with no request body: the current order is taken from the service without any
        // request object.
        GetOrderResponse response = m_QLinkConnectService.GetCurrentOrder();
        SendResponse(context, JsonConvert.SerializeObject(response));
      }
      catch (Exception e)
      {
        String message = "GetCurrentOrder error: " + context.Request.Payload;
        HotFolderWatcher.FireOnError(e, message);
        log.Warn(e, message);
        SendResponse(context, HttpStatusCode.InternalServerError);
      }
      return context;
    }

    /// <summary>
    /// LoadRoll request.
    /// </summary>
    /// <param name="context">RestServer context.</param>
    [RestRoute(HttpMethod = HttpMethod.POST, PathInfo = @"/qlink/v1/load_roll")]
    public IHttpContext LoadRoll(IHttpContext context)
    {
      log.Info("LoadRollRequest");
      try
      {
        LoadRollRequest request = JsonConvert.DeserializeObject<LoadRollRequest>(context.Request.Payload);
        LoadRollResponse response = m_QLinkConnectService.LoadRoll(request);
        SendResponse(context, JsonConvert.SerializeObject(response));
      }
      catch (Exception e)
      {
        String message = "LoadRoll error: " + context.Request.Payload;
        HotFolderWatcher.FireOnError(e, message);
        log.Warn(e, message);
        SendResponse(context, HttpStatusCode.InternalServerError);
      }
      return context;
    }

    /// <summary>
    /// Subscription request.
    /// </summary>
    /// <param name="context">RestServer context.</param>
    [RestRoute(HttpMethod = HttpMethod.POST, PathInfo = @"/qlink/v1/subscribe")]
    public IHttpContext Subscription(IHttpContext context)
    {
      log.Info("SubscriptionRequest");
      try
      {
        var request = JsonConvert.DeserializeObject<SubscriptionRequest>(context.Request.Payload);
        // Subscribing is handed to RestClient.Subscribe together with the service, instead of
        // calling a method on the service itself.
        SubscriptionResponse response = RestClient.Subscribe(m_QLinkConnectService, request);
        SendResponse(context, JsonConvert.SerializeObject(response));
      }
      catch (Exception e)
      {
        String message = "Subscription error: " + context.Request.Payload;
        HotFolderWatcher.FireOnError(e, message);
        log.Warn(e, message);
        SendResponse(context, HttpStatusCode.InternalServerError);
      }
      return context;
    }

    /// <summary>
    /// Unsubscription request.
    /// </summary>
    /// <param name="context">RestServer context.</param>
    /// <remarks>Support ID=... in path</remarks>
    [RestRoute(HttpMethod = HttpMethod.DELETE, PathInfo = @"/qlink/v1/unsubscribe:.*")]
    public IHttpContext Unsubscription(IHttpContext context)
    {
      log.Info("UnsubscriptionRequest");
      try
      {
        // The subscription ID follows the colon in the path; for example, /qlink/v1/unsubscribe:
        // 42 gives 42 after Substring and Trim.
        string prefix = @"/qlink/v1/unsubscribe:";
        if (context.Request.PathInfo.StartsWith(prefix))
        {
          string subscriptionId = context.Request.PathInfo.Substring(prefix.Length).Trim();
          bool succeeded = RestClient.Unsubscribe(m_QLinkConnectService, subscriptionId);
          // The reply is 200 when RestClient.Unsubscribe returns true and 404 when it returns
          // false.
          SendResponse(context, succeeded ? HttpStatusCode.Ok : HttpStatusCode.NotFound);
        }
        else
        {
          // A path that matched the route pattern but does not start with this exact prefix gets
          // 501.
          SendResponse(context, HttpStatusCode.NotImplemented);
        }
      }
      catch (Exception e)
      {
        // The ID is carried in the path rather than the payload, so the error text records
        // PathInfo.
        String message = "Unsubscription error: " + context.Request.PathInfo;
        HotFolderWatcher.FireOnError(e, message);
        log.Warn(e, message);
        SendResponse(context, HttpStatusCode.InternalServerError);
      }
      return context;
    }

    /// <summary>
    /// For all not implemented requests.
    /// </summary>
    /// <param name="context">RestServer context.</param>
    [RestRoute]
    public IHttpContext NotImplemented(IHttpContext context)
    {
      // A RestRoute with no arguments matches any method and path, so this handler answers 501 for
      // requests that no other route answers.
      log.Warn("Not Implemented request: {0}", context.Request.PathInfo);
      SendResponse(context, HttpStatusCode.NotImplemented);
      return context;
    }

    /// <summary>
    /// One NLog logger, named after this class and shared by all instances.
    /// </summary>
    private static Logger log = LogManager.GetCurrentClassLogger();
    private IQLinkConnectService m_QLinkConnectService;
    private HotFolderExtensionSettings m_HotFolderExtensionSettings;
    private HotFolderMasterService m_HotFolderMasterService;
    /// <summary>
    /// Static counter behind the backup file numbers; it starts at 0, so the first file is numbered
    /// 001.
    /// </summary>
    private static int s_MessageCounter = 0;
    /// <summary>
    /// Set once when the type is initialized, from local time as a 14-digit yyyyMMddHHmmss string,
    /// so all backup files of one run share a prefix and separate runs sort by time.
    /// </summary>
    private static string s_FilePrefix = DateTime.Now.ToString("yyyyMMddHHmmss");
  }
}
