/*
 * Converts between the administration API's upload-page model (UploadsPage with nested Settings,
 * Fields and Permissions) and the FUAPage model, in both directions, as an AutoMapper profile.
 * Going to FUAPage, members and permissions are mapped first and then the nested Settings are
 * written onto the same FUAPage instance. Coming back, the page's flat setting properties are
 * gathered into a Settings object and its fields are wrapped in FindFieldConverterDecorator. Field
 * conversions go to a separate static mapper, and permissions are flattened between two typed
 * lists (groups, users) and one list of principals tagged "role" or "user".
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using AutoMapper;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Upload;
using WelroMex.API.Administration.Pages.Uploads.Models;
using WelroMex.API.Administration.Shared.Fields.Converters;
using WelroMex.API.Administration.Shared.Fields.Models;
using WelroMex.API.Administration.Shared.Permissions.Models;
using Serilog;
using AuthorizationEntryModel = WelroMex.API.Administration.Permissions.Models.AuthorizationEntryModel;
using Field = PriraTor.WebApps.Administration.Fields.Field;
using Permission = WelroMex.API.Administration.Shared.Permissions.Models.Permission;

namespace WelroMex.API.Administration.Pages.Uploads.Requests
{
    /// <summary>
    /// The constructor registers the page maps and then calls the three helpers; AutoMapper
    /// resolves maps only when the configuration is built, so these registrations can be in any
    /// order.
    /// </summary>
    internal class AdministrationUploadsPageProfile : Profile
    {
        /// <summary>
        /// Built once per process from FieldModelProfile alone and shared by every instance. The
        /// field maps below convert through it, not through the outer mapper, because the outer
        /// mapper would send the same Field types back into these ConvertUsing rules.
        /// </summary>
        private static readonly IMapper FieldMapper = new MapperConfiguration(expression =>
                                                                              {
                                                                                  expression
                                                                                      .AddProfile<
                                                                                          FieldModelProfile>();
                                                                              })
                                                      .CreateMapper();

        private readonly ILogger _logger = Serilog.Log.ForContext<AdministrationUploadsPageProfile>();

        public AdministrationUploadsPageProfile()
        {
            // MemberList.Source makes configuration validation check that each UploadsPage member
            // is consumed, not each FUAPage member filled.
            CreateMap<UploadsPage, FUAPage>(MemberList.Source)
                .ForMember(page => page.Permissions,
                           cfg =>
                           {
                               cfg.MapFrom(page => page.Permissions);
                           })
                .AfterMap((page, bcgPage, ctx) =>
                          {
                              // Runs after the member maps and maps Settings into the existing
                              // FUAPage rather than a new object, so the setting values are added
                              // to the page already built; it uses the Settings-to-FUAPage map
                              // registered in mapSettings.
                              ctx.Mapper.Map(page.Settings, bcgPage);
                          });

            // MemberList.Destination makes validation require a source for every UploadsPage
            // member, so a new member added to UploadsPage needs a rule here.
            CreateMap<FUAPage, UploadsPage>(MemberList.Destination)
                .ForMember(model => model.Fields,
                           cfg =>
                           {
                               // The page's fields are wrapped in the decorator before AutoMapper
                               // assigns or maps the result onto Fields.
                               cfg.MapFrom(page => new FindFieldConverterDecorator(page.Fields));
                           })
                .ForMember(model => model.Settings,
                           cfg => { cfg.MapFrom(page => page); });

            mapSettings();

            mapFields();

            mapPermissions();
        }

        private void mapSettings()
        {
            // Each setting is copied from the FUAPage property of the same name; with
            // MemberList.Destination, a Settings property added without a rule here fails
            // configuration validation.
            CreateMap<FUAPage, Settings>(MemberList.Destination)
                .ForMember(setting => setting.AuditLogFilePath,
                           cfg => { cfg.MapFrom(page => page.AuditLogFilePath); })
                .ForMember(setting => setting.CompletedDirectory,
                           cfg =>
                           {
                               cfg.MapFrom(page => page.CompletedDirectory);
                           })
                .ForMember(setting => setting.KeepFileNameOnOutput,
                           cfg =>
                           {
                               cfg.MapFrom(page => page.KeepFileNameOnOutput);
                           })
                .ForMember(setting => setting.RestrictFileCount,
                           cfg =>
                           {
                               cfg.MapFrom(page => page.RestrictFileCount);
                           })
                .ForMember(setting => setting.RestrictFileCountAmount,
                           cfg =>
                           {
                               cfg.MapFrom(page => page.RestrictFileCountAmount);
                           })
                .ForMember(setting => setting.RestrictFileSize,
                           cfg =>
                           {
                               cfg.MapFrom(page => page.RestrictFileSize);
                           })
                .ForMember(setting => setting.RestrictFileSizeAmount,
                           cfg =>
                           {
                               cfg.MapFrom(page => page.RestrictFileSizeAmount);
                           })
                .ForMember(setting => setting.RestrictFileTypes,
                           cfg =>
                           {
                               cfg.MapFrom(page => page.RestrictFileTypes);
                           })
                .ForMember(setting => setting.RestrictFileTypesRegex,
                           cfg =>
                           {
                               cfg.MapFrom(page => page.RestrictFileTypesRegex);
                           })
                .ForMember(setting => setting.SessionsDirectory,
                           cfg => { cfg.MapFrom(page => page.SessionsDirectory); });

            // Reverse of the map above, used by the AfterMap in the constructor; MemberList.Source
            // means a Settings property left without a rule here fails validation.
            CreateMap<Settings, FUAPage>(MemberList.Source)
                .ForMember(page => page.AuditLogFilePath,
                           cfg =>
                           {
                               cfg.MapFrom(settings => settings.AuditLogFilePath);
                           })
                .ForMember(page => page.CompletedDirectory,
                           cfg =>
                           {
                               cfg.MapFrom(settings => settings.CompletedDirectory);
                           })
                .ForMember(page => page.KeepFileNameOnOutput,
                           cfg =>
                           {
                               cfg.MapFrom(settings => settings.KeepFileNameOnOutput);
                           })
                .ForMember(page => page.RestrictFileCount,
                           cfg =>
                           {
                               cfg.MapFrom(settings => settings.RestrictFileCount);
                           })
                .ForMember(page => page.RestrictFileCountAmount,
                           cfg =>
                           {
                               cfg.MapFrom(settings => settings.RestrictFileCountAmount);
                           })
                .ForMember(page => page.RestrictFileSize,
                           cfg =>
                           {
                               cfg.MapFrom(settings => settings.RestrictFileSize);
                           })
                .ForMember(page => page.RestrictFileSizeAmount,
                           cfg =>
                           {
                               cfg.MapFrom(settings => settings.RestrictFileSizeAmount);
                           })
                .ForMember(page => page.RestrictFileTypes,
                           cfg =>
                           {
                               cfg.MapFrom(settings => settings.RestrictFileTypes);
                           })
                .ForMember(page => page.RestrictFileTypesRegex,
                           cfg =>
                           {
                               cfg.MapFrom(settings => settings.RestrictFileTypesRegex);
                           })
                .ForMember(page => page.SessionsDirectory,
                           cfg =>
                           {
                               cfg.MapFrom(settings => settings.SessionsDirectory);
                           });
        }

        private void mapFields()
        {
            // Both field directions delegate the whole conversion to FieldMapper, so
            // FieldModelProfile alone decides how a field's members are mapped.
            CreateMap<Field, WelroMex.API.Administration.Shared.Fields.Models.Field>().ConvertUsing(field => FieldMapper.Map<WelroMex.API.Administration.Shared.Fields.Models.Field>(field));
            CreateMap<WelroMex.API.Administration.Shared.Fields.Models.Field, Field>().ConvertUsing(field => FieldMapper.Map<Field>(field));
        }

        private void mapPermissions()
        {
            // The second lambda argument is the existing destination, when AutoMapper has one.
            CreateMap<PermissionModel, Uploads.Models.Permissions>().ConvertUsing((permissions, model) =>
            {
                // Reuses the destination object if one was given, so mapping onto an existing
                // Permissions keeps its identity; only Users is replaced.
                model = model ?? new Uploads.Models.Permissions();

                // Groups come first, then users, in one array. Grant is true for any level except
                // None, and the group or user name fills both Id and Name. For example, a group
                // "G1" at Owner and a user "u1" at None give [{Grant true, role G1}, {Grant false,
                // user u1}].
                model.Users = permissions.AllowedGroups.Select(groups => new Permission
                                                               {
                                                                   Grant = groups.Permission != PermissionLevel.None,
                                                                   Principal = new AuthorizationEntryModel
                                                                               {
                                                                                   Type = "role",
                                                                                   Id = groups.GroupName,
                                                                                   Name = groups.GroupName,
                                                                               },
                                                               })
                                         .Concat(permissions.AllowedUsers.Select(users => new Permission
                                                                                 {
                                                                                     Grant = users.Permission !=
                                                                                             PermissionLevel.None,
                                                                                     Principal = new
                                                                                         AuthorizationEntryModel
                                                                                         {
                                                                                             Type = "user",
                                                                                             Id = users.UserName,
                                                                                             Name = users.UserName,
                                                                                         },
                                                                                 })).ToArray();

                // The returned object is the reused or new destination whose Users now holds the
                // combined array.
                return model;
            });

            // Inverse of the converter above, splitting the combined list back into typed user and
            // group lists.
            CreateMap<Uploads.Models.Permissions, PermissionModel>().ConvertUsing((model, permissions) =>
            {
                // As above, an existing PermissionModel is filled in place; only AllowedUsers and
                // AllowedGroups are overwritten.
                permissions = permissions ?? new PermissionModel();

                // Only principals typed exactly "user" are kept, so an entry of any other type, or
                // differing in case, is dropped. Grant true becomes Owner, so a level other than
                // None or Owner read by the forward converter returns as Owner; the name is taken
                // from Id and Name is ignored.
                permissions.AllowedUsers = model.Users.Where(permission => permission.Principal.Type == "user")
                                                .Select(permission => new AllowedUsers
                                                                      {
                                                                          Permission = permission.Grant
                                                                                           ? PermissionLevel.Owner
                                                                                           : PermissionLevel.None,
                                                                          UserName = permission.Principal.Id,
                                                                      }).ToList();

                // Same rules for groups: only "role" entries, Grant mapped to Owner or None, and
                // GroupName taken from Id. An empty Users list gives two empty lists.
                permissions.AllowedGroups = model.Users.Where(permission => permission.Principal.Type == "role")
                                                 .Select(permission => new AllowedGroups
                                                                       {
                                                                           Permission = permission.Grant
                                                                                            ? PermissionLevel.Owner
                                                                                            : PermissionLevel.None,
                                                                           GroupName = permission.Principal.Id,
                                                                       }).ToList();


                // Both lists are new List instances built with ToList, so later changes to
                // model.Users do not reach them.
                return permissions;
            });
        }
    }
}
