/*
 * Builds the home page menu for the current user. Pages are kept only if the user may view them
 * and they are enabled; the factory turns them into menu items, and null or hidden items are
 * dropped. RIA and DFA items then get their Overview flag from the permissions service, which
 * checks the overview operation on that page's indexing or forms resource. Finally the pending
 * count strategy is run over the finished list, which is returned.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Forms;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using WelroMex.MVC.Partial.Models;
using WelroMex.MVC.Shared;
using MediatR;
using IAuthorizationService = PriraTor.WebApps.Authorization.IPermissionsService;

namespace WelroMex.MVC.Home.Requests.Handlers
{
    public class HomePageRequestHandler : IRequestHandler<HomePageRequest, IEnumerable<MenuItemModel>>
    {
        public HomePageRequestHandler(IPageManagementService pageService, IAuthorizationService authz,
            IPrincipal user, IndexingPendingCountStrategy indexCountStrategy, MenuItemFactory menuItemFactory,
            PagePermissionFacade viewPermissionFacade
        )
        {
            _pageService = pageService;
            _authz = authz;
            _user = user;
            _indexCountStrategy = indexCountStrategy;
            _menuItemFactory = menuItemFactory;
            _viewPermissionFacade = viewPermissionFacade;
        }

        public async Task<IEnumerable<MenuItemModel>> Handle(HomePageRequest request, CancellationToken cancellationToken)
        {
            // ToList materializes the items, so the loop below and Populate both change the same
            // objects that are returned. The view check runs before the Enabled check.
            var menuItems = _pageService.GetPages().AsEnumerable()
                .Where(canView)
                .Where(p => p.Enabled)
                .Select(page => _menuItemFactory.Build(page))
                .Where(item => item != null && !item.MenuItemHidden)
                .ToList();

            foreach (var menuItem in menuItems)
            {
                // Items of any other page type keep whatever Overview value the factory gave them.
                if (menuItem.Page == MenuItemModel.PageType.RIA)
                {
                    menuItem.Overview = _authz.Authorize(_user, IndexingResource.ForPage(menuItem.Id),
                        "http://webapps.prirator.com/authorization/operations/indexing/page#overview");
                }

                if (menuItem.Page == MenuItemModel.PageType.DFA)
                {
                    menuItem.Overview = _authz.Authorize(_user, FormsResource.ForPage(menuItem.Id),
                        "http://webapps.prirator.com/authorization/operations/forms/page#overview");
                }
            }

            // Runs after the Overview flags are set and works on the returned list itself, so
            // anything it sets on the items reaches the caller.
            _indexCountStrategy.Populate(menuItems);

            return menuItems;
        }
        private readonly PagePermissionFacade _viewPermissionFacade;
        private readonly MenuItemFactory _menuItemFactory;
        private readonly IndexingPendingCountStrategy _indexCountStrategy;
        private readonly IAuthorizationService _authz;
        private readonly IPageManagementService _pageService;
        private readonly IPrincipal _user;

        private bool canView(IPage p)
        {
            return _viewPermissionFacade.CanView(p);
        }
    }
}
