/*
 * Exposes two HTTP GET endpoints under api/page that return form message content for a page: one
 * for the message shown after a save and one for a token error. Each action wraps its route and
 * query values in a request object, sends it through the injected mediator and returns the
 * response with status 200.
 */
using WelroMex.API.Pages.Forms.CustomFormMessages.Models;
using MediatR;
using Swashbuckle.Swagger.Annotations;
using System;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;

namespace WelroMex.API.Pages.Forms.CustomFormMessages
{

    [RoutePrefix("api/page")]
    public class FormMessagesController : ApiController
    {
        private readonly IMediator _mediator;

        public FormMessagesController(IMediator mediator)
        {
            _mediator = mediator;
        }

        [HttpGet, Route("{pageId}/messages/save")]
        [SwaggerResponse(HttpStatusCode.OK, Description = "Returned save message content", Type = typeof(GetSaveMessageResponse))]
        public async Task<IHttpActionResult> GetSaveMessage(string pageId, string token, Guid savedId)
        {
            // Web API binds simple types from the URI, so pageId comes from the route and token
            // and savedId come from the query string.
            var response = await _mediator.Send(new GetSaveMessageRequest(pageId, token, savedId));
            return Ok(response);
        }
        [HttpGet, Route("{pageId}/messages/tokenerror")]
        [SwaggerResponse(HttpStatusCode.OK, Description = "Returned token error message content", Type = typeof(GetTokenErrorMessageResponse))]
        public async Task<IHttpActionResult> GetTokenErrorMessage(string pageId, string token)
        {
            var response = await _mediator.Send(new GetTokenErrorMessageRequest(pageId, token));
            return Ok(response);
        }        
    }
}
