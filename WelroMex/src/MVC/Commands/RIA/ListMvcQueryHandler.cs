/*
 * Turns a request for one queue of an indexing page into the list view model. Handle sends the
 * page and queue ids through the mediator as a ListQuery, then BuildModel shapes the returned
 * ListResult. It sorts the items and slices out a 50-item page, maps each item's metadata and
 * history, and builds header, pagination and navigation links with the UrlHelper. Overview and
 * search links need manager permission on the page, and the uploads link needs an upload submit
 * configuration. The item and page sequences are not materialized here, so mapping runs when the
 * model is enumerated.
 */
using System.Threading;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using PriraTor.WebApps.Core.Metadata.Values;
using WelroMex.MVC.Models.RIA;
using WelroMex.Controllers;
using WelroMex.Models.Settings.AppPages;
using WelroMex.New_Business.Commands.Pages;
using WelroMex.New_Business.Commands.Pages.RIA;
using WelroMex.New_Core.Interfaces.Types;
using WelroMex.New_Core.Mediator;
using WelroMex.Models.Settings.Fields;
using WelroMex.New_Business.Metadata.Values;
using WelroMex.New_Business.Types.File.Directory;
using WelroMex.New_Core.Interfaces.Types.Files.History;
using WelroMex.Types;
using WelroMex.Types.Helpers;
using MediatR;
using Serilog;
using Models_Shared = WelroMex.Models.Shared;

namespace WelroMex.MVC.Commands.RIA
{
    [Metered]
    public class ListMvcQueryHandler : IRequestHandler<ListMvcQuery, IndexingListModel>
    {
        private readonly IMediator _mediator;
        /// <summary>
        /// Number of items per list page. It is used both to slice the sorted items and to count
        /// the pages, so the two always agree.
        /// </summary>
        private const int PageSize = 50;
        private readonly ILogger _logger;
        private readonly System.Web.Mvc.UrlHelper _urlHelper;
        private readonly EncodingHelper _encodingHelper;
        private readonly PermissionHelper _permissionHelper;
        private readonly IPrincipal _principal;

        public ListMvcQueryHandler(IMediator mediator, ILogger logger, System.Web.Mvc.UrlHelper urlHelper,
            EncodingHelper encodingHelper, PermissionHelper permissionHelper, IAuthenticationService authenticationService, IPrincipal principal)
        {
            _mediator = mediator;
            _logger = logger;
            _urlHelper = urlHelper;
            _encodingHelper = encodingHelper;
            _permissionHelper = permissionHelper;
            _principal = principal;
        }

        /// <summary>
        /// Only the page id and queue id go to the shared list query. Ordering and paging from the
        /// message are applied afterwards by BuildModel.
        /// </summary>
        public async Task<IndexingListModel> Handle(ListMvcQuery message, CancellationToken cancellationToken)
        {
            _logger.Debug("Delegating to shared RIA command");
            var query = new ListQuery(message.PageId, message.QueueId);
        
            var result = await _mediator.Send(query);
            _logger.Debug("Shared command successful. Constructong model");
            return BuildModel(message, result);
        }

        private IndexingListModel BuildModel(ListMvcQuery message, ListResult result)
        {
           // Manager permission on the page gates the Overview and Search links; any lower level
           // leaves them null.
           var CanAccessManagerPages = _permissionHelper.PermissionForPage(result.Page, _principal) == Models_Shared.PermissionLevel.Manager;
           // True only when the page's submit configuration is an UploadConfiguration. It decides
           // whether the Uploads link is built and does not look at the user.
           var CanAccessPage = result.Page.SubmitConfiguration is UploadConfiguration;


            // ItemCount counts every item the shared query returned, not just the current page.
            // PageTitle falls back to an empty string when the page has no name.
            var model = new IndexingListModel
            {
                Items = GetPagenatedResults(message, result),
                ItemCount = result.Items.Count(),
                OverviewUrl = CanAccessManagerPages ? _urlHelper.Action("Overview", "RIA", new {id = message.PageId }) : null,
                PageId = message.PageId,
                QueueName = message.QueueId,
                SearchUrl = CanAccessManagerPages ? _urlHelper.Action("Search", "RIA", new {id = message.PageId }) : null,
                ShowHistoryDetail = result.Page.ShowHistoryInDetail,
                ShowSummaryByDefault = result.Page.ShowSummaryByDefault,
                UploadsError = false,
                UploadsUrl = CanAccessPage ?  _urlHelper.Action("Uploads", "RIA", new {id = message.PageId }) : null,
                PageTitle =  result.Page.PageName ?? "",
                Pages = GetPaginationModel(message, result),
                Headers = GetHeaderModel(message)
            };
            _logger.Verbose("Built model {Model}",model);
            return model;
        }



