/*
 * Decides whether a claims principal is authorized by a permission list. Each permission whose
 * agent matches the principal casts a vote carrying its Grant flag, and permissions that don't
 * match are ignored. The votes are then combined according to the chosen optimism. The return
 * value says whether any vote was cast, and the verdict comes back through the out parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Agents;
using Serilog;

namespace WelroMex.Authorization.Testing
{
	using System.Collections;
	using global::PriraTor.WebApps.Util;

	internal class PermissionTester
	{
		public static bool Test(ClaimsPrincipal principal, IEnumerable<PriraTor.WebApps.Authorization.IPermission> permissions, out bool authorized, TestOptimism optimism = TestOptimism.Pessimistic)
		{
			authorized = false;
			var results = testAll(principal, permissions);
			// No permission matched, so the outcome is undecided and authorized stays false;
			// callers must read the return value to tell this apart from a denial.
			if (!results.Any())
				return false;

			authorized = resolvePermissions(optimism, results);

			return true;
		}

		private static List<bool> testAll(ClaimsPrincipal principal, IEnumerable<PriraTor.WebApps.Authorization.IPermission> permissions)
		{
			var logger = getLogger();

			var results = new List<bool>();
			foreach (PriraTor.WebApps.Authorization.IPermission permission in permissions)
			{
				logger.Verbose("Testing permission {@permission} against {user}", permission, principal.Identity.Name);
				var conclusive = test(principal, permission, out bool granted);

				if (conclusive)
				{
					logger.Verbose("Test conclusive. Result: {result}", granted);
					results.Add(granted);
				}
				else
					logger.Verbose("Test inconclusive");
			}

			return results;
		}

		private static ILogger getLogger()
		{
			return Log.ForContext<PermissionTester>();
		}

		/// <summary>
		/// With votes [true, false], optimistic returns true because one grant suffices, while
		/// pessimistic returns false because a single deny wins.
		/// </summary>
		private static bool resolvePermissions(TestOptimism optimism, List<bool> results)
		{
			if (optimism == TestOptimism.Optimistic)
				return results.Any(b => b);
			// Else pessimistic
			return results.All(b => b);
		}

		/// <summary>
		/// Returns whether the agent matches the principal; granted takes the permission's Grant
		/// flag for every known agent kind except a user agent with an empty id.
		/// </summary>
		private static bool test(ClaimsPrincipal principal, IPermission permission, out bool granted)
		{
			granted = false;

			switch (permission.Agent)
			{
				// authenticated
				case AuthenticatedAgent _: bool result = principal.Identity.IsAuthenticated;
					granted = permission.Grant;
					return result;
				// claims
				case ClaimsAgent claimsAgent: bool hasClaim = principal.Claims.Any(c => c.Type == claimsAgent.Type && c.Value == claimsAgent.Value);
					granted = permission.Grant;
					return hasClaim;
				// global
				case GlobalAgent _:
					granted = permission.Grant;
					return true;
				// role
				case RoleAgent agent: bool isInRole = principal.IsInRole(agent.RoleId);
					granted = permission.Grant;
					return isInRole;
				// user
				case UserAgent agent:
					if (string.IsNullOrEmpty(agent.UserId))
					{
						return false;
					}
					// The id must match exactly, while emails are compared after lowercasing both
					// sides. A principal without an email never matches by email.
					bool isSameUser = principal.GetUserId() == agent.UserId || principal.GetEmail()?.ToLowerInvariant() == agent.UserId.ToLowerInvariant();
					granted = permission.Grant;
					return isSameUser;
			}

			// Agent types not listed above are always inconclusive.
			granted = false;
			return false;
		}
	}
}
