using System.Collections.Generic;

namespace PriraTor.WebApps.Util.Filter.Data
{
    /// <summary>
    /// A group of named values, read in a placeholder by name: {{user["email"]}}.
    /// </summary>
    public interface IFilterObjectData : IEnumerable<IFilterData>, IFilterData
    {
        IFilterData this[string key] { get; }
    }
}
