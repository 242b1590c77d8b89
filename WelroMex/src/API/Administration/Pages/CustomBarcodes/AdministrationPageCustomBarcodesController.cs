/*
 * Serves administrator-only HTTP endpoints that read, update and create the configuration of a
 * custom barcodes page. Each action wraps its input in a MediatR request and awaits the mediator,
 * passing the request's cancellation token through. After an update or a create, the action sends
 * a second request to read the page and returns that result. Clients therefore receive the page as
 * it is read back, not the body they sent.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using WelroMex.API.Administration.Pages.CustomBarcodes.Models;
using WelroMex.API.Administration.Pages.CustomBarcodes.Requests;
using MediatR;
using Swashbuckle.Swagger.Annotations;

namespace WelroMex.API.Administration.Pages.CustomBarcodes
{
    [RoutePrefix("api/administration/custombarcodes")]
    [Authorize(Roles = "http://ewa.prirator.com.au/security/roles/administrator")]
    public class AdministrationPageCustomBarcodesController : ApiController
    {
        /// <summary>
        /// The controller's only dependency; every read and write goes through the request handlers
        /// that the mediator resolves.
        /// </summary>
        private readonly IMediator _mediator;

        public AdministrationPageCustomBarcodesController(IMediator mediator)
        {
            _mediator = mediator;
        }
        
        [HttpGet]
        [Route("page/{id}")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully retrieved page configuration", typeof(CustomBarcodesPage))]
        public async Task<IHttpActionResult> GetPage(string id, CancellationToken cancellationToken)
        {
            var response = await _mediator.Send(new GetCustomBarcodesPageRequest(id), cancellationToken);

            return Ok(response);
        }

        [HttpPut]
        [Route("page/{id}")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully updated page configuration", typeof(CustomBarcodesPage))]
        public async Task<IHttpActionResult> UpdatePage(string id, [FromBody] CustomBarcodesPage page, CancellationToken cancellationToken)
        {
            await _mediator.Send(new UpdateCustomBarcodesPageRequest(id, page), cancellationToken);
            // The read-back uses the Id inside the body, not the route id, so the returned page is
            // whichever one page.Id names.
            var response = await _mediator.Send(new GetCustomBarcodesPageRequest(page.Id), cancellationToken);

            return Ok(response);
        }
        
        [HttpPost]
        [Route("page")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully created page with configuration", typeof(CustomBarcodesPage))]
        public async Task<IHttpActionResult> CreatePage([FromBody] CustomBarcodesPage page, CancellationToken cancellationToken)
        {
            await _mediator.Send(new CreateCustomBarcodesPageRequest(page), cancellationToken);
            // This runs only after the create request completes, and the lookup uses the posted
            // page.Id, so the body must carry the page's Id.
            var response = await _mediator.Send(new GetCustomBarcodesPageRequest(page.Id), cancellationToken);

            return Ok(response);
        }
    }
}
