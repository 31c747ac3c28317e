/*
 * Media type strings for REST request and response content.
 */
namespace RemoteServer.Core
{
    public static class RestContentType
    {
        public const string Json = "application/json";

        public const string Html = "text/html";
    }
}
