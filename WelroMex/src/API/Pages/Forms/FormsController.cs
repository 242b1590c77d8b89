using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using WelroMex.API.Pages.Forms.Models;
using WelroMex.API.Pages.Forms.Requests;
using MediatR;
using Swashbuckle.Swagger.Annotations;

namespace WelroMex.API.Pages.Forms
{
    /// <summary>
    /// Every action needs an authenticated user, as the class-level Authorize sets it.
    /// </summary>
    [RoutePrefix("api/page/forms")]
    [Authorize]
    public class FormsController : ApiController
    {
        /// <summary>
        /// Each action just forwards a request object to MediatR and wraps the answer.
        /// </summary>
        private readonly IMediator _mediator;

        public FormsController(IMediator mediator)
        {
            _mediator = mediator;
        }

        /// <summary>
        ///     Retrieves list of saved forms for the current user
        /// </summary>
        /// <param name="pageId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("{pageId}/saved")]
        [SwaggerResponse(HttpStatusCode.OK, "List of saved sessions for the current page", typeof(FormSummary[]))]
        public async Task<IHttpActionResult> GetSessionsForPage(string pageId, CancellationToken cancellationToken)
        {
            // The page id is passed on untouched; the handler decides which user's forms are
            // listed.
            var response = await _mediator.Send(new GetSavedFormsRequest(pageId), cancellationToken);

            return Ok(response);
        }

        /// <summary>
        ///     Removes a saved form
        /// </summary>
        /// <param name="savedId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [HttpDelete]
        [Route("saved/{savedId}")]
        [SwaggerResponse(HttpStatusCode.NoContent, "Removed saved form", typeof(void))]
        public async Task<IHttpActionResult> DeleteSession(
            Guid savedId,
            CancellationToken cancellationToken = default(CancellationToken)
        )
        {
            // The id is bound as a Guid, so a value that is not a Guid never reaches the handler.
            await _mediator.Send(new DeleteSavedFormRequest(savedId), cancellationToken);

            // Returns 204 with no body even though the mediator call returns nothing useful.
            return StatusCode(HttpStatusCode.NoContent);
        }

        /// <summary>
        ///     Retrieves list of shared templates for a given page
        /// </summary>
        /// <param name="pageId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("{pageId}/templates")]
        [SwaggerResponse(HttpStatusCode.OK, "List of templates for the provided pageId", typeof(TemplateSummary[]))]
        public async Task<IHttpActionResult> GetTemplatesForPage(string pageId, CancellationToken cancellationToken)
        {
            // Templates are shared, so the list is keyed only by page, not by user.
            var response = await _mediator.Send(new GetTemplatesRequest(pageId), cancellationToken);

            return Ok(response);
        }

        /// <summary>
        /// Deletes a template
        /// </summary>
        /// <param name="pageId"></param>
        /// <param name="templateId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [HttpDelete]
        [Route("templates/{templateId}")]
        [SwaggerResponse(HttpStatusCode.NoContent, "Delete a template for the page", typeof(void))]
        public async Task<IHttpActionResult> DeleteTemplate(string pageId, string templateId, CancellationToken cancellationToken)
        {
            // pageId is not part of this route, so it binds from the query string and may be null.
            await _mediator.Send(new DeleteTemplateRequest(pageId, templateId, this.User), cancellationToken);

            return StatusCode(HttpStatusCode.NoContent);
        }

        /// <summary>
        /// Creates a shared template
        /// </summary>
        /// <param name="payload"></param>
        /// <param name="pageId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("{pageId}/templates")]
        [SwaggerResponse(HttpStatusCode.OK, "Creates a template for the selected page for the current user", typeof(TemplateSummary))]
        public async Task<IHttpActionResult> CreateTemplate(string pageId, [FromBody] CreateTemplatePayload payload, CancellationToken cancellationToken)
        {
            // The handler receives only the page and payload; the current user is not passed here.
            var template = await _mediator.Send(new CreateTemplateRequest(pageId, payload), cancellationToken);

            return Ok(template);
        }

        /// <summary>
        ///     Retrieves a list of external links for the form
        /// </summary>
        /// <param name="pageId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [Authorize]
        [HttpGet]
        [Route("{pageId}/links")]
        [SwaggerResponse(HttpStatusCode.OK, "List of links for a form", typeof(Link[]))]
        public async Task<IHttpActionResult> GetLinks(string pageId, CancellationToken cancellationToken)
        {
            // The user is passed so the handler can limit the links it returns.
            var result = await _mediator.Send(new GetPageLinks(pageId, this.User), cancellationToken);

            return Ok(result);
        }

        /// <summary>
        ///     Retrieves the details of a form page
        /// </summary>
        /// <param name="pageId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [Authorize]
        [HttpGet]
        [Route("{pageId}")]
        [SwaggerResponse(HttpStatusCode.OK, "Get a form page details", typeof(FormsPage))]
        public async Task<IHttpActionResult> GetPage(string pageId, CancellationToken cancellationToken)
        {
            // The user is passed so the handler can check access to the page.
            var result = await _mediator.Send(new GetFormsPage(pageId, this.User), cancellationToken);

            return Ok(result);
        }
    }
}
