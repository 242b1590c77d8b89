using System.Collections.Generic;

namespace PriraTor.WebApps.Util.Filter.Data
{
    /// <summary>
    /// A list of values, read in a placeholder by position: {{list[0]}}.
    /// </summary>
    public interface IFilterCollectionData : IEnumerable<IFilterData>, IFilterData
    {
        IFilterData this[int index] { get; }
    }
}
