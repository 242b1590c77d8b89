/*
 * Exposes administrator-only endpoints for reading and saving the connectors configuration and for
 * fetching templates, creating, updating and deleting connector instances. Each action builds a
 * MediatR request from the route or body values, awaits the mediator with the caller's
 * cancellation token, and returns whatever the handler produced. The controller keeps no state
 * beyond the injected mediator and a logger, so calls may arrive in any order, and storage,
 * validation and conflict handling are left to the handlers.
 */
using MediatR;
using Serilog;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using PriraTor.WebApps.Integrations.EIS;
using WelroMex.API.Administration.Integrations.Models;
using WelroMex.API.Administration.IntegrationSettings.Models;
using WelroMex.API.Administration.IntegrationSettings.Requests;
using Swashbuckle.Swagger.Annotations;
using ILogger = Serilog.ILogger;

namespace WelroMex.API.Administration.IntegrationSettings
{
    /// <summary>
    /// Same administrator-role gate as the general settings controller.
    /// </summary>
    [Authorize(Roles = "http://ewa.prirator.com.au/security/roles/administrator")]
    [RoutePrefix("administration/integrations/settings")]
    public class AdministrationIntegrationSettingsController : ApiController
    {
        /// <summary>
        /// Supplied through the constructor, so whatever activates Web API controllers must be able
        /// to resolve IMediator.
        /// </summary>
        private readonly IMediator _mediator;

        /// <summary>
        /// Tags log events with this controller's type as their source context.
        /// </summary>
        private readonly ILogger _logger = Log.ForContext<AdministrationIntegrationSettingsController>();

        public AdministrationIntegrationSettingsController(IMediator mediator)
        {
            _mediator = mediator;
        }

        /// <summary>
        /// All actions forward to MediatR and return the handler result with 200 OK, so status
        /// codes other than 200 come only from exceptions.
        /// </summary>
        [HttpGet]
        [Route("")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully listed integration settings",
            typeof(ConnectorsConfiguration))]
        public async Task<IHttpActionResult> GetConnectorsConfiguration(CancellationToken cancellationToken = default)
        {
            // The request carries no arguments, so the handler alone decides which configuration
            // is returned.
            var result = await _mediator.Send(new GetConnectorsConfigurationRequest(), cancellationToken);

            return Ok(result);
        }
        
        [HttpPost]
        [Route("")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully saved integration settings",
            typeof(ConnectorsConfiguration))]
        public async Task<IHttpActionResult> SetConnectorsConfiguration(ConnectorsConfiguration connectorsConfiguration, CancellationToken cancellationToken = default)
        {
            // The posted configuration is forwarded exactly as bound; a missing or unreadable body
            // reaches the handler as null, because nothing here checks it.
            var result = await _mediator.Send(new SetConnectorsConfigurationRequest(connectorsConfiguration), cancellationToken);

            return Ok(result);
        }
        
        /// <summary>
        /// Bound to POST although it only reads, so clients must post to fetch the template.
        /// </summary>
        [HttpPost]
        [Route("instance/{instanceId}/template")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully retrieved instance template",
            typeof(ConnectorInstanceModel))]
        public async Task<IHttpActionResult> GetConnectorInstanceTemplate(string instanceId, CancellationToken cancellationToken = default)
        {
            // The instanceId route segment is passed on as a raw string, and no format or
            // existence check happens at this layer.
            var result = await _mediator.Send(new GetConnectorInstanceTemplateRequest(instanceId), cancellationToken);

            return Ok(result);
        }
        
        /// <summary>
        /// POST creates and PUT on the same route updates; both bind a ConnectorInstance from the
        /// body.
        /// </summary>
        [HttpPost]
        [Route("instance")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully saved integration settings",
            typeof(IIntegrationInstance))]
        public async Task<IHttpActionResult> CreateConnectorInstance(ConnectorInstance connectorInstance, CancellationToken cancellationToken = default)
        {
            // Create and update differ only in the request type sent, so insert versus overwrite
            // behaviour is decided entirely by the two handlers.
            var result = await _mediator.Send(new CreateConnectorInstanceRequest(connectorInstance), cancellationToken);

            return Ok(result);
        }
        
        [HttpPut]
        [Route("instance")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully saved integration settings",
            typeof(IIntegrationInstance))]
        public async Task<IHttpActionResult> UpdateConnectorInstance(ConnectorInstance connectorInstance, CancellationToken cancellationToken = default)
        {
            // The body is bound the same way as in create, so a client that sends the wrong verb
            // reaches the other handler with identical data.
            var result = await _mediator.Send(new UpdateConnectorInstanceRequest(connectorInstance), cancellationToken);

            return Ok(result);
        }
        
        /// <summary>
        /// The instance id comes from the route; the body is ignored.
        /// </summary>
        [HttpDelete]
        [Route("instance/{instanceId}")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully saved integration settings",
            typeof(bool))]
        public async Task<IHttpActionResult> DeleteConnectorInstance(string instanceId, CancellationToken cancellationToken = default)
        {
            // The handler's boolean is returned in a 200 response, so a false result is not turned
            // into an error status.
            var result = await _mediator.Send(new DeleteConnectorInstanceRequest(instanceId), cancellationToken);

            return Ok(result);
        }
    }
}
