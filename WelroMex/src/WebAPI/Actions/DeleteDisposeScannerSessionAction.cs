/*
 * Ends a scan session. The base class first looks up the session. DisposeSession then finishes any
 * scanning on it and disposes it, and Marshal answers with an empty OK.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.New_Core.Interfaces.Services;
using WelroMex.Session;

namespace WelroMex.WebAPI.Actions
{
    public class DeleteDisposeScannerSessionAction : ScanSessionAction
    {
        private readonly IScannerService _scannerService;

        public DeleteDisposeScannerSessionAction(string sessionId, IScannerService scannerService, ISessionService sessionService) : base(sessionId, scannerService, sessionService)
        {
            _scannerService = scannerService;

            AddAction(DisposeSession);
            AddAction(Marshal);
        }

        private Task<HttpResponseMessage> Marshal(CancellationToken arg)
        {
            return Task.FromResult(Ok());
        }

        private async Task<HttpResponseMessage> DisposeSession(CancellationToken ct)
        {
            // FinishScanning runs on the same session object before DisposeSession, and both are
            // awaited in turn. Nothing is returned here because the Marshal step registered after
            // this one supplies the reply.
            await _scannerService.FinishScanning(Session, ct);
            await _scannerService.DisposeSession(Session, ct);

            return null;
        }

        public delegate DeleteDisposeScannerSessionAction Factory(string sessionId);
    }
}
