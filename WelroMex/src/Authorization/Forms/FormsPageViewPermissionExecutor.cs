/*
 * Decides who may view form pages. The outer executor claims view requests on form page resources
 * and asks its factory for a fresh instance. The instance tests the principal pessimistically
 * against the permissions stored for that resource and operation. Listing authorized users reuses
 * the same stored permissions, expanding each granting one into users through the authentication
 * service.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Text.RegularExpressions;
using PriraTor.WebApps.Authentication;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Agents;
using WelroMex.Authentication;
using WelroMex.Authorization.Executors;
using WelroMex.Authorization.Testing;

namespace WelroMex.Authorization.Forms
{
    internal class FormsPageViewPermissionExecutor : AbstractPermissionExecutor<FormsPageViewPermissionExecutor.Instance>
    {
        private readonly Func<Instance> _instanceFactory;

        public FormsPageViewPermissionExecutor(Func<Instance> instanceFactory)
        {
            _instanceFactory         = instanceFactory;
        }

        public override bool Handles(string resource, string operation)
        {
            // A form page resource paired with any operation other than view is not handled here,
            // including the create operation on the same page.
            return isResource(resource) && operation == "http://webapps.prirator.com/authorization/operations/forms/page#view";
        }

        private static bool isResource(string resource)
        {
            return Instance.GetPageId(resource) != null;
        }

        protected override Instance createInstance()
        {
            return _instanceFactory();
        }

        public class Instance : ExecutorInstanceBase
        {
            private readonly IPermissionsRepository _permissionsRepository;
            private readonly IAuthenticationService _authService;

            public Instance(
                IPermissionsRepository permissionsRepository,
                IAuthenticationService authService)
            {
                _permissionsRepository = permissionsRepository;
                _authService           = authService;
            }

            public override bool Authorize(System.Security.Principal.IPrincipal principal, string resource, string operation)
            {
                // Any request that Handles accepts also passes this guard, since both conditions
                // are met by the view operation. The guard denies only non-view operations on
                // resources that yield no page id.
                if (!guard(resource, operation))
                {
                    return false;
                }

                var claimsPrincipal = principal as ClaimsPrincipal;
                if (claimsPrincipal == null)
                {
                    return false;
                }

                var permissions = pagePermissions(resource, operation);

                // When Test returns true, authorized carries the verdict; when it returns false,
                // the request is denied.
                if (PermissionTester.Test(claimsPrincipal, permissions, out var authorized, TestOptimism.Pessimistic))
                {
                    return authorized;
                }

                return false;
            }

            public override System.Collections.Generic.IEnumerable<UserSummary> Authorized(string resource, string operation)
            {
                return GetAuthorized(pagePermissions(resource, operation));
            }

            private System.Collections.Generic.IEnumerable<UserSummary> GetAuthorized(System.Collections.Generic.IEnumerable<IPermission> permissions)
            {
                // Deny entries are dropped before expansion, so a user denied by one stored
                // permission can still be listed through a role or global grant.
                var grant = permissions.Where(permission => permission.Grant);

                return grant.SelectMany(permission =>
                {
                    switch (permission.Agent)
                    {
                        case AuthenticatedAgent _:
                        case GlobalAgent _:
                            return _authService.GetUsers(new UserSearchFilter());
                        case RoleAgent a:
                            return _authService.GetUsers(new UserSearchFilter {Role = a.RoleId});
                        case UserAgent a:
                            return _authService.GetUsers(new UserSearchFilter {Id = a.UserId});
                    }

                    return Enumerable.Empty<UserSummary>();
                }).Distinct(new UserEqualityComparer()).ToList();
            }

            private System.Collections.Generic.IEnumerable<IPermission> pagePermissions(string resource, string operation)
            {
                // Only stored permissions whose operation string equals the requested one count,
                // and the query stays deferred until it is enumerated.
                return _permissionsRepository.ForResource(resource).Where(p => p.Operation == operation);
            }

            private bool guard(string resource, string operation)
            {
                return operation == "http://webapps.prirator.com/authorization/operations/forms/page#view" ||
                       GetPageId(resource) != null;
            }

            protected internal static string GetPageId(string resource)
            {
                // Captures the text after 'forms/page#' up to the end of the string; for example,
                // a resource ending in 'page#intro' yields 'intro'.
                var      match   = Regex.Match(resource, @"http:\/\/webapps\.prirator\.com\/resource\/forms\/page#(.+)$");
                return match.Groups.Count == 2 ? match.Groups[1].Value : null;
            }
        }
    }
}
