/*
 * Enumerable filter methods that can also be looked up by string key.
 */
using System.Collections;
using System.Collections.Generic;

namespace WelroMex.Util.Filter
{
    public interface IFilterMethodCollection : IEnumerable<IFilterMethod>
    {
        IFilterMethod this[string key] { get; }
    }
}
