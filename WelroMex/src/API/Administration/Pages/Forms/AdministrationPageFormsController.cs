/*
 * Exposes administrator-only HTTP endpoints for reading and changing forms page configuration and
 * each page's message and notification HTML content. Every action builds a request object and
 * hands it to the injected mediator, so all storage and validation live in the request handlers.
 * Create and update take two steps: the write request is sent and awaited first, then a separate
 * read request fetches the stored page, so the response reflects what was persisted. Message
 * content comes in get/set pairs for success, save, token error and notification HTML, and each
 * pair shares one route that differs only by verb.
 */
#region

using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using WelroMex.API.Administration.Pages.Forms.Models;
using WelroMex.API.Administration.Pages.Forms.Requests;
using WelroMex.API.Pages.Forms.CustomFormMessages.Models;
using MediatR;
using Swashbuckle.Swagger.Annotations;

#endregion

namespace WelroMex.API.Administration.Pages.Forms
{
    /// <summary>
    /// Every action below sits under this prefix, and the role check applies to all of them, so
    /// callers outside the role are refused before any mediator request is sent.
    /// </summary>
    [RoutePrefix("api/administration/forms")]
    [Authorize(Roles = "http://ewa.prirator.com.au/security/roles/administrator")]
    public class AdministrationPageFormsController : ApiController
    {
        /// <summary>
        /// The only dependency; each action routes its work through it to the handler for its
        /// request type.
        /// </summary>
        private readonly IMediator _mediator;

        public AdministrationPageFormsController(IMediator mediator)
        {
            _mediator = mediator;
        }

        [HttpGet]
        [Route("page/{id}")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully retrieved page configuration", typeof(FormsPage))]
        public async Task<IHttpActionResult> GetPage(string id, CancellationToken cancellationToken)
        {
            // The route id is passed straight through, and whatever the handler returns is wrapped
            // in a 200 result without inspection.
            var page = await _mediator.Send(new GetFormsPage(id), cancellationToken);
            return Ok(page);
        }

        [HttpPut]
        [Route("page/{id}")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully updated page configuration", typeof(FormsPage))]
        public async Task<IHttpActionResult> UpdatePage(string id, [FromBody]FormsPage page, CancellationToken cancellationToken)
        {
            // The update is keyed by the route id while the body carries the page's own Id;
            // awaiting the write before the read lets the fetched page include the change.
            await _mediator.Send(new UpdateFormsPage.Request(id, page), cancellationToken);
            // return updated object id is different to id on the request
            var response = await _mediator.Send(new GetFormsPage(page.Id), cancellationToken);
            // The client gets the read-back page rather than the submitted body, so any values the
            // handler adds or alters are what comes back.
            return Ok(response);
        }

        [HttpPost]
        [Route("page")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully created page with configuration", typeof(FormsPage))]
        public async Task<IHttpActionResult> CreatePage([FromBody]FormsPage page, CancellationToken cancellationToken)
        {
            // If this create request throws, no read happens and the exception propagates; its
            // result is discarded.
            await _mediator.Send(new CreateFormsPage.Request(page), cancellationToken);
            // The lookup uses the Id on the submitted body.
            var result = await _mediator.Send(new GetFormsPage(page.Id), cancellationToken);
            return Ok(result);
        }

        [HttpPost]
        [Route("page/{pageId}/messages/success")]
        [SwaggerResponse(HttpStatusCode.OK, "Create success message content", typeof(SetSuccessMessageContentResponse))]
        public async Task<IHttpActionResult> SetSuccessMessage(string pageId, [FromBody]string content)
        {
            // The body is bound as a single string, so clients send the content as a JSON string
            // value; the handler's response is returned unchanged.
            var response = await _mediator.Send(new SetSuccessMessageContentRequest(pageId, content));
            return Ok(response);
        }

        [HttpGet]
        [Route("page/{pageId}/messages/success")]
        [SwaggerResponse(HttpStatusCode.OK, "Get success message content", typeof(GetSuccessMessageContentResponse))]
        public async Task<IHttpActionResult> GetSuccessMessageContent(string pageId)
        {
            var response = await _mediator.Send(new GetSuccessMessageContentRequest(pageId));
            return Ok(response);
        }

        [HttpPost]
        [Route("page/{pageId}/messages/save")]
        [SwaggerResponse(HttpStatusCode.OK, "Create save message content", typeof(SetSaveMessageContentResponse))]
        public async Task<IHttpActionResult> SetSaveMessage(string pageId, [FromBody]string content)
        {
            // Same shape as the success message endpoint, but sends the save message request for
            // the page.
            var response = await _mediator.Send(new SetSaveMessageContentRequest(pageId, content));
            return Ok(response);
        }

        [HttpGet]
        [Route("page/{pageId}/messages/save")]
        [SwaggerResponse(HttpStatusCode.OK, "Get save message content", typeof(GetSaveMessageContentResponse))]
        public async Task<IHttpActionResult> GetSaveMessageContent(string pageId)
        {
            var response = await _mediator.Send(new GetSaveMessageContentRequest(pageId));
            return Ok(response);
        }

        [HttpPost]
        [Route("page/{pageId}/messages/tokenerror")]
        [SwaggerResponse(HttpStatusCode.OK, "Create token error message content", typeof(SetTokenErrorMessageContentResponse))]
        public async Task<IHttpActionResult> SetTokenErrorMessage(string pageId, [FromBody]string content)
        {
            var response = await _mediator.Send(new SetTokenErrorMessageContentRequest(pageId, content));
            return Ok(response);
        }

        [HttpGet]
        [Route("page/{pageId}/messages/tokenerror")]
        [SwaggerResponse(HttpStatusCode.OK, "Get token error message content", typeof(GetTokenErrorMessageContentResponse))]
        public async Task<IHttpActionResult> GetTokenErrorMessageContent(string pageId)
        {
            var response = await _mediator.Send(new GetTokenErrorMessageContentRequest(pageId));
            return Ok(response);
        }

        [HttpGet]
        [Route("page/{pageId}/notifications/html")]
        [SwaggerResponse(HttpStatusCode.OK, "Get save message content", typeof(GetNotificationHtmlContentResponse))]
        public async Task<IHttpActionResult> getNotificationHtml(string pageId)
        {
            // Reads the page's notification HTML through its own request type.
            var response = await _mediator.Send(new GetNotificationHtmlContentRequest(pageId));
            return Ok(response);
        }

        [HttpPost]
        [Route("page/{pageId}/notifications/html")]
        [SwaggerResponse(HttpStatusCode.OK, "Create save message content", typeof(SetNotificationHtmlContentResponse))]
        public async Task<IHttpActionResult> setNotificationHtml(string pageId, [FromBody]string content)
        {
            // The HTML arrives as a JSON string body and this controller passes it to the handler
            // as is.
            var response = await _mediator.Send(new SetNotificationHtmlContentRequest(pageId, content));
            return Ok(response);
        }
    }
}
