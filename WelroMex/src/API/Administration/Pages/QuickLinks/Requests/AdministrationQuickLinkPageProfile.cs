/*
 * Defines the AutoMapper conversions between the API's quick-link page model and the stored
 * quick-link page type, in both directions. The page's Address travels inside a UrlQuickLink link
 * object, and permissions are flattened from separate group and user lists into one Users array,
 * then split back again by principal type.
 */
using AutoMapper;
using System.Linq;
using WelroMex.API.Administration.Pages.QuickLinks.Models;
using PriraTor.WebApps.Administration.Infrastructure.Models;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.QuickLinks;
using WelroMex.API.Administration.Permissions.Models;
using WelroMex.API.Administration.Shared.Permissions.Models;

namespace WelroMex.API.Administration.Pages.QuickLinks.Requests
{
    internal class AdministrationQuickLinkPageProfile: Profile
    {
        public AdministrationQuickLinkPageProfile()
        {
            // MemberList.Source makes configuration validation require every source member to be
            // mapped; Address is covered by the Link rule below.
            CreateMap<QuickLinkPage, QLAPage>(MemberList.Source)
                .ForMember(page => page.Link, expression =>
                {
                    expression.MapFrom(page => new UrlQuickLink {Target = page.Address});
                });

            CreateMap<QLAPage, QuickLinkPage>(MemberList.Destination)
                .ForMember(page => page.Address, expression =>
                {
                    // A link that is not a UrlQuickLink, or a null link, yields a null Address.
                    expression.MapFrom((page, _) => (page.Link as UrlQuickLink)?.Target);
                });

            mapPermissions();
        }

        private void mapPermissions()
        {
            // Groups come first, then users, each as a Permission whose Id and Name are both the
            // group or user name; any nonzero level counts as granted.
            CreateMap<PermissionModel, Models.Permissions>().ConvertUsing((permissions, model) =>
            {
                model = model ?? new Models.Permissions();
                model.Users = permissions.AllowedGroups
                    .Select(groups => new Permission
                    {
                        Grant = (uint)groups.Permission != 0,
                        Principal = new AuthorizationEntryModel
                        {
                            Type = "role",
                            Id = groups.GroupName,
                            Name = groups.GroupName
                        }
                    })
                    .Concat(permissions.AllowedUsers.Select(users => new Permission
                    {
                        Grant = (uint)users.Permission != 0,
                        Principal = new AuthorizationEntryModel
                        {
                            Type = "user",
                            Id = users.UserName,
                            Name = users.UserName
                        }
                    })).ToArray();
                return model;
            });

            // Only principals typed exactly "user" or "role" are kept, so any other type is
            // dropped. Grant maps back to Read or None, so any nonzero level other than Read comes
            // back as Read after a round trip, and the name is taken from Principal.Id, not Name.
            CreateMap<Models.Permissions, PermissionModel>().ConvertUsing((model, permissions) =>
            {
                permissions = permissions ?? new PermissionModel();
                permissions.AllowedUsers = model.Users
                    .Where(permission => permission.Principal.Type == "user")
                    .Select(permission => new AllowedUsers
                    {
                        Permission = permission.Grant ? PermissionLevel.Read : PermissionLevel.None,
                        UserName = permission.Principal.Id
                    })
                    .ToList();
                permissions.AllowedGroups = model.Users
                    .Where(permission => permission.Principal.Type == "role")
                    .Select(permission => new AllowedGroups
                    {
                        Permission = permission.Grant ? PermissionLevel.Read : PermissionLevel.None,
                        GroupName = permission.Principal.Id
                    })
                    .ToList();
                return permissions;
            });
        }
    }
}
