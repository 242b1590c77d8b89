/*
 * Deletes one scanned page from a scan session that the base class has looked up, and answers OK
 * once the scanner service has removed it.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.Injection;
using WelroMex.New_Core.Interfaces.Services;
using WelroMex.Session;

namespace WelroMex.WebAPI.Actions
{
    public class DeleteRemoveScannedPageAction : ScanSessionAction
    {
        private readonly IScannerService _scannerService;

        public DeleteRemoveScannedPageAction(string sessionId, string pageId, IScannerService scannerService, ISessionService sessionService) : base(sessionId, scannerService, sessionService)
        {
            _scannerService = scannerService;

            // The lambda captures pageId so the step fits the token-only signature AddAction
            // takes. It is registered after the base class's session lookup step.
            AddAction(ct => RemovePage(pageId, ct));
        }

        private async Task<HttpResponseMessage> RemovePage(string pageId, CancellationToken ct)
        {
            await _scannerService.DeleteScannedPage(pageId, Session, ct);

            return Ok();
        }

        [DelegateFactory]
        public delegate DeleteRemoveScannedPageAction Factory(string sessionId, string pageId);
    }
}
