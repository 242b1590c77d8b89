/*
 * Returns a session's id, its pages (id and size) and its status name. It uses the session the
 * base class loaded, and the only step added here builds that response model.
 */
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.New_Core.Interfaces.Services;
using WelroMex.New_Core.Types.Internal;
using WelroMex.Session;

namespace WelroMex.WebAPI.Actions.Scanner
{
    public class GetSessionStatusAction : ScanSessionAction
    {
        private readonly IScannerService _scannerService;

        public GetSessionStatusAction(string sessionId, IScannerService scannerService, ISessionService sessionService) : base(sessionId,
            scannerService, sessionService)
        {
            _scannerService = scannerService;

            AddAction(Marshal);
        }

        private Task<HttpResponseMessage> Marshal(CancellationToken arg)
        {
            var response = new GetSessionStatusResponseModel
            {
                Id = Session.Id,
                Pages = Session.Pages.Select(p => new SessionPageModel
                {
                    Id = p.Id,
                    Size = p.Size
                }),
                Status = System.Enum.GetName(typeof(ScanSessionStatus), Session.Status)
            };

            return Task.FromResult(Ok(response));
        }

        public delegate GetSessionStatusAction Factory(string sessionId);

    }
}
