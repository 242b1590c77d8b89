/*
 * Exposes role-restricted HTTP endpoints under administration/capture for capture pools,
 * registered capture devices and scan profiles. Each action wraps its inputs in a request object
 * and sends it through the mediator with the caller's cancellation token. The handler's result is
 * returned as the response body. The scan-profile update sends two requests in order: a write,
 * then a read.
 */
using PriraTor.WebApps.Administration.Infrastructure.Models.ScanProfiles;
using WelroMex.API.Administration.Capture.Models;
using MediatR;
using Swashbuckle.Swagger.Annotations;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace WelroMex.API.Administration.Capture
{
    /// <summary>
    /// Every action inherits this role requirement, so a caller without the role is rejected before
    /// any action runs.
    /// </summary>
    [Authorize(Roles = "http://ewa.prirator.com.au/security/roles/administrator")]
    [RoutePrefix("administration/capture")]
    public class AdministrationCaptureController : ApiController
    {
        /// <summary>
        /// This is the only dependency; all reads and writes go through handlers that receive the
        /// request objects sent here.
        /// </summary>
        private readonly IMediator _mediator;

        public AdministrationCaptureController(IMediator mediator)
        {
            _mediator = mediator;
        }

        [HttpGet]
        [Route("throughput/pools")]
        [SwaggerResponse(HttpStatusCode.OK, "Returns a list of pools for capture devices", typeof(CapturePools))]
        public async Task<IHttpActionResult> GetPools([FromUri] bool expired = false, CancellationToken cancellationToken = default(CancellationToken))
        {
            CapturePools model = await _mediator.Send(new Requests.GetPools.Request(expired), cancellationToken);
            return Ok(model);
        }

        [HttpGet]
        [Route("devices")]
        [SwaggerResponse(HttpStatusCode.OK, "Returns a list of capture devices that are currently registered", typeof(CaptureDevices))]
        public async Task<IHttpActionResult> GetDevices(CancellationToken cancellationToken)
        {
            CaptureDevices model = await _mediator.Send(new Requests.GetDevices.Request(), cancellationToken);
            return Ok(model);
        }

        [HttpDelete]
        [Route("devices/{id}")]
        [SwaggerResponse(HttpStatusCode.Accepted, "De-registers a capture device")]
        public async Task<IHttpActionResult> DeregisterDevice(string id, CancellationToken cancellationToken)
        {
            await _mediator.Send(new Requests.RevokeDevice.Request(id), cancellationToken);

            // Answers 202 with no body once the awaited revoke request has completed; an exception
            // from the handler propagates instead.
            return StatusCode(HttpStatusCode.Accepted);
        }

        [HttpGet]
        [Route("scanProfiles")]
        [SwaggerResponse(HttpStatusCode.OK, "Gets a list of scan profiles for this instance", typeof(ScanProfile[]))]
        public async Task<IHttpActionResult> GetScanProfiles(CancellationToken cancellationToken)
        {
            ScanProfile[] model = await _mediator.Send(new Requests.GetProfiles.Request(), cancellationToken);

            return Ok(model);
        }

        [HttpPut]
        [Route("scanProfiles")]
        [SwaggerResponse(HttpStatusCode.OK, "Updated all scan profiles", typeof(ScanProfile[]))]
        public async Task<IHttpActionResult> UpdateScanProfiles(ScanProfile[] profiles, CancellationToken cancellationToken)
        {
            // The update must finish before the profiles are read again, so the response shows the
            // stored profiles rather than echoing the submitted array.
            await _mediator.Send(new Requests.UpdateScanProfiles.Request(profiles), cancellationToken);

            ScanProfile[] model = await _mediator.Send(new Requests.GetProfiles.Request(), cancellationToken);

            return Ok(model);
        }
    }
}
