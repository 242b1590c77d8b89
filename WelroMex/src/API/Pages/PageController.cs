using WelroMex.API.Pages.Models;
using WelroMex.API.Pages.Requests;
using WelroMex.WebAPI.Actions;
using WelroMex.WebAPI.Actions.Page;
using WelroMex.WebAPI.Filters.Exception;
using MediatR;
using Swashbuckle.Swagger.Annotations;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace WelroMex.API.Pages
{
    /// <summary>
    /// Every action here requires an authenticated caller, and integration exceptions thrown by any
    /// action go through IntegrationExceptionFilter.
    /// </summary>
    [RoutePrefix("api/pages")]
    [Authorize]
    [IntegrationExceptionFilter]
    public class PageController : ApiController
    {
        private readonly IMediator _mediator;
        private readonly PageActionFactory _pageActionFactory;

        public PageController(IMediator mediator, PageActionFactory pageActionFactory)
        {
            _mediator = mediator;
            _pageActionFactory = pageActionFactory;
        }

        /// <summary>
        /// Gets a list of all forms belonging to all projects the logged in user has permission to view.
        /// </summary>
        /// <remarks>If this user does not have permission to view a project, it's forms will also not be returned.</remarks>
        /// <returns>A list of pages the logged in user is authorised to view.</returns>
        [HttpGet]
        [Route]
        [SwaggerResponse(HttpStatusCode.OK, "Successful listing", typeof(PageSummary[]))]
        [Authorize]
        public async Task<IHttpActionResult> GetPages(CancellationToken cancellationToken)
        {
            // The current principal is sent with the query, so the handler decides which projects'
            // pages the caller may see.
            var pages = await _mediator.Send(new GetPages(User), cancellationToken);
            return Ok(pages);
        }

        /// <summary>
        /// Retrieves the detail for a page including version, frame and layout details.
        /// </summary>
        /// <param name="pageId">The page id.</param>
        /// <param name="cancellationToken"><see cref="CancellationToken"/> to allow this action to be cancelled.</param>
        [HttpGet]
        [Route("{pageId}")]
        [SwaggerResponse(HttpStatusCode.OK, "Successful detail query", typeof(PageDetail))]
        public async Task<IHttpActionResult> GetPage(string pageId, CancellationToken cancellationToken)
        {
            // this will need to be authenticated user, can't be anonymous
            var page = await _mediator.Send(new GetPage(pageId, User), cancellationToken);
            // The result of the page query is returned as is, wrapped in a 200 response.
            return Ok(page);
        }

        /// <summary>
        /// Tests authentication and permission to access this page for submission
        /// </summary>
        /// <param name="pageId">The page id.</param>
        [HttpGet]
        [Route("{pageId}/authorisedToSubmit")]
        [SwaggerResponse(HttpStatusCode.OK, "Authorised to submit for this page", typeof(void))]
        public IHttpActionResult AuthorisedToSubmit(string pageId)
        {
            // Runs synchronously. The status code and body come from the action built by
            // PageActionFactory, not from this method.
            return _pageActionFactory.AuthorisedToSubmit(pageId).RespondingTo(ActionContext);
        }
    }
}
