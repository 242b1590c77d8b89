using System.Collections.Generic;

namespace PriraTor.WebApps.Administration.Pages
{
    public interface IPageManagementService
    {
        /// <summary>
        /// Every configured page, in the stored order.
        /// </summary>
        IEnumerable<IPage> GetPages();

        /// <summary>
        /// The page with this id when it is a <typeparamref name="TPage"/>; otherwise null.
        /// </summary>
        TPage GetPage<TPage>(string id) where TPage : class, IPage;

        /// <summary>
        /// The page groups in the stored order, each with its pages in the group's order; with
        /// <paramref name="includeUngrouped"/> the pages of no group come first, as a group without
        /// id, and with <paramref name="includeEmpty"/> groups without pages are kept.
        /// </summary>
        IEnumerable<PageGroup> GetGroups(bool includeUngrouped, bool includeEmpty);
    }
}
