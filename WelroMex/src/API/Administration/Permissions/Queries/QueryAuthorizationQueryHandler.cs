/*
 * Answers permission searches with one combined list of users and roles taken from the
 * authentication service. Each source is queried only when Types is null or contains its key,
 * "user" or "role", and only the first search term is used. Users are filtered by the service
 * through a UserSearchFilter. Groups are fetched in full and filtered here by a case-insensitive
 * substring match on their name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Authentication;
using WelroMex.API.Administration.Permissions.Models;
using MediatR;
using Serilog;

namespace WelroMex.API.Administration.Permissions.Queries
{
    internal class QueryAuthorizationQueryHandler :
        IRequestHandler<QueryAuthorizationQuery, IEnumerable<AuthorizationEntryModel>>
    {
        private readonly IAuthenticationService _authorizationService;
        private readonly ILogger _logger = Log.ForContext<QueryAuthorizationQueryHandler>();

        public QueryAuthorizationQueryHandler(IAuthenticationService authorizationService)
        {
            _authorizationService = authorizationService;
        }

        public Task<IEnumerable<AuthorizationEntryModel>> Handle(
            QueryAuthorizationQuery request,
            CancellationToken cancellationToken)
        {
            // The Select and Union projections are deferred, so the entries are built when the
            // returned sequence is enumerated rather than inside Handle. Roles reuse the group's
            // Name as their Id.
            return Task.FromResult(
                getUsers(request).Select(user => new AuthorizationEntryModel
                    {
                        Id = user.Id,
                        Name = user.DisplayName,
                        Type = "user"
                    })
                    .Union(getGroups(request).Select(group => new AuthorizationEntryModel
                    {
                        Id = group.Name,
                        Name = group.Name,
                        Type = "role"
                    }))
            );
        }

        private IEnumerable<UserSummary> getUsers(QueryAuthorizationQuery request)
        {
            // A null Types means no restriction. With Types ["role"], for example, the user search
            // is skipped and an empty sequence is returned instead.
            if (request.Model.Types == null || request.Model.Types.Contains("user"))
            {
                _logger.Debug("Querying users using {@terms}", request.Model.Terms);

                return _authorizationService.GetUsers(new UserSearchFilter
                {
                    Term = request.Model.Terms?.FirstOrDefault()?.Term
                });
            }

            return Enumerable.Empty<UserSummary>();
        }

        private IEnumerable<GroupSummary> getGroups(QueryAuthorizationQuery request)
        {
            if (request.Model.Types == null || request.Model.Types.Contains("role"))
            {
                _logger.Debug("Querying groups using {@terms}", request.Model.Terms);

                // When there is no term, the comparison text falls back to the empty string, which
                // any name contains, so every group matches. A term "ADM" lowers to "adm" and
                // matches a group named "Administrators".
                return _authorizationService.GetGroups()
                    .Where(
                        summary => summary.Name.ToLower()
                            .Contains(request.Model.Terms?.FirstOrDefault()?.Term?.ToLower() ?? "")
                    );
            }

            return Enumerable.Empty<GroupSummary>();
        }
    }
}
