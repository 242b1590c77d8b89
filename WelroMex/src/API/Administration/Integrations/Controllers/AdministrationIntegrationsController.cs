/*
 * Exposes administrator-only HTTP GET endpoints under api/administration/integrations that read
 * integration instances, their per-feature action lists and their setting templates. Each action
 * builds one query object from its route and query-string values and hands it to the injected
 * mediator. The mediator dispatches the query to the matching handler, which calls the integration
 * service. The action then wraps whatever comes back in a 200 response. The controller keeps no
 * state besides the mediator, so the actions are independent and need no particular call order.
 */
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using PriraTor.IntegrationServices.Client;
using WelroMex.API.Administration.Integrations.Models;
using WelroMex.API.Administration.Integrations.Query;
using WelroMex.WebAPI.Filters.Exception;
using MediatR;
using Swashbuckle.Swagger.Annotations;

namespace WelroMex.API.Administration.Integrations.Controllers
{
    /// <summary>
    /// The route prefix is joined with each action's Route attribute, so
    /// instances/{instanceId}/search/template answers at
    /// api/administration/integrations/instances/{instanceId}/search/template. Authorize rejects
    /// callers lacking the administrator role named in the attribute before any action body runs.
    /// </summary>
    [RoutePrefix("api/administration/integrations")]
    [Authorize(Roles = "http://ewa.prirator.com.au/security/roles/administrator")]
    [NotImplementedExceptionFilter]
    public class AdministrationIntegrationsController : ApiController
    {
        /// <summary>
        /// This is the only dependency. Every action forwards its work through it, so the
        /// controller holds no integration logic of its own.
        /// </summary>
        private readonly IMediator _mediator;

        public AdministrationIntegrationsController(IMediator mediator)
        {
            _mediator = mediator;
        }
        
