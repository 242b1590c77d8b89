/*
 * Converts barcode coversheet pages between the API model and the administration infrastructure's
 * stored model with AutoMapper, in both directions. Going to storage, the page's members and
 * permissions are mapped first, and its nested settings are then written onto the same stored
 * page. Coming back, the flat stored page is folded into a nested Settings object. Fields go
 * through a separate mapper, permissions become one list of principals, and generator sources and
 * barcode type names are translated between the two vocabularies.
 */
using System;
using System.IO.Abstractions;
using System.Linq;
using AutoMapper;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.BarcodeCoversheet;
using WelroMex.API.Administration.Pages.Barcodes.Models;
using WelroMex.API.Administration.Permissions.Models;
using WelroMex.API.Administration.Shared.Fields.Converters;
using WelroMex.API.Administration.Shared.Permissions.Models;
using Serilog;
using Infrastructure = PriraTor.WebApps.Administration.Infrastructure;
using PermissionModel = PriraTor.WebApps.Administration.Infrastructure.Models.Pages.PermissionModel;

namespace WelroMex.API.Administration.Pages.Barcodes.Requests
{
    internal class AdministrationBarcodePageProfile : Profile
    {
        private readonly ILogger _logger = Log.ForContext<AdministrationBarcodePageProfile>();

        /// <summary>
        /// Built once and shared by all instances of the profile. It holds only FieldModelProfile,
        /// so field conversion runs without the maps defined in this profile.
        /// </summary>
        private static readonly IMapper FieldMapper = new MapperConfiguration(expression =>
        {
            expression.AddProfile<FieldModelProfile>();
        }).CreateMapper();

        public AdministrationBarcodePageProfile()
        {
            // The nested Settings object is applied in AfterMap, which runs after member mapping.
            // It goes through the Settings-to-BCGPage map into the same stored page, so its values
            // are written last.
            CreateMap<BarcodesPage, BCGPage>(MemberList.Source)
                .ForMember(page => page.Permissions, cfg => cfg.MapFrom(page => page.Permissions))
                .AfterMap((page, bcgPage, ctx) => ctx.Mapper.Map(page.Settings, bcgPage));

            // Fields are wrapped in FindFieldConverterDecorator before mapping. Settings is built
            // from the whole stored page through the BCGPage-to-Settings map below.
            CreateMap<BCGPage, BarcodesPage>(MemberList.Destination)
                .ForMember(model => model.Fields, cfg => cfg.MapFrom(page => new FindFieldConverterDecorator(page.Fields)))
                .ForMember(model => model.Settings, cfg => cfg.MapFrom(page => page));

            mapSettings();
            mapFields();
            mapPermissions();
        }

        /// <summary>
        /// Rewrites two barcode type names into their stored form: "QRCode" becomes "QR" and
        /// "Code39" becomes "Code39Standard". Any other value, null included, passes through
        /// unchanged. Only the write direction calls this, so a page saved with "QRCode" reads back
        /// as "QR".
        /// </summary>
        private static string updateBarcode(string input)
        {
            switch (input)
            {
                case "QRCode":
                    return "QR";
                case "Code39":
                    return "Code39Standard";
                default:
                    return input;
            }
        }

        private void mapSettings()
        {
            // The stored and the exchanged generator sources are matched by meaning; their
            // members are named and ordered differently.
            CreateMap<PriraTor.WebApps.Administration.Pages.Barcode.GeneratedBySource, Sources>().ConvertUsing(source =>
                source == PriraTor.WebApps.Administration.Pages.Barcode.GeneratedBySource.ReceiptedUser ? Sources.UserName
                : source == PriraTor.WebApps.Administration.Pages.Barcode.GeneratedBySource.ReceiptedUserEmail ? Sources.EmailAddress
                : Sources.None);
            // Maps UserName and EmailAddress back to the two receipted-user sources, and turns any
            // other value into None.
            CreateMap<Sources, PriraTor.WebApps.Administration.Pages.Barcode.GeneratedBySource>().ConvertUsing(source =>
                source == Sources.UserName ? PriraTor.WebApps.Administration.Pages.Barcode.GeneratedBySource.ReceiptedUser
                : source == Sources.EmailAddress ? PriraTor.WebApps.Administration.Pages.Barcode.GeneratedBySource.ReceiptedUserEmail
                : PriraTor.WebApps.Administration.Pages.Barcode.GeneratedBySource.None);

            // Gathers the stored page's flat settings members into Settings. BarcodeType is copied
            // exactly as stored, with no name translation.
            CreateMap<BCGPage, Settings>(MemberList.Destination)
                .ForMember(setting => setting.AuditLogFilePath, cfg => cfg.MapFrom(page => page.AuditLogFilePath))
                .ForMember(setting => setting.BarcodeColumns,cfg => cfg.MapFrom(page => page.BarcodeColumns))
                .ForMember(setting => setting.BarcodeDpi, cfg => cfg.MapFrom(page => page.BarcodeDpi))
                .ForMember(setting => setting.BarcodeType, cfg => cfg.MapFrom(page => page.BarcodeType))
                .ForMember(setting => setting.GeneratedByField, cfg => cfg.MapFrom(page => page.GeneratedByField))
                .ForMember(setting => setting.OutputFormat, cfg => cfg.MapFrom(page => page.OutputFormat));

            // Used by the AfterMap of the API-to-stored page map. Only this direction normalises
            // BarcodeType through updateBarcode.
            CreateMap<Settings, BCGPage>(MemberList.Source)
                .ForMember(page => page.AuditLogFilePath, cfg => cfg.MapFrom(setting => setting.AuditLogFilePath))
                .ForMember(page => page.BarcodeColumns, cfg => cfg.MapFrom(setting => setting.BarcodeColumns))
                .ForMember(page => page.BarcodeDpi, cfg => cfg.MapFrom(setting => setting.BarcodeDpi))
                .ForMember(page => page.BarcodeType, cfg => cfg.MapFrom(setting => updateBarcode(setting.BarcodeType)))
                .ForMember(page => page.GeneratedByField, cfg => cfg.MapFrom(setting => setting.GeneratedByField))
                .ForMember(page => page.OutputFormat, cfg => cfg.MapFrom(setting => setting.OutputFormat));
        }

