/*
 * Web API result that answers a failed token check with 401 Unauthorized, carrying the given
 * message as the reason phrase.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace WelroMex.WebAPI
{
    public class TokenFailureResult : IHttpActionResult
    {
        public TokenFailureResult(string message, HttpRequestMessage request)
        {
            ReasonPhrase = message;
            Request = request;
        }

        public HttpRequestMessage Request { get; private set; }
        public string ReasonPhrase { get; private set; }

        /// <summary>
        /// The response is built synchronously and returned as an already completed task.
        /// </summary>
        public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(Execute());
        }

        private HttpResponseMessage Execute()
        {
            // The original request is attached so the response keeps its request context.
            return new HttpResponseMessage(HttpStatusCode.Unauthorized)
            {
                RequestMessage = Request,
                ReasonPhrase = ReasonPhrase
            };
        }
    }
}
