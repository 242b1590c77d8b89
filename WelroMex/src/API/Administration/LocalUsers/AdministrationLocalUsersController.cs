/*
 * Administrator-only endpoints under "administration/localusers" that list, create, update and
 * delete local users through mediator requests. Create and update catch any exception from their
 * handler and turn its message into a 400 response, so their failures reach the client as a bad
 * request with a message. List and delete catch nothing.
 */
using PriraTor.WebApps.Administration.Infrastructure.Models;
using Swashbuckle.Swagger.Annotations;
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using WelroMex.API.Administration.LocalUsers.Requests;
using MediatR;
using Serilog;
using Serilog.Core;

namespace WelroMex.API.Administration.LocalUsers
{
    [Authorize(Roles = "http://ewa.prirator.com.au/security/roles/administrator")]
    [RoutePrefix("administration/localusers")]
    public class AdministrationLocalUsersController : ApiController
    {
        private readonly IMediator _mediator;
        private readonly ILogger _logger = Log.ForContext<AdministrationLocalUsersController>();

        public AdministrationLocalUsersController(IMediator mediator)
        {
            _mediator = mediator;
        }

        /// <summary>
        /// Returns the handler's user list unchanged inside a 200 response.
        /// </summary>
        [HttpGet]
        [Route("")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully listed users", typeof(System.Collections.Generic.List<PriraTor.WebApps.Administration.Infrastructure.Models.LocalUser>))]
        public async Task<IHttpActionResult> GetLocalUsers(CancellationToken cancellationToken = new CancellationToken())
        {
            var result = await _mediator.Send(new GetLocalUsersRequest(),
                cancellationToken);
            return Ok(result);
        }

        /// <summary>
        /// Any exception becomes a 400 carrying only e.Message, including one raised by
        /// cancellation; the exception type and stack trace are not sent.
        /// </summary>
        [HttpPost]
        [Route("")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully created user", typeof(PriraTor.WebApps.Administration.Infrastructure.Models.LocalUser))]
        public async Task<IHttpActionResult> CreateLocalUser(LocalUser localUser, CancellationToken cancellationToken = new CancellationToken())
        {
            try
            {
                var result = await _mediator.Send(new CreateLocalUserRequest(localUser),
                    cancellationToken);
                return Ok(result);
            }
            catch (Exception e)
            {
                return BadRequest(e.Message);
            }

        }

        /// <summary>
        /// The body user and the route username are passed to the request as separate arguments.
        /// Handler errors become a 400, as in create.
        /// </summary>
        [HttpPut]
        [Route("{username}")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully updated user", typeof(LocalUser))]
        public async Task<IHttpActionResult> UpdateLocalUser(LocalUser localUser, string username, CancellationToken cancellationToken = new CancellationToken())
        {
            try
            {
                var result = await _mediator.Send(new UpdateLocalUserRequest(localUser, username, ""),
                    cancellationToken);
                return Ok(result);
            }
            catch (Exception e)
            {
                return BadRequest(e.Message);
            }
        }

        /// <summary>
        /// Returns 204 with no body once the handler finishes. Unlike create and update, a handler
        /// exception is not caught here and reaches the Web API pipeline.
        /// </summary>
        [HttpDelete]
        [Route("{username}")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully delete user", typeof(string))]
        public async Task<IHttpActionResult> DeleteLocalUser(string username, CancellationToken cancellationToken = new CancellationToken())
        {
            await _mediator.Send(new DeleteLocalUserRequest(username),
                cancellationToken);
            return StatusCode(HttpStatusCode.NoContent);
        }

    }
}
