using System.Collections.Generic;
using System.Linq;

namespace PriraTor.WebApps.Util.Enumerable
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// The elements that are not null, in order.
        /// </summary>
        public static IEnumerable<T> NonNull<T>(this IEnumerable<T> source) => source.Where(item => item != null);
    }
}
