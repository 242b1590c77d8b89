/*
 * Answers a MediatR request for the indexing queues of one RIA page.
 * OverviewQuerySecurityValidator checks the caller's overview permission for the page id.
 * OverviewQueryHandler then looks the page up through the page service, confirms it is an RIA
 * page, wraps it in an indexing proxy and asks the indexing page service for its queues. The
 * queues and the page are returned together in an OverviewResult, and a missing page or a page of
 * the wrong type ends in AppPageNotFoundException.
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
    /// <summary>
    /// Queries to get the overview of queues in the DFARIAPage
    /// </summary>
    public class OverviewQuery : IRequest<OverviewResult>
    {
        public string PageId { get; }

        public OverviewQuery(string pageId)
        {
            PageId = pageId;
        }
    }

    public class OverviewQuerySecurityValidator : SecurityValidator<OverviewQuery>
    {
        private readonly ILogger _logger;
        private readonly IPermissionsService _permissions;

        public OverviewQuerySecurityValidator(ILogger logger, IPrincipal user, IPermissionsService permissions) : base(logger, user)
        {
            _logger = logger;
            _permissions = permissions;
        }

        /// <summary>
        /// Unlike the list query's validator, a refusal here throws UnauthorizedAccessException, so
        /// a denied caller sees an access error rather than a not-found error. A granted request
        /// returns the completed Unit task.
        /// </summary>
        protected override Task TestSecurity(OverviewQuery request, IPrincipal user)
        {
            if (!_permissions.Authorize(user, IndexingResource.ForPage(request.PageId), "http://webapps.prirator.com/authorization/operations/indexing/page#overview"))
            {
                throw new UnauthorizedAccessException();
            }

            return Unit.Task;
        }
    }

    [Metered]
    public class OverviewQueryHandler : IRequestHandler<OverviewQuery, OverviewResult>
    {
        private readonly ILogger _logger;
        private readonly IPageService _pageService;
        private readonly IIndexingPageProxyFactory _indexProxyFactory;
        private readonly IIndexingPageService _indexPageService;

        public OverviewQueryHandler(ILogger logger, IPageService pageService, IIndexingPageProxyFactory indexProxyFactory, IIndexingPageService indexPageService)
        {
            _logger = logger;
            _pageService = pageService;
            _indexProxyFactory = indexProxyFactory;
            _indexPageService = indexPageService;
        }

        public async Task<OverviewResult> Handle(OverviewQuery message, CancellationToken cancellationToken)
        {
            // A null here means either that GetPage found no page for the id or that the page it
            // found is not an RIAPage, because the as cast yields null in that case.
            var page = await GetPage(message) as RIAPage;

            _logger.Verbose("Asserting that the page is not null");
            if (page == null)
            {
                _logger.Warning("Page with Id: {PageId} could not be found", message.PageId);
                throw new AppPageNotFoundException(message.PageId);
            }
            _logger.Debug("Page with id: {PageId} exists, and has been recovered", message.PageId);

            _logger.Verbose("Checking to see if page is an RIA page");
            // Even an RIAPage object must report PageType RIA; any other value is reported as not
            // found, the same as a missing page.
            if (page.PageType != PageType.RIA)
            {
                _logger.Warning("Page with id: is not a valid RIA page", page.UrlName);
                throw new AppPageNotFoundException(message.PageId);
            }

            _logger.Debug("Attempting to create an indexing page proxy for the matched page");
            var indexPage = _indexProxyFactory.Create(page);

            _logger.Information("Successfully got index page from RIA Page {PageId}", message.PageId);

            _logger.Information("Getting queues for indexing {PageId}", message.PageId);

            // The queues are read through the proxy, not from the raw page. The IQueryable is
            // stored without being enumerated, so any query work runs when the caller reads Items.
            var queues = _indexPageService.GetQueues(indexPage);
            _logger.Debug("Building command response model");

            var result = new OverviewResult
            {
                Items = queues,
                Page = page
            };

            _logger.Information("Successfully executed command");

            return result;
        }

        /// <summary>
        /// Returns the page when TryGetPage succeeds and null otherwise, leaving Handle to turn
        /// null into the not-found exception.
        /// </summary>
        private async Task<IAppPage> GetPage(OverviewQuery message)
        {
            _logger.Debug("Getting Page id: {PageId}", message.PageId);

            IAppPage page;
            if (_pageService.TryGetPage(message.PageId, out page))
            {
                _logger.Debug("Got page id: {PageId}", message.PageId);
                return page;
            }

            _logger.Information("Page with requested id: {PageId} could not be found", message.PageId);
            return null;
        }
    }

    /// <summary>
    /// Unlike ListResult, this result carries no queue id because it is not scoped to one queue.
    /// Its setters are internal, so only code in this assembly fills it.
    /// </summary>
    public class OverviewResult
    {
        public IQueryable<IIndexingQueue> Items { get; internal set; }

        public RIAPage Page { get; internal set; }
    }
}
