/*
 * Exposes account endpoints over Web API for the current user, page templates and application
 * keys. Each action builds a query or command, sends it through the injected MediatR mediator and
 * returns the handler's result as JSON, or 204 No Content for deletes. The three controllers are
 * nested only as a grouping, and each has its own route prefix, Authorize attribute and mediator.
 */
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using WelroMex.WebAPI.Commands.Account;
using WelroMex.WebAPI.Commands.Account.Applications;
using WelroMex.WebAPI.Commands.Account.Templates;
using WelroMex.WebAPI.Models.Account;
using WelroMex.WebAPI.Models.Account.Applications;
using WelroMex.WebAPI.Models.Account.Templates;
using MediatR;
using Swashbuckle.Swagger.Annotations;

namespace WelroMex.WebAPI.Controllers
{
    /// <summary>
    /// Authorize here requires an authenticated caller for every action of this class except
    /// Current, which opts out.
    /// </summary>
    [RoutePrefix("api/account")]
    [Authorize]
    public class AccountController : ApiController
    {
        private readonly IMediator _mediator;

        public AccountController(IMediator mediator)
        {
            _mediator = mediator;
        }

        /// <summary>
        /// AllowAnonymous overrides the class-level Authorize, so callers who are not signed in
        /// reach this. The query handler has to cope when no user is present.
        /// </summary>
        [HttpGet, Route, SwaggerResponse(HttpStatusCode.OK, "Gets the current user object", typeof(UserModel))]
        [AllowAnonymous]
        public async Task<IHttpActionResult> Current(CancellationToken ct)
        {
            // The query is constructed with no arguments, so nothing from the request reaches its
            // handler.
            var cmd = new GetCurrentUserQuery();

            var result = await _mediator.Send(cmd, ct);

            return Json(result);
        }

        /// <summary>
        /// Attribute routes do not inherit from the enclosing class, so this prefix is absolute.
        /// Nesting does not affect routing.
        /// </summary>
        [RoutePrefix("api/account/templates")]
        [Authorize]
        public class TemplateController : ApiController
        {
            /// <summary>
            /// Each nested controller takes its own mediator, because it is constructed separately
            /// from the outer controller.
            /// </summary>
            private readonly IMediator _mediator;

            public TemplateController(IMediator mediator)
            {
                _mediator = mediator;
            }

            /// <summary>
            /// The handler's array is serialized as it is, and an empty array is answered as an
            /// empty JSON list.
            /// </summary>
            [HttpGet, Route, SwaggerResponse(HttpStatusCode.OK, "Gets list of all available templates", typeof(PageTemplatesModel[]))]
            public async Task<IHttpActionResult> Templates(CancellationToken ct)
            {
                GetTemplatesQuery cmd = new GetTemplatesQuery();
                PageTemplatesModel[] result = await _mediator.Send(cmd, ct);

                return Json(result);
            }

            /// <summary>
            /// Answers 204 whatever the handler does. Handler failures only surface as exceptions.
            /// </summary>
            [HttpDelete, Route("{templateId}"), SwaggerResponse(HttpStatusCode.NoContent, "Deletes a template")]
            public async Task<IHttpActionResult> DeleteTemplate(string templateId, CancellationToken ct)
            {
                var cmd = new DeleteTemplateCommand(templateId);

                await _mediator.Send(cmd, ct);

                return StatusCode(HttpStatusCode.NoContent);
            }

            [HttpPost, Route, SwaggerResponse(HttpStatusCode.Created, "Create a template", typeof(CreatePageTemplateResponseModel))]
            public async Task<IHttpActionResult> CreateTemplate([FromBody] CreatePageTemplateRequestModel request, CancellationToken ct)
            {
                // The request model is sent as it is, without a command around it. For this to
                // compile, CreatePageTemplateRequestModel must itself be a MediatR request whose
                // response is CreatePageTemplateResponseModel.
                CreatePageTemplateResponseModel result = await _mediator.Send(request, ct);
                
                return Json(result);
            }
        }

        /// <summary>
        /// Manages application keys under their own absolute route prefix.
        /// </summary>
        [RoutePrefix("api/account/applications")]
        [Authorize]
        public class AppKeysController : ApiController
        {
            private readonly IMediator _mediator;

            public AppKeysController(IMediator mediator)
            {
                _mediator = mediator;
            }

            /// <summary>
            /// Despite the singular name, the documented response is an array of keys for the
            /// current user.
            /// </summary>
            [HttpGet, Route, SwaggerResponse(HttpStatusCode.OK, "Returns a list of application keys for the current user", typeof(ApplicationKeyModel[]))]
            public async Task<IHttpActionResult> GetKey(CancellationToken ct)
            {
                var cmd = new GetApplicationKeysCommand();

                var result = await _mediator.Send(cmd, ct);

                return Json(result);
            }

            [HttpDelete, Route("{applicationId}"), SwaggerResponse(HttpStatusCode.NoContent, "Removes a key from a users collection")]
            public async Task<IHttpActionResult> DeleteKey(string applicationId, CancellationToken ct)
            {
                var cmd = new DeleteApplicationKeyCommand(applicationId);

                // A key that is missing or not the caller's throws, and the exception filter answers
                // a bare 500 without the error details.
                await _mediator.Send(cmd, ct);

                return StatusCode(HttpStatusCode.NoContent);
            }

            /// <summary>
            /// The body is bound by [FromBody], and the whole request model is wrapped in
            /// CreateApplicationKeyCommand without checks here.
            /// </summary>
            [HttpPost, Route, SwaggerResponse(HttpStatusCode.Created, "Creates a key with the provided details", typeof(ApplicationKeyModel))]
            public async Task<IHttpActionResult> AddKey([FromBody] PostCreateApplicationRequestModel request)
            {
                var cmd = new CreateApplicationKeyCommand(request);

                // No cancellation token is passed here, unlike in the other actions, so the
                // handler gets no cancellation signal from the request.
                var result = await _mediator.Send(cmd);

                return Json(result);
            }
        }
    }
}
