/*
 * Exposes one administrator-only POST endpoint that searches users and roles. The body's query
 * model is wrapped in a QueryAuthorizationQuery and sent through the mediator, and the resulting
 * sequence of entries is returned with 200.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using WelroMex.API.Administration.Permissions.Models;
using WelroMex.API.Administration.Permissions.Queries;
using WelroMex.WebAPI.Filters.Exception;
using MediatR;
using Swashbuckle.Swagger.Annotations;

namespace WelroMex.API.Administration.Permissions.Controllers
{
    [NotImplementedExceptionFilter]
    [Authorize(Roles = "http://ewa.prirator.com.au/security/roles/administrator")]
    [RoutePrefix("api/administration/permissions")]
    public class AuthorisationController : ApiController
    {
        private readonly IMediator _mediator;

        public AuthorisationController(IMediator mediator)
        {
            _mediator = mediator;
        }

        [Route("query")]
        [HttpPost]
        [SwaggerResponse(HttpStatusCode.OK, "Queries the user source",
            typeof(IEnumerable<AuthorizationEntryModel>))]
        public async Task<IHttpActionResult> QueryAuthorisation([FromBody] AuthorizationQueryModel model)
        {
            // The query model comes from the request body. If its Types is null, both users and
            // roles are searched.
            var result = await _mediator.Send(new QueryAuthorizationQuery(model));

            return Ok(result);
        }
    }
}
