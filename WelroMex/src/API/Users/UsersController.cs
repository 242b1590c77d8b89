using System.Net;
using System.Threading.Tasks;
using WelroMex.API.Users.Handlers;
using WelroMex.API.Users.Models;
using MediatR;
using Swashbuckle.Swagger.Annotations;
using System.Web.Http;

namespace WelroMex.API.Users
{
    /// <summary>
    /// Only callers in the administrator role named in the Authorize attribute can use this
    /// controller.
    /// </summary>
    [RoutePrefix("api/users")]
    [Authorize(Roles = "http://ewa.prirator.com.au/security/roles/administrator")]
    public class UsersController : ApiController
    {
        private readonly IMediator _mediator;

        public UsersController(IMediator mediator)
        {
            _mediator = mediator;
        }

        /// <summary>
        /// Search the users entries of a directory service.
        /// </summary>
        /// <param name="request">
        /// An object containing the users can contain. All properties are optional.
        /// </param>
        [HttpPost, Route("search")]
        [SwaggerResponse(HttpStatusCode.OK, "Search executed, and results found", typeof(UserSearchResponseModel))]
        public async Task<IHttpActionResult> SearchUsers([FromBody] UserSearchRequestModel request)
        {
            // The body may omit any filter. How empty filters are treated is up to the
            // authentication service.
            var response = await _mediator.Send(new ExecuteUserSearch.Query(request));
            return Ok(response);
        }
    }
}