        /// <summary>
        /// Builds one header per ListOrderBy value, in enum order. The column that is currently
        /// sorted links to the opposite direction, so ascending becomes descending and descending
        /// becomes ascending; every other column links to ascending. Ordered is 1 for the current
        /// ascending column, -1 for the current descending one and 0 otherwise. Each link keeps the
        /// current page number and the base64-encoded queue.
        /// </summary>
        private HeaderModel[] GetHeaderModel(ListMvcQuery query) =>
            Enum.GetValues(typeof(ListMvcQuery.ListOrderBy))
                .OfType<ListMvcQuery.ListOrderBy>()
                .Select(order => new HeaderModel
                {
                    Id = Enum.GetName(typeof(ListMvcQuery.ListOrderBy), order),
                    OrderAction = query.OrderBy == order
                        ? query.OrderByAscending
                            ? _urlHelper.Action("List", "RIA", new
                            {
                                id = query.PageId,
                                queue = _encodingHelper.ToBase64(query.QueueId),
                                page = query.PageNumber,
                                orderBy = Enum.GetName(typeof(ListMvcQuery.ListOrderBy), order),
                                orderByAscending = false
                            })
                            : _urlHelper.Action("List", "RIA", new
                            {
                                id = query.PageId,
                                queue = _encodingHelper.ToBase64(query.QueueId),
                                page = query.PageNumber,
                                orderBy = Enum.GetName(typeof(ListMvcQuery.ListOrderBy), order),
                                orderByAscending = true
                            })
                        : _urlHelper.Action("List", "RIA", new
                        {
                            id = query.PageId,
                            queue = _encodingHelper.ToBase64(query.QueueId),
                            page = query.PageNumber,
                            orderBy = Enum.GetName(typeof(ListMvcQuery.ListOrderBy), order),
                            orderByAscending = true
                        }),
                    Ordered = query.OrderBy == order ? query.OrderByAscending ? 1 : -1 : 0
                }).ToArray();

        private IEnumerable<IndexingItemModel> GetPagenatedResults(ListMvcQuery message, ListResult result)
        {
            // Offset of the first item on the requested page. Page 3 gives (3 - 1) * 50 = 100, so
            // items 101 to 150 are shown; page 1 skips nothing.
            var resultNumber = (message.PageNumber - 1) * PageSize;
            var items = result.Items;

            IOrderedQueryable<IIndexingItem> orderBy ;
            var ascending = message.OrderByAscending;
            switch (message.OrderBy)
            {
                case ListMvcQuery.ListOrderBy.Name:
                    orderBy = ascending
                        ? items.OrderBy(item => item.Name)
                        : items.OrderByDescending(item => item.Name);
                    break;
                case ListMvcQuery.ListOrderBy.Timestamp:
                    _logger.Verbose("Ordering by Timestamp");
                    orderBy = ascending
                        ? items.OrderBy(item => item.Created)
                        : items.OrderByDescending(item => item.Created);
                    break;
                case ListMvcQuery.ListOrderBy.Size:
                    _logger.Verbose("Ordering by File Size");

                    orderBy = ascending
                        ? items.OrderBy(item => item.Size)
                        : items.OrderByDescending(item => item.Size);
                    break;
                // Any unlisted order falls back to ascending creation time and ignores the
                // ascending flag.
                default:
                    _logger.Warning("Unrecognised orderer provided. Using default ordering scheme");
                    orderBy = items.OrderBy(item => item.Created);
                    break;
            }
            // Sorting must come before Skip and Take so that each page is a contiguous slice of
            // the full ordering. The Select is not enumerated here, so GetItemModel runs when
            // Items is read.
            var page = orderBy
                .Skip(resultNumber)
                .Take(PageSize)
                .Select(item => GetItemModel(item, result));

            return page;
        }

        /// <summary>
        /// Each page link keeps the current queue and ordering but uses the page's UrlName as its
        /// id, whereas the header links use the message's PageId.
        /// </summary>
        private PaginationModel GetPaginationModel(ListMvcQuery message, ListResult result)
        {
            // Float division rounded up. 101 items give ceil(2.02) = 3 pages, 100 items give
            // exactly 2, and no items give zero pages, which makes an empty list.
            var pages = (int) Math.Ceiling(result.Items.Count()/(float) PageSize);
            return new PaginationModel
            {
                CurrentPage = message.PageNumber,
                Pages = Enumerable.Range(1, pages)
                    .Select(i => new PaginationPageModel
                    {
                        Index = i,
                        Path = _urlHelper.Action("List", "RIA", new
                        {
                            page = i,
                            id = result.Page.UrlName,
                            queue = _encodingHelper.ToBase64(message.QueueId),
                            orderBy = Enum.GetName(typeof(ListMvcQuery.ListOrderBy), message.OrderBy),
                            orderByAscending = message.OrderByAscending
                        })
                    })
                    .OrderBy(p => p.Index)
            };
        }

