/*
 * Starts a scan on a session found by the base class and answers OK once the scanner service call
 * completes.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.Injection;
using WelroMex.New_Core.Interfaces.Services;
using WelroMex.Session;

namespace WelroMex.WebAPI.Actions
{
    public class PostStartScanAction : ScanSessionAction
    {
        private readonly IScannerService _scannerService;

        public PostStartScanAction(string sessionId, IScannerService scannerService, ISessionService sessionService) : base(sessionId, scannerService, sessionService)
        {
            _scannerService = scannerService;

            AddAction(StartScan);
        }

        private async Task<HttpResponseMessage> StartScan(CancellationToken ct)
        {
            try
            {
                await _scannerService.StartScan(Session, ct);
            }
            catch (Exception e)
            {
                return new HttpResponseMessage(HttpStatusCode.InternalServerError)
                {
                    ReasonPhrase = e.Message
                };
            }

            return Ok();
        }

        [DelegateFactory]
        public delegate PostStartScanAction Factory(string sessionId);
    }
}
