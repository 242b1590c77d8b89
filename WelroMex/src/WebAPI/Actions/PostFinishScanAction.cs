/*
 * Finishes scanning on a session. The base class looks up the session by id, then the single step
 * here calls FinishScanning on it and answers OK.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.New_Core.Interfaces.Services;
using WelroMex.Session;

namespace WelroMex.WebAPI.Actions
{
    public class PostFinishScanAction : ScanSessionAction
    {
        private readonly IScannerService _scannerService;

        public PostFinishScanAction(string sessionId, IScannerService scannerService, ISessionService sessionService) : base(sessionId, scannerService, sessionService)
        {
            _scannerService = scannerService;

            AddAction(FinishScanning);
        }

        private async Task<HttpResponseMessage> FinishScanning(CancellationToken arg)
        {
            // Exceptions from FinishScanning are not caught in this action, unlike StartScan in
            // PostStartScanAction.
            await _scannerService.FinishScanning(Session, arg);

            return Ok();
        }

        public delegate PostFinishScanAction Factory(string sessionId);
    }
}
