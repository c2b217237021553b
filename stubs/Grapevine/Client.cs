// Stand-in for the third-party Grapevine REST library: a RestClient that sends a RestRequest with
// System.Net.HttpWebRequest to Scheme://Host:Port/Resource and throws when it fails.
namespace Grapevine.Client
{
    using System;
    using System.Net;
    using System.Text;
    using Grapevine.Shared;

    public class RestRequest
    {
        public ContentType ContentType { get; set; }
        public HttpMethod HttpMethod { get; set; }
        public Uri RequestUri { get; set; }
        public string Resource { get; set; }
        public string Payload { get; set; }
    }

    public class RestClient
    {
        public string Host { get; set; } = "localhost";
        public int Port { get; set; } = 80;
        public UriScheme Scheme { get; set; }

        /// <summary>
        /// Returns nothing, and HttpWebRequest.GetResponse throws a WebException for an error
        /// status, whereas Grapevine's Execute returns the response for the caller to inspect.
        /// </summary>
        public void Execute(RestRequest request)
        {
            var uri = new UriBuilder(Scheme == UriScheme.Https ? "https" : "http", Host, Port, "/" + (request.Resource ?? string.Empty).TrimStart('/')).Uri;
            var web = (HttpWebRequest)WebRequest.Create(uri);
            web.Method = request.HttpMethod.ToString();
            web.ContentType = request.ContentType == ContentType.XML ? "application/xml" : request.ContentType == ContentType.TEXT_JSON ? "text/json" : "application/json";
            var body = Encoding.UTF8.GetBytes(request.Payload ?? string.Empty);
            web.ContentLength = body.Length;
            using (var stream = web.GetRequestStream())
                stream.Write(body, 0, body.Length);
            using (web.GetResponse())
            {
            }
        }
    }
}
