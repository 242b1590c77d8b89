using System.Collections.Generic;
using System.Linq;

namespace PriraTor.WebApps.Administration.Pages
{
    public static class PageEnumerableExtensions
    {
        /// <summary>
        /// The page with this id when it is a <typeparamref name="TPage"/>; otherwise null.
        /// </summary>
        public static TPage GetPage<TPage>(this IEnumerable<IPage> pages, string id) where TPage : class, IPage
        {
            return pages.OfType<TPage>().FirstOrDefault(p => p.Id == id);
        }
    }
}
