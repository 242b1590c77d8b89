/*
 * Configures AutoMapper conversions between the client WebScannerPage model and the stored
 * WSAPage. Going to storage, members are mapped from the client page, and permissions pass through
 * the Permissions-to-PermissionModel converter. The nested Settings object is then copied onto the
 * same WSAPage by a second map. Going back, the client's Settings is built from the whole stored
 * page. Permissions convert between one flat list of entries tagged "role" or "user" and the
 * stored separate group and user lists.
 */
namespace WelroMex.API.Administration.Pages.WebScanner.Requests
{
    using System;
    using System.Linq;
    using AutoMapper;
    using Serilog;
    using Models;
    using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
    using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.WebScanner;
    using WelroMex.API.Administration.Permissions.Models;
    using WelroMex.API.Administration.Shared.Permissions.Models;

    using WebScannerPage = PriraTor.WebApps.Administration.Infrastructure.Models.Pages.WebScanner.WSAPage;
    using ClientPage = Models.WebScannerPage;

    internal class AdministrationWebScannerPageProfile : Profile
    {
        private readonly ILogger _logger = Log.ForContext<AdministrationWebScannerPageProfile>();

        public AdministrationWebScannerPageProfile()
        {
            // MemberList.Source makes configuration validation check the client page's members
            // rather than the stored page's. The scanner settings live as plain fields on the
            // stored page, so AfterMap maps page.Settings into the already-built wsaPage using the
            // Settings-to-WSAPage map, rather than creating a new object.
            CreateMap<ClientPage, WebScannerPage>(MemberList.Source).ForMember(page => page.Permissions, cfg => cfg.MapFrom(page => page.Permissions)).AfterMap((page, wsaPage, ctx) =>
            {
                ctx.Mapper.Map(page.Settings, wsaPage);
            });
            // Settings is filled from the whole stored page through the WSAPage-to-Settings map.
            CreateMap<WebScannerPage, ClientPage>().ForMember(model => model.Settings, cfg => cfg.MapFrom(page => page));

            // The page maps above call these nested maps only when mapping runs, so registering
            // them afterwards works.
            mapSettings();
            mapPermissions();
        }

        private void mapSettings()
        {
            CreateMap<WebScannerPage, Settings>()
                .ForMember(setting => setting.AuditLogFilePath, cfg => cfg.MapFrom(page => page.AuditLogFilePath))
                .ForMember(setting => setting.OpenTarget, cfg => cfg.MapFrom(page => page.OpenTarget))
                .ForMember(setting => setting.TargetPageId, cfg => cfg.MapFrom(page => page.TargetPageId))
                .ForMember(setting => setting.TempPath, cfg => cfg.MapFrom(page => page.TempPath));

            CreateMap<Settings, WebScannerPage>(MemberList.Source)
                .ForMember(page => page.AuditLogFilePath, cfg => cfg.MapFrom(setting => setting.AuditLogFilePath))
                .ForMember(page => page.OpenTarget, cfg => cfg.MapFrom(setting => setting.OpenTarget))
                .ForMember(page => page.TargetPageId, cfg => cfg.MapFrom(setting => setting.TargetPageId))
                .ForMember(page => page.TempPath, cfg => cfg.MapFrom(setting => setting.TempPath));
        }

        private void mapPermissions()
        {
            // Every group is listed before every user, and Id and Name both take the group or user
            // name. Any level other than Denied becomes Grant true. Example: groups [ops: Regular]
            // and users [u1: Denied] give [{Grant true, role ops}, {Grant false, user u1}].
            CreateMap<PermissionModel, Permissions>().ConvertUsing((permissions, model) =>
            {
                // Reuses the destination when one is passed, otherwise creates a new one.
                model = model ?? new Permissions();

                model.Users = permissions.AllowedGroups.Select(groups => new Permission
                {
                    Grant = groups.Permission != PermissionLevel.Denied,
                    Principal = new AuthorizationEntryModel
                    {
                        Type = "role",
                        Id = groups.GroupName,
                        Name = groups.GroupName
                    }
                }).Concat(permissions.AllowedUsers.Select(users => new Permission
                {
                    Grant = users.Permission != PermissionLevel.Denied,
                    Principal = new AuthorizationEntryModel
                    {
                        Type = "user",
                        Id = users.UserName,
                        Name = users.UserName
                    }
                })).ToArray();

                return model;
            });

            // Splits the flat list by Principal.Type, matching "user" and "role" exactly, so
            // entries with any other type are dropped. Only Principal.Id is kept; Name is ignored.
            // Grant true always becomes Regular, so a stored level other than Regular or Denied
            // comes back as Regular after a round trip. When a destination is supplied, its two
            // lists are replaced, not merged.
            CreateMap<Permissions, PermissionModel>().ConvertUsing((model, permissions) =>
                                                                                                 {
                                                                                                     permissions = permissions ?? new PermissionModel();

                                                                                                     permissions.AllowedUsers = model.Users.Where(permission => permission.Principal.Type == "user")
                                                                                                                                     .Select(permission => new AllowedUsers
                                                                                                                                     {
                                                                                                                                         Permission = permission.Grant
                                                                                                                                                      ? PermissionLevel.Regular
                                                                                                                                                      : PermissionLevel.Denied,
                                                                                                                                         UserName = permission.Principal.Id
                                                                                                                                     }).ToList();

                                                                                                     permissions.AllowedGroups = model.Users.Where(permission => permission.Principal.Type == "role")
                                                                                                                                      .Select(permission => new AllowedGroups
                                                                                                                                      {
                                                                                                                                          Permission = permission.Grant
                                                                                                                                                       ? PermissionLevel.Regular
                                                                                                                                                       : PermissionLevel.Denied,
                                                                                                                                          GroupName = permission.Principal.Id
                                                                                                                                      }).ToList();

                                                                                                     return permissions;
                                                                                                 });
        }
    }
}
