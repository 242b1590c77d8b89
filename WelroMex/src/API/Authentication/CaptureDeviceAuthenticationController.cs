using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using WelroMex.API.Authentication.Requests;
using MediatR;
using Swashbuckle.Swagger.Annotations;

namespace WelroMex.API.Authentication
{
    /// <summary>
    /// The route prefix plus the empty route makes the token endpoint GET authorization/capture.
    /// </summary>
    [RoutePrefix("authorization/capture")]
    public class CaptureDeviceAuthenticationController : ApiController
    {
        private readonly IMediator _mediator;

        public CaptureDeviceAuthenticationController(IMediator mediator)
        {
            _mediator = mediator;
        }

        /// <summary>
        /// Issues an authentication token for a capture device
        /// </summary>
        /// <param name="serial">The serial number of the capture device</param>
        /// <param name="cancellationToken"></param>
        /// <returns>Access token for communications</returns> 
        /// <response code="200">Capture device authentication token provided</response>
        /// <response code="402">Capture device limit, or quota exceeded</response>
        /// <response code="404">Unable to provide access token</response>
        [HttpGet]
        [Route("")]
        [Authorize(Roles = "http://ewa.prirator.com.au/security/roles/administrator")]
        [SwaggerResponse(HttpStatusCode.OK, Type = typeof(string), Description =
            "Capture device authentication token provided")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description =
            "Unable to provide access token")]
        [SwaggerResponse(HttpStatusCode.PaymentRequired, Description =
            "Capture device limit, or quota exceeded")]
        public async Task<IHttpActionResult> IssueToken(string serial, CancellationToken cancellationToken = default)
        {
            // A null token from the handler maps to 404. Any other outcome, including the 402 case
            // declared in the Swagger attributes, depends on what the IssueCaptureToken handler
            // does, because this action only distinguishes null from non-null.
            var token = await _mediator.Send(new IssueCaptureToken(serial), cancellationToken);
            if (token == null) return NotFound();
            return Ok(token);
        } 
    }
}
