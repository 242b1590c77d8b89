/*
 * Exposes page-related HTTP endpoints under api/pages. Listing pages goes through the mediator as
 * a GetPagesQuery; every other endpoint asks PageActionFactory for an action built from the route
 * values and lets it produce the HTTP result against the current ActionContext. The browse
 * endpoints share one path: the default-node route reuses the node route with no node id.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using WelroMex.WebAPI.Actions;
using WelroMex.WebAPI.Commands.Page;
using WelroMex.WebAPI.Models.Page.Request;
using WelroMex.WebAPI.Models.Page.Response;
using MediatR;
using Swashbuckle.Swagger.Annotations;

namespace WelroMex.WebAPI.Controllers
{
    [RoutePrefix("api/pages")]
    public class PageController : ApiController
    {
        private readonly PageActionFactory _pageActionFactory;
        private readonly IMediator _mediator;

        public PageController(PageActionFactory pageActionFactory, IMediator mediator)
        {
            _pageActionFactory = pageActionFactory;
            _mediator = mediator;
        }

        /// <summary>
        /// A Route with no template maps to the prefix itself, so this answers GET api/pages.
        /// </summary>
        [HttpGet, Route]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, "Successful listing", typeof(GetPagesResponseModel))]
        public async Task<IHttpActionResult> GetPages(CancellationToken ct)
        {
            var query = new GetPagesQuery();

            // Hands the request's cancellation token to the mediator along with the query.
            var response = await _mediator.Send(query, ct);
            return Ok(response);
        }

        [HttpGet, Route("{pageId}")]
        public IHttpActionResult GetPage(string pageId)
        {
            // RespondingTo turns the action into an IHttpActionResult using the current
            // ActionContext, so the controller method holds no response logic of its own.
            return _pageActionFactory.GetPage(pageId).RespondingTo(ActionContext);
        }

        [HttpGet, Route("{pageId}/fields/{fieldId}/integrationSearch/types")]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, "Successfully retrieved a list of search types for the provided page and field", typeof(GetIntergrationSearchTypesResponseModel))]
        public IHttpActionResult GetIntegrationSearchTypes(string pageId, string fieldId)
        {
            return _pageActionFactory.GetIntegrationSearchTypesAction(pageId, fieldId).RespondingTo(ActionContext);
        }

        [HttpGet, Route("{pageId}/fields/{fieldId}/integrationBrowse/defaultNode")]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, "Integration access has been denied due to missing, or incomplete creddentials", typeof(void))]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, "Successfully queried node", typeof(BrowseChildrenResultsModel))]
        public IHttpActionResult GetBrowseIntegrationDefaultNode(string pageId, string fieldId)
        {
            // Passes null as nodeId, so the factory receives the same call the nodes route makes
            // when no nodeId is supplied in the query string.
            return GetBrowseIntegrationNode(pageId, fieldId, null);
        }


        [HttpGet, Route("{pageId}/fields/{fieldId}/integrationBrowse/nodes")]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, "Integration access has been denied due to missing, or incomplete creddentials", typeof(void))]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, "Successfully queried node", typeof(BrowseChildrenResultsModel))]
        public IHttpActionResult GetBrowseIntegrationNode(string pageId, string fieldId, [FromUri]string nodeId)
        {
            // nodeId comes from the query string, for example
            // .../integrationBrowse/nodes?nodeId=42; when absent it binds as null, matching the
            // default-node route.
            return _pageActionFactory.IntegrationBrowseNodeAction(pageId, fieldId, nodeId).RespondingTo(ActionContext);
        }

        [HttpPost, Route("{pageId}/fields/{fieldId}/integrationSearch/execute")]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, "Integration access has been denied due to missing, or incomplete credentials", typeof(void))]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, "Successful query of integraiton", typeof(PostSearchExecuteResponseModel))]
        public IHttpActionResult PostExecuteSearch([FromBody]PostExecuteSearchRequestModel model, string pageId, string fieldId)
        {
            // The search criteria come from the JSON body while the page and field ids come from
            // the route.
            return _pageActionFactory.PostExecuteSearchAction(pageId, fieldId, model).RespondingTo(ActionContext);
        }

        [HttpPost, Route("{pageId}/fields/{fieldId}/lookupSearch/execute")]
        [SwaggerResponse(System.Net.HttpStatusCode.Unauthorized, "Lookup access has been denied due to missing, or incomplete credentials", typeof(void))]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, "Successful query of lookup", typeof(PostLookupExecuteResponseModel))]
        public IHttpActionResult PostLookupExecute([FromBody]PostLookupExecuteRequestModel model, string pageId, string fieldId)
        {
            return _pageActionFactory.PostLookupExecuteAction(pageId, fieldId, model).RespondingTo(ActionContext);
        }

        /// <summary>
        /// Leaves the decision on whether the caller may submit this page to the factory's action.
        /// </summary>
        [HttpGet, Route("{pageId}/authorisedToSubmit")]
        public IHttpActionResult AuthorisedToSubmit(string pageId)
        {
            return _pageActionFactory.AuthorisedToSubmit(pageId).RespondingTo(ActionContext);
        }
    }

    /// <summary>
    /// Username and password pair whose setters are internal, so code outside this assembly can
    /// read but not set them.
    /// </summary>
    public class SessionCredentials
    {
        public string Username { get; internal set; }
        public string Password { get; internal set; }
    }
}
