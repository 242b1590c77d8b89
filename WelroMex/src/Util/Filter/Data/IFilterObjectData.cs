using System.Collections.Generic;

namespace WelroMex.Util.Filter.Data
{
    /// <summary>
    /// A named group of filter values, read in a placeholder by key: {{user["email"]}}.
    /// </summary>
    public interface IFilterObjectData : IFilterData, IEnumerable<IFilterData>
    {
        IFilterData this[string key] { get; }
    }
}
