/*
 * Exposes administrator-only HTTP endpoints for reading, updating and creating indexing pages,
 * each a thin shell that sends a mediator request and returns the result. Update and create both
 * finish with a second GetIndexingPage request, so clients receive the page as the handler stored
 * it rather than the body they posted.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using WelroMex.API.Administration.Pages.Indexing.Models;
using WelroMex.Util.Mediator;
using MediatR;
using Swashbuckle.Swagger.Annotations;

namespace WelroMex.API.Administration.Pages.Indexing
{
    [RoutePrefix("api/administration/indexing")]
    [Authorize(Roles = "http://ewa.prirator.com.au/security/roles/administrator")]
    public class AdministrationPageIndexingController : ApiController
    {
        /// <summary>
        /// Mediator that routes each request object to its handler; the controller holds no other
        /// state.
        /// </summary>
        private readonly IMediator _mediator;

        public AdministrationPageIndexingController(IMediator mediator)
        {
            _mediator = mediator;
        }

        [HttpGet, Route("page/{id}", Name="GetIndexingPageConfiguration")]
        [SwaggerResponse(HttpStatusCode.OK, "Found page, and settings", Type = typeof(IndexingPage))]
        public async Task<IHttpActionResult> GetPage(string id, CancellationToken cancellationToken)
        {
            var page = await _mediator.Send(new Request.GetIndexingPage.Request(id), cancellationToken);
            return Ok(page);
        }

        [HttpPut, Route("page/{id}")]
        [SwaggerResponse(HttpStatusCode.OK, "Updating page settings")]
        public async Task<IHttpActionResult> UpdatePage(string id, [FromBody] IndexingPage page, CancellationToken cancellationToken)
        {
            // The update result is ignored; the response comes from the read that follows, which
            // runs only after this send has completed.
            await _mediator.Send(new Request.UpdateIndexingPage.Request(id, page), cancellationToken);
            var updatedPage = await _mediator.Send(new Request.GetIndexingPage.Request(page.Id), cancellationToken);
            return Ok(updatedPage);
        }

        [HttpPost, Route("page")]
        [SwaggerResponse(HttpStatusCode.OK, "Created page, and returns Id", Type = typeof(string))]
        public async Task<IHttpActionResult> CreatePage([FromBody] IndexingPage page, CancellationToken cancellationToken)
        {
            // Create returns a wrapper whose Payload holds the new page's id, which the next read
            // uses to load the stored page.
            var result = await _mediator.Send(new Request.CreateIndexingPage.Request(page), cancellationToken);
            var newPage = await _mediator.Send(new Request.GetIndexingPage.Request(result.Payload), cancellationToken);
            return Ok(newPage);
        }
    }
}
