using System;
using System.Collections;
using System.Collections.Generic;

namespace PriraTor.WebApps.Util.Filter.Data
{
    /// <summary>
    /// A named group of values with unique names.
    /// </summary>
    public class FilterObjectData : IFilterObjectData
    {
        private readonly FilterMemberCollection _members;

        /// <summary>
        /// Throws ArgumentException when two of the given values share a name.
        /// </summary>
        public FilterObjectData(string name, IEnumerable<IFilterData> data = null)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            _members = new FilterMemberCollection(data);
        }

        public string Name { get; }

        public IFilterData this[string key] => _members[key];

        /// <summary>
        /// False, keeping the existing value, when the name is already taken.
        /// </summary>
        public bool Add(IFilterData data) => _members.Add(data);

        public IEnumerator<IFilterData> GetEnumerator() => _members.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
