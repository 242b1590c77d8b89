/*
 * Filter data that holds other filter data, can be enumerated and indexed by position, and carries
 * its own name.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace WelroMex.Util.Filter.Data
{
    public interface IFilterCollectionData : IEnumerable<IFilterData>, IFilterData
    {
        IFilterData this[int index] { get; }
    }
}
