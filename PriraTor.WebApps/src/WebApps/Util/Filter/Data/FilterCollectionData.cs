/*
 * Holds a named list of filter values, copied at construction, read by position or by enumeration
 * in the order given.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PriraTor.WebApps.Util.Filter.Data
{
    internal class FilterCollectionData : IFilterCollectionData
    {
        private readonly List<IFilterData> _items;

        public FilterCollectionData(string name, IEnumerable<IFilterData> items)
        {
            Name = name;
            // ToList copies the sequence, so later changes to the source do not show here.
            _items = items.ToList();
        }

        public string Name { get; }

        /// <summary>
        /// Null for a position past the end.
        /// </summary>
        public IFilterData this[int index] => index < _items.Count ? _items[index] : null;

        /// <summary>
        /// Enumerates in the order the items were given.
        /// </summary>
        public IEnumerator<IFilterData> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
