/*
 * Converts indexing-page settings between the API models (IndexingPage with its Display, Actions,
 * Audit, Notifications, Pipeline, Permissions and queues) and the infrastructure RIAPage, in both
 * directions, as an AutoMapper profile. Going into RIAPage, the top-level converter requires an
 * existing page, and each section converter writes its own flat properties onto that same
 * instance. Going out, each section is read from the page into a supplied or new object. Queues
 * and fields go through the static QueueMapper and FieldMapper. Output configurations pass through
 * the two getSubmitConfiguration helpers, which switch on the configuration's runtime type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Indexing;
using PriraTor.WebApps.Administration.Infrastructure.Models.Shared;
using PriraTor.WebApps.Administration.Integrations;
using PriraTor.WebApps.Administration.Pages.Indexing.Collections;
using PriraTor.WebApps.Administration.Pages.Indexing.Processing;
using QueueBase = PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Indexing.QueueBase;
using InfrastructureIndexing = PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Indexing;
using WelroMex.API.Administration.Integrations.Models;
using WelroMex.API.Administration.Pages.Indexing.Models.Processors;
using WelroMex.API.Administration.Permissions.Models;
using WelroMex.API.Administration.Shared.Fields.Converters;
using WelroMex.API.Administration.Shared.Fields.Models;
using WelroMex.API.Administration.Shared.Output.Models;
using WelroMex.API.Administration.Shared.Permissions.Models;
using WelroMex.API.Administration.Shared.Queues.Models;
using Permission = PriraTor.WebApps.Administration.Infrastructure.Models.Shared.Permission;

namespace WelroMex.API.Administration.Pages.Indexing.Models
{
  internal class AdministrationIndexingPageProfile : Profile
  {
    public AdministrationIndexingPageProfile()
    {
      buildProfile();
    }

    private void buildProfile()
    {
      // Merges incoming queue models into the page's current queue list instead of replacing it.
      // Example: existing [A, B] and models [A', C], where A' has A's Id and C has an empty Id,
      // give [A', B flagged Deleted, C with a new Guid]. The destination list is enumerated
      // directly, so it must be non-null.
      CreateMap<IEnumerable<QueueModel>, IEnumerable<QueueBase>>().ConvertUsing((models, queues, context) =>
      {
        // Converting all models up front means both loops below compare and add the same QueueBase
        // instances.
        var modelsArray = QueueMapper.Map<QueueBase[]>(models);
        var items = new List<QueueBase>();
        foreach (var existing in queues)
        {
          // When two models share an Id, only the first is matched here; the second loop appends
          // the other one.
          var updated = modelsArray.FirstOrDefault(i => i.Id == existing.Id);
          if (updated == null)
          {
            // A removed queue is kept but flagged instead of dropped; the RIAPage to IndexingPage
            // map filters flagged queues out again.
            existing.Deleted = true;
            items.Add(existing);
          }
          else
          {
            items.Add(updated);
          }
        }

        foreach (var model in modelsArray)
        {
          // This picks up models that matched nothing in the first loop. A matched model is the
          // very instance already in items, so it is not added twice.
          if (!items.Contains(model))
          {
            // A model with an empty Id is treated as a new queue. It could only have matched an
            // existing queue that also had an empty Id.
            if (model.Id == Guid.Empty)
            {
              model.Id = Guid.NewGuid();
            }
            items.Add(model);
          }
        }
        return items;
      });
      // Each section converter writes its own RIAPage properties onto the same page, so the page
      // passed in must already exist.
      CreateMap<Actions, RIAPage>().ConvertUsing((actions, page, ctx) =>
      {
        ctx.Mapper.Map(actions.Approve, page);
        ctx.Mapper.Map(actions.Route, page);
        ctx.Mapper.Map(actions.Exception, page);
        ctx.Mapper.Map(actions.Delete, page);
        ctx.Mapper.Map(actions.Save, page);
        ctx.Mapper.Map(actions.Download, page);
        return page;
      });
      // Rebuilds every action from the page's flat properties. A supplied Actions object is
      // reused, but all six members are replaced.
      CreateMap<RIAPage, Actions>().ConvertUsing((page, action, ctx) =>
      {
        action = action ?? new Actions();
        action.Approve = ctx.Mapper.Map<ApproveAction>(page);
        action.Route = ctx.Mapper.Map<RouteAction>(page);
        action.Exception = ctx.Mapper.Map<ExceptionAction>(page);
        action.Delete = ctx.Mapper.Map<DeleteAction>(page);
        action.Save = ctx.Mapper.Map<SaveAction>(page);
        action.Download = ctx.Mapper.Map<DownloadAction>(page);
        return action;
      });

      // Stage lists convert element by element through these two base maps, with the processor
      // subtypes configured below.
      CreateMap<PipelineStage, PreProcessingStage>().ReverseMap();
      CreateMap<StageProcessor, InfrastructureIndexing.StageProcessor>().ReverseMap();

      // IncludeBase copies the shared StageProcessor members, and InstanceId is renamed to
      // TargetId; the reverse map renames TargetId back to InstanceId.
      CreateMap<PriraTorServerPreProcessingStage, PriraTorProcessor>()
        .IncludeBase<InfrastructureIndexing.StageProcessor, StageProcessor>()
        .ForMember(processor => processor.TargetId, expression =>
        {
          expression.MapFrom(stage => stage.InstanceId);
        }).ReverseMap()
        .IncludeBase<StageProcessor, InfrastructureIndexing.StageProcessor>()
        .ForMember(stage => stage.InstanceId, expression =>
        {
          expression.MapFrom(processor => processor.TargetId);
        });
      CreateMap<ConverterPreProcessingStage, ConverterProcessor>()
        .IncludeBase<InfrastructureIndexing.StageProcessor, StageProcessor>()
        .ReverseMap()
        .IncludeBase<StageProcessor, InfrastructureIndexing.StageProcessor>()
        .ReverseMap();
      CreateMap<OCRPreProcessingStage, OCRProcessor>()
        .IncludeBase<InfrastructureIndexing.StageProcessor, StageProcessor>()
        .ReverseMap()
        .IncludeBase<StageProcessor, InfrastructureIndexing.StageProcessor>();

      // Replaces the page's whole PreProcessing object, so the page keeps only the pipeline's
      // stages.
      CreateMap<Pipeline, RIAPage>().ConvertUsing((pipeline, page, ctx) =>
      {
        page.PreProcessing = new InfrastructureIndexing.PreProcessing()
        {
          Stages = ctx.Mapper.Map<List<PreProcessingStage>>(pipeline.Stages)
        };
        return page;
      });
      CreateMap<RIAPage, Pipeline>().ConvertUsing((page, pipeline, ctx) =>
      {
        pipeline = pipeline ?? new Pipeline();
        // PreProcessing is read without a null check, so the page must carry one.
        pipeline.Stages = ctx.Mapper.Map<PipelineStage[]>(page.PreProcessing.Stages);
        return pipeline;
      });

      CreateMap<RIAPage, ApproveAction>().ConvertUsing((page, action, ctx) =>
      {
        // Configuration is null when the page has no SubmitConfiguration or has one of an
        // unhandled type.
        return new ApproveAction
        {
          Enabled = page.SubmitEnabled,
          ButtonName = page.SubmitButtonName,
          Configuration = getSubmitConfigurationModel(page.SubmitConfiguration)
        };
      });

      CreateMap<ApproveAction, RIAPage>().ConvertUsing((action, page, ctx) =>
      {
        page.SubmitEnabled = action.Enabled;
        page.SubmitButtonName = action.ButtonName;
        // A null or unhandled configuration type yields null here, which clears the page's submit
        // configuration.
        page.SubmitConfiguration = getSubmitConfiguration(action.Configuration);
        return page;
      });

      CreateMap<RIAPage, RouteAction>().ConvertUsing((page, action, ctx) =>
      {
        return new RouteAction
        {
          Enabled = page.RouteEnabled,
          ButtonName = page.RouteButtonName,
          RouteCommentsMandatory = page.RouteCommentsMandatory,
          Targets = new RouteTargets
          {
            DefaultPage = page.DefaultRoutePage,
            UserSelectablePage = page.UserSelectablePageRoute,
            RestrictRouteToGroup = page.RestrictRouteToGroup
          }
        };
      });

      CreateMap<RouteAction, RIAPage>().ConvertUsing((action, page, ctx) =>
      {
        page.RouteEnabled = action.Enabled;
        page.RouteButtonName = action.ButtonName;
        page.RouteCommentsMandatory = action.RouteCommentsMandatory;
        // When Targets is missing, the page keeps its current route targets instead of clearing
        // them.
        if (action.Targets != null) {
          page.DefaultRoutePage = action.Targets.DefaultPage;
          page.RestrictRouteToGroup = action.Targets.RestrictRouteToGroup;
          page.UserSelectablePageRoute = action.Targets.UserSelectablePage;
        }
        return page;
      });
      
      CreateMap<Notifications, RIAPage>().ConvertUsing((notifications, page, _) =>
      {
        page.ReminderNotificationDays = notifications.UserRemindersDays;
        page.ManagerNotificationDays = notifications.ManagerRemindersDays;
        page.ManagerNotificationAddress = notifications.ManagerRemindersAddresses;
        page.EnableAddedNotification = notifications.EnableAddedNotification;
        page.EnableRoutedNotification = notifications.EnableRoutedNotification;
        return page;
      });

      CreateMap<RIAPage, Notifications>().ConvertUsing((page, notifications) =>
      {
        notifications = notifications ?? new Notifications();
        notifications.ManagerRemindersAddresses = page.ManagerNotificationAddress;
        notifications.ManagerRemindersDays = page.ManagerNotificationDays;
        notifications.UserRemindersDays = page.ReminderNotificationDays;
        // Each enable flag falls back to the page-wide NotificationsEnabled only when its own
        // value is null. For example, EnableAddedNotification null with NotificationsEnabled true
        // gives true, while an explicit false stays false.
        notifications.EnableAddedNotification = page.EnableAddedNotification ?? page.NotificationsEnabled;
        notifications.EnableRoutedNotification = page.EnableRoutedNotification ?? page.NotificationsEnabled;
        return notifications;
      });

      CreateMap<RIAPage, ExceptionAction>().ConvertUsing((page, action, ctx) =>
      {
        var result = new ExceptionAction
        {
          Enabled = page.ExceptionEnabled,
          ButtonName = page.ExceptionButtonName,
          ExceptionCommentsMandatory = page.ExceptionCommentsMandatory
        };
        // Without a saved ExceptionConfiguration, a directory output is built from
        // ExceptionDirectory: JSON format, metadata included, unique file names, AllMetadata off
        // and no queues selected.
        result.Configuration = page.ExceptionConfiguration == null
          ? new DirectoryOutputConfigurationModel()
          {
            Directory = page.ExceptionDirectory,
            Filename = null,
            IncludeMetadata = true,
            Selection = new OutputSelection
            {
              Selection = new SelectionConfiguration
              {
                AllMetadata = false,
                SelectedQueues = Array.Empty<Guid>()
              },
              OutputFormat = PriraTor.WebApps.Administration.Pages.Indexing.DirectoryOutputFormat.Json
            },
            UniqueFilename = true
          }
          : getSubmitConfigurationModel(page.ExceptionConfiguration);

        return result;
      });
      CreateMap<ExceptionAction, RIAPage>().ConvertUsing((action, page, ctx) =>
      {
        page.ExceptionEnabled = action.Enabled;
        page.ExceptionCommentsMandatory = action.ExceptionCommentsMandatory;
        page.ExceptionButtonName = action.ButtonName;
        // Only ExceptionConfiguration is written back. If it becomes null, reading the page again
        // rebuilds the directory default from ExceptionDirectory.
        page.ExceptionConfiguration = getSubmitConfiguration(action.Configuration);
        return page;
      });
      CreateMap<RIAPage, DeleteAction>().ConvertUsing((page, action, ctx) =>
      {
        return new DeleteAction
        {
          Enabled = page.DeleteEnabled,
          ButtonName = page.DeleteButtonName,
          Permissions = new ActionPermissions
          {
            AllowManagers = page.DeleteAllowManagers,
            AllowUsers = page.DeleteAllowUsers
          }
        };
      });
      CreateMap<DeleteAction, RIAPage>().ConvertUsing((action, page, ctx) =>
      {
        page.DeleteEnabled = action.Enabled;
        page.DeleteButtonName = action.ButtonName;
        // Permissions is dereferenced without a check, so a DeleteAction must carry it.
        page.DeleteAllowUsers = action.Permissions.AllowUsers;
        page.DeleteAllowManagers = action.Permissions.AllowManagers;
        return page;
      });

      CreateMap<RIAPage, SaveAction>().ConvertUsing((page, action, ctx) =>
      {
        return new SaveAction
        {
          Enabled = page.SaveEnabled,
          ButtonName = page.SaveButtonName
        };
      });
      CreateMap<SaveAction, RIAPage>().ConvertUsing((action, page, ctx) =>
      {
        page.SaveEnabled = action.Enabled;
        page.SaveButtonName = action.ButtonName;
        return page;
      });

      CreateMap<RIAPage, DownloadAction>().ConvertUsing((page, action, ctx) =>
      {
        return new DownloadAction
        {
          Enabled = page.DownloadEnabled,
          ButtonName = page.DownloadButtonName
        };
      });
      CreateMap<DownloadAction, RIAPage>().ConvertUsing((action, page, ctx) =>
      {
        page.DownloadEnabled = action.Enabled;
        page.DownloadButtonName = action.ButtonName;
        return page;
      });

      // Each column subtype includes the CustomColumn base map in both directions. Base members
      // are therefore copied, and mapping a CustomColumn list dispatches on each item's runtime
      // subtype.
      CreateMap<InfrastructureIndexing.ActionColumn, ActionColumn>().IncludeBase<InfrastructureIndexing.CustomColumn, CustomColumn>().ReverseMap()
        .IncludeBase<CustomColumn, InfrastructureIndexing.CustomColumn>();
      CreateMap<InfrastructureIndexing.FileInformationColumn, FileInformationColumn>().IncludeBase<InfrastructureIndexing.CustomColumn, CustomColumn>()
        .ReverseMap().IncludeBase<CustomColumn, InfrastructureIndexing.CustomColumn>();
      CreateMap<InfrastructureIndexing.FieldColumn, FieldColumn>().IncludeBase<InfrastructureIndexing.CustomColumn, CustomColumn>().ReverseMap()
        .IncludeBase<CustomColumn, InfrastructureIndexing.CustomColumn>();
      CreateMap<InfrastructureIndexing.CustomColumn, CustomColumn>().ReverseMap();

      // Missing sections fall back to fixed values: list view "detail", PDF zoom "auto", sidebar
      // "thumbs", false for the flags and an empty custom column list.
      CreateMap<Display, RIAPage>().ConvertUsing((display, page, ctx) =>
      {
        page.DefaultListView = display.List?.DefaultView ?? "detail";

        page.AutoRefresh = ctx.Mapper.Map<AutoRefreshConfiguration>(display.List?.AutoRefresh);

        page.ListContentEnabled = display.List?.Content?.Enabled ?? false;
        page.ShowSummaryByDefault = display.List?.Content?.DefaultShowMetadata ?? false;
        page.ListShowHistory = display.List?.Content?.ListShowHistory ?? false;
        page.CustomMetaDataSelection = display.List?.Content?.CustomMetaDataSelection ?? false;
        // HiddenFields is copied as-is, so a missing Content section sets it to null.
        page.HiddenFields = display.List?.Content?.HiddenFields;
        page.EnableSummary = display.List?.Content?.EnableMetadata ?? false;
        // A missing thumbnail size maps the source enum's default value, not null.
        page.ListContentThumbnailSize = ctx.Mapper.Map<ListDetailThumbnailSize>(display.List?.Content?.ThumbnailSize ?? default);
        page.ListShowHistory = display.List?.Content?.ListShowHistory ?? false;

        page.ListDetailEnabled = display.List?.Detail?.Enabled ?? false;
        page.ListDetailCustomColumns = ctx.Mapper.Map<List<InfrastructureIndexing.CustomColumn>>(display.List?.Detail?.CustomColumns ?? Enumerable.Empty<CustomColumn>());
        page.ListDetailCustomColumnsEnabled = display.List?.Detail?.EnableCustomColumns ?? false;
        page.ListDetailShowThumbnailsEnabled = display.List?.Detail?.ShowThumbnails ?? false;

        page.AutoOpenNextFile = display.Detail?.AutoOpenEnabled ?? false;
        // AutoOpenNextFileType becomes null when the Detail section is missing, while
        // AutoOpenNextFile falls back to false.
        page.AutoOpenNextFileType = display.Detail?.AutoOpenType;

        page.ShowPageBadges = display.General?.ShowBadges ?? false;
        page.PdfViewerZoom = display.General?.PdfViewerZoom ?? "auto";
        page.PdfSidebar = display.General?.PdfSidebar ?? "thumbs";
        // SplitEnabled is only assigned when General exists, so an absent section leaves the
        // page's current value in place.
        if (display.General != null) page.SplitEnabled = display.General.SplitEnabled;

        // BulkActions stays null instead of becoming an empty object when the display has none;
        // the reverse map does the same.
        page.BulkActions = display.List?.Detail?.BulkActions == null
          ? null
          : ctx.Mapper.Map<ListDetailBulkActions>(display.List.Detail.BulkActions);
        return page;
      });

      CreateMap<RIAPage, Display>().ConvertUsing((page, display, ctx) =>
      {
        // Writes through List, List.Content, List.Detail, Detail and General without creating
        // them, so the destination Display must already have all of them set.
        display = display ?? new Display();
        display.List.AutoRefresh = ctx.Mapper.Map<AutoRefreshOptions>(page.AutoRefresh);
        display.List.DefaultView = page.DefaultListView;
        display.List.Content.Enabled = page.ListContentEnabled;
        display.List.Content.DefaultShowMetadata = page.ShowSummaryByDefault;
        display.List.Content.ListShowHistory = page.ListShowHistory;
        display.List.Content.CustomMetaDataSelection = page.CustomMetaDataSelection;
        display.List.Content.HiddenFields = page.HiddenFields;
        display.List.Content.EnableMetadata = page.EnableSummary;
        display.List.Content.ThumbnailSize = ctx.Mapper.Map<DetailThumbnailSize>(page.ListContentThumbnailSize);

        display.List.Detail.Enabled = page.ListDetailEnabled;
        display.List.Detail.CustomColumns =
          ctx.Mapper.Map<CustomColumn[]>(page.ListDetailCustomColumns);
        display.List.Detail.EnableCustomColumns = page.ListDetailCustomColumnsEnabled;
        display.List.Detail.ShowThumbnails = page.ListDetailShowThumbnailsEnabled;
        display.List.Detail.BulkActions = page.BulkActions == null
          ? null
          : ctx.Mapper.Map<API.Administration.Shared.Queues.Models.BulkActions>(page.BulkActions);

        display.Detail.AutoOpenType = page.AutoOpenNextFileType;
        display.Detail.AutoOpenEnabled = page.AutoOpenNextFile;

        display.General.ShowBadges = page.ShowPageBadges;
        display.General.PdfViewerZoom = page.PdfViewerZoom;
        display.General.PdfSidebar = page.PdfSidebar;
        display.General.SplitEnabled = page.SplitEnabled;
        return display;
      });

      CreateMap<ListDetailBulkActions, API.Administration.Shared.Queues.Models.BulkActions>().ReverseMap();
      CreateMap<API.Administration.Shared.Queues.Models.BulkAction, PriraTor.WebApps.Administration.Infrastructure.Models.Pages.BulkAction>().ReverseMap();

      // Only the log path is carried; no other page property is touched.
      CreateMap<Audit, RIAPage>().ConvertUsing((audit, page) =>
      {
        page.AuditLogFilePath = audit.LogPath;
        return page;
      });
      CreateMap<RIAPage, Audit>().ConvertUsing((page, audit) =>
      {
        audit = audit ?? new Audit();
        audit.LogPath = page.AuditLogFilePath;
        return audit;
      });

      // Permissions

      CreateMap<Permissions, PriraTor.WebApps.Administration.Infrastructure.Models.Pages.PermissionModel>().ConvertUsing(
        (permissions, model, ctx) =>
        {
          // Flattens both API lists by principal type: "role" entries become groups, "user"
          // entries become users, and any other type is dropped. Users entries become Allow or
          // Deny, and Managers entries become Manage or Deny. For example, a Managers entry for
          // role R with Grant false becomes group R with Deny. Users and Managers must both be
          // non-null.
          return new PriraTor.WebApps.Administration.Infrastructure.Models.Pages.PermissionModel()
          {
            AllowedGroups = permissions.Users.Where(permission => permission.Principal.Type == "role").Select(permission =>
              {
                return new AllowedGroups()
                {
                  GroupName = permission.Principal.Id,
                  Permission = permission.Grant
                    ? PermissionLevel.Allow
                    : PermissionLevel.Deny
                };
              }).Concat(
                permissions.Managers.Where(permission => permission.Principal.Type == "role")
                  .Select(permission =>
                  {
                    return new AllowedGroups()
                    {
                      GroupName = permission.Principal.Id,
                      Permission = permission.Grant
                        ? PermissionLevel.Manage
                        : PermissionLevel.Deny
                    };
                  })).ToList(),
            AllowedUsers = permissions.Users.Where(permission => permission.Principal.Type == "user").Select(permission =>
              {
                return new AllowedUsers()
                {
                  UserName = permission.Principal.Id,
                  Permission = permission.Grant
                    ? PermissionLevel.Allow
                    : PermissionLevel.Deny
                };
              }).Concat(
                permissions.Managers.Where(permission => permission.Principal.Type == "user")
                  .Select(permission =>
                  {
                    return new AllowedUsers()
                    {
                      UserName = permission.Principal.Id,
                      Permission = permission.Grant
                        ? PermissionLevel.Manage
                        : PermissionLevel.Deny
                    };
                  })).ToList()
          };
        }
      );

      // This version copies Name as stored, while QueueMapper's own conversion fills a null Name
      // from the Agent.
      CreateMap<Permission, WelroMex.API.Administration.Shared.Permissions.Models.Permission>().ConvertUsing((permission, model, ctx) =>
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
      CreateMap<WelroMex.API.Administration.Shared.Permissions.Models.Permission, Permission>().ConvertUsing((model, permission, ctx) =>
      {
        permission = permission ?? new Permission();
        permission.Allow = model.Grant;
        permission.Type = model.Principal.Type;
        permission.Agent = model.Principal.Id;
        permission.Name = model.Principal.Name;
        return permission;
      });
      CreateMap<PriraTor.WebApps.Administration.Infrastructure.Models.Pages.PermissionModel, Permissions>().ConvertUsing(
        (model, permissions, ctx) =>
        {
          // Splits by level. Manage entries become granted Managers, and Allow and Deny entries
          // become Users with Grant true only for Allow; entries at any other level are left out.
          // A Managers Deny read in by the map above therefore comes back as a Users Deny.
          // Principal names are set equal to the group or user name.
          return new Permissions()
          {
            Managers = model.AllowedGroups.Where(p => p.Permission == PermissionLevel.Manage).Select(g => new WelroMex.API.Administration.Shared.Permissions.Models.Permission()
            {
              Grant = true,
              Principal = new AuthorizationEntryModel()
              {
                Id = g.GroupName,
                Name = g.GroupName,
                Type = "role"
              }
            }).Concat(
              model.AllowedUsers.Where(p => p.Permission == PermissionLevel.Manage).Select(u => new WelroMex.API.Administration.Shared.Permissions.Models.Permission()
              {
                Grant = true,
                Principal = new AuthorizationEntryModel()
                {
                  Id = u.UserName,
                  Name = u.UserName,
                  Type = "user"
                }
              })).ToArray(),
            Users = model.AllowedGroups.Where(p => p.Permission == PermissionLevel.Allow || p.Permission == PermissionLevel.Deny).Select(g => new WelroMex.API.Administration.Shared.Permissions.Models.Permission()
            {
              Grant = g.Permission == PermissionLevel.Allow,
              Principal = new AuthorizationEntryModel()
              {
                Id = g.GroupName,
                Name = g.GroupName,
                Type = "role"
              }
            }).Concat(
              model.AllowedUsers.Where(p => p.Permission == PermissionLevel.Allow || p.Permission == PermissionLevel.Deny).Select(u => new WelroMex.API.Administration.Shared.Permissions.Models.Permission()
              {
                Grant = u.Permission == PermissionLevel.Allow,
                Principal = new AuthorizationEntryModel()
                {
                  Id = u.UserName,
                  Name = u.UserName,
                  Type = "user"
                }
              })).ToArray()
          };
        }
      );

      // Only updates an existing page. Queues are merged with the page's current list, so queues
      // absent from the model come back flagged Deleted rather than removed.
      CreateMap<IndexingPage, RIAPage>().ConvertUsing((model, page, context) =>
      {
        if (page == null)
        {
          throw new NotSupportedException("This mapper only supports mapping to existing values");
        }
        page.Id = model.Id;
        page.Name = model.Name;
        page.Description = model.Description;
        page.MenuItemHidden = model.MenuItemHidden;
        page.Permissions = context.Mapper.Map<PriraTor.WebApps.Administration.Infrastructure.Models.Pages.PermissionModel>(model.Permissions);
        // A null field list maps as empty, which replaces all of the page's fields.
        page.Fields = FieldMapper.Map<PriraTor.WebApps.Administration.Fields.Field[]>(model.Fields ?? new WelroMex.API.Administration.Shared.Fields.Models.Field[0]).ToList();
        page.Queues = context.Mapper.Map(model.Queues, page.Queues);
        context.Mapper.Map(model.Display, page);
        context.Mapper.Map(model.Audit, page);
        context.Mapper.Map(model.Actions, page);
        context.Mapper.Map(model.PreProcessing, page);
        context.Mapper.Map(model.Notifications, page);
        page.PendingDirectory = model.Import?.Path;
        page.ExistingFieldsBasePath = model.Import?.MetadataXPath;
        // Ids that fail to parse become Guid.Empty instead of being skipped, so ["x", a valid id]
        // gives [Guid.Empty, that id]. A missing Import or ScanProfileId leaves ScanProfiles null.
        page.ScanProfiles = model.Import?.ScanProfileId?.Select(x => Guid.TryParse(x, out var id) ? id : Guid.Empty).ToList();
        page.AllowUploads = model.Import?.AllowUploads ?? false;
        // Goes through QueueMapper, whose permission conversion fills a missing principal Name
        // from the Id.
        page.UploadUsers = QueueMapper.Map<List<Permission>>(model.Import?.UploadUsers) ?? new List<Permission>();
        // Keeps only capture ids that name a custom field on the model; the lazy filter from
        // getCaptureFields runs here.
        page.CaptureFields = getCaptureFields(model).ToArray();
        return page;
      });

      CreateMap<RIAPage, IndexingPage>().ConvertUsing((page, model, context) =>
      {
        model = model ?? new IndexingPage();
        model.Id = page.Id;
        model.Name = page.Name;
        model.Description = page.Description;
        model.MenuItemHidden = page.MenuItemHidden;
        model.Permissions = context.Mapper.Map<Permissions>(page.Permissions);
        model.Fields = FieldMapper.Map<WelroMex.API.Administration.Shared.Fields.Models.Field[]>(new FindFieldConverterDecorator(page.Fields));
        // Queues flagged Deleted by the merge are left out, so a deletion takes effect only at
        // this point. page.Queues must be non-null.
        model.Queues = QueueMapper.Map<QueueModel[]>(page.Queues.Where(q => !q.Deleted));
        model.Display = context.Mapper.Map<Display>(page);
        model.Audit = context.Mapper.Map<Audit>(page);
        model.Actions = context.Mapper.Map<Actions>(page);
        model.PreProcessing = context.Mapper.Map<Pipeline>(page);
        model.Notifications = context.Mapper.Map<Notifications>(page);
        // Import and Import.Capture are written without being created, so the IndexingPage must
        // supply them.
        model.Import.Path = page.PendingDirectory;
        model.Import.MetadataXPath = page.ExistingFieldsBasePath;
        // A null ScanProfiles list gives a null array, not an empty one.
        model.Import.ScanProfileId = page.ScanProfiles?.Select(x => x.ToString()).ToArray();
        model.Import.AllowUploads = page.AllowUploads;
        model.Import.UploadUsers = QueueMapper.Map<WelroMex.API.Administration.Shared.Permissions.Models.Permission[]>(page.UploadUsers);
        // A null CaptureFields becomes an empty array.
        model.Import.Capture.Fields = page.CaptureFields ?? Array.Empty<string>();
        return model;
      });

      CreateMap<AutoRefreshOptions, AutoRefreshConfiguration>();
      CreateMap<AutoRefreshConfiguration, AutoRefreshOptions>();
    }
    /// <summary>
    /// Keeps, in their original order, the capture ids that match a model field passing
    /// isValidCapture. Example: fields f1 (custom) and f2 (not custom) with capture [f1, f2, x]
    /// give [f1]. The result is lazy, and model.Fields must be non-null by the time any id is
    /// checked.
    /// </summary>
    private static IEnumerable<string> getCaptureFields(IndexingPage model) =>
      model.Import?.Capture?.Fields?.Where(s => model.Fields.Any(f => f.Id == s && isValidCapture(f))) ?? Array.Empty<string>();

    /// <summary>
    /// Only CustomField instances qualify as capture fields.
    /// </summary>
    private static bool isValidCapture(WelroMex.API.Administration.Shared.Fields.Models.Field field) => field is WelroMex.API.Administration.Shared.Fields.Models.CustomField;

    /// <summary>
    /// Picks the infrastructure configuration from the model's runtime type. A null model matches
    /// no type pattern, so it falls to the default branch and returns null, as does any other type.
    /// </summary>
    private SubmitConfiguration getSubmitConfiguration(OutputConfigurationModel model)
    {
      switch (model)
      {
        case DirectoryOutputConfigurationModel directory:
          return new DirectoryConfiguration
          {
            Directory = directory.Directory,
            Filename = directory.Filename,
            UniqueFilename = directory.UniqueFilename,
            Selected = model.Selection,
            IncludeMetadata = directory.IncludeMetadata,
          };
        case IndexingOutputConfigurationModel indexing:
          return new IndexingConfiguration()
          {
            PageId = indexing.PageId,
            QueueId = indexing.QueueId,
            QueueName = indexing.QueueName,
            QueueTypeId = indexing.QueueTypeId,
            Selected = indexing.Selection
          };
        case IntegrationOutputConfigurationModel integration:
          // A small mapper is built on each call, only to copy integration settings between their
          // two shapes.
          var mapper = new MapperConfiguration((cfg) =>
          {
            cfg.CreateMap<IntegrationSettingModel, IntegrationSetting>().ReverseMap();
          }).CreateMapper();
          // Integration.Naming is read without a check, so it must be present.
          return new UploadConfiguration()
          {
            Settings = new UploadFunctionSettings()
            {
              IntegrationId = integration.Integration.InstanceId,
              ActionId = integration.Integration.ActionId,
              BuiltIn = mapper.Map<IntegrationSetting[]>(integration.Integration.BuiltIn),
              Upload = mapper.Map<IntegrationSetting[]>(integration.Integration.Upload),
              Custom = mapper.Map<IntegrationSetting[]>(integration.Integration.Custom)
            },
            Selected = model.Selection,
            Naming = new UploadNamingSettings
            {
              Subject = integration.Integration.Naming.Subject,
              Artefacts = integration.Integration.Naming.Artefacts,
              Attachments = integration.Integration.Naming.Attachments
            }
          };
        case PriraTorOutputConfigurationModel eziScan:
          // A missing RouteId becomes Guid.Empty; getSubmitConfigurationModel copies that value
          // back unchanged.
          return new PriraTorConfiguration()
          {
            InstanceId = eziScan.TargetId,
            RouteId = eziScan.RouteId ?? default(Guid),
            Selected = eziScan.Selection,
            RouteName = eziScan.RouteName
          };
        default:
          return null;
      }
    }

    /// <summary>
    /// Both mappers are created once, in field order, when the class is first used, and are shared
    /// by every use of the class.
    /// </summary>
    public static readonly IMapper FieldMapper = createFieldMapper();
    public static readonly IMapper QueueMapper = createQueueMapper();
    /// <summary>
    /// Builds a mapper between queue models and queue entities. Include and As choose SharedQueue
    /// or PersonalQueue from the source's runtime type. It also holds the permission conversions
    /// used for queue and upload users.
    /// </summary>
    private static IMapper createQueueMapper()
    {
      return new MapperConfiguration((cfg) =>
      {
        cfg.CreateMap<QueueModel, QueueBase>().Include<SharedQueueModel, QueueBase>()
          .Include<PersonalQueueModel, QueueBase>();
        cfg.CreateMap<QueueBase, QueueModel>().Include<SharedQueue, QueueModel>()
          .Include<PersonalQueue, QueueModel>();
        cfg.CreateMap<SharedQueueModel, SharedQueue>().ReverseMap();
        cfg.CreateMap<PersonalQueueModel, PersonalQueue>().ReverseMap();
        cfg.CreateMap<SharedQueueModel, QueueBase>().As<SharedQueue>();
        cfg.CreateMap<PersonalQueueModel, QueueBase>().As<PersonalQueue>();
        cfg.CreateMap<SharedQueue, QueueModel>().As<SharedQueueModel>();
        cfg.CreateMap<PersonalQueue, QueueModel>().As<PersonalQueueModel>();

        cfg.CreateMap<WelroMex.API.Administration.Shared.Permissions.Models.Permission,
            PriraTor.WebApps.Administration.Infrastructure.Models.Shared.Permission>()
          .ConvertUsing((model, permission, ctx) =>
          {
            // Converting the principal sets Allow to true, and Grant then overwrites it, so a
            // denied model still yields Allow false.
            permission = ctx.Mapper.Map<Permission>(model.Principal);
            permission.Allow = model.Grant;
            return permission;
          });
        cfg.CreateMap<Permission, WelroMex.API.Administration.Shared.Permissions.Models.Permission>().ConvertUsing((permission, model, ctx) =>
        {
          model = model ?? new WelroMex.API.Administration.Shared.Permissions.Models.Permission();
          model.Grant = permission.Allow;
          model.Principal = ctx.Mapper.Map<AuthorizationEntryModel>(permission);
          return model;
        });
        // Name falls back to the Id, so a principal with only an Id still gets a display name.
        cfg.CreateMap<AuthorizationEntryModel, Permission>().ConvertUsing((model, _) =>
        {
          return new Permission
          {
            Allow = true,
            Type = model.Type,
            Name = model.Name ?? model.Id,
            Agent = model.Id
          };
        });
        cfg.CreateMap<Permission, AuthorizationEntryModel>().ConvertUsing((permission, _) =>
        {
          return new AuthorizationEntryModel
          {
            Id = permission.Agent,
            Name = permission.Name ?? permission.Agent,
            Type = permission.Type
          };
        });
      }).CreateMapper();
    }

    /// <summary>
    /// Reverses getSubmitConfiguration for the four handled configuration types; null or any other
    /// type gives null.
    /// </summary>
    public static OutputConfigurationModel getSubmitConfigurationModel(SubmitConfiguration configuration)
    {
      if (configuration == null)
      {
        return null;
      }

      switch (configuration)
      {
        case DirectoryConfiguration directory:
          return new DirectoryOutputConfigurationModel()
          {
            Directory = directory.Directory,
            Filename = directory.Filename,
            UniqueFilename = directory.UniqueFilename,
            Selection = configuration.Selected,
            IncludeMetadata = directory.IncludeMetadata
          };
        case IndexingConfiguration indexing:
          return new IndexingOutputConfigurationModel()
          {
            PageId = indexing.PageId,
            QueueId = indexing.QueueId,
            QueueName = indexing.QueueName,
            QueueTypeId = indexing.QueueTypeId,
            Selection = configuration.Selected
          };
        case PriraTorConfiguration priraTor:
          return new PriraTorOutputConfigurationModel()
          {
            TargetId = priraTor.InstanceId,
            RouteId = priraTor.RouteId,
            Selection = priraTor.Selected,
            RouteName = priraTor.RouteName
          };
        case UploadConfiguration upload:
          // Each Upload value is looked up again by Id in the same list, so it equals the first
          // saved entry with that Id; entries x=1 and x=2 both come back as 1. Upload, BuiltIn,
          // Custom and Naming must be non-null.
          var settings = new UploadSettingsModel
          {
            InstanceId = upload.Settings.IntegrationId,
            ActionId = upload.Settings.ActionId,
            Upload = upload.Settings.Upload.Select(s => new IntegrationSettingModel
            {
              Id = s.Id, 
              Value = upload.Settings.Upload.FirstOrDefault(saved => saved.Id == s.Id)?.Value
            }).ToArray(),
            BuiltIn = upload.Settings.BuiltIn.Select(f => new IntegrationSettingModel()
            {
              Id = f.Id,
              Value = f.Value
            }).ToArray(),
            Custom = upload.Settings.Custom.Select((setting) => new IntegrationSettingModel()
            {
              Id = setting.Id,
              Value = setting.Value
            }).ToArray(),
            Naming = new NamingSettingsModel
            {
              Subject = upload.Naming.Subject,
              Artefacts = upload.Naming.Artefacts,
              Attachments = upload.Naming.Attachments
            }
          };
          return new IntegrationOutputConfigurationModel()
          {
            Integration = settings,
            Selection = upload.Selected
          };
          
      }

      return null;
    }

    /// <summary>
    /// All field conversions come from FieldModelProfile.
    /// </summary>
    private static IMapper createFieldMapper()
    {
      return new MapperConfiguration((cfg) =>
      {
        cfg.AddProfile<FieldModelProfile>();
      }).CreateMapper();
    }
  }
}
