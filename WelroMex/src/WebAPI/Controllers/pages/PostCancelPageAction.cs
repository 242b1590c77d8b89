/*
 * Cancels a scan session tied to a WSA page. It looks up the session named in the request body,
 * finishes scanning on it, disposes it, and replies 200 with no body. The steps are queued with
 * AddAction in the constructor and run after the step queued by the WSAPageAction base. GetSession
 * stores the session in _session, and the later steps read it from there. The steps here return
 * null, while the base step returns a response to stop on a missing page.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using WelroMex.Injection;
using WelroMex.New_Core.Interfaces.Services;
using WelroMex.New_Core.Types.Internal;

using PriraTor.WebApps.Authentication;
using PriraTor.WebApps.Authorization;

using
    PriraTor.WebApps.Administration.Infrastructure.Models.Pages.WebScanner
    ;

using WelroMex.Pages;
using WelroMex.Session;

namespace WelroMex.WebAPI.Controllers.pages
{
    public class PostCancelPageAction : WSAPageAction
    {
        /// <summary>
        /// Callers such as WSAController supply only the page id and the request model. The other
        /// constructor parameters are left to the injection container.
        /// </summary>
        [DelegateFactory]
        public delegate PostCancelPageAction Factory(string pageId, PostCancelWSAPageRequestModel model);

        private readonly IScannerService _scannerService;
        /// <summary>
        /// _session is null until GetSession has run, so CloseSession and DisposeSession must be
        /// queued after it.
        /// </summary>
        private ScanSession _session;

        public PostCancelPageAction(string pageId, IPageService pageService,
            IAuthenticationService identityService, PostCancelWSAPageRequestModel model, IScannerService scannerService,
            ISessionService sessionService, IPermissionsService authz)
            : base(pageId, pageService, identityService, sessionService, authz)
        {
            _scannerService = scannerService;

            // The lambda captures model, so SessionId is read when the step runs, not when the
            // action is built.
            AddAction(ct => GetSession(model.SessionId, ct));
            AddAction(CloseSession);
            AddAction(DisposeSession);

            AddAction(Marshal);
        }

        private async Task<HttpResponseMessage> CloseSession(CancellationToken ct)
        {
            // Scanning is finished before the session is disposed, which is the same order the
            // submit action uses.
            await _scannerService.FinishScanning(_session, ct);
            return null;
        }

        private async Task<HttpResponseMessage> GetSession(string sessionId, CancellationToken ct)
        {
            _session = await _scannerService.GetSession(sessionId, ct);
            return null;
        }

        private Task<HttpResponseMessage> Marshal(CancellationToken arg)
        {
            // Ok(null) ends the queue with a 200 response and no body.
            return Task.FromResult(Ok(null));
        }

        private async Task<HttpResponseMessage> DisposeSession(CancellationToken ct)
        {
            await _scannerService.DisposeSession(_session, ct);
            return null;
        }
    }
}
