/*
 * Builds the detail view for one indexing item, or returns null when the item is not active or
 * belongs to the requesting source queue type. Handle loads the item from the read model, finds
 * the indexing page that owns its queue type, checks view permission on the queue and claims the
 * item for the requesting user if nobody holds it. It then loads the stored file, turns its
 * metadata into form fields, and assembles the page, queue, item, action and viewer models into a
 * DetailModel. The fields _page, _item and _file are set early in Handle and read by every later
 * helper, so the helpers depend on that call order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using PriraTor.WebApps.API.Shared.Files.Models;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Administration.Pages.Indexing.Processing;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing;
using PriraTor.WebApps.Indexing.Domain.Commands.Item;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Indexing.Services;
using PriraTor.WebApps.Indexing.Throughput;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Serialization.Mapping;
using PriraTor.WebApps.Metadata.Values;
using PriraTor.WebApps.Util;
using PriraTor.WebApps.Util.Enumerable;
using PriraTor.WebApps.Util.Filter;
using WelroMex.API.Pages.Indexing.Models;
using WelroMex.Application.Projections.Pages.Indexing;
using WelroMex.Models.RIA;
using WelroMex.Models.Shared;
using WelroMex.MVC.Forms.Fields.Vue;
using WelroMex.MVC.Models.RIA;
using WelroMex.MVC.Pages.Indexing.Models;
using WelroMex.MVC.Shared.Fields;
using WelroMex.Pages.Shared;
using MediatR;
using Microsoft.EntityFrameworkCore;
using NodaTime.Extensions;
using Serilog;
using FileModel = WelroMex.MVC.Models.RIA.FileModel;
using SubjectFile = WelroMex.Application.Projections.Pages.Indexing.SubjectFile;
using ItemModel = WelroMex.Models.RIA.ItemModel;
using ItemStatus = PriraTor.WebApps.Indexing.ReadModel.ItemStatus;
using QueueTypeModel = WelroMex.Models.RIA.QueueTypeModel;

// ReSharper disable RedundantAssignment
// ReSharper disable RedundantIfElseBlock
// ReSharper disable InconsistentNaming

namespace WelroMex.MVC.Pages.Indexing.Requests.Handlers
{
    /// <summary>
    /// MediatR handler that answers an ItemDetailRequest with a DetailModel. One instance keeps
    /// per-request state in fields, so each Handle call overwrites what the previous call left
    /// there.
    /// </summary>
    internal class ItemDetailRequestHandler : IRequestHandler<ItemDetailRequest, DetailModel>
    {
        /// <summary>
        /// Shared AutoMapper instance, built once by the static constructor and used by every
        /// handler instance.
        /// </summary>
        private static readonly IMapper Mapper;
        private readonly IndexingReadContext _readModel;
        private readonly IMetadataToFieldMapper _imfMapper;
        private readonly IPageManagementService _pageManagement;
        private readonly IFileStorageRepository _fileService;
        private readonly IPermissionsService _permissions;
        private readonly IMediator _mediator;
        private readonly ClaimKeepAlive _keepAlive;
        private readonly IQuotaFacade _quotaFacade;

        static ItemDetailRequestHandler()
        {
            // Custom converters handle the page, queue, item and routing maps, while the profiles
            // contribute metadata, thumbnail and list mappings.
            Mapper = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile<MetadataProfile>();
                cfg.AddProfile<ThumbnailProfile>();
                cfg.AddProfile<IndexingListProfile>();
                cfg.CreateMap<IIndexingPage, PageModel>().ConvertUsing<PageModelConverter>();
                cfg.CreateMap<QueueDto, QueueModel>().ConvertUsing<QueueModelConverter>();
                cfg.CreateMap<IQueueType, QueueModel>().ConvertUsing<QueueTypeToQueueModelConverter>();
                cfg.CreateMap<IQueueType, QueueTypeModel>().ConvertUsing<QueueTypeModelConverter>();
                cfg.CreateMap<ItemDto, ItemModel>().ConvertUsing<ItemModelConverter>();
                cfg.CreateMap<IRoutingOptions, RoutingModel>().ConvertUsing<RoutingModelConverter>();
                cfg.CreateMap<IPage, GroupMemberModel>();
                cfg.CreateMap<IItemFile, FileModel>();

                // Maps the stored file onto an ItemModel that was already mapped from the ItemDto.
                // Id is ignored so that the item id set by that first mapping survives the second
                // one in Handle.
                cfg.CreateMap<IFile, ItemModel>()
                    .ForMember(model => model.Id, expression => { expression.Ignore(); })
                    .ForMember(model => model.History,
                        expression =>
                        {
                            expression.MapFrom((file, _) => file.History.AsEnumerable());
                        })
                    .ForMember(model => model.Files,
                        expression =>
                        {
                            // ReSharper disable once RedundantArgumentDefaultValue
                            expression.MapFrom((file, _) =>
                            {
                                // Files are listed in a fixed order: the subject first when
                                // present, then all attachments, then all artefacts. A file with
                                // no subject, two attachments and one artefact yields three
                                // entries.
                                var list = new List<IItemFile>();

                                if (file.Subject != null)
                                {
                                    // The subject has no id of its own here, so the file's id is
                                    // passed in to identify it.
                                    list.Add(new SubjectFile(file.Subject, file.Id));
                                }

                                list.AddRange(file.Attachments.Select(attachment =>
                                {
                                    return new AttachmentFile(attachment);
                                }));

                                list.AddRange(file.Artefacts.Select(artefact =>
                                {
                                    return new ArtefactFile(artefact);
                                }));

                                return list;
                            });
                        });

                // MemberList.None turns off AutoMapper's configuration check for unmapped members
                // of HistoryModel.
                cfg.CreateMap<IHistoryEvent, HistoryModel>(MemberList.None)
                    .ForMember(model => model.Comments, expression =>
                    {
                        // ReSharper disable once RedundantArgumentDefaultValue
                        expression.MapFrom((@event, _) =>
                        {
                            // Comments come only from a "comments" metadata entry holding a single
                            // value. Any other metadata shape, such as a multi-value item, maps to
                            // null.
                            if (@event.Metadata["comments"] is SingleMetadataItem t)
                            {
                                return t.Value;
                            }

                            return null;
                        });
                    });
            })
            .CreateMapper();
        }

        /// <summary>
        /// Logger tagged with this handler's type so its debug messages can be filtered by source.
        /// </summary>
        private readonly ILogger _logger = Log.ForContext<ItemDetailRequestHandler>();

        public ItemDetailRequestHandler(
            IndexingReadContext readModel,
            IMetadataToFieldMapper imfMapper,
            IPageManagementService pageManagement,
            IFileStorageRepository fileService,
            IPermissionsService permissions, 
            IMediator mediator, 
            ClaimKeepAlive keepAlive, 
            IQuotaFacade quotaFacade)
        {
            _readModel = readModel;
            _imfMapper = imfMapper;
            _pageManagement = pageManagement;
            _fileService = fileService;
            _permissions = permissions;
            _mediator = mediator;
            _keepAlive = keepAlive;
            _quotaFacade = quotaFacade;
        }

        /// <summary>
        /// Request-scoped state filled by Handle and GetFields and read by the private helpers.
        /// _file stays null until GetFields runs.
        /// </summary>
        private IIndexingPage _page;
        private ItemDto _item;
        private IFile _file;

        /// <summary>
        /// Order matters here: guardQueue must pass before the claim is made, and GetFields must
        /// run before _file is mapped onto the item and before the client model is built.
        /// </summary>
        public async Task<DetailModel> Handle(ItemDetailRequest message, CancellationToken cancellationToken)
        {
            // Eagerly loads the queue, the claim, the processors with their stages, and the file
            // reference, because the later steps read all of them. A missing item throws instead
            // of returning null.
            _item = await _readModel.Items
                                .AsQueryable()
                                .Include(i => i.Queue)
                                .Include(i => i.Claimed)
                                .Include(dto => dto.Processors)
                                .ThenInclude(dto => dto.Stages)
                                .Include(dto => dto.File)
                                .FirstOrDefaultAsync(i => i.Id == message.ItemId, cancellationToken) ?? throw new InvalidOperationException("Item not found");

            // Inactive items get no detail view. Null is also returned when the caller's source
            // queue id matches the item's queue type id, and this happens before any claim is
            // made.
            if (_item.Status != ItemStatus.Active || message.SourceQueueId == _item.Queue.TypeId)
            {
                return null;
            }

            // The owning page is the first indexing page whose queue types include the item's
            // queue type.
            _page = _pageManagement.GetPages()
                                .OfType<IIndexingPage>()
                                .FirstOrDefault(page => page.QueueTypes.Any(queueType => queueType.Id == _item.Queue.TypeId));

            // Awaiting the faulted task from guardQueue throws QueueNotFoundException, which stops
            // the handler before the item is claimed.
            await guardQueue(_item.Queue.Id);

            var type = _page.QueueTypes.FirstOrDefault(t => t.Id == _item.Queue.TypeId);

            // The claim is attempted with the user carried on the request. The permission check
            // above uses the thread's current principal instead.
            await claim(message.ItemId, message.User, cancellationToken);

            // GetFields also loads _file as a side effect, so it has to run before _file is used
            // below.
            var (fields, vue) = GetFields();
            // Queue maps the page's queue type onto a QueueModel that was first mapped from the
            // item's queue, so the result combines both sources.
            var model = new DetailModel
            {
                Page = Mapper.Map<PageModel>(_page),
                Fields = fields,
                Queue = Mapper.Map<IQueueType, QueueModel>(type, Mapper.Map<QueueModel>(_item.Queue)),
                Item = Mapper.Map<ItemModel>(_item),
                VueFields = vue,
                State = new StateModel
                {
                    Processing = GetProcessingModel(),
                },
                Actions = (await GetActionModels(_item.Id)).ToArray(),
                SourceQueueId = message.SourceQueueId
            };

            // Overlays the stored file's history and files onto the already mapped item model,
            // leaving its Id untouched.
            Mapper.Map(_file, model.Item);

            // Fills model.Page.Group only when the page belongs to a group.
            buildMoveGroups(model.Page);

            // Runs last because it reads model.Page, model.Queue and model.Item, which are all
            // complete by this point.
            buildClientModel(model, _item, _file);

            return model;
        }

        private async Task claim(Guid itemId, IPrincipal user, CancellationToken cancellationToken)
        {
            // Only an unclaimed item is claimed, and an existing claim by another user is left
            // alone. The heartbeat is sent only when the ClaimItemCommand reports success.
            if (_item.Claimed == null)
            {
                var userId = IdentityHelper.GetUserId(user);
                _logger.Debug("Claim for {itemId} is empty, requesting {userId} to claim item", itemId, userId);
                var claimed = await _mediator.Send(new ClaimItemCommand(itemId, userId), cancellationToken);
                if (claimed)
                {
                    _logger.Debug("Claim successful, firing initial heartbeat");
                    await _keepAlive.Heartbeat(itemId, userId);
                }
            }
            else
            {
                _logger.Debug("Item {itemId}, already claimed", itemId);
            }
        }

        // ReSharper disable once UnusedMethodReturnValue.Local
        private Task guardQueue(Guid queueId)
        {
            // Checks the queue view operation for the thread's current principal. Instead of
            // throwing directly, it returns a faulted task, and the exception surfaces when the
            // caller awaits it.
            if (!_permissions.Authorize(Thread.CurrentPrincipal,
                    IndexingResource.ForQueue(queueId),
                    "http://webapps.prirator.com/authorization/operations/indexing/queue#view")
                )
            {
                return Task.FromException(new QueueNotFoundException(queueId));
            }

            return Task.CompletedTask;
        }

        private void buildMoveGroups(PageModel page)
        {
            // With no group, page.Group keeps whatever value the page mapping gave it.
            if (_page.Group == null)
            {
                return;
            }

            // Group membership stores only page ids, so each id is looked up against the full page
            // list. Ids with no matching page are dropped by NonNull, and the group's order is
            // kept.
            var allPages = _pageManagement.GetPages().ToList();

            page.Group = new GroupModel
            {
                CanMoveItems = _page.Group.Enabled,
                ControlName = _page.Group.ControlName,
                Members = Mapper.Map<GroupMemberModel[]>(
                    _page.Group
                         .Pages
                         .Select(p => allPages.FirstOrDefault(a => a.Id == p))
                         .NonNull())
            };
        }

        private void buildClientModel(DetailModel model, ItemDto item, IFile file)
        {
            // The display name is the subject file's name, or the item id when there is no
            // subject. Files with a null Type are left out of the client file list.
            model.ClientModel = new DetailClientModel
            {
                PageId = model.Page.Id,
                QueueId = model.Queue.Id,
                Item = new DetailItemModel
                {
                    Id = model.Item.Id,
                    Name = model.Item.Files
                                       .FirstOrDefault(t => t.Type == "subject")
                                       ?.Name ?? model.Item.Id,
                    Files = model.Item.Files
                                       .Select(f => new DetailItemFileModel
                                       {
                                           Id = f.Id,
                                           Name = f.Name,
                                           Type = f.Type,
                                           Include = Included(_page, f)
                                       })
                                       .Where(f => f.Type != null)
                                       .ToArray(),
                    History = Mapper.Map<HistoryEvent[]>(file.History.AsEnumerable()),
                    Processors = Mapper.Map<ItemProcessor[]>(item.Processors.AsEnumerable()),
                },
                Viewer = new ViewerConfigurationModel
                {
                    CanInclude = CanInclude(),
                    PdfViewerZoom = _page.Display.General.PdfViewerZoom,
                    PdfSidebar = _page.Display.General.PdfSidebar,
                    CanSplit = _page.Display.General.SplitEnabled

                }
            };
        }

        /// <summary>
        /// Returns true as soon as any upload or export stage in any action has a selected output
        /// format of Disabled. If the page has no such stage, or none has a selection, the result
        /// is false.
        /// </summary>
        private bool CanInclude()
        {
            foreach (var action in _page.Actions)
            {
                foreach (var stage in action.Stages)
                {
                    switch (stage)
                    {
                        case UploadProcessorStage upload:
                            if (upload.Selected?.OutputFormat == DirectoryOutputFormat.Disabled)
                            {
                                return true;
                            }
                            break;
                        case ExportFileProcessorStage export:
                            if (export.Selected?.OutputFormat == DirectoryOutputFormat.Disabled)
                            {
                                return true;
                            }
                            break;
                    }
                }
            }

            return false;
        }

        private static bool Included(IIndexingPage page, FileModel fileModel)
        {
            // Uses the selection of the first upload or export stage that has one, taken across
            // all actions in order. Later stages are ignored once a selection is found.
            OutputSelection selected = null;
            foreach (var stage in page.Actions.SelectMany(a => a.Stages))
            {
                switch (stage)
                {
                    case UploadProcessorStage upload:
                        selected = upload.Selected;
                        break;
                    case ExportFileProcessorStage export:
                        selected = export.Selected;
                        break;
                }

                if (selected != null)
                {
                    break;
                }
            }

            // Without any output selection on the page, no file is marked as included.
            if (selected == null)
            {
                return false;
            }

            // Preview and artefact files share the artefact flag. Any other type, or a missing
            // Selection, counts as not included. For example, an attachment with
            // Selection.Attachments set to true is included.
            switch (fileModel.Type)
            {
                case "attachment":
                    return selected.Selection?.Attachments == true;
                case "preview":
                case "artefact":
                    return selected.Selection?.Artefacts == true;
                case "subject":
                    return selected.Selection?.Subject == true;
            }

            return false;
        }

        private (ItemMetaDataField[] Fields, VueFieldModel[] Vue) GetFields()
        {
            // Loads the stored file by the id from the item's file reference and keeps it in _file
            // for buildFilter, Handle and buildClientModel.
            _file = _fileService.Get(_item.File.Id);

            // The page's field definitions are wrapped in the decorator before they are handed to
            // the metadata translator.
            var fields = new FindFieldConverterDecorator(_page.Fields);

            var filter = buildFilter();

            // Translates the file's metadata into fields for this page, applying the filter
            // context built from the same metadata.
            var list = _imfMapper
                .Translate(fields, filter, _file.Metadata)
                .ToList();

            // Both arrays come from one translation. The Vue array drops entries that have no Vue
            // model, so it can be shorter than the field array.
            return (list.ToArray(), list.Select(v => v.Vue).NonNull().ToArray());
        }

        private IFilterContext buildFilter()
        {
            // The filter context holds the file metadata, the subject's file path when a subject
            // exists, and the current user.
            var context = new FilterContextBuilderFactory().Default();

            context.AddMetadata(_file.Metadata);

            if (_file.Subject != null)
            {
                context.AddFilePath(_file.Subject.Name);
            }

            context.AddCurrentUser();

            return context.Build();
        }

        /// <summary>
        /// Only the action ids handled below produce models, and every other id is skipped. Each
        /// model that is produced is then enabled or disabled by the quota check for this item and
        /// action.
        /// </summary>
        private async Task<IEnumerable<ActionModel>> GetActionModels(Guid itemId)
        {
            var actions = new List<ActionModel>();
            foreach (var action in _page.Actions)
            {
                switch (action.Id)
                {
                    case "exception":
                        var commentsDialog = action.Frontends?
                                                   .OfType<CommentsDialog>()
                                                   .FirstOrDefault();

                        actions.Add(new RejectActionModel
                        {
                            EnableComments = true,
                            Id = action.Id,
                            Name = action.Name,
                            ExceptionCommentsMandatory = commentsDialog?.Mandatory ?? false
                        });
                        break;

                    case "route":
                        // When the route action has no queue selection dialog, the routing model
                        // keeps its default values and has no default or current target page.
                        var selectionDialog = action.Frontends?
                                                    .OfType<QueueSelectionDialog>()
                                                    .FirstOrDefault();

                        var routing = new RouteActionModel
                        {
                            Id = action.Id,
                            Name = action.Name,
                            Routing = new RoutingModel()
                        };

                        if (selectionDialog != null)
                        {
                            routing.Routing.Selectable = selectionDialog.UserSelectablePage;
                            routing.Routing.RestrictRouteToGroup = selectionDialog.RestrictRouteToGroup;
                            routing.Routing.RouteCommentsMandatory = selectionDialog.RouteCommentsMandatory;
                            routing.Routing.Default = new RouteTargetPageModel
                            {
                                Id = selectionDialog.DefaultPage
                            };
                            routing.Routing.Current = new RouteTargetPageModel()
                            {
                                Id = _page.Id,
                                Name = _page.Name
                            };
                        }

                        actions.Add(routing);

                        break;

                    case "save":
                        actions.Add(new SaveActionModel
                        {
                            Id = action.Id,
                            Name = action.Name
                        });
                        break;

                    case "download":
                        actions.Add(new DownloadActionModel
                        {
                            Id = action.Id,
                            Name = action.Name
                        });
                        break;

                    case "submit":
                        actions.Add(new ApproveActionModel
                        {
                            Id = action.Id,
                            Name = action.Name
                        });
                        break;

                    case "delete":
                        // The delete action is offered only to principals allowed the page's
                        // delete operation. Otherwise it is skipped, together with its quota
                        // check.
                        if (!_permissions.Authorize(Thread.CurrentPrincipal,
                            IndexingResource.ForPage(_page.Id),
                            "http://webapps.prirator.com/authorization/operations/indexing/page/action#delete")
                        )
                        {
                            continue;
                        }

                        actions.Add(new DeleteActionModel
                        {
                            Id = action.Id,
                            Name = action.Name
                        });

                        break;

                    // Skipping unknown ids here avoids the code below, which assumes a model was
                    // just added.
                    default:
                        continue;
                }

                // The last entry in the list is the model added by the case above, because every
                // path that reaches this line added exactly one.
                var model = actions[actions.Count - 1];

                // For example, when the quota check reports false for the "save" action, its
                // SaveActionModel is marked Disabled but is still returned.
                var canProcess = await _quotaFacade.CanProcess(itemId, action.Id);

                model.Disabled = !canProcess;
            }

            return actions;
        }

        private ProcessingModel GetProcessingModel()
        {
            // Reads the claim as it was loaded at the start of Handle. The message shows the claim
            // time in local time using a 12-hour clock, and the user's id serves as both Id and
            // Name.
            if (_item.Claimed != null)
            {
                return new ProcessingModel
                {
                    Message = $"{_item.File.Name} is currently being processed by {_item.Claimed.UserId}, it was claimed at {_item.Claimed.Timestamp.ToLocalTime():hh:mm tt}",
                    User = new IndexingUserModel
                    {
                        Id = _item.Claimed.UserId,
                        Name = _item.Claimed.UserId
                    },
                    Timestamp = _item.Claimed.Timestamp.ToInstant()
                };
            }

            // An item with no claim at load time has no processing state.
            return null;
        }
    }
}
