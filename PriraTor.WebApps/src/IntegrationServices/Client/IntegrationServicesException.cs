using System.Net;
using System.Net.Http;

namespace PriraTor.IntegrationServices.Client
{
    /// <summary>
    /// The service answered with an HTTP status other than success (e.g. 401 for a wrong API key,
    /// 404 for an unknown connector).
    /// </summary>
    public class IntegrationServicesException : HttpRequestException
    {
        public IntegrationServicesException(HttpStatusCode statusCode, string response)
            : base($"Integration service answered {(int)statusCode} {statusCode}: {response}")
        {
            StatusCode = statusCode;
            Response = response;
        }

        public HttpStatusCode StatusCode { get; }

        public string Response { get; }
    }
}
