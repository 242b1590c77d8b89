using System.Collections.Generic;

namespace PriraTor.WebApps.Util.Filter
{
    public interface IFilterMemberCollection : IEnumerable<IFilterData>
    {
        /// <summary>
        /// The member with the given name, or null.
        /// </summary>
        IFilterData this[string key] { get; }
    }
}
