/*
 * Builds the navigation menu model for a MediatR request. Page groups come from the page service.
 * A page is kept only if the permission facade allows viewing it, and each kept page is turned
 * into a menu item by the factory. The first group with a null name supplies the top-level items,
 * and the named groups become grouped items. The count strategy then fills item counts, and each
 * group gets a total.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Pages;
using WelroMex.MVC.Home.Requests.Handlers;
using WelroMex.MVC.Partial.Models;
using WelroMex.MVC.Shared;
using MediatR;

namespace WelroMex.MVC.Partial.Requests
{
    public class GetMenuItemsRequest : IRequest<NavMenuModel>
    {
        
    }

    public class GetMenuItemsRequestHandler : IRequestHandler<GetMenuItemsRequest, NavMenuModel>
    {
        private readonly IPageManagementService _pageService;
        private readonly IndexingPendingCountStrategy _indexingCountStrategy;
        private readonly MenuItemFactory _menuItemFactory;
        private readonly PagePermissionFacade _pagePermissionFacade;

        public GetMenuItemsRequestHandler(
            IPageManagementService pageService,
            IndexingPendingCountStrategy indexingCountStrategy,
            MenuItemFactory menuItemFactory,
            PagePermissionFacade pagePermissionFacade)
        {
            _pageService = pageService;
            _indexingCountStrategy = indexingCountStrategy;
            _menuItemFactory = menuItemFactory;
            _pagePermissionFacade = pagePermissionFacade;
        }
        
        public async Task<NavMenuModel> Handle(GetMenuItemsRequest request, CancellationToken cancellationToken)
        {
            // ToList runs the lazy query once, so the page service and the permission checks are
            // not repeated by the two filters below.
            var groupMenuItemModels = getPageGroups().ToList();

            // If no group has a null name, MenuItems falls back to an empty list, so addCounts
            // never receives null. If several groups have a null name, only the first one is used.
            var navMenuModel = new NavMenuModel()
            {
                MenuItems = groupMenuItemModels.FirstOrDefault(g => g.Name == null)?.Children.ToList() ?? new(),
                GroupedMenuItems = groupMenuItemModels.Where(g => g.Name != null).ToList()
            };

            addCounts(navMenuModel);
            return navMenuModel;
        }

        private IEnumerable<GroupMenuItemModel> getPageGroups()
        {
            // Each group's Id becomes its name, so a null Id marks the ungrouped pages.
            return _pageService.GetGroups(true, true)
                .Select(g => new GroupMenuItemModel()
                {
                    Name = g.Id,
                    Children = g.Pages
                        .Where(p => _pagePermissionFacade.CanView(p.Page))
                        .Select(p => _menuItemFactory.Build(p.Page))
                        .ToList()
                });
        }

        private void addCounts(NavMenuModel navMenuModel)
        {
            // Ungrouped items get their counts but no total, since they have no group.
            _indexingCountStrategy.Populate(navMenuModel.MenuItems);

            foreach (var group in navMenuModel.GroupedMenuItems)
            {
                _indexingCountStrategy.Populate(group.Children);
                // Missing counts add zero: children with counts 3, null and 2 give the group a
                // count of 5. An empty group gets 0, not null.
                group.Count = group.Children.Sum(m => m.Count.GetValueOrDefault());
            }
        }
    }
}
