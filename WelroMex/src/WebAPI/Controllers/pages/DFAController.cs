/*
 * Serves the DFA page endpoints under api/page/dfa: saved sessions, page templates and saved
 * forms. Each action wraps its route values in a query or command, sends it through the mediator
 * and turns the answer into JSON, a 200 result or a 204 with no body. The class-level Authorize
 * attribute puts every action behind an authenticated user, whose identity name the session
 * handler uses for filtering. Alongside the controller sit the session model the API returns and a
 * query type that carries a principal.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using WelroMex.Models.DFA;
using WelroMex.WebAPI.Commands.Page.DFA;
using WelroMex.WebAPI.Commands.Pages.DFA;
using WelroMex.WebAPI.Models.Account.Templates;
using WelroMex.WebAPI.Models.Pages.DFA;
using MediatR;
using Swashbuckle.Swagger.Annotations;

namespace WelroMex.WebAPI.Controllers.pages
{
    [RoutePrefix("api/page/dfa"), Authorize]
    public class DFAController : ApiController
    {
        private readonly IMediator _mediator;

        public DFAController(IMediator mediator)
        {
            _mediator = mediator;
        }


        [Route("{pageId}/sessions"), HttpGet]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, "List of saved sessions for the current page", typeof(DFASessionModel[]))]
        public async Task<IHttpActionResult> GetSessions(string pageId)
        {
            var command = new GetSessionsForPageQuery(pageId);
            // The handler returns only sessions whose Username matches the caller's identity name.
            var response = await _mediator.Send(command);
            return Json(response);
        }

        [Route("{pageId}/templates"), HttpGet]
        [SwaggerResponse(System.Net.HttpStatusCode.OK, "List of templates for the provided pageId", typeof(PageTemplateModel[]))]
        public async Task<IHttpActionResult> GetTemplatesForPage(string pageId)
        {
            var response = await _mediator.Send(new GetTemplatesForDfaPageQuery(pageId));

            // Only the Model part of the mediator response is serialized; anything else on the
            // response is left out of the body.
            return Json(response.Model);
        }

        [Route("{pageId}/tempates/{templateId}"), HttpDelete]
        [SwaggerResponse(HttpStatusCode.NoContent, "Delete a template for the page", typeof(object))]
        public async Task<IHttpActionResult> DeleteTemplate(string pageId, string templateId, CancellationToken ct)
        {
            var command = new DeleteTemplateForDfaPageCommand(pageId, templateId);

            await _mediator.Send(command, ct);
            // Answers 204 No Content once the delete command has been handled; no body is
            // returned.
            return StatusCode(HttpStatusCode.NoContent);
        }

        [Route("{pageId}/templates"), HttpPost]
        [SwaggerResponse(HttpStatusCode.OK, "Creates a template for the selected page for the current user", typeof(PageTemplateModel))]
        public async Task<IHttpActionResult> CreateTemplate(string pageId, [FromBody]CreateTemplateRequestModel request, CancellationToken ct)
        {
            // The request body supplies only the name; the page id comes from the route, and this
            // model itself is sent as the mediator request.
            var commandRequest = new CreatePageTemplateRequestModel() {PageId = pageId, Name = request.Name};
            var response = await _mediator.Send(commandRequest, ct);

            // Pairs the id from the mediator's answer with the name the client sent.
            return Ok(new PageTemplateModel()
            {
                Id = response.Id,
                Name = request.Name
            });
        }


        [Route("{pageId}/saved"), HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, "List of saved submissions", typeof(SavedFormModel[]))]
        public async Task<IHttpActionResult> ListSavedForms(string pageId, CancellationToken ct)
        {
            var command = new GetSavedFormsQuery(pageId);
            var saved = await _mediator.Send(command, ct);
            return Json(saved);
        }


        [Route("{pageId}/saved/{savedId}"), HttpDelete]
        [SwaggerResponse(HttpStatusCode.NoContent, "Removed saved form", typeof(object))]
        public async Task<IHttpActionResult> DeleteSavedForm(string pageId, string savedId, CancellationToken ct)
        {
            var command = new DeleteSavedFormCommand(pageId, savedId);
            await _mediator.Send(command, ct);
            return StatusCode(HttpStatusCode.NoContent);
        }
    }

    
    // BEGIN GetSessionsForUserQuery =================================================
    public class GetSessionsForUserQuery : IRequest<GetSessionsForUserQueryResponse>
    {
        public System.Security.Principal.IPrincipal User { get; }

        public GetSessionsForUserQuery(System.Security.Principal.IPrincipal user)
        {
            User = user;
        }
    }

    /// <summary>
    /// Setters are internal, so callers outside this assembly get a read-only view of each session.
    /// </summary>
    public class DFASessionModel
    {
        public String Id { get; internal set; }
        public DateTime Created { get; internal set; }
        public DateTime LastAccessed { get; internal set; }
        public string Name { get; internal set; }
    }

    public class GetSessionsForUserQueryResponse
    {
    }
    // END GetSessionsForUserQuery ===================================================
}
