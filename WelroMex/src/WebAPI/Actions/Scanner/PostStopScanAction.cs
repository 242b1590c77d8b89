/*
 * Stops scanning on a session that the base class has looked up and answers OK once the scanner
 * service returns. Exceptions from StopScan are not caught here.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.Injection;
using WelroMex.New_Core.Interfaces.Services;
using WelroMex.Session;

namespace WelroMex.WebAPI.Actions.Scanner
{
    public class PostStopScanAction : ScanSessionAction
    {
        private readonly IScannerService _scannerService;

        public PostStopScanAction(string sessionId, IScannerService scannerService, ISessionService sessionService) : base(sessionId, scannerService, sessionService)
        {
            _scannerService = scannerService;

            AddAction(StopScan);
        }

        private async Task<HttpResponseMessage> StopScan(CancellationToken ct)
        {
            await _scannerService.StopScan(Session, ct);

            return Ok();
        }

        [DelegateFactory]
        public delegate PostStopScanAction Factory(string sessionId);
    }
}
