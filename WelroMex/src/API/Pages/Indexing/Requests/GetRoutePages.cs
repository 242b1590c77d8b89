/*
 * Returns the enabled indexing pages a user may pick as the destination when routing an item. The
 * handler finds the page that owns the item's queue type. That page must have a "route" action
 * with a QueueSelectionDialog frontend that allows choosing a page. The handler then offers either
 * the pages of that page's group or every indexing page. Any missing configuration is reported as
 * an InvalidOperationException.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Administration.Pages.Indexing.Processing;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Util.Enumerable;
using WelroMex.API.Pages.Indexing.Models;
using WelroMex.API.Util.Validation;
using FluentValidation;
using MediatR;

namespace WelroMex.API.Pages.Indexing.Requests
{
    public static class GetRoutePages
    {
        public class Request : IRequest<IndexingPageModel[]>
        {
            public string ItemId { get; }

            public Request(string itemId)
            {
                ItemId = itemId;
            }
        }

        public class Validator : AbstractValidator<Request>
        {
            public Validator()
            {
                // ItemId must pass the Guid rule, since getPage parses it with new Guid.
                RuleFor(request => request.ItemId).Guid();
            }
        }

        public class Handler : IRequestHandler<Request, IndexingPageModel[]>
        {
            private readonly IPageManagementService _pageManagement;

            private readonly IndexingReadContext _read;

            public Handler(IPageManagementService pageManagement, IndexingReadContext read)
            {
                _pageManagement = pageManagement;
                _read = read;
            }

            public async Task<IndexingPageModel[]> Handle(Request request, CancellationToken cancellationToken)
            {
                var page = getPage(request);

                var action = page.Actions.FirstOrDefault(a => a.Id == "route");
                if (action == null)
                    throw new InvalidOperationException("Action not configured");

                // Only the first QueueSelectionDialog on the action is considered.
                var frontend = action.Frontends.OfType<QueueSelectionDialog>().FirstOrDefault();
                if (frontend == null)
                    throw new InvalidOperationException("Queue selection frontend not configured");
                if (!frontend.UserSelectablePage)
                    throw new InvalidOperationException("Cannot select route page");

                var allIndexingPages = _pageManagement.GetPages().OfType<IIndexingPage>();

                // The group restriction applies only when the page belongs to a group and the
                // dialog asks for it. Group entries are resolved by id against the indexing pages,
                // and entries that resolve to nothing are dropped by NonNull.
                var routePages = page.Group != null && frontend.RestrictRouteToGroup
                    ? page.Group.Pages.Select(p => allIndexingPages.GetPage<IIndexingPage>(p)).NonNull()
                    : allIndexingPages;

                // Output
                return getMapper().Map<IndexingPageModel[]>(routePages.Where(p => p.Enabled));
            }

            private IMapper getMapper()
            {
                return new MapperConfiguration(cfg =>
                {
                    cfg.CreateMap<IIndexingPage, IndexingPageModel>();
                }).CreateMapper();
            }

            private IIndexingPage getPage(Request request)
            {
                // Get current page
                var typeId = _read.Items.Where(i => i.Id == new Guid(request.ItemId))
                    .Select(dto => dto.Queue.TypeId).FirstOrDefault();

                // The item's queue type id ties it to a page: the first indexing page that
                // declares a queue type with that id is the current page.
                return _pageManagement.GetPages().OfType<IIndexingPage>()
                    .FirstOrDefault(page => page.QueueTypes.Any(t => t.Id == typeId));
            }
        }
    }
}
