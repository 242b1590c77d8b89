/*
 * Decides who may create form pages. The outer executor claims create requests on form page
 * resources and builds a fresh instance for each use. The instance tests a principal against a
 * fixed rule that grants the administrator role, independent of stored permissions. The same fixed
 * rule drives the listing of authorized users, where each granting permission is expanded into
 * users through the authentication service.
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
    internal class FormsPageManagePermissionExecutor : AbstractPermissionExecutor<FormsPageManagePermissionExecutor.Instance>
    {
        private readonly Func<Instance> _instanceFactory;

        public FormsPageManagePermissionExecutor(Func<Instance> instanceFactory)
        {
            _instanceFactory         = instanceFactory;
        }

        public override bool Handles(string resource, string operation)
        {
            // Only the create operation is claimed, so a form page resource asked about with the
            // view operation is not handled here.
            return isResource(resource) && operation == "http://webapps.prirator.com/authorization/operations/forms/page#create";
        }

        private static bool isResource(string resource)
        {
            return Instance.GetPageId(resource) != null;
        }

        protected override Instance createInstance()
        {
            // The factory supplies a new Instance on every call, so the instance's dependencies
            // are obtained per authorization rather than held by the executor.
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
                // The guard passes for the view operation or for any resource from which a page id
                // is read; otherwise the request is denied before any permission is checked.
                if (!guard(resource, operation))
                {
                    return false;
                }

                // Permission testing needs claims, so principals of any other type are denied.
                var claimsPrincipal = principal as ClaimsPrincipal;
                if (claimsPrincipal == null)
                {
                    return false;
                }

                var permissions = pagePermissions(resource, operation);

                // A pessimistic pass alone is not enough: authorized must show that some permission
                // matched this principal.
                if (PermissionTester.Test(claimsPrincipal, permissions, out var authorized, TestOptimism.Pessimistic))
                {
                    return authorized;
                }

                // If the tester reaches no decision, the request is denied.
                return false;
            }

            public override System.Collections.Generic.IEnumerable<UserSummary> Authorized(string resource, string operation)
            {
                return GetAuthorized(pagePermissions(resource, operation));
            }

            private System.Collections.Generic.IEnumerable<UserSummary> GetAuthorized(System.Collections.Generic.IEnumerable<IPermission> permissions)
            {
                // Only granting permissions name users. Authenticated and global agents expand to
                // everyone through an empty filter, role and user agents expand to their lookups,
                // and other agents expand to nobody. Duplicates are removed, and ToList runs every
                // lookup immediately.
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
                // The rule is built for whatever resource and operation are asked about, so every
                // create request on every page resolves to the administrator role alone.
                return new[]
                {
                    Permission.Create(
                        new RoleAgent("http://ewa.prirator.com.au/security/roles/administrator"),
                        resource,
                        operation,
                        true)
                };
            }

            private bool guard(string resource, string operation)
            {
                return operation == "http://webapps.prirator.com/authorization/operations/forms/page#view" ||
                       GetPageId(resource) != null;
            }

            protected internal static string GetPageId(string resource)
            {
                // The pattern is not anchored at the start but is anchored at the end, so
                // everything after the '#' becomes the page id. For example, a resource ending in
                // '/resource/forms/page#12' yields '12'. Regex.Match throws on a null resource.
                var      match   = Regex.Match(resource, @"http:\/\/webapps\.prirator\.com\/resource\/forms\/page#(.+)$");
                return match.Groups.Count == 2 ? match.Groups[1].Value : null;
            }
        }
    }
}
