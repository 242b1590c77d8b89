/*
 * Exposes a POST endpoint that lets callers in the administrator role create forms for a list of
 * addresses and dispatch them. The action sends the route form id and the body payload through the
 * mediator as one request, passing the request's cancellation token, and turns any exception into
 * a 500 response carrying that exception.
 */
using WelroMex.API.Pages.Forms.Dispatcher.Models;
using WelroMex.API.Pages.Forms.Dispatcher.Requests;

using MediatR;

using Swashbuckle.Swagger.Annotations;

using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace WelroMex.API.Pages.Forms.Dispatcher
{
    [RoutePrefix("api/page/form")]
    public class FormDispatcherController : ApiController
    {
        private readonly IMediator _mediator;

        public FormDispatcherController(IMediator mediator)
        {
            _mediator = mediator;
        }

        [Authorize(Roles = "http://ewa.prirator.com.au/security/roles/administrator")]
        [HttpPost, Route("{formId}/dispatch")]
        [SwaggerResponse(HttpStatusCode.OK, "Created, and dispatched saved forms to addresses", typeof(DispatchFormResponse))]
        public async Task<IHttpActionResult> Dispatch(string formId, [FromBody] DispatchRequestPayload payload, CancellationToken cancellationToken)
        {
            try
            {
                var dispatchResponse = await _mediator.Send(new DispatchFormRequest(formId, payload), cancellationToken);
                
                return Ok(dispatchResponse);
            }
            catch (Exception ex)
            {
                // A failed notification for one address also ends here, and addresses handled
                // earlier in the batch stay dispatched.
                return InternalServerError(ex);
            }
        }
    }
}
