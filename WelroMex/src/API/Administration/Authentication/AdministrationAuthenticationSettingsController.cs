/*
 * Administrator-only endpoints under "administration/authentication/settings" that read, save and
 * test authentication settings. Each action wraps the posted AdminAuthenticationSettings in its
 * own mediator request (the read action sends an empty one) and returns the handler's result with
 * 200. Provider settings and service keys use the same body type but separate routes and request
 * types, so a client saves each through its own call. No exceptions are caught here.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using WelroMex.API.Administration.Authentication.Models;
using WelroMex.API.Administration.Authentication.Requests;
using MediatR;
using Serilog;
using Serilog.Core;
using Swashbuckle.Swagger.Annotations;

namespace WelroMex.API.Administration.Authentication
{
    [Authorize(Roles = "http://ewa.prirator.com.au/security/roles/administrator")]
    [RoutePrefix("administration/authentication/settings")]
    public class AdministrationAuthenticationSettingsController : ApiController
    {
        private readonly IMediator _mediator;
        private readonly ILogger _logger = Log.ForContext<AdministrationAuthenticationSettingsController>();

        public AdministrationAuthenticationSettingsController(IMediator mediator)
        {
            _mediator = mediator;
        }

        [HttpGet]
        [Route("")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully listed settings", typeof(AdminAuthenticationSettings))]
        public async Task<IHttpActionResult> GetAuthenticationSettings(CancellationToken cancellationToken = new CancellationToken())
        {
            var result = await _mediator.Send(new GetAuthenticationSettingsRequest(),
                cancellationToken);
            return Ok(result);
        }
        /// <summary>
        /// Unlike the read action, these actions give the token no default value. Web API still
        /// binds it from the request, so clients never send it.
        /// </summary>
        [HttpPost]
        [Route("provider")]
        [SwaggerResponse(HttpStatusCode.OK, "Provider Settings saved", typeof(AdminAuthenticationSettings))]
        public async Task<IHttpActionResult> SetProviderSettings(AdminAuthenticationSettings settings, CancellationToken cancellationToken)
        {
            var result = await _mediator.Send(new SetProviderSettingsRequest(settings),
                cancellationToken);
            return Ok(result);
        }
        [HttpPost]
        [Route("keys")]
        [SwaggerResponse(HttpStatusCode.OK, "Service keys saved", typeof(AdminAuthenticationSettings))]
        public async Task<IHttpActionResult> SetAuthenticationServiceKeys(AdminAuthenticationSettings settings, CancellationToken cancellationToken)
        {
            var result = await _mediator.Send(new SetAuthenticationServiceKeysRequest(settings),
                cancellationToken);
            return Ok(result);
        }
        /// <summary>
        /// Sends the posted settings in a separate test request rather than either save request.
        /// The handler's bool reply becomes the response body.
        /// </summary>
        [HttpPost]
        [Route("provider/test")]
        [SwaggerResponse(HttpStatusCode.OK, "Test settings used", typeof(bool))]
        public async Task<IHttpActionResult> TestAuthenticationProvider(AdminAuthenticationSettings settings, CancellationToken cancellationToken)
        {
            var result = await _mediator.Send(new TestAuthenticationProviderRequest(settings),
                cancellationToken);
            return Ok(result);
        }

    }
}
