/*
 * Builds the list-view model for one queue of an indexing page as a MediatR query. The caller
 * sends a Request, the Validator requires a page id, and the Handler does the work. The Handler
 * first checks page view permission and loads the page. It then settles on a queue id, taken from
 * the request or from the queue service's default for the page, and checks queue view permission.
 * Last, it copies the page's display settings into a ListModel and its nested Vue configuration,
 * mapping detail columns through a shared AutoMapper instance and keeping only the bulk actions
 * the user may use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Administration.Pages.Indexing.Processing;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.Indexing;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Indexing.Services;
using WelroMex.MVC.Pages.Indexing.Models;
using WelroMex.Pages;
using FluentValidation;
using MediatR;

namespace WelroMex.MVC.Pages.Indexing.Queries
{
    /// <summary>
    /// Groups the request, its validator and its handler so the three types travel together under
    /// one query name.
    /// </summary>
    public static class GetListQueue
    {
        /// <summary>
        /// Immutable query message: every property is get-only and set once by the constructor.
        /// </summary>
        public class Request : IRequest<ListModel>
        {
            public string PageId { get; }
            public string QueueId { get; }
            public string Filter { get; }
            /// <summary>
            /// Used for the default-queue lookup and the bulk-action checks; the page, queue and
            /// upload checks read Thread.CurrentPrincipal instead.
            /// </summary>
            public IPrincipal User { get; }


            /// <summary>
            /// Note the argument order, with user before filter; no argument is checked here, so
            /// null values pass straight through.
            /// </summary>
            public Request(string pageId, string queueId, IPrincipal user, string filter)
            {
                PageId = pageId;
                QueueId = queueId;
                User = user;
                Filter = filter;
            }
        }

        public class Validator : AbstractValidator<Request>
        {
            public Validator()
            {
                // Only the page id is required; a missing or non-GUID queue id falls back to the
                // page's default queue.
                RuleFor(request => request.PageId).NotNull();
            }
        }

        /// <summary>
        /// Builds its result from the page configuration, the queue service, the indexing read
        /// model and two permission services.
        /// </summary>
        public class Handler : IRequestHandler<Request, ListModel>
        {
            private readonly IPageManagementService _pageManagement;
            private readonly IQueueService _queueService;
            private readonly IndexingReadContext _readModel;
            /// <summary>
            /// Used for the page, queue and upload checks, always against Thread.CurrentPrincipal.
            /// </summary>
            private readonly IPermissionsService _permissions;
            /// <summary>
            /// Same interface as _permissions but a separate constructor argument; used only by
            /// guardBulkAction, against the request's user.
            /// </summary>
            private readonly IPermissionsService _authz;

            /// <summary>
            /// Built once and shared by every handler instance, so the column maps are configured a
            /// single time.
            /// </summary>
            private static readonly IMapper Mapper = createMapper();

            /// <summary>
            /// Builds the column maps once; ThumbnailSize values are turned into strings through
            /// ToString.
            /// </summary>
            private static IMapper createMapper()
            {
                var configuration = new MapperConfiguration(expression =>
                {
                    expression
                        .CreateMap<ICustomColumn, VueDetailColumn>();
                    // IncludeBase reuses the ICustomColumn mapping so each derived column type
                    // also gets the common column fields.
                    expression
                        .CreateMap<IMetadataColumn, MetadataColumn>()
                        .IncludeBase<ICustomColumn, VueDetailColumn>();

                    expression
                        .CreateMap<IActionColumn, ActionColumn>()
                        .IncludeBase<ICustomColumn, VueDetailColumn>();

                    expression
                        .CreateMap<IFileInformationColumn, FileInformationColumn>()
                        .IncludeBase<ICustomColumn, VueDetailColumn>();

                    // Thumbnail sizes reach the view as their enum names.
                    expression
                        .CreateMap<Models.ThumbnailSize, string>()
                        .ConvertUsing(size => size.ToString());
                });

                return configuration.CreateMapper();
            }

            /// <summary>
            /// Stores the injected services; none are checked for null, so a missing one fails only
            /// when it is first used.
            /// </summary>
            public Handler(
                IQueueService queueService,
                IPageManagementService pageManagement,
                IndexingReadContext readModel,
                IPermissionsService permissions,
                IPermissionsService authz
            )
            {
                _queueService = queueService;
                _readModel = readModel;
                _permissions = permissions;
                _pageManagement = pageManagement;
                _authz = authz;
            }

            /// <summary>
            /// Steps run in a fixed order: page guard, page lookup, queue resolution, queue guard,
            /// model building; each earlier step can end the request with an exception.
            /// </summary>
            public async Task<ListModel> Handle(Request request, CancellationToken cancellationToken)
            {
                // Page permission is checked before the page is looked up, so an unauthorised user
                // gets AppPageNotFoundException whether or not the page exists.
                await guardPage(request);

                // Throws InvalidOperationException when no indexing page has the requested id.
                var page = getPage(request);

                // An unparsable queue id is treated the same as none and falls back to the default
                // queue.
                var queueId = Guid.TryParse(request.QueueId, out var guid) ? guid : (Guid?)null;

                // Example: QueueId "abc" fails TryParse, so queueId is null here and the page's
                // default queue is used.
                if (queueId == null)
                {
                    // The default lookup receives the request's user and the cancellation token;
                    // its result may still be null.
                    queueId = await GetOrCreateDefaultQueue(page.Id, cancellationToken, request.User);
                }
                else
                {
                    // A well-formed id that matches no queue throws QueueNotFoundException instead
                    // of falling back to the default.
                    queueId = _readModel.Queues.SingleOrDefault(q => q.Id == queueId)?.Id ??
                              throw new QueueNotFoundException(queueId);
                }

                // The default lookup may return null; the view then gets only the page name and no
                // queue settings.
                if (queueId == null)
                {
                    // Early result; every queue-dependent field keeps its default value.
                    return new ListModel
                    {
                        PageName = page.Name
                    };
                }
                
                // Queue view permission is checked only once a queue id is known.
                await guardQueue(queueId);

                // When List.Content is null, every flag derived from it falls back to false and
                // HiddenFields to an empty array. EnableUploads needs both AllowUploads and the
                // upload permission; && short-circuits, so no authorization call is made when
                // uploads are off.
                var model = new ListModel
                {
                    PageName = page.Name,
                    QueueId = queueId.Value,
                    EnableMetadata = page.Display.List.Content?.EnableMetadata ?? false,
                    EnableUploads = page.Display.General.AllowUploads &&
                                    _permissions.Authorize(
                                        Thread.CurrentPrincipal, IndexingResource.ForQueue(queueId.Value),
                                        "http://webapps.prirator.com/authorization/operations/indexing/queue#upload"),
                    CustomMetaDataSelection = page.Display.List.Content?.CustomMetaDataSelection ?? false,
                    HiddenFields = page.Display.List.Content?.HiddenFields ?? new string[0],
                    ShowMetadata = page.Display.List.Content?.ShowMetadata ?? false,
                    ListShowHistory = page.Display.List.Content?.ListShowHistory ?? false,
                    DefaultView = page.Display.List.DefaultView,

                    CustomColumns = page.Display.List.Detail.Columns
                        .OfType<IMetadataColumn>()
                        .Select(c => c.Metadata)
                        .ToArray()
                };
                
                // Settings for the Vue front end; the filter text is passed through unchanged and
                // not checked here.
                var listConfiguration = new VueListConfiguration
                {
                    QueueId = queueId.Value.ToString(),
                    Filter = request.Filter,
                    DefaultView = page.Display.List.DefaultView
                };
                
                // Repeats the Content-derived flags of the model. When Content or its
                // ThumbnailSize is missing, GetValueOrDefault yields the default value of that
                // enum before mapping.
                listConfiguration.Content = new VueListContentConfiguration
                {
                    EnableMetadata = page.Display.List.Content?.EnableMetadata ?? false,
                    ShowMetadata = page.Display.List.Content?.ShowMetadata ?? false,
                    ListShowHistory = page.Display.List.Content?.ListShowHistory ?? false,
                    CustomMetaDataSelection = page.Display.List.Content?.CustomMetaDataSelection ?? false,
                    HiddenFields = page.Display.List.Content?.HiddenFields ?? new string[0],
                    Thumbnail = Mapper.Map<Models.ThumbnailSize>(
                        (page.Display.List?.Content?.ThumbnailSize).GetValueOrDefault()),
                    Enabled = page.Display.List.Content?.Enabled ?? false,
                };

                // Columns is null rather than empty when detail is disabled or has no columns.
                // BulkActions is filled by ToArray, which runs the lazy getBulkActions and so its
                // permission checks right here.
                listConfiguration.Detail = new VueListDetailConfiguration
                {
                    Enabled = page.Display.List.Detail?.Enabled ?? false,
                    ShowThumbnails = page.Display.List.Detail?.ShowThumbnails ?? false,
                    Columns = page.Display.List.Detail.Enabled &&
                              page.Display.List.Detail.Columns.Any()
                        ? Mapper.Map<VueDetailColumn[]>(
                            page.Display.List.Detail.Columns)
                        : null,
                    BulkActions = getBulkActions(page, request.User, queueId.Value, page.Id).ToArray()
                };
                
                // Same test as model.EnableUploads, run a second time, so the authorization
                // service is called twice per request when uploads are allowed.
                listConfiguration.EnableUpload = page.Display.General.AllowUploads &&
                                   _permissions.Authorize(
                                       Thread.CurrentPrincipal, IndexingResource.ForQueue(queueId.Value),
                                       "http://webapps.prirator.com/authorization/operations/indexing/queue#upload");

                // Copied straight from the page settings with no defaults, so AutoRefresh must be
                // present.
                listConfiguration.AutoRefresh = new VueAutoRefreshConfiguration
                {
                    Enabled = page.Display.List.AutoRefresh.Enabled,
                    Timeout = page.Display.List.AutoRefresh.Timeout
                };

                // The model carries its front-end configuration in Vue; the same flags exist both
                // on the model and inside this object.
                model.Vue = listConfiguration;

                return model;
            }
            
            /// <summary>
            /// Iterator method: nothing runs until the result is enumerated, and the output keeps
            /// the order of the configured bulk actions.
            /// </summary>
            private IEnumerable<Models.Action> getBulkActions(IIndexingPage page, IPrincipal user, Guid queueId, string pageId)
            {
                // With the detail view disabled, or no bulk actions configured, no actions are
                // yielded.
                var bulkActions = (page.Display.List.Detail.Enabled
                    ? page.Display.List.Detail.BulkActions
                    : null) ?? Enumerable.Empty<IBulkAction>();
                
                // Disabled bulk actions are filtered out before any permission check is made.
                foreach (var action in bulkActions.Where(a => a.Enabled))
                {
                    // Actions the user may not use are dropped silently rather than failing the
                    // whole list.
                    if(!guardBulkAction(action, user, queueId, pageId)) continue;
                    
                    // A bulk action only references a page action by id; with no matching page
                    // action it is skipped.
                    var actionConfiguration = page.Actions.FirstOrDefault(a => a.Id == action.Id);

                    if (actionConfiguration == null) continue;

                    // Display data comes from the matching page action, not from the bulk action,
                    // which supplies only the id and the access rule.
                    yield return new Models.Action
                    {
                        Id = actionConfiguration.Id,
                        Name = actionConfiguration.Name,
                        Icon = actionConfiguration.Display.Icon,
                        Colour = actionConfiguration.Display.Colour,
                        Frontend = getFrontend(actionConfiguration.Frontends)
                    };
                }
            }

            /// <summary>
            /// Turns a frontend configuration into the model type the view expects.
            /// </summary>
            private ActionFrontend getFrontend(IEnumerable<IFrontEnd> frontends)
            {
                // Only the first configured frontend is used; an unrecognised frontend type yields
                // null.
                var frontEnd = frontends?.FirstOrDefault();

                if (frontEnd == null)
                {
                    return null;
                }
                
                switch (frontEnd)
                {
                    // Matched by runtime type; the first case that fits wins.
                    case CommentsDialog commentsDialog:
                        return new Models.Actions.CommentsDialogModel(commentsDialog);
                    case QueueSelectionDialog queueSelectionDialog:
                        return new Models.Actions.QueueSelectionDialogModel(queueSelectionDialog);
                    case MergeDialog mergeDialog:
                        return new Models.Actions.MergeDialogModel(mergeDialog);
                }

                return null;
            }

            private bool guardBulkAction(IBulkAction action, IPrincipal user, Guid queueId, string pageId)
            {
                // Access values must match exactly; any other or null value denies the action.
                switch (action.Access)
                {
                    // Example: Access "users" is allowed when the request user may view this
                    // queue.
                    case "users":
                        return _authz.Authorize(user, IndexingResource.ForQueue(queueId),
                            "http://webapps.prirator.com/authorization/operations/indexing/queue#view");
                    case "managers":
                        // Managers are checked against the page overview permission, not against
                        // the queue.
                        return _authz.Authorize(user, IndexingResource.ForPage(pageId),
                            "http://webapps.prirator.com/authorization/operations/indexing/page#overview");
                    case "administrators":
                        // Administrators are decided by the role check alone, without the
                        // authorization service.
                        return user.IsInRole("http://ewa.prirator.com.au/security/roles/administrator");
                }
                return false;
            }

            /// <summary>
            /// Returns a faulted task instead of throwing, so the QueueNotFoundException surfaces
            /// at the await in Handle. queueId.Value needs a value; Handle returns early before
            /// calling this when the id is null.
            /// </summary>
            private Task guardQueue(Guid? queueId)
            {
                // An unauthorised queue is reported as not found, hiding whether it exists.
                if (!_permissions.Authorize(Thread.CurrentPrincipal, IndexingResource.ForQueue(queueId.Value),
                    "http://webapps.prirator.com/authorization/operations/indexing/queue#view"))
                {
                    return Task.FromException(new QueueNotFoundException(queueId));
                }
                
                    return Task.CompletedTask;
                
            }

            /// <summary>
            /// Same pattern as guardQueue: a denied page view becomes a faulted task carrying
            /// AppPageNotFoundException, seen when Handle awaits it.
            /// </summary>
            private Task guardPage(Request request)
            {
                if (!_permissions.Authorize(Thread.CurrentPrincipal, IndexingResource.ForPage(request.PageId),
                    "http://webapps.prirator.com/authorization/operations/indexing/page#view"))
                {
                    return Task.FromException(new AppPageNotFoundException(request.PageId));
                }

                return Task.CompletedTask;

            }

            /// <summary>
            /// Reads every page from the management service and takes the first whose id equals the
            /// request's page id by ordinary string equality, so case matters.
            /// </summary>
            private IIndexingPage getPage(Request message)
            {
                // A missing page and a page of another type both end in the same "not an indexing
                // page" error.
                var page = _pageManagement.GetPages()
                        .FirstOrDefault(p => p.Id == message.PageId) as IIndexingPage;

                if (page == null)
                {
                    throw new InvalidOperationException("Page is not an indexing page");
                }

                return page;
            }

            

            /// <summary>
            /// Only awaits the queue service's default-queue lookup for the page and passes its
            /// nullable result back to Handle; it is the one public member besides Handle.
            /// </summary>
            public async Task<Guid?> GetOrCreateDefaultQueue(string pageId, CancellationToken ct,
                IPrincipal user)
            {
                return await _queueService.GetDefaultQueueForPage(pageId, ct, user);
            }
        }
    }
}
