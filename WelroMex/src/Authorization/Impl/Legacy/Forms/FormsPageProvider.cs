using System;
using System.Collections.Generic;
using System.Linq;
using PriraTor.WebApps.Administration.Infrastructure.Models;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Forms;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Agents;
using WelroMex.Authorization.Forms;

namespace WelroMex.Authorization.Impl.Legacy.Forms
{
	/// <summary>
	/// Turns the configured settings of an electronic form page into permission entries for the
	/// view, overview and create operations.
	/// </summary>
	internal class FormsPageProvider : ILegacyPermissionProvider
	{
		private const string PageViewOperation = "http://webapps.prirator.com/authorization/operations/forms/page#view";
		private const string PageOverviewOperation = "http://webapps.prirator.com/authorization/operations/forms/page#overview";
		private const string PageCreateOperation = "http://webapps.prirator.com/authorization/operations/forms/page#create";
		private const string AdministratorRole = "http://ewa.prirator.com.au/security/roles/administrator";

		private readonly Lazy<SettingsModel> _settingsModel;

		public FormsPageProvider(Lazy<SettingsModel> settingsModel)
		{
			_settingsModel = settingsModel;
		}

		/// <summary>
		/// A resource belongs to this provider only when the forms page executor can extract a page
		/// id from it.
		/// </summary>
		public bool ProvidesForResource(string resource)
		{
			return pageId(resource) != null;
		}

		public IEnumerable<Permission> Get(string resource)
		{
			string id = pageId(resource);

			// Pages are looked up lazily from settings. An unknown id yields no permissions at
			// all, not a denial.
			DFAPage page = _settingsModel.Value.AppPages.OfType<DFAPage>().FirstOrDefault(p => p.Id == id);

			if (page == null)
			{
				return Enumerable.Empty<Permission>();
			}

			// The disabled check comes first, so a disabled page gets only the global deny. No
			// manager or admin grants are added.
			if (!page.Enabled)
			{
				// globally deny viewing the page - it's disabled
				return new[]
				       {
					       Permission.Create(new GlobalAgent(), resource, PageViewOperation, false)
				       };
			}

			// A public page still needs its manager and admin entries, because the global grant
			// covers only viewing.
			if (!page.RequiresAuthentication)
			{
				// globally allow viewing the page
				// plus apply manager permissions and admin permissions
				return
					new[]
					{
						Permission.Create(new GlobalAgent(), resource, PageViewOperation, true)
					}
					.Concat(getManagerPermissions(page, resource))
					.Concat(getAdminPermissions(resource));
			}

			// Only denials and plain grants count as explicit. Manager entries are left out, so a
			// page with managers alone still falls back to the defaults.
			var permissions = getDeniedPermissions(page, resource).Concat(getUserPermissions(page, resource)).ToList();
			if (!permissions.Any())
			{
				/* no 'explicit' permissions are found */
				/* so apply the defaults */
				permissions = getDefaultPermissions(page, resource).ToList();
			}

			// Admin and manager grants are appended in every authenticated case, whether explicit
			// or default permissions were used.
			return permissions.Concat(getAdminPermissions(resource)).Concat(getManagerPermissions(page, resource));
		}

		/// <summary>
		/// The fallback lets any authenticated user view the page. The page argument is not used.
		/// </summary>
		private static IEnumerable<Permission> getDefaultPermissions(DFAPage page, string resource)
		{
			// users and roles - the defaults
			return new[]
			       {
				       Permission.Create(new AuthenticatedAgent(null), resource, PageViewOperation, true)
			       };
		}

		/// <summary>
		/// Entries at the Quarantine level (a denied user or manager) become view denials for that user or group. The comment
		/// below says these override everything else.
		/// </summary>
		private IEnumerable<Permission> getDeniedPermissions(IAppPage page, string resource)
		{
			// this is where permission.Grant == false
			// and overrides everything else

			var deniedUsers = page
				.Permissions
				.AllowedUsers
				.Where(u => u.Permission == PermissionLevel.Quarantine)
				.Select(p => Permission.Create(new UserAgent(p.UserName), resource, PageViewOperation, false));

			var deniedRoles = page
				.Permissions
				.AllowedGroups
				.Where(u => u.Permission == PermissionLevel.Quarantine)
				.Select(p => Permission.Create(new RoleAgent(p.GroupName), resource, PageViewOperation, false));

			return deniedUsers.Concat(deniedRoles);
		}

		/// <summary>
		/// The FormEdit level (a granted user) grants view only. The list is materialised so the Any() check in Get
		/// does not enumerate the query twice.
		/// </summary>
		private IEnumerable<Permission> getUserPermissions(DFAPage page, string resource)
		{
			var users = page
				.Permissions
				.AllowedUsers
				.Where(u => u.Permission == PermissionLevel.FormEdit)
				.Select(p => new []
				             {
					             Permission.Create(new UserAgent(p.UserName), resource, PageViewOperation, true)
				             })
				.SelectMany(m => m);

			var roles = page
				.Permissions
				.AllowedGroups
				.Where(u => u.Permission == PermissionLevel.FormEdit)
				.Select(p => new []
				             {
					             Permission.Create(new RoleAgent(p.GroupName), resource, PageViewOperation, true)
				             })
				.SelectMany(m => m);

			return users.Concat(roles).ToList();
		}

		/// <summary>
		/// The Template level (a granted manager) grants view, overview and create to each listed user or group.
		/// </summary>
		private IEnumerable<Permission> getManagerPermissions(DFAPage page, string resource)
		{
			var users = page
				.Permissions
				.AllowedUsers
				.Where(u => u.Permission == PermissionLevel.Template)
				.Select(p => new []
				             {
					             Permission.Create(new UserAgent(p.UserName), resource, PageViewOperation, true),
					             Permission.Create(new UserAgent(p.UserName), resource, PageOverviewOperation, true),
					             Permission.Create(new UserAgent(p.UserName), resource, PageCreateOperation, true)
				             })
				.SelectMany(m => m);

			var roles = page
				.Permissions
				.AllowedGroups
				.Where(u => u.Permission == PermissionLevel.Template)
				.Select(p => new []
				             {
					             Permission.Create(new RoleAgent(p.GroupName), resource, PageViewOperation, true),
					             Permission.Create(new RoleAgent(p.GroupName), resource, PageOverviewOperation, true),
					             Permission.Create(new RoleAgent(p.GroupName), resource, PageCreateOperation, true)
				             })
				.SelectMany(m => m);

			return users.Concat(roles);
		}

		/// <summary>
		/// The administrator role always receives all three operations for the resource.
		/// </summary>
		private IEnumerable<Permission> getAdminPermissions(string resource)
		{
			return
				new[]
				{
					Permission.Create(new RoleAgent(AdministratorRole), resource,
					                  PageViewOperation, true),
					Permission.Create(new RoleAgent(AdministratorRole), resource,
					                  PageOverviewOperation, true),
					Permission.Create(new RoleAgent(AdministratorRole), resource,
					                  PageCreateOperation, true)
				};
		}

		private static string pageId(string resource)
		{
			return FormsPageViewPermissionExecutor.Instance.GetPageId(resource);
		}
	}
}
