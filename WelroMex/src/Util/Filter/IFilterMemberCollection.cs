using System;
using System.Collections;
using System.Collections.Generic;

namespace WelroMex.Util.Filter
{
    /// <summary>
    /// The collection is enumerable as well as keyed, so callers can check a member exists before
    /// indexing.
    /// </summary>
    public interface IFilterMemberCollection : IEnumerable<IFilterData>
    {
        /// <summary>
        /// Indexer override that returns the member identified by the supplied key
        /// </summary>
        /// <param name="key">Identifier of the member</param>
        /// <returns>The member if found, (or <exception cref="NullReferenceException">NullReferenceException</exception> if not found)</returns>
        IFilterData this[string key] { get; }
    }
}
