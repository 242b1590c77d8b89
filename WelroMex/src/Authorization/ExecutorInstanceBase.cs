/*
 * Lets permission executor instances share one base that can filter a list of user summaries
 * against a permission list. It checks each user's stored id, email and roles rather than a live
 * principal. The filter is lazy: it yields users as the caller enumerates and walks the
 * permissions again for every user.
 */
using System.Collections.Generic;
using System.Security.Principal;
using PriraTor.WebApps.Authentication;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Agents;

namespace WelroMex.Authorization
{
	using System.Linq;

	internal abstract class ExecutorInstanceBase : IPermissionExecutorInstance
	{
		public abstract bool Authorize(IPrincipal principal, string resource, string operation);
	    public abstract IEnumerable<UserSummary> Authorized(string resource, string operation);

	    /// <summary>
	    /// Each user is yielded at most once, on the first permission that admits them. A
	    /// permission with Grant false admits nobody, and it does not stop a later granting
	    /// permission from admitting that user.
	    /// </summary>
	    protected IEnumerable<UserSummary> FilterAuthorized(IEnumerable<UserSummary> users, IEnumerable<IPermission> permissions)
	    {
		    foreach (var user in users)
		    {
			    foreach (var permission in permissions)
			    {
				    bool authorized = false;
				    switch (permission.Agent)
				    {
					    // authenticated
					    case AuthenticatedAgent _:
						    // Authenticated and global permissions admit every listed user
						    // when they grant.
						    authorized = permission.Grant;
						    break;
					    // claims
					    case ClaimsAgent _:
						    // A user summary carries no claims, so claim permissions are skipped.
						    continue;
					    // global
					    case GlobalAgent _:
						    authorized = permission.Grant;
						    break;
					    // role
					    case RoleAgent role:
						    authorized = user.Roles.Contains(role.RoleId) && permission.Grant;
						    break;
					    // user
					    case UserAgent agent:
						    // The id or the email must equal the agent's user id exactly,
						    // including case.
						    authorized = (user.Id == agent.UserId || user.Email == agent.UserId) && permission.Grant;
						    break;
				    }

				    if (authorized)
				    {
					    yield return user;
					    break;
				    }
			    }
		    }

	    }
		
		/// <summary>
		/// Two summaries count as the same user when their ids match; all other fields are ignored.
		/// </summary>
		public class UserEqualityComparer : IEqualityComparer<UserSummary>
		{
			public bool Equals(UserSummary x, UserSummary y)
			{
				return x.Id == y.Id;
			}

			public int GetHashCode(UserSummary obj)
			{
				return obj.Id.GetHashCode();
			}
		}
	}
}