        private void mapFields()
        {
            // Both field directions hand the whole conversion to FieldMapper, so changes to how
            // fields convert belong in FieldModelProfile.
            CreateMap<Field, WelroMex.API.Administration.Shared.Fields.Models.Field>().ConvertUsing((field) => FieldMapper.Map<WelroMex.API.Administration.Shared.Fields.Models.Field>( field ));
            CreateMap<WelroMex.API.Administration.Shared.Fields.Models.Field, Field>().ConvertUsing((field) => FieldMapper.Map<Field>(field));
        }
        
        private void mapPermissions()
        {
            // Puts groups first as "role" principals and users after them as "user" principals,
            // using each name as both Id and Name. Grant is true for every level except NoAccess.
            CreateMap<PermissionModel, Models.Permissions>()
                .ConvertUsing((permissions, model) =>
                {
                    // An existing destination object is reused, but its Users array is replaced
                    // rather than merged.
                    model = model ?? new Models.Permissions();
                    model.Users = permissions.AllowedGroups.Select(groups => new WelroMex.API.Administration.Shared.Permissions.Models.Permission
                        {
                            Grant = groups.Permission != PriraTor.WebApps.Administration.Infrastructure.Models.Pages.PermissionLevel.NoAccess,
                            Principal = new AuthorizationEntryModel
                            {
                                Type = "role",
                                Id = groups.GroupName,
                                Name = groups.GroupName
                            }
                        }).Concat(
                            permissions.AllowedUsers.Select(users => new WelroMex.API.Administration.Shared.Permissions.Models.Permission
                            {
                                Grant = users.Permission != PriraTor.WebApps.Administration.Infrastructure.Models.Pages.PermissionLevel.NoAccess,
                                Principal = new AuthorizationEntryModel
                                {
                                    Type = "user",
                                    Id = users.UserName,
                                    Name = users.UserName
                                }
                            })
                        ).ToArray();

                    return model;
                });

            // Splits the principals by Type, dropping any whose Type is neither "user" nor "role".
            // Because Grant maps to FullAccess, any stored level other than NoAccess comes back as
            // FullAccess after a round trip.
            CreateMap<Models.Permissions, PermissionModel>()
                .ConvertUsing((model, permissions) =>
                {
                    // Both lists are replaced with new ones. Only Principal.Id is read; Name is
                    // ignored.
                    permissions = permissions ?? new PermissionModel();
                    permissions.AllowedUsers = model.Users
                        .Where(permission => permission.Principal.Type == "user")
                        .Select(permission => new PriraTor.WebApps.Administration.Infrastructure.Models.Pages.AllowedUsers
                        {
                            Permission = permission.Grant ? PriraTor.WebApps.Administration.Infrastructure.Models.Pages.PermissionLevel.FullAccess : PriraTor.WebApps.Administration.Infrastructure.Models.Pages.PermissionLevel.NoAccess,
                            UserName = permission.Principal.Id
                        }).ToList();
					
                    permissions.AllowedGroups = model.Users
                        .Where(permission => permission.Principal.Type == "role")
                        .Select(permission => new PriraTor.WebApps.Administration.Infrastructure.Models.Pages.AllowedGroups{
                            Permission = permission.Grant ? PriraTor.WebApps.Administration.Infrastructure.Models.Pages.PermissionLevel.FullAccess : PriraTor.WebApps.Administration.Infrastructure.Models.Pages.PermissionLevel.NoAccess,
                            GroupName = permission.Principal.Id
                        }).ToList();
                    
                    return permissions;
                });
        }
    }
}
