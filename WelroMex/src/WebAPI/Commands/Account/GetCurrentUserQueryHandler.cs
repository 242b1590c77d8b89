/*
 * Builds a UserModel for the caller from the injected principal, reading identity fields and
 * claims, and returns it as an already-completed task after logging it at Verbose level. Id and
 * Name fall back to Identity.Name when the identity helpers return null. Email and Groups stay
 * null when the principal is not a ClaimsPrincipal. Each role claim value is swapped for its
 * EwaRoles.Map entry when one exists, and is otherwise kept as is.
 */
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity;
using WelroMex.WebAPI.Models.Account;
using MediatR;
using Serilog;

namespace WelroMex.WebAPI.Commands.Account {
  public class GetCurrentUserQueryHandler : IRequestHandler<GetCurrentUserQuery, UserModel> {
    readonly IPrincipal _user;
    readonly ILogger _logger;

    public GetCurrentUserQueryHandler(IPrincipal user, ILogger logger) {
      _user = user;
      _logger = logger;
    }

    public Task<UserModel> Handle(GetCurrentUserQuery message, CancellationToken cancellationToken) {
      var userModel = new UserModel {
        Id = _user.Identity.GetUserId() ?? _user.Identity.Name,
        Name = _user.Identity.GetUserName() ?? _user.Identity.Name,
        Email = (_user as ClaimsPrincipal)?.Claims.FirstOrDefault(c => c.Type == ClaimTypes.Email)?.Value,
        Groups = (_user as ClaimsPrincipal)?.Claims
          .Where(c => c.Type == "http://schemas.microsoft.com/ws/2008/06/identity/claims/role")
          .Select(c => EwaRoles.Map.ContainsKey(c.Value) ? EwaRoles.Map[c.Value] : c.Value)
          .ToArray(),
        Source = _user.Identity.AuthenticationType,
        Authenticated =_user.Identity.IsAuthenticated
      };

      _logger.Verbose("Mapping user to model. {userModel}", userModel);
      return Task.FromResult(userModel);
    }
  }
}
