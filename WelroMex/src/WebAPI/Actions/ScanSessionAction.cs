/*
 * Base for actions that work on one scan session. It registers a first step that loads the session
 * by id into the protected Session field and answers Not Found when there is none.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.New_Core.Interfaces.Services;
using WelroMex.New_Core.Types.Internal;
using WelroMex.Session;
using WelroMex.WebAPI.Core;

namespace WelroMex.WebAPI.Actions
{
    public abstract class ScanSessionAction : ActionBase
    {
        private readonly IScannerService _scannerService;
        protected ScanSession Session;

        protected ScanSessionAction(string sessionId, IScannerService scannerService, ISessionService sessionService) : base(sessionService)
        {
            _scannerService = scannerService;

            // This is added in the base constructor, which runs before every subclass constructor
            // body. So the lookup is registered ahead of every step a subclass adds.
            AddAction(ct => GetSession(sessionId, ct));
        }

        private async Task<HttpResponseMessage> GetSession(string sessionId, CancellationToken ct)
        {
            Session = await _scannerService.GetSession(sessionId, ct);

            return Session == null ? NotFound() : null;
        }
    }
}
