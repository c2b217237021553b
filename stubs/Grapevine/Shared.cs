// Stand-in for the third-party Grapevine REST library: the shared enums its callers name.
namespace Grapevine.Shared
{
    /// <summary>
    /// HTTP methods; ALL (the default of a route) matches every method.
    /// </summary>
    public enum HttpMethod
    {
        ALL,
        GET,
        POST,
        DELETE
    }

    /// <summary>
    /// Status codes sent in responses.
    /// </summary>
    public enum HttpStatusCode
    {
        Ok = 200,
        Forbidden = 403,
        NotFound = 404,
        InternalServerError = 500,
        NotImplemented = 501
    }

    /// <summary>
    /// Scheme a RestClient sends with.
    /// </summary>
    public enum UriScheme
    {
        Http,
        Https
    }

    /// <summary>
    /// Content type of a request body.
    /// </summary>
    public enum ContentType
    {
        JSON,
        TEXT_JSON,
        XML
    }
}

namespace Grapevine.Interfaces.Shared
{
    /// <summary>
    /// Level for RestServer.LogToConsole.
    /// </summary>
    public enum LogLevel
    {
        Trace
    }
}
