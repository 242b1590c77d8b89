/*
 * Exposes the license under administration/license to users in the administrator role. GET sends a
 * GetLicenseRequest and POST sends a SetLicenseRequest through MediatR, and each action returns
 * the handler's result as 200 OK. Neither action holds state of its own: the work lives in the
 * handlers, and the request's cancellation token is passed on to them.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using WelroMex.API.Administration.License.Models;
using WelroMex.API.Administration.License.Requests;
using MediatR;
using Serilog;
using Swashbuckle.Swagger.Annotations;

namespace WelroMex.API.Administration.License
{
    [RoutePrefix("administration/license")]
    [Authorize(Roles = "http://ewa.prirator.com.au/security/roles/administrator")]
    public class AdministrationLicenseController : ApiController
    {
        private readonly IMediator _mediator;
        private readonly ILogger _logger = Log.ForContext<AdministrationLicenseController>();

        public AdministrationLicenseController(IMediator mediator)
        {
            _mediator = mediator;
        }

        [HttpGet]
        [Route("")]
        [SwaggerResponse(HttpStatusCode.OK, "License retrieved", typeof(LicenseModel))]
        public async Task<IHttpActionResult> GetLicense(CancellationToken cancellationToken = default)
        {
            var result = await _mediator.Send(new GetLicenseRequest(), cancellationToken);
            return Ok(result);
        }

        [HttpPost]
        [Route("")]
        [SwaggerResponse(HttpStatusCode.OK, "License saved", Type = typeof(bool))]
        public async Task<IHttpActionResult> SetLicense(CancellationToken cancellationToken)
        {
            // SetLicense reads no body or parameters, so the request it sends is always empty.
            var result = await _mediator.Send(new SetLicenseRequest(), cancellationToken);
            return Ok(result);
        }
    }
}
