/*
 * Handles a user search. The Query wraps the request model, and the Handler passes its four filter
 * values to the authentication service, then maps each returned user summary to the API model. The
 * work runs synchronously and the result is wrapped in a completed task.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Authentication;
using WelroMex.API.Users.Models;
using MediatR;

namespace WelroMex.API.Users.Handlers
{
    public class ExecuteUserSearch
    {
        public class Query : IRequest<UserSearchResponseModel>
        {
            public UserSearchRequestModel Model { get; }

            public Query(UserSearchRequestModel model)
            {
                Model = model;
            }
        }

        public class Handler : IRequestHandler<Query, UserSearchResponseModel>
        {
            private readonly IAuthenticationService _service;

            public Handler(IAuthenticationService service)
            {
                _service = service;
            }

            public Task<UserSearchResponseModel> Handle(Query request, CancellationToken cancellationToken)
            {
                var users = _service.GetUsers(new UserSearchFilter
                {
                    Id = request.Model.Id,
                    Role = request.Model.Role,
                    Term = request.Model.Term,
                    Email = request.Model.Email
                });

                // Display name becomes Name. Take(20) caps the response, so with 35 matches only
                // the first 20 in the order the service returns are kept.
                var mapped = users.Select(summary => new UserSummaryModel
                {
                    Id = summary.Id,
                    Name = summary.DisplayName,
                    Email = summary.Email,
                    Roles = summary.Roles
                }).Take(20);

                // ToArray runs the deferred Select and Take here, so the mapping happens once when
                // the response is built.
                return Task.FromResult(new UserSearchResponseModel
                {
                    Users = mapped.ToArray()
                });
            }
        }
    }
}
