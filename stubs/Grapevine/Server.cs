// Stand-in for the third-party Grapevine REST library: a RestServer over System.Net.HttpListener.
// It serves the [RestResource] classes of the assembly that creates it. For each request it calls,
// in declaration order, every [RestRoute] method whose method and path pattern (a regular expression
// over the whole path; none = any) match, on a new instance of its class, until one has sent a
// response; a request no route answers gets 404, an exception 500.
namespace Grapevine.Interfaces.Server
{
    using System.Collections.Specialized;
    using Grapevine.Shared;

    public interface IHttpContext
    {
        IHttpRequest Request { get; }
        IHttpResponse Response { get; }
    }

    public interface IHttpRequest
    {
        NameValueCollection Headers { get; }
        HttpMethod HttpMethod { get; }
        string PathInfo { get; }
        string Payload { get; }
        NameValueCollection QueryString { get; }
    }

    public interface IHttpResponse
    {
        void SendResponse(HttpStatusCode statusCode);
        void SendResponse(string response);
    }
}

namespace Grapevine.Server.Attributes
{
    using System;
    using Grapevine.Shared;

    [AttributeUsage(AttributeTargets.Class)]
    public class RestResourceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class RestRouteAttribute : Attribute
    {
        public HttpMethod HttpMethod { get; set; }
        public string PathInfo { get; set; }
    }
}

namespace Grapevine.Server
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using Grapevine.Interfaces.Server;
    using Grapevine.Server.Attributes;
    using Grapevine.Shared;
    using HttpStatusCode = Grapevine.Shared.HttpStatusCode;

    public class RestServer : IDisposable
    {
        private readonly Assembly m_assembly;
        private HttpListener m_listener;
        private Thread m_thread;
        private bool m_logToConsole;
        private List<(MethodInfo Method, HttpMethod HttpMethod, Regex Path)> m_routes;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RestServer()
        {
            m_assembly = Assembly.GetCallingAssembly();
        }

        public bool UseHttps { get; set; }
        public string Host { get; set; } = "localhost";
        public string Port { get; set; } = "1234";
        public string ListenerPrefix => $"{(UseHttps ? "https" : "http")}://{Host}:{Port}/";

        /// <summary>
        /// The level is ignored: once this is called, every routed request is written to the
        /// console as method, path and status, whereas Grapevine logs through a logger that filters
        /// by that level.
        /// </summary>
        public void LogToConsole(Grapevine.Interfaces.Shared.LogLevel level = Grapevine.Interfaces.Shared.LogLevel.Trace)
        {
            m_logToConsole = true;
        }

        public void Start()
        {
            // Each PathInfo is compiled as a regular expression anchored to the whole path and
            // matched without case, and Grapevine's [name] path parameters are not parsed:
            // "/user/[id]" reads [id] as a character class, so it matches "/user/i" or "/user/d"
            // and not "/user/42".
            m_routes = (from type in LoadableTypes(m_assembly)
                        where type.IsDefined(typeof(RestResourceAttribute), false)
                        orderby type.MetadataToken
                        from method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                        orderby method.MetadataToken
                        from route in method.GetCustomAttributes<RestRouteAttribute>()
                        select (method, route.HttpMethod, string.IsNullOrEmpty(route.PathInfo) ? null : new Regex("^(?:" + route.PathInfo + ")$", RegexOptions.IgnoreCase))).ToList();
            m_listener = new HttpListener();
            m_listener.Prefixes.Add(ListenerPrefix);
            m_listener.Start();
            m_thread = new Thread(Listen) { IsBackground = true, Name = "RestServer " + ListenerPrefix };
            m_thread.Start(m_listener);
        }

        public void Stop()
        {
            if (m_listener != null && m_listener.IsListening)
            {
                m_listener.Stop();
                m_thread.Join(1000);
            }
        }

        public void Dispose()
        {
            Stop();
            m_listener?.Close();
            m_listener = null;
        }

        /// <summary>
        /// The assembly's types that load here (a type based on a framework part that is missing,
        /// such as WPF under Mono, is left out).
        /// </summary>
        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(type => type != null);
            }
        }

        private void Listen(object state)
        {
            var listener = (HttpListener)state;
            while (listener.IsListening)
            {
                HttpListenerContext raw;
                try
                {
                    raw = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Route(raw));
            }
        }

        private void Route(HttpListenerContext raw)
        {
            var context = new HttpContext(raw);
            try
            {
                var resources = new Dictionary<Type, object>();
                foreach (var route in m_routes)
                {
                    if ((route.HttpMethod != HttpMethod.ALL && route.HttpMethod != context.Request.HttpMethod) ||
                        (route.Path != null && !route.Path.IsMatch(context.Request.PathInfo)))
                        continue;
                    var type = route.Method.DeclaringType;
                    if (!resources.TryGetValue(type, out var resource))
                        resources.Add(type, resource = Activator.CreateInstance(type));
                    route.Method.Invoke(resource, new object[] { context });
                    if (context.Responded)
                        break;
                }
                if (!context.Responded)
                    context.Response.SendResponse(HttpStatusCode.NotFound);
            }
            catch (Exception)
            {
                if (!context.Responded)
                    context.Response.SendResponse(HttpStatusCode.InternalServerError);
            }
            if (m_logToConsole)
                Console.WriteLine($"{raw.Request.HttpMethod} {context.Request.PathInfo} -> {raw.Response.StatusCode}");
        }

        private class HttpContext : IHttpContext, IHttpRequest, IHttpResponse
        {
            private readonly HttpListenerContext m_raw;

            public HttpContext(HttpListenerContext raw)
            {
                m_raw = raw;
                // A verb this enum lacks, such as PUT or HEAD, fails to parse and leaves the
                // default ALL, so the request reaches only routes declared for ALL; Grapevine's
                // own enum names those verbs.
                Enum.TryParse(raw.Request.HttpMethod, true, out HttpMethod method);
                HttpMethod = method;
                using (var reader = new StreamReader(raw.Request.InputStream, raw.Request.ContentEncoding ?? Encoding.UTF8))
                    Payload = reader.ReadToEnd();
            }

            public bool Responded { get; private set; }
            public IHttpRequest Request => this;
            public IHttpResponse Response => this;
            public NameValueCollection Headers => m_raw.Request.Headers;
            public HttpMethod HttpMethod { get; }
            public string PathInfo => m_raw.Request.Url.AbsolutePath;
            public string Payload { get; }
            public NameValueCollection QueryString => m_raw.Request.QueryString;

            public void SendResponse(HttpStatusCode statusCode)
            {
                Send((int)statusCode, new byte[0]);
            }

            public void SendResponse(string response)
            {
                Send((int)HttpStatusCode.Ok, Encoding.UTF8.GetBytes(response ?? string.Empty));
            }

            private void Send(int statusCode, byte[] body)
            {
                Responded = true;
                m_raw.Response.StatusCode = statusCode;
                m_raw.Response.ContentLength64 = body.Length;
                m_raw.Response.OutputStream.Write(body, 0, body.Length);
                m_raw.Response.Close();
            }
        }
    }
}
