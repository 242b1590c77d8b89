/*
 * Exposes HTTP endpoints under administration/settings for reading general settings, saving
 * indexing and administrator settings, and uploading or deleting the site logo. Each action does
 * no work of its own. It wraps its input, or nothing, in a MediatR request, sends it with the
 * caller's cancellation token, and returns the handler's result as 200 OK. The controller keeps no
 * state between calls beyond the injected mediator.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using WelroMex.API.Administration.GeneralSettings.Models;
using WelroMex.API.Administration.GeneralSettings.Requests;
using MediatR;
using Serilog;
using Swashbuckle.Swagger.Annotations;
using ILogger = Serilog.ILogger;

namespace WelroMex.API.Administration.GeneralSettings
{
    /// <summary>
    /// The role check sits on the class, so every action below needs the administrator role, not
    /// only the write actions.
    /// </summary>
    [Authorize(Roles = "http://ewa.prirator.com.au/security/roles/administrator")]
    [RoutePrefix("administration/settings")]
    public class AdministrationSettingsController : ApiController
    {
        private readonly IMediator _mediator;

        /// <summary>
        /// Log entries from this controller carry its type as their source context.
        /// </summary>
        private readonly ILogger _logger = Log.ForContext<AdministrationSettingsController>();

        public AdministrationSettingsController(IMediator mediator)
        {
            _mediator = mediator;
        }
        
        [HttpGet]
        [Route("")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully listed settings", typeof(GeneralAdminSettings))]
        public async Task<IHttpActionResult> GetGeneralSettings(CancellationToken cancellationToken = default)
        {
            // The request object is empty, so the handler decides what to load.
            var result = await _mediator.Send(new GetGeneralSettingsRequest(), cancellationToken);

            return Ok(result);
        }
        
        [HttpPost]
        [Route("indexing")]
        [SwaggerResponse(HttpStatusCode.OK, "Indexing settings saved", typeof(void))]
        public async Task<IHttpActionResult> SetIndexingSettings(GeneralAdminSettings settings, CancellationToken cancellationToken)
        {
            // The bound settings object is passed through unchanged; a null body reaches the
            // handler as a null Settings.
            var result = await _mediator.Send(new SetIndexingSettingsRequest(settings), cancellationToken);

            return Ok(result);
        }
        
        [HttpPost]
        [Route("administrator")]
        [SwaggerResponse(HttpStatusCode.OK, "Administrator settings saved", typeof(GeneralAdminSettings))]
        public async Task<IHttpActionResult> SetAdministratorSettings(GeneralAdminSettings settings, CancellationToken cancellationToken)
        {
            var result = await _mediator.Send(new SetAdministratorSettingsRequest(settings), cancellationToken);

            return Ok(result);
        }
        
        [HttpPost]
        [Route("logo")]
        [SwaggerResponse(HttpStatusCode.OK, "Logo uploaded", typeof(bool))]
        public async Task<IHttpActionResult> UploadLogo(CancellationToken cancellationToken)
        {
            // The upload request carries no data. Its handler reads the file from the current HTTP
            // request, so the caller must post exactly one file in a multipart body.
            var result = await _mediator.Send(new UploadLogoRequest(), cancellationToken);

            return Ok(result);
        }
        
        [HttpDelete]
        [Route("logo")]
        [SwaggerResponse(HttpStatusCode.OK, "Logo deleted", typeof(bool))]
        public async Task<IHttpActionResult> RemoveLogo(CancellationToken cancellationToken)
        {
            // Returns false rather than an error status when no logo file exists.
            var result = await _mediator.Send(new RemoveLogoRequest(), cancellationToken);

            return Ok(result);
        }
        
    }
}
