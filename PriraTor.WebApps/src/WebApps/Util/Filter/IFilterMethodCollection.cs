using System.Collections.Generic;

namespace PriraTor.WebApps.Util.Filter
{
    public interface IFilterMethodCollection : IEnumerable<IFilterMethod>
    {
        /// <summary>
        /// The method with the given name, or null.
        /// </summary>
        IFilterMethod this[string key] { get; }
    }
}
