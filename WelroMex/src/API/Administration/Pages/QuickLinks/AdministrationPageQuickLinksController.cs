/*
 * Serves administrator-only endpoints under the quick-links prefix for getting, updating and
 * creating quick-link pages by forwarding each call to the mediator. Writes are followed by a
 * fresh GetQuickLinkPage request, so the response reflects what the handler saved, and the same
 * cancellation token flows through both sends.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using MediatR;
using Swashbuckle.Swagger.Annotations;

using WelroMex.API.Administration.Pages.QuickLinks.Models;

namespace WelroMex.API.Administration.Pages.QuickLinks
{
    [RoutePrefix("api/administration/quickLinks")]
    [Authorize(Roles = "http://ewa.prirator.com.au/security/roles/administrator")]
    public class AdministrationPageQuickLinksController : ApiController
    {
        private readonly IMediator _mediator;

        public AdministrationPageQuickLinksController(IMediator mediator)
        {
            _mediator = mediator;
        }


        /// <summary>
        /// Unlike the indexing GET, this route has no name, so it cannot be targeted by route-name
        /// link generation.
        /// </summary>
        [HttpGet, Route("page/{id}")]
        [SwaggerResponse(HttpStatusCode.OK, "Found page, and settings", Type = typeof(QuickLinkPage))]
        public async Task<IHttpActionResult> GetPage(string id, CancellationToken cancellationToken)
        {
            var page = await _mediator.Send(new Requests.GetQuickLinkPage.Request(id), cancellationToken);
            return Ok(page);
        }

        [HttpPut, Route("page/{id}")]
        [SwaggerResponse(HttpStatusCode.OK, "Updating page settings")]
        public async Task<IHttpActionResult> UpdatePage(string id, [FromBody] QuickLinkPage page, CancellationToken cancellationToken)
        {
            // Awaited before the read so the read sees the finished update.
            await _mediator.Send(new Requests.UpdateQuickLinkPage.Request(id, page), cancellationToken);
            var updatedPage = await _mediator.Send(new Requests.GetQuickLinkPage.Request(page.Id), cancellationToken);
            return Ok(updatedPage);
        }

        [HttpPost, Route("page")]
        [SwaggerResponse(HttpStatusCode.OK, "Created page, and returns Id", Type = typeof(string))]
        public async Task<IHttpActionResult> CreatePage([FromBody] QuickLinkPage page, CancellationToken cancellationToken)
        {
            // Here the create request yields the new id directly, with no Payload wrapper as in
            // the indexing endpoint.
            var newId = await _mediator.Send(new Requests.CreateQuickLinkPage.Request(page), cancellationToken);
            var newPage = await _mediator.Send(new Requests.GetQuickLinkPage.Request(newId), cancellationToken);
            return Ok(newPage);
        }
    }
}
