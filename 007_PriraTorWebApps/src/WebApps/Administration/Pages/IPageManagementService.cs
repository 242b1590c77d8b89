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
    }
}