        /**
		 * Fetches the instances of integrations and their types
		 *
		 * Example request
		 * GET api/administration/integrations/instances
		 *
		 */
        [HttpGet]
        [Route("instances")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully retrieved integration instances", typeof(IntegrationInstance[]))]
        public async Task<IHttpActionResult> GetIntegrations()
        {
            // GetIntegrationsQuery carries no parameters, and its handler returns every instance
            // the service reports, already mapped with capability flags. An empty service list
            // still comes back as 200 with an empty array.
            var instances = await _mediator.Send(new GetIntegrationsQuery());
            return Ok(instances);
        }
        
        /**
		 * Fetches a single integration instance by its instance ID
		 *
		 * Example request
		 * GET api/administration/integrations/instances/29d4e333-c92b-482a-85e0-65f39e0c589e
		 */
        [HttpGet]
        [Route("instances/{instanceId}")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully retrieved integration instance", typeof(IntegrationInstance))]
        [SwaggerResponse(HttpStatusCode.NotFound, "Instance could not be found")]
        public async Task<IHttpActionResult> GetIntegration(string instanceId)
        {
            // No single-instance query is used: the full instance list is fetched and filtered in
            // memory, so the cost grows with the number of instances. The comparison is string ==,
            // which is ordinal and case-sensitive. With Ids "a1" and "b2", a request for "b2"
            // returns the second instance, while "B2" matches nothing. If Ids repeat, the first
            // one in the service's order wins.
            var instance = (await _mediator.Send(new GetIntegrationsQuery())).FirstOrDefault(i => i.Id == instanceId);
            // The cast gives the conditional operator a common type, because NotFound() and
            // Ok(instance) return different result classes. A missing instance yields 404.
            return instance == null ? (IHttpActionResult)NotFound() : Ok(instance);
        }

        /**
		 * Fetches the required templates for upload for the integration instance ID 
		 *
		 * Example request
		 * GET api/administration/integrations/instances/29d4e333-c92b-482a-85e0-65f39e0c589e/upload/template
		 */
        [HttpGet]
        [Route("instances/{instanceId}/upload/template")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully retrieved upload action template, with optional action", typeof(IntegrationUploadTemplate))]
        public async Task<IHttpActionResult> GetUploadTemplate(string instanceId, [FromUri] string actionId=null, CancellationToken cancellationToken=default(CancellationToken))
        {
            // actionId comes from the query string and is null when absent, and the handler passes
            // that null on to the service. The request's cancellation token is handed through Send
            // to the handler and on to the service call.
            var template = await _mediator.Send(new GetIntegrationUploadTemplateQuery(instanceId, actionId), cancellationToken);
            return Ok(template);
        }
        
        /**
		 * Fetches the required templates for search results for the integration instance ID 
		 *
		 * Example request
		 * GET api/administration/integrations/instances/29d4e333-c92b-482a-85e0-65f39e0c589e/search/template
		 */
        [HttpGet]
        [Route("instances/{instanceId}/search/template")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully retrieved upload template, with optional action", typeof(IntegrationSearchTemplate))]
        public async Task<IHttpActionResult> GetSearchTemplate(string instanceId, [FromUri] string actionId=null, CancellationToken cancellationToken=default(CancellationToken))
        {
            // This follows the upload template action: actionId is optional and the token is
            // forwarded. The handler answers with the instance ID reported by the service and its
            // setting list.
            var template = await _mediator.Send(new GetIntegrationSearchTemplateQuery(instanceId, actionId), cancellationToken);
            return Ok(template);
        }
        
        /**
		 * Fetches the required template for browsing searched results
		 *
		 * Example request
		 * GET api/administration/integrations/instances/29d4e333-c92b-482a-85e0-65f39e0c589e/browse/template
		 */
        [HttpGet]
        [Route("instances/{instanceId}/browse/template")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully retrieved browse action template", typeof(IntegrationBrowseTemplate))]
        public async Task<IHttpActionResult> GetBrowseTemplate(string instanceId, [FromUri] string actionId, CancellationToken cancellationToken=default(CancellationToken))
        {
            // Unlike its siblings, actionId has no default here. Web API therefore only selects
            // this action when the query string carries an actionId, and a request without it does
            // not reach this method.
            var template = await _mediator.Send(new GetIntegrationBrowseTemplateQuery(instanceId, actionId), cancellationToken);
            return Ok(template);
        }
        
        /**
		 * Fetches the required template for lookup from folder searches
		 *
		 * Example request
		 * GET api/administration/integrations/instances/29d4e333-c92b-482a-85e0-65f39e0c589e/lookup/template
		 */
        [HttpGet]
        [Route("instances/{instanceId}/lookup/template")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully retrieved upload action template", typeof(IntegrationLookupTemplate))]
        public async Task<IHttpActionResult> GetLookupTemplate(string instanceId, [FromUri] string actionId=null, CancellationToken cancellationToken=default(CancellationToken))
        {
            // The lookup template response holds the instance ID reported by the service and the
            // service's setting sequence, passed through unchanged.
            var template = await _mediator.Send(new GetIntegrationLookupTemplateQuery(instanceId, actionId), cancellationToken);
            return Ok(template);
        }
        
        /**
		 * Fetches the required action list for lookup from folder searches
		 *
		 * Example request
		 * GET api/administration/integrations/instances/29d4e333-c92b-482a-85e0-65f39e0c589e/lookup/actions
		 */
        [HttpGet]
        [Route("instances/{instanceId}/lookup/actions")]
        [SwaggerResponse(HttpStatusCode.BadRequest, "Integration does not support lookups")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully listed lookup action template", typeof(ActionInfo[]))]
        [SwaggerResponse(HttpStatusCode.NotFound, "Instance could not be found")]
        public async Task<IHttpActionResult> GetLookupActions(string instanceId)
        {
            // Every action-list endpoint follows this pattern. It takes no token parameter, so
            // Send uses the default token, and the body always answers 200 with the handler's
            // array. The 400 and 404 responses documented above are not produced by this method
            // body.
            var result = await _mediator.Send(new GetIntegrationLookupActionsQuery(instanceId));
            return Ok(result);
        }
        
        /**
		 * Fetches the required action list for searching results
		 *
		 * Example request
		 * GET api/administration/integrations/instances/29d4e333-c92b-482a-85e0-65f39e0c589e/search/actions
		 */
        [HttpGet]
        [Route("instances/{instanceId}/search/actions")]
        [SwaggerResponse(HttpStatusCode.BadRequest, "Integration does not support searching")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully listed upload action template", typeof(ActionInfo[]))]
        [SwaggerResponse(HttpStatusCode.NotFound, "Instance could not be found")]
        public async Task<IHttpActionResult> GetSearchActions(string instanceId)
        {
            // Search actions are resolved by GetIntegrationSearchActionsQueryHandler, which copies
            // the service's list into an array.
            var result = await _mediator.Send(new GetIntegrationSearchActionsQuery(instanceId));
            return Ok(result);
        }
        
        /**
		 * Fetches the required action list for uploading results
		 *
		 * Example request
		 * GET api/administration/integrations/instances/29d4e333-c92b-482a-85e0-65f39e0c589e/upload/actions
		 */
        [HttpGet]
        [Route("instances/{instanceId}/upload/actions")]
        [SwaggerResponse(HttpStatusCode.BadRequest, "Integration does not support uploading")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully listed upload action template", typeof(ActionInfo[]))]
        [SwaggerResponse(HttpStatusCode.NotFound, "Instance could not be found")]
        public async Task<IHttpActionResult> GetUploadActions(string instanceId)
        {
            // Upload actions follow the same flow as lookup and search.
            var result = await _mediator.Send(new GetIntegrationUploadActionsQuery(instanceId));
            return Ok(result);
        }
        
        /**
		 * Fetches the required action list for browsing results
		 *
		 * Example request
		 * GET api/administration/integrations/instances/29d4e333-c92b-482a-85e0-65f39e0c589e/browse/actions
		 */
        [HttpGet]
        [Route("instances/{instanceId}/browse/actions")]
        [SwaggerResponse(HttpStatusCode.BadRequest, "Integration does not support browsing")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully listed upload action template", typeof(ActionInfo[]))]
        [SwaggerResponse(HttpStatusCode.NotFound, "Instance could not be found")]
        public async Task<IHttpActionResult> GetBrowseActions(string instanceId)
        {
            // Browse actions follow the same flow, with the route's instanceId becoming the
            // query's IntegrationId.
            var result = await _mediator.Send(new GetIntegrationBrowseActionsQuery(instanceId));
            return Ok(result);
        }
    }
}
