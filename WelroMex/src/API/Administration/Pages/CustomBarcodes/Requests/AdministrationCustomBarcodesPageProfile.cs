/*
 * Defines AutoMapper maps in both directions between the stored CBGPage, whose settings are flat
 * members, and the API CustomBarcodesPage, whose settings are a nested Settings object. Going out,
 * Settings is filled from the whole page. Coming in, the nested Settings is copied back onto the
 * same CBGPage after the main map. Permissions convert between the stored allowed-group and
 * allowed-user lists and one list of typed principals.
 */
using System.Linq;
using AutoMapper;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.CustomBarcode;
using WelroMex.API.Administration.Pages.CustomBarcodes.Models;
using WelroMex.API.Administration.Permissions.Models;
using Permission = WelroMex.API.Administration.Shared.Permissions.Models.Permission;

namespace WelroMex.API.Administration.Pages.CustomBarcodes.Requests
{
    /// <summary>
    /// Converts between the stored CBGPage and the CustomBarcodesPage of the administration API;
    /// the settings sit directly on the stored page.
    /// </summary>
    internal class AdministrationCustomBarcodesPageProfile : Profile
    {
        public AdministrationCustomBarcodesPageProfile()
        {
            CreateMap<CBGPage, CustomBarcodesPage>()
                .ForMember(model => model.Settings, cfg => cfg.MapFrom(page => page));
            CreateMap<CBGPage, Settings>();

            // MemberList.Source makes configuration validation require every source member to be
            // mapped. Settings has no counterpart on CBGPage, so it is excluded from validation
            // and handled in AfterMap.
            CreateMap<CustomBarcodesPage, CBGPage>(MemberList.Source)
                .ForMember(page => page.Permissions, cfg => cfg.MapFrom(model => model.Permissions))
                .ForSourceMember(model => model.Settings, cfg => cfg.DoNotValidate())
                .AfterMap((model, page, ctx) =>
                {
                    if (model.Settings != null)
                    {
                        // Maps into the existing page through the Settings-to-CBGPage map; when
                        // Settings is null, the page keeps whatever those members already held.
                        ctx.Mapper.Map(model.Settings, page);
                    }
                });
            CreateMap<Settings, CBGPage>(MemberList.Source);

            mapPermissions();
        }

        /// <summary>
        /// Groups come first and users after them in one Users array; any stored level other
        /// than None reads as granted, and a grant is stored as Read.
        /// </summary>
        private void mapPermissions()
        {
            CreateMap<PermissionModel, Models.Permissions>().ConvertUsing((permissions, model) =>
            {
                model = model ?? new Models.Permissions();
                // For example, group "Staff" at Read and user "u1" at None give [role Staff
                // granted, user u1 not granted]; Id and Name both take the stored name.
                model.Users = permissions.AllowedGroups
                    .Select(group => new Permission
                    {
                        Grant = group.Permission != PermissionLevel.None,
                        Principal = new AuthorizationEntryModel {Type = "role", Id = group.GroupName, Name = group.GroupName}
                    })
                    .Concat(permissions.AllowedUsers.Select(user => new Permission
                    {
                        Grant = user.Permission != PermissionLevel.None,
                        Principal = new AuthorizationEntryModel {Type = "user", Id = user.UserName, Name = user.UserName}
                    }))
                    .ToArray();
                return model;
            });

            CreateMap<Models.Permissions, PermissionModel>().ConvertUsing((model, permissions) =>
            {
                permissions = permissions ?? new PermissionModel();
                // Principal types are compared exactly, so entries of any type other than "user"
                // or "role", including "User", are dropped. The stored name comes from
                // Principal.Id, and Principal.Name is not used.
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