        private IndexingItemModel GetItemModel(IIndexingItem item, ListResult result)
        {
            _logger.Verbose("Generating index item model for {item}", item);
            // History and Metadata stay null when the item has none. Metadata entries that map to
            // null, such as grid values without a matching grid field, are dropped.
            // CurrentlyProcessing and UploadState are always null here. The detail link encodes
            // the queue from the result rather than from the message.
            var model = new IndexingItemModel
            {
                Created = item.Created,
                CurrentlyProcessing = null,
                DetailUrl =
                    _urlHelper.Action("Detail", "RIA",
                        new {id = result.Page.UrlName, queue = _encodingHelper.ToBase64(result.Queue), file = item.Id}),
                History = item.History?.Events.Select(GetHistoryModel).ToArray(),
                Id = item.Id,
                Metadata = item.Metadata?.Values
                    .Select(pdi => GetMetadataModel(pdi, result.Page))
                    .Where(m => m != null)
                    .ToArray(),
                Name = item.Name,
                Thumbnail = item.Thumbnail,
                UploadState = null,
                Size = item.Size,
            };
            _logger.Verbose("Generated item model {model}", model);
            return model;
        }

        private IndexingItemMetadataModel GetMetadataModel(PriraTor.WebApps.Core.Metadata.IMetaDataItem arg,
            RIAPage page)
        {
            // Yields null when no configured field matches the item's id, and throws if more than
            // one does.
            var field = page.Fields.MapToFindFields().SingleOrDefault(f => f.FieldName == arg.Id);

            IndexingItemMetadataModel model= null;
            switch (arg)
            {
                case SingleMetadataItem single:
                    switch (field)
                    {
                        // Checkbox-type fields keep several choices in one semicolon-separated
                        // string, so "a;b" becomes the two values a and b.
                        case CustomField cf when
                            cf.FieldType == Helpers.FieldTypes.CheckBoxes ||
                            cf.FieldType == Helpers.FieldTypes.LookupCheckBoxes:
                            model = new MultipleValueItemMetadataModel
                            {
                                Values = single.Value.Split(';')
                            };
                            break;
                        default:
                            model = new SingleValueItemMetadataModel
                            {
                                Value = single.Value
                            };
                            break;
                    }
                    break;
                case MultipleMetadataItem multiple:
                    model = new MultipleValueItemMetadataModel
                    {
                        Values = multiple.Values
                            .Select(v => v.Value)
                            .ToArray()
                    };
                    break;
                case GridMetadataItem grid:
                    // Grid values are shown only when the configured field is a GridField.
                    // Otherwise null is returned and the caller's null filter drops the entry.
                    if (!(field is GridField gridField)) return null;
                    // Columns come from the field configuration, while each row cell is mapped
                    // recursively through this method against the same page.
                    model = new TableValueItemMetadataModel
                    {
                        Columns = gridField.Columns.Select(c => new ColumnRowItemMetadataModel
                        {
                            Id = c.FieldName,
                            Name = c.DisplayName
                        }).ToArray(),
                        Rows = grid.Rows.Select(r => r.Columns.Select(c => GetMetadataModel(c, page)).ToArray()).ToArray()
                    };
                    break;
            }

            // Configured field settings take precedence over the item's own name and id. Without a
            // field, the entry is not shown in the summary.
            model.DisplayName = field?.DisplayName ?? arg.Name;
            model.Id = field?.FieldName ?? arg.Id;
            model.ShowInSummary = field?.ShowInSummary ?? false;
            return model;
        }

        private IndexingItemHistoryModel GetHistoryModel(IHistoryNode<IHistoryEvent> arg)
        {
            IndexingItemHistoryModel model;
            switch (arg)
            {
                // Upload events carry their message base64-encoded, so it is decoded for display.
                // Upload entries get no user.
                case UploadHistoryNode upload:
                    model = new UploadItemHistoryModel
                    {
                        Status = Enum.GetName(typeof(UploadHistoryStatus), upload.Status),
                        Comments = _encodingHelper.FromBase64(upload.Message)
                    };
                    break;
                default:
                    // Other events expose only a user identifier, which is used as both the user's
                    // id and display name.
                    model = new IndexingItemHistoryModel
                    {
                        Comments = arg.Comments,
                        User = new UserModel
                        {
                            Id = arg.User,
                            Name = arg.User
                        }
                    };
                    break;
            }
            // Event and timestamp are filled in for every history kind after the type-specific
            // part.
            model.Event = new IndexingHistoryEventModel
            {
                Id = arg.Event.Id,
                Name = arg.Event.Name
            };
            model.Timestamp = arg.Timestamp;
            return model;
        }
    }
}
