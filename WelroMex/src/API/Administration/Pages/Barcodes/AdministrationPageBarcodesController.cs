/*
 * Exposes get, update and create of barcode page configurations over Web API and hands each one to
 * a MediatR request. Update and create send their command first and then query the page again. The
 * response is therefore the page as read back after the change, not the posted body.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using WelroMex.API.Administration.Pages.Barcodes.Models;
using WelroMex.API.Administration.Pages.Barcodes.Requests;
using MediatR;
using Swashbuckle.Swagger.Annotations;

namespace WelroMex.API.Administration.Pages.Barcodes
{
    /// <summary>
    /// Administration endpoints for barcode coversheet pages. Every action needs the administrator
    /// role.
    /// </summary>
    [RoutePrefix("api/administration/barcodes")]
    [Authorize(Roles = "http://ewa.prirator.com.au/security/roles/administrator")]
    public class AdministrationPageBarcodesController : ApiController
    {
        private readonly IMediator _mediator;

        /// <summary>
        /// The mediator is injected; each action only builds a request and forwards the
        /// cancellation token.
        /// </summary>
        public AdministrationPageBarcodesController(IMediator mediator)
        {
            _mediator = mediator;
        }

        [HttpGet, Route("page/{id}")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully retrieved page configuration", typeof(BarcodesPage))]
        public async Task<IHttpActionResult> GetPage(string id, CancellationToken cancellationToken)
        {
            return Ok(await _mediator.Send(new GetBarcodesPageRequest(id), cancellationToken));
        }

        [HttpPut, Route("page/{id}")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully updated page configuration", typeof(BarcodesPage))]
        public async Task<IHttpActionResult> UpdatePage(string id, [FromBody] BarcodesPage page, CancellationToken cancellationToken)
        {
            await _mediator.Send(new UpdateBarcodePageRequest(id, page), cancellationToken);
            // The read-back uses the Id from the body, so the response shows the page stored under
            // that Id.
            return Ok(await _mediator.Send(new GetBarcodesPageRequest(page.Id), cancellationToken));
        }

        [HttpPost, Route("page")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully created page with configuration", typeof(BarcodesPage))]
        public async Task<IHttpActionResult> CreatePage([FromBody] BarcodesPage page, CancellationToken cancellationToken)
        {
            await _mediator.Send(new CreateBarcodesPageRequest(page), cancellationToken);
            // Sent after the create completes, so the page returned is the one the get request
            // finds under the new page's Id.
            return Ok(await _mediator.Send(new GetBarcodesPageRequest(page.Id), cancellationToken));
        }
    }
}
