/*
 * AutoMapper profile that converts monitor pages between the infrastructure MTFPage and the API
 * MonitorPage, in both directions. The page-level converters call ctx.Mapper for observees and
 * permissions, so those parts go through the observee and permission maps registered further down.
 * Observee maps are polymorphic: Include picks the map for an element's runtime type, and As makes
 * the abstract API base resolve to a concrete subclass. Permissions are reshaped between the API's
 * Users/Managers grant lists and the infrastructure's AllowedGroups/AllowedUsers level lists.
 */
using System;
using System.Linq;

using AutoMapper;

using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Monitoring;
using PriraTor.WebApps.Util;

using WelroMex.API.Administration.Pages.Monitor.Models;
using WelroMex.API.Administration.Permissions.Models;
using WelroMex.API.Administration.Shared.Permissions.Models;

using Observee = PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Monitoring.Observee;
using IndexingObservee = PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Monitoring.IndexingObservee;
using DirectoryObservee = PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Monitoring.DirectoryObservee;

namespace WelroMex.API.Administration.Pages.Monitor.Requests
{
    internal class AdministrationMonitorPageProfile : Profile
    {
        public AdministrationMonitorPageProfile()
        {
            // A destination passed in is filled in place, and otherwise a new MonitorPage is
            // created. Every member is assigned by hand, so a new member on either class is not
            // mapped until it is added here.
            CreateMap<MTFPage, MonitorPage>().ConvertUsing((page, model, ctx) =>
            {
                model = model ?? new MonitorPage();
                model.AutoRefreshInterval = page.AutoRefreshPageSeconds;
                // When Observees is null, the page's FoldersToMonitor is used instead, and each
                // MonitorFolder becomes a Models.DirectoryObservee through the MonitorFolder map
                // below.
                model.Observee = page.Observees == null ? ctx.Mapper.Map<Models.Observee[]>(page.FoldersToMonitor) : ctx.Mapper.Map<Models.Observee[]>(page.Observees);
                model.Id = page.Id;
                model.Name = page.Name;
                model.Description = page.Description;
                // Goes through the PermissionModel to Models.Permissions converter at the end of
                // this constructor.
                model.Permissions = ctx.Mapper.Map<Models.Permissions>(page.Permissions);
                model.AllowDownloadingFiles = page.AllowDownloadingFiles;
                model.ExcludeExtensions = page.ExcludedFileTypes;
                model.MenuItemHidden = page.MenuItemHidden;
                return model;
            });

            // The reverse direction always writes Observees from model.Observee and never sets
            // FoldersToMonitor.
            CreateMap<MonitorPage, MTFPage>().ConvertUsing((model, page, ctx) =>
            {
                page = page ?? new MTFPage();
                page.AutoRefreshPageSeconds = model.AutoRefreshInterval;
                // Each element is routed by its runtime type through the Include registrations for
                // Models.Observee, reaching the hand-written Indexing or Directory converters.
                page.Observees = ctx.Mapper.Map<Observee[]>(model.Observee);
                page.Id = model.Id;
                page.Name = model.Name;
                page.Description = model.Description;
                page.Permissions = ctx.Mapper.Map<PermissionModel>(model.Permissions);
                page.AllowDownloadingFiles = model.AllowDownloadingFiles;
                page.ExcludedFileTypes = model.ExcludeExtensions;
                page.MenuItemHidden = model.MenuItemHidden;
                return page;
            });

            // Include makes a base-typed mapping dispatch on the source's runtime type, so an
            // infrastructure IndexingObservee inside an Observee[] uses the IndexingObservee map
            // instead of the base one.
            CreateMap<Observee, Models.Observee>().Include<IndexingObservee, Models.Observee>()
                                                  .Include<DirectoryObservee, Models.Observee>();
            CreateMap<Models.Observee, Observee>().Include<Models.IndexingObservee, Observee>()
                                                   .Include<Models.DirectoryObservee, Observee>();

            // As redirects the abstract destination Models.Observee to the concrete
            // Models.IndexingObservee, whose own map on the next line does the member copy.
            CreateMap<IndexingObservee, Models.Observee>().As<Models.IndexingObservee>();

            CreateMap<IndexingObservee, Models.IndexingObservee>();
            CreateMap<Models.IndexingObservee, Observee>().As<IndexingObservee>();
            // ConvertUsing replaces member-by-member mapping, so only the properties assigned here
            // reach the infrastructure object.
            CreateMap<Models.IndexingObservee, IndexingObservee>().ConvertUsing((model, obs) =>
            {
                obs = obs ?? new IndexingObservee();
                // A string that is not a GUID, such as "" from a new observee, gets a fresh
                // Guid.NewGuid(), so it receives a different id on each conversion until a
                // parsable id comes back.
                obs.Id = Guid.TryParse(model.Id, out Guid id) ? id : Guid.NewGuid();
                obs.Name = model.Name;
                obs.Enabled = model.Enabled;
                obs.PageId = model.PageId;
                // QueueId and QueueTypeId are nullable here: "abc" or null maps to null instead of
                // failing.
                obs.QueueId = Guid.TryParse(model.QueueId, out Guid queueId) ? queueId : (Guid?) null;
                obs.QueueTypeId = Guid.TryParse(model.QueueTypeId, out Guid queueTypeId) ? queueTypeId : (Guid?) null;
                
                return obs;
            });

            
            
            CreateMap<DirectoryObservee, Models.Observee>().As<Models.DirectoryObservee>();
            CreateMap<DirectoryObservee, Models.DirectoryObservee>() ;
            CreateMap<Models.DirectoryObservee, Observee>().As<DirectoryObservee>();
            // Follows the same rules as the indexing converter: the Id is parsed or newly
            // generated, and Path is copied as it stands.
            CreateMap<Models.DirectoryObservee, DirectoryObservee>().ConvertUsing((model, obs) =>
            {
                obs = obs ?? new DirectoryObservee();
                obs.Id = Guid.TryParse(model.Id, out Guid id) ? id : Guid.NewGuid();
                obs.Name = model.Name;
                obs.Enabled = model.Enabled;
                obs.Path = model.Path;
                return obs;
            });

            CreateMap<IndexingObservee, Models.IndexingObservee>();

            // Lets a MonitorFolder that is being mapped to the abstract Models.Observee (as
            // FoldersToMonitor is) come out as a Models.DirectoryObservee.
            CreateMap<MonitorFolder, Models.Observee>().As<Models.DirectoryObservee>();
            CreateMap<MonitorFolder, Models.DirectoryObservee>().ConvertUsing((folder, observee, ctx) =>
            {
                observee = observee ?? new Models.DirectoryObservee();
                // The Id is built by GuidHelper.GenerateGuidFromString from FolderName and stored
                // as a string. Enabled is not assigned, so a newly created observee keeps false.
                observee.Id = GuidHelper.GenerateGuidFromString(folder.FolderName).ToString();
                observee.Name = folder.DisplayName;
                observee.Path = folder.FolderLocation;
               
                return observee;
            });
            
            // Principals are split by Principal.Type: "role" goes to AllowedGroups and "user" goes
            // to AllowedUsers, and any other type is dropped. A Users entry becomes View when
            // granted and None when not. A Managers entry becomes Manage when granted and None
            // when not. For example, Users [role "ops", Grant true] and Managers [user "u1", Grant
            // false] give AllowedGroups [ops View] and AllowedUsers [u1 None]. Principal.Name is
            // not carried over.
            CreateMap<Models.Permissions, PermissionModel>().ConvertUsing((permissions, model, ctx) =>
            {
                return new PermissionModel
                {
                    AllowedGroups = permissions.Users.Where( permission => permission.Principal.Type == "role")
                                        .Select( permission => new AllowedGroups
                                        {
                                            GroupName = permission.Principal.Id,
                                            Permission = permission.Grant ? PriraTor.WebApps.Administration.Infrastructure.Models.Pages.PermissionLevel.View :  PriraTor.WebApps.Administration.Infrastructure.Models.Pages.PermissionLevel.None
                                        }).Concat(permissions.Managers.Where(permission => permission.Principal.Type == "role")
                                        .Select(permission => new AllowedGroups
                                        {
                                            GroupName = permission.Principal.Id,
                                            Permission =  permission.Grant ? PriraTor.WebApps.Administration.Infrastructure.Models.Pages.PermissionLevel.Manage : PriraTor.WebApps.Administration.Infrastructure.Models.Pages.PermissionLevel.None
                                        })).ToList(),
                    AllowedUsers = permissions.Users.Where(permission => permission.Principal.Type == "user")
                                        .Select(permission => new AllowedUsers
                                        {
                                            UserName = permission.Principal.Id,
                                            Permission = permission.Grant ? PriraTor.WebApps.Administration.Infrastructure.Models.Pages.PermissionLevel.View : PriraTor.WebApps.Administration.Infrastructure.Models.Pages.PermissionLevel.None
                                        }).Concat( permissions.Managers.Where(permission => permission.Principal.Type == "user")
                                        .Select(permission => new AllowedUsers
                                        {
                                            UserName = permission.Principal.Id,
                                            Permission = permission.Grant ? PriraTor.WebApps.Administration.Infrastructure.Models.Pages.PermissionLevel.Manage : PriraTor.WebApps.Administration.Infrastructure.Models.Pages.PermissionLevel.None
                                        })).ToList()
                };
            });

            // Copies the shared permission field by field: Allow becomes Grant, and Type, Agent
            // and Name form the Principal.
            CreateMap<PriraTor.WebApps.Administration.Infrastructure.Models.Shared.Permission, WelroMex.API.Administration.Shared.Permissions.Models.Permission>().ConvertUsing((permission, model, ctx) =>
            {
                model = model ?? new WelroMex.API.Administration.Shared.Permissions.Models.Permission();
                model.Grant = permission.Allow;
                model.Principal = new AuthorizationEntryModel
                {
                    Type = permission.Type,
                    Id = permission.Agent,
                    Name = permission.Name
                };
                return model;
            });
            // Reads model.Principal without a null check, so every permission mapped this way
            // needs a Principal.
            CreateMap<WelroMex.API.Administration.Shared.Permissions.Models.Permission, PriraTor.WebApps.Administration.Infrastructure.Models.Shared.Permission>().ConvertUsing((model, permission, ctx) =>
            {
                permission = permission ?? new PriraTor.WebApps.Administration.Infrastructure.Models.Shared.Permission();
                permission.Allow = model.Grant;
                permission.Type = model.Principal.Type;
                permission.Agent = model.Principal.Id;
                permission.Name = model.Principal.Name;
                return permission;
            });

            // Manage entries become Managers with Grant true. View and None entries become Users,
            // with Grant true only for View, and any other level is dropped. Because no display
            // name exists on this side, Name is set to the id. In a round trip, a manager with
            // Grant false becomes None in the step above and then comes back as a Users entry with
            // Grant false.
            CreateMap<PermissionModel, Models.Permissions>().ConvertUsing((model, permissions, ctx) =>
            {
                return new Models.Permissions
                {
                    Managers = model.AllowedGroups.Where(p => p.Permission == PriraTor.WebApps.Administration.Infrastructure.Models.Pages.PermissionLevel.Manage)
                                    .Select( g => new WelroMex.API.Administration.Shared.Permissions.Models.Permission
                                    {
                                       Grant = true,   
                                       Principal = new AuthorizationEntryModel { Id = g.GroupName, Name = g.GroupName, Type = "role" }
                                    }).Concat(model.AllowedUsers.Where(p => p.Permission == PriraTor.WebApps.Administration.Infrastructure.Models.Pages.PermissionLevel.Manage)
                                    .Select(u => new WelroMex.API.Administration.Shared.Permissions.Models.Permission
                                    {
                                        Grant = true,
                                        Principal = new AuthorizationEntryModel { Id = u.UserName, Name = u.UserName, Type = "user" }
                                    })).ToArray(),
                    Users = model.AllowedGroups.Where(p => p.Permission == PriraTor.WebApps.Administration.Infrastructure.Models.Pages.PermissionLevel.View || p.Permission == PriraTor.WebApps.Administration.Infrastructure.Models.Pages.PermissionLevel.None)
                                    .Select(g => new WelroMex.API.Administration.Shared.Permissions.Models.Permission
                                    {
                                        Grant = g.Permission == PriraTor.WebApps.Administration.Infrastructure.Models.Pages.PermissionLevel.View, 
                                        Principal = new AuthorizationEntryModel { Id = g.GroupName, Name = g.GroupName, Type = "role" }
                                    }).Concat(model.AllowedUsers.Where(p => p.Permission == PriraTor.WebApps.Administration.Infrastructure.Models.Pages.PermissionLevel.View || p.Permission == PriraTor.WebApps.Administration.Infrastructure.Models.Pages.PermissionLevel.None)
                                    .Select(u => new WelroMex.API.Administration.Shared.Permissions.Models.Permission
                                    {
                                        Grant = u.Permission == PriraTor.WebApps.Administration.Infrastructure.Models.Pages.PermissionLevel.View,
                                        Principal = new AuthorizationEntryModel { Id = u.UserName, Name = u.UserName, Type = "user" }
                                    })).ToArray()
                };
            });
        }
    }
}
