/*
 * Turns a capture device's serial into its access token text. The device authentication service is
 * asked first; when it gives nothing, the request answers null and no quota check is made.
 * Otherwise the capture facade decides whether the device may still capture. A refusal is logged
 * and ends the request with an HTTP 402 response instead of a value.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using PriraTor.WebApps.Capture;
using WelroMex.Authentication.Capture;
using MediatR;
using Serilog;

namespace WelroMex.API.Authentication.Requests.Handlers
{
    /// <summary>
    /// Issues the token through the capture device authentication; a device without quota left is
    /// answered 402, as the API authentication filter answers its requests.
    /// </summary>
    public class IssueCaptureTokenHandler : IRequestHandler<IssueCaptureToken, string>
    {
        private readonly ICaptureDevicesAuthenticationService _captureDeviceAuthentication;
        private readonly ICaptureFacade _captureFacade;
        private readonly ILogger _logger = Log.ForContext<IssueCaptureTokenHandler>();

        public IssueCaptureTokenHandler(ICaptureDevicesAuthenticationService captureDeviceAuthentication, ICaptureFacade captureFacade)
        {
            _captureDeviceAuthentication = captureDeviceAuthentication;
            _captureFacade = captureFacade;
        }

        public async Task<string> Handle(IssueCaptureToken request, CancellationToken cancellationToken)
        {
            var token = await _captureDeviceAuthentication.GetToken(request.Serial);
            if (token == null)
            {
                return null;
            }

            // The token is a nullable pair. Its key becomes the answer, and its device supplies
            // the id for the quota check and the serial for the log.
            var (key, device) = token.Value;
            if (!await _captureFacade.CanCapture(device.Id))
            {
                _logger.Warning("Capture device {deviceSerial} has no available quota", device.Serial);
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.PaymentRequired) {ReasonPhrase = "Capture device throughput, or device limit exceeded. Contact your license provider"});
            }

            return key.ToString();
        }
    }
}
