/*
 * Answers a MediatR request for the indexing items waiting in one queue of one RIA page.
 * ListQuerySecurityValidator checks the caller's permission on the page id. ListQueryHandler then
 * looks the page up, confirms it is an RIA page, wraps it in an indexing proxy and asks the
 * indexing page service for the queue's files. The handler returns those files, the page and the
 * queue id together in a ListResult. A missing page, a page of another type and a denied caller
 * all end in AppPageNotFoundException.
 */
using System.Threading;
using System;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using Serilog;
using MediatR;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using WelroMex.New_Core.Interfaces;
using WelroMex.New_Core.Interfaces.Factories.Proxies;
using WelroMex.New_Core.Interfaces.Services;
using WelroMex.New_Core.Interfaces.Types;
using WelroMex.New_Core.Mediator;
using WelroMex.Interfaces.Services;
using WelroMex.Models.Settings.AppPages;
using WelroMex.New_Core.Types;
using WelroMex.New_Business.Services;

namespace WelroMex.New_Business.Commands.Pages.RIA
{
    public class ListQuery : IRequest<ListResult>
    {
        public ListQuery(string pageId, string queueId)
        {
            PageId = pageId;
            QueueId = queueId;
        }

        public string PageId { get; }

        public string QueueId { get; }
    }

    public class ListQuerySecurityValidator : SecurityValidator<ListQuery>
    {
        private readonly ILogger _logger;
        private readonly IPermissionsService _permissions;

        public ListQuerySecurityValidator(ILogger logger, IPrincipal user, IPermissionsService permissions) : base(logger, user)
        {
            _logger = logger;
            _permissions = permissions;
        }

        /// <summary>
        /// Checks whether the user may perform the page view operation on the indexing resource for
        /// this page id. A refusal throws AppPageNotFoundException rather than an access error, so
        /// a denied caller cannot tell an existing page from a missing one. On success it returns
        /// the completed Unit task.
        /// </summary>
        protected override Task TestSecurity(ListQuery request, IPrincipal user)
        {
            if (!_permissions.Authorize(user, IndexingResource.ForPage(request.PageId), "http://webapps.prirator.com/authorization/operations/indexing/page#view"))
            {
                throw new AppPageNotFoundException(request.PageId);
            }

            return Unit.Task;
        }
    }

    [Metered]
    public class ListQueryHandler : IRequestHandler<ListQuery, ListResult>
    {
        private const int PagedWidth = 50;

        private readonly IIndexingPageProxyFactory _indexProxyFactory;
        private readonly IIndexingPageService _indexPageService;
        private readonly ILogger _logger;
        private readonly IPageService _pageService;

        public ListQueryHandler(IIndexingPageProxyFactory indexProxyFactory, IIndexingPageService indexPageService, ILogger logger, IPageService pageService)
        {
            _indexProxyFactory = indexProxyFactory;
            _indexPageService = indexPageService;
            _logger = logger;
            _pageService = pageService;
        }

        public async Task<ListResult> Handle(ListQuery message, CancellationToken cancellationToken)
        {
            // GetPage returns null for an unknown id, and the as cast also yields null when the
            // page exists but is not an RIAPage, so the null check below covers both cases.
            var page = await GetPage(message) as RIAPage;

            _logger.Verbose("Asserting that the page is not null");
            if (page == null)
            {
                _logger.Warning("Page with Id: {Id} could not be found", message.PageId);
                throw new AppPageNotFoundException(message.PageId);
            }
            _logger.Debug("Page with id: {Id} exists, and has been recovered", message.PageId);

            _logger.Verbose("Checking to see if page is an RIA page");
            // A second guard on the declared type: an RIAPage whose PageType is not RIA is treated
            // as not found.
            if (page.PageType != PageType.RIA)
            {
                _logger.Warning("Page with id: is not a valid RIA page", page.UrlName);
                throw new AppPageNotFoundException(message.PageId);
            }

            _logger.Debug("Attempting to create an indexing page proxy for the matched page");
            // The indexing service works on this proxy, while the raw page is kept only to go back
            // in the result.
            var indexPage = _indexProxyFactory.Create(page);

            _logger.Information("Successfully got index page from RIA Page {Id}", message.PageId);

            _logger.Information("Getting files in the requested queue {QueueId} for indexing {Id}", message.PageId, message.QueueId);

            // The queue id is passed through as given. The returned IQueryable goes into the
            // result without being enumerated here, so any query work happens when the caller
            // reads Items.
            var files = _indexPageService.GetFilesInQueue(indexPage, message.QueueId);
            _logger.Debug("Got pending file collection for queue {QueueId} in indexing page {Id}. Remaining as Queryable", message.PageId, message.QueueId);
            _logger.Debug("Building commend response model");

            var result = new ListResult
            {
                Items = files,
                Page = page,
                Queue = message.QueueId
            };

            _logger.Information("Successfully executed command");

            return result;
        }

        /// <summary>
        /// Wraps the page service's try-get pattern: it returns the found page, or null when
        /// TryGetPage reports false, and leaves the failure handling to Handle.
        /// </summary>
        private async Task<IAppPage> GetPage(ListQuery message)
        {
            _logger.Debug("Getting Page id: {Id}", message.PageId);

            IAppPage page;
            if (_pageService.TryGetPage(message.PageId, out page))
            {
                _logger.Debug("Got page id: {Id}", message.PageId);
                return page;
            }

            _logger.Information("Page with requested id: {Id} could not be found", message.PageId);
            return null;
        }
    }

    /// <summary>
    /// The setters are internal, so only code in this assembly, such as the handler, fills the
    /// result.
    /// </summary>
    public class ListResult
    {
        public IQueryable<IIndexingItem> Items { get; internal set; }

        public RIAPage Page { get; internal set; }

        public string Queue { get; internal set; }
    }
}
