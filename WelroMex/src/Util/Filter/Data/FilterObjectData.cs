/*
 * Named filter object that passes lookups, additions and enumeration to a FilterMemberCollection,
 * so the same unique-name rules apply. The name is required and fixed at construction.
 */
namespace WelroMex.Util.Filter.Data
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    public class FilterObjectData : IFilterObjectData
    {
        private readonly FilterMemberCollection _internal;

        public FilterObjectData(string name, IEnumerable<IFilterData> data = null)
        {
            this.Name = name ?? throw new ArgumentNullException(nameof(name));
            this._internal = new FilterMemberCollection(data);
        }

        /// <summary>
        /// A missing key returns null and is logged, rather than throwing.
        /// </summary>
        public IFilterData this[string key]
        {
            get => this._internal[key];
            internal set => this._internal[key] = value;
        }

        public bool Add(IFilterData data) => this._internal.Add(data);

        public string Name { get; }

        public IEnumerator<IFilterData> GetEnumerator() => this._internal.GetEnumerator();

        [ExcludeFromCodeCoverage]
        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
