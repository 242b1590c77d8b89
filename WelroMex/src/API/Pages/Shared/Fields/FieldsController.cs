using System.Net;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Swashbuckle.Swagger.Annotations;
using System.Web.Http;
using WelroMex.API.Pages.Models;
using WelroMex.API.Pages.Shared.Fields.Models;
using WelroMex.API.Pages.Shared.Fields.Requests;
using WelroMex.WebAPI.Filters.Exception;

namespace WelroMex.API.Pages.Shared.Fields
{
    /// <summary>
    /// Every route is nested under a page id. Integration exceptions thrown by any action are
    /// handled by IntegrationExceptionFilter.
    /// </summary>
    [RoutePrefix("api/pages/{pageId}/fields")]
    [IntegrationExceptionFilter]
    [SwaggerResponse(HttpStatusCode.Unauthorized, "Field access has been denied due to missing, or incomplete credentials", typeof(void))]
    public class FieldsController : ApiController
    {
        private readonly IMediator _mediator;

        public FieldsController(IMediator mediator)
        {
            _mediator = mediator;
        }

        /// <summary>
        /// Retrieves page field definitions about a specific page.
        /// </summary>
        /// <param name="pageId">Id of the page to retrieve field definitions from.</param>
        /// <returns>Field definitions.</returns>
        [HttpGet]
        [Authorize]
        [Route("metadata")]
        [SwaggerResponse(HttpStatusCode.OK, "Retrieved page fields", typeof(MetadataDefinition[]))]
        public async Task<IHttpActionResult> GetPageMetadataDefinition(string pageId)
        {
            // This is the only action in this controller marked [Authorize]. It passes no
            // cancellation token, so the query cannot be cancelled by the client disconnecting.
            var response = await _mediator.Send(new GetPageFieldMetadata(pageId));
            return Ok(response);
        }

