/*
 * Sets badge counts on menu items that match indexing pages with badges enabled. A count is the
 * number of items, other than those that failed to index, in the non-closed queues of the page's
 * queue types that the user may see. Personal queues count only if the user manages the page or
 * the queue belongs to the user. Queue-type view checks are cached for the lifetime of the
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.Indexing.ReadModel;
using WelroMex.MVC.Partial.Models;

namespace WelroMex.MVC.Home.Requests.Handlers
{
    public class IndexingPendingCountStrategy
    {
        private IPrincipal _user;
        private readonly IPageManagementService _pageManagement;
        private readonly IndexingReadContext _readModel;
        private readonly IPermissionsService _authz;
        private readonly Dictionary<Guid, bool> _cachedPermissions = new Dictionary<Guid, bool>();

        public IndexingPendingCountStrategy(IPageManagementService pageManagement, IndexingReadContext readModel, IPermissionsService authz, IPrincipal user)
        {
            _pageManagement = pageManagement;
            _readModel = readModel;
            _authz = authz;
            _user = user;
        }
        
        public void Populate(IEnumerable<MenuItemModel> menuItems)
        {
            // Pages are fetched before the authentication check. An anonymous user returns without
            // touching any count, so existing counts stay as they are.
            var pages = _pageManagement.GetPages().OfType<IIndexingPage>().ToList();

            if (!_user.Identity.IsAuthenticated) return;

            foreach (MenuItemModel item in menuItems)
            {
                IIndexingPage page = pages.FirstOrDefault(p => item.Id == p.Id);
                // Items with no matching indexing page, or with badges disabled, keep their
                // current Count.
                if (page != null && page.Display.General.Badges.Enabled)
                    item.Count = getPendingCountForPage(page);
            }
        }

        private int getPendingCountForPage(IIndexingPage page)
        {
            // A page with no queue types counts as zero.
            if (page.QueueTypes is null) return 0;

            // The manage check runs once per page. It lets a manager count every personal queue,
            // not only the user's own.
            bool manager =
                _authz.Authorize(_user, IndexingResource.ForPage(page.Id), "http://webapps.prirator.com/authorization/operations/indexing/page#manage");
            
            var typeIds = page.QueueTypes.Select(t => t.Id).ToList();
            // ToList materializes the queue summaries before the switch expression, so type
            // matching and permission checks run in memory.
            return _readModel.Queues
                .Where(q => q.Status != QueueStatus.Closed && typeIds.Contains(q.TypeId))
                .Select(q => new { q.TypeId, q.Id, q.Name, Count = q.Items.Count(i => i.Status != ItemStatus.FailedToIndex)})
                .ToList()
                .Where(q =>
                    page.QueueTypes.SingleOrDefault(t => t.Id == q.TypeId && !t.Deleted) switch
                    {
                        PersonalQueueType _ => getCachedQueueTypePermission(q.TypeId) &&
                                             (manager || q.Name == PersonalQueueType.GetQueueForUser(_user)),
                        SharedQueueType _ => getCachedQueueTypePermission(q.TypeId),
                        _ => false
                    })
                .Sum(q => q.Count);
        }

        /// <summary>
        /// Looks up the view permission for a queue type and stores it on first use. Later pages
        /// with the same type then reuse the result without asking the permission service again.
        /// </summary>
        private bool getCachedQueueTypePermission(Guid id)
        {
            if (!_cachedPermissions.TryGetValue(id, out var result))
            {
                result = _authz.Authorize(_user, IndexingResource.ForQueueType(id), "http://webapps.prirator.com/authorization/operations/indexing/queueType#view");
                _cachedPermissions.Add(id, result);
            }

            return result;
        }
    }
}
