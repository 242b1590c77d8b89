using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

namespace WelroMex.MVC.Filters
{
    /// <summary>
    /// Logs every Web API request with the status of its answer and the time it took.
    /// </summary>
    public class LogRequestHandler : DelegatingHandler
    {
        private readonly ILogger _logger = Log.ForContext<LogRequestHandler>();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var watch = Stopwatch.StartNew();
            var response = await base.SendAsync(request, cancellationToken);
            _logger.Information("{method} {uri} answered {status} in {elapsed} ms", request.Method, request.RequestUri, (int)response.StatusCode, watch.ElapsedMilliseconds);
            return response;
        }
    }
}