        /// <summary>
        /// Retrieves the search types that are supported for the integration field 
        /// </summary>
        /// <param name="pageId">Id of the page to retrieve.</param>
        /// <param name="fieldId">Id of the field to retrieve. Names are unable to be used here.</param>
        /// <param name="cancellationToken"></param>
        /// <param name="payload">Optional payload containing the search handle of the integration and metadata, if provided.</param>
        /// <returns>A list of available search types.</returns>
        [HttpPost]
        [Route("{fieldId}/integration/search/types")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully retrieved a list of search types for the provided page and field", typeof(IntegrationSearchTypes))]
        public async Task<IHttpActionResult> GetIntegrationSearchTypes(string pageId, string fieldId, CancellationToken cancellationToken, [FromBody] IntegrationSearchTypesPayload payload)
        {
            // pageId and fieldId are bound from the route and the payload from the body. Web API
            // allows only one [FromBody] parameter per action.
            var response = await _mediator.Send(new GetIntegrationSearchTypes(pageId, fieldId, payload), cancellationToken);
            return Ok(response);
        }

        /// <summary>
        /// Generates search constraints based on any existing values.
        /// </summary>
        /// <param name="pageId">Id of the page to retrieve.</param>
        /// <param name="fieldId">Id of the field to retrieve. Names are unable to be used here.</param>
        /// <param name="payload">Optional payload containing the search handle of the integration and metadata, if provided.</param>
        /// <param name="cancellationToken"></param>
        /// <returns>List of search constraints as well as default values.</returns>
        [HttpPost]
        [Route("{fieldId}/integration/search/constraints")]
        [SwaggerResponse(HttpStatusCode.OK, "Successful query of search constraints using existing values", typeof(MVC.Forms.Fields.Vue.VueDefaultConstraints))]
        public async Task<IHttpActionResult> GetSearchConstraints(
            [FromBody] GenerateSearchConstraintsPayload payload,
            string pageId,
            string fieldId,
            CancellationToken cancellationToken = default)
        {
            // Parameter order does not affect binding: the payload comes from the body and the ids
            // come from the route. The token defaults, so callers outside Web API may omit it.
            var results = await _mediator.Send(new GenerateSearchConstraintsRequest(pageId, fieldId, payload), cancellationToken);
            return Ok(results);
        }

        /// <summary>
        /// Performs a direct query of an external integration service and returns the results of a particular node.
        /// </summary>
        /// <param name="pageId">Id of the page to retrieve.</param>
        /// <param name="fieldId">Id of the field to retrieve. Names are unable to be used here.</param>
        /// <param name="payload"><see cref="IntegrationBrowseResults"/> payload containing the search handle, node and metadata.</param>
        /// <returns>List of child nodes and count of child nodes.</returns>
        [HttpPost]
        [Route("{fieldId}/integration/browse")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully queried node", typeof(IntegrationBrowseResults))]
        public async Task<IHttpActionResult> BrowseIntegrationNode(string pageId, string fieldId, [FromBody] IntegrationBrowsePayload payload)
        {
            // No cancellation token is passed, so a slow integration browse runs to completion
            // even if the client disconnects.
            var results = await _mediator.Send(new GetBrowseNode(pageId, fieldId, payload));
            return Ok(results);
        }

        /// <summary>
        /// Performs a direct query of an external integration service and returns the results.
        /// </summary>
        /// <param name="pageId">Id of the page to retrieve.</param>
        /// <param name="fieldId">Id of the field to retrieve. Names are unable to be used here.</param>
        /// <param name="payload">Search query containing the search handle, values and substitution values.</param>
        /// <returns>A list of possible value.</returns>
        [HttpPost]
        [Route("{fieldId}/integration/search")]
        [SwaggerResponse(HttpStatusCode.OK, "Successful query of integration", typeof(IntegrationSearchResults))]
        public async Task<IHttpActionResult> ExecuteIntegrationSearch([FromBody] IntegrationSearchPayload payload, string pageId, string fieldId)
        {
            // POST is used instead of GET because the search payload travels in the request body.
            // This call passes no cancellation token.
            var response = await _mediator.Send(new ExecuteIntegrationSearch(pageId, fieldId, payload));
            return Ok(response);
        }

        /// <summary>
        /// Performs lookup the provided integration service and returns the updated fields and values, if any.
        /// </summary>
        /// <param name="pageId">Id of the page to retrieve.</param>
        /// <param name="fieldId">Id of the field to retrieve. Names are unable to be used here.</param>
        /// <param name="request">Lookup request containing the value and metadata to be passed to the integration service.</param>
        /// <param name="cancellationToken">Optional <see cref="CancellationToken"/> that allows the task to be cancelled.</param>
        /// <returns>Any updates to the fields if a record was found, otherwise boolean indication if a record wasn't found.</returns>
        [HttpPost]
        [Route("{fieldId}/integration/lookup")]
        [SwaggerResponse(HttpStatusCode.OK, "Successful query of lookup", typeof(IntegrationLookupResponse))]
        public async Task<IHttpActionResult> ExecuteIntegrationLookup(string pageId, string fieldId, [FromBody] IntegrationLookupRequest request, CancellationToken cancellationToken)
        {
            // The response either carries updated field values or shows that no record was found.
            // Both cases return 200.
            var response = await _mediator.Send(new ExecuteIntegrationLookup(pageId, fieldId, request), cancellationToken);
            return Ok(response);
        }

        /// <summary>
        /// Performs lookup on an lookup defined field.
        /// </summary>
        /// <param name="pageId">Id of the page to retrieve.</param>
        /// <param name="fieldId">Id of the field to retrieve. Names are unable to be used here.</param>
        /// <param name="payload">Optional payload containing the query and potentially overriden properties.</param>
        /// <param name="cancellationToken">Cancellation token for the task.</param>
        /// <returns>A possibly empty list of possible values.</returns>
        [HttpPost]
        [Route("{fieldId}/lookup/search")]
        [SwaggerResponse(HttpStatusCode.OK, "Successful query of lookup", typeof(LookupResults))]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Could not execute lookup on integration", typeof(Integrations.Models.IntegrationServiceErrorModel))]
        public async Task<IHttpActionResult> ExecuteLookup([FromBody]LookupPayload payload, string pageId, string fieldId, CancellationToken cancellationToken)
        {
            // Errors from the integration are documented as a 500 carrying an
            // IntegrationServiceErrorModel body, not as an empty result.
            var results = await _mediator.Send(new ExecuteLookup(pageId, fieldId, payload), cancellationToken);
            return Ok(results);
        }
    }
}
