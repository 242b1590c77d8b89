/*
 * Exposes HTTP endpoints, open only to callers in the administrator role, for reading, replacing
 * and creating an uploads page's configuration. Each action wraps its input in a request object
 * and sends it through the mediator. The update and create actions then send a second query and
 * return the page as stored, not the body they received.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using WelroMex.API.Administration.Pages.Uploads.Models;
using WelroMex.API.Administration.Pages.Uploads.Requests;
using MediatR;
using Swashbuckle.Swagger.Annotations;

namespace WelroMex.API.Administration.Pages.Uploads
{
    [RoutePrefix("api/administration/uploads")]
    [Authorize(Roles = "http://ewa.prirator.com.au/security/roles/administrator")]
    public class AdministrationPageUploadsController : ApiController
    {
        private readonly IMediator _mediator;


        public AdministrationPageUploadsController(IMediator mediator)
        {
            _mediator = mediator;
        }

        [HttpGet, Route("page/{id}")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully retrieved page configuration",
            typeof(UploadsPage))]
        public async Task<IHttpActionResult> GetPage(string id, CancellationToken cancellationToken)
        {
            var page = await _mediator.Send(new GetUploadsPage(id), cancellationToken);
            return Ok(page);
        }

        [HttpPut, Route("page/{id}")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully updated page configuration",
            typeof(UploadsPage))]
        public async Task<IHttpActionResult> UpdatePage(string id, [FromBody] UploadsPage page,
            CancellationToken cancellationToken)
        {
            await _mediator.Send(new UpdateUploadsPage.Request(id, page), cancellationToken);

            // The re-read uses page.Id from the body, not the route id. If the two differ, the
            // response shows the page named in the body.
            var updatedPage = await _mediator.Send(new GetUploadsPage(page.Id), cancellationToken);
            return Ok(updatedPage);
        }


        [HttpPost, Route("page")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully created page with configuration",
            typeof(UploadsPage))]

        public async Task<IHttpActionResult> CreatePage([FromBody] UploadsPage page,
            CancellationToken cancellationToken)
        {
            await _mediator.Send(new CreateUploadsPage.Request(page), cancellationToken);

            // The page is looked up by the Id the client supplied in the body, so the create
            // request must store it under that Id for this read to find it.
            var updatedPage = await _mediator.Send(new GetUploadsPage(page.Id), cancellationToken);

            return Ok(updatedPage);
        }
    }
}
