/*
 * Decides whether a principal may view a quick-link page and lists the users that stored
 * permissions allow to view it. Handles accepts a resource matching the quick-link page pattern
 * only when the operation is the quick-link view operation. The work is then passed to an Instance
 * created by the injected factory. That instance filters the resource's stored permissions to the
 * requested operation. It then either checks them against the caller's claims or turns each grant
 * into the matching users.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Text.RegularExpressions;
using PriraTor.WebApps.Authentication;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Agents;
using WelroMex.Authorization.Executors;
using WelroMex.Authorization.Testing;



namespace WelroMex.Authorization.QuickLinks
{
	internal class QuickLinkPageViewPermissionExecutor : AbstractPermissionExecutor<QuickLinkPageViewPermissionExecutor.Instance>
	{
		private const string PageViewOperation = "http://webapps.prirator.com/authorization/operations/quickLinks/page#view";
		private const string IndexingPageViewOperation = "http://webapps.prirator.com/authorization/operations/indexing/page#view";

		private readonly Func<Instance> _instanceFactory;

		public QuickLinkPageViewPermissionExecutor(Func<Instance> instanceFactory)
		{
			_instanceFactory = instanceFactory;
		}

		public override bool Handles(string resource, string operation)
		{
			// A request needs both a quick-link page resource and the quick-link view operation;
			// the indexing view constant plays no part in this check.
			return isResource(resource) && operation == PageViewOperation;
		}


		private static bool isResource(string resource)
		{
			return Instance.GetPageId(resource) != null;
		}


		/// <summary>
		/// The instance comes from the injected factory on each call, which supplies its repository
		/// and authentication service.
		/// </summary>
		protected override Instance createInstance()
		{
			return _instanceFactory.Invoke();
		}



		public class Instance : ExecutorInstanceBase
		{
			private readonly IPermissionsRepository _permissionsRepository;
			private readonly IAuthenticationService _authService;

			public Instance(IPermissionsRepository permissionsRepository, IAuthenticationService authService)
			{
				_permissionsRepository = permissionsRepository;
				_authService = authService;
			}


			public override bool Authorize(
				IPrincipal principal,
				string resource,
				string operation)
			{
				if (!guard(resource, operation))
				{
					return false;
				}

				// Principals that are not claims-based, or are null, are denied without looking at
				// any permissions.
				var claimsPrincipal = principal as ClaimsPrincipal;
				if (claimsPrincipal == null)
				{
					return false;
				}

				var toTest = pagePermissions(resource, operation);


				bool authorized;
				// The Pessimistic option is passed to the tester; a false return from Test means
				// no decision, and that case ends in a refusal.
				if (PermissionTester.Test(claimsPrincipal, toTest, out authorized, TestOptimism.Pessimistic))
				{
					return authorized;
				}


				return false;
			}

			public override IEnumerable<UserSummary> Authorized(string resource, string operation)
			{
				return GetAuthorized(pagePermissions(resource, operation));
			}


			private IEnumerable<UserSummary> GetAuthorized(IEnumerable<IPermission> permissions)
			{
				// Only permissions with Grant set are expanded; a denial for a user or role does
				// not remove anyone from the result.
				var positive = permissions.Where(permission => permission.Grant);

				return 
					positive
					.SelectMany(permission => 
					{
						// Agent kinds map to searches: authenticated or global gives a search with
						// no criteria, a role agent searches by role id, a user agent by user id,
						// and unknown agents contribute nothing.
						switch (permission.Agent)
						{
							case AuthenticatedAgent _:
							case GlobalAgent _:
								return _authService.GetUsers(new UserSearchFilter());

							case RoleAgent roleAgent:
								return _authService.GetUsers(new UserSearchFilter() { Role = roleAgent.RoleId });

							case UserAgent userAgent:
								return _authService.GetUsers(new UserSearchFilter() { Id = userAgent.UserId});

							default:
								return Enumerable.Empty<UserSummary>();
						}
					})
					.Distinct(new UserEqualityComparer())
					.ToList();
			}



			private IEnumerable<IPermission> pagePermissions(string resource, string operation)
			{
				// The repository returns all permissions for the resource; the Operation
				// comparison keeps only those matching the requested operation.
				return _permissionsRepository.ForResource(resource).Where(p => p.Operation == operation);
			}


			private bool guard(string resource, string operation)
			{
				if (operation == IndexingPageViewOperation)
				{
					return true;
				}

				return GetPageId(resource) != null;
			}


			protected internal static string GetPageId(string resource)
			{
				// Captures the text after '#' in a quick-link page resource as the page id, so a
				// resource ending in page#home yields "home".
				var match = Regex.Match(resource, @"http:\/\/webapps\.prirator\.com\/resource\/quickLink\/page#(.+)$");
				if (match.Groups.Count == 2)
				{
					return match.Groups[1].Value;
				}

				return null;
			}
		}
	}
}
