/*
 * Keeps filter data keyed by unique name and enumerates it in the dictionary's value order. The
 * constructor rejects duplicate names up front, while Add reports a duplicate by returning false
 * and logging at debug level. The indexer returns null for a missing key, and its internal setter
 * adds or replaces without any check.
 */
namespace WelroMex.Util.Filter.Data
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using Serilog;

    internal class FilterMemberCollection : IFilterMemberCollection
    {
        private readonly ILogger _logger = Log.ForContext<FilterMemberCollection>();

        private readonly Dictionary<string, IFilterData> _dict = new Dictionary<string, IFilterData>();

        public FilterMemberCollection(IEnumerable<IFilterData> data = null)
        {
            // Copies the input into a list so that it is enumerated once, and turns null into an
            // empty list.
            data = data?.ToList() ?? new List<IFilterData>();
            // For names a, b, a there are two distinct names against three items, so this throws;
            // a null Name passes this check but makes the Add below throw.
            if (data.Select(d => d.Name).Distinct().Count() != data.Count())
            {
                throw new ArgumentException("Provided collection requires values with unique names", nameof(data));
            }

            foreach (var item in data)
            {
                this._dict.Add(item.Name, item);
            }
        }

        public IEnumerator<IFilterData> GetEnumerator() => this._dict.Values.GetEnumerator();

        public bool Add(IFilterData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // Any exception from Dictionary.Add, such as a duplicate key or a null name, is turned
            // into false.
            try
            {
                this._dict.Add(data.Name, data);
            }
            catch (Exception e)
            {
                this._logger.Debug(e, "Could not add data with key " + data.Name);
                return false;
            }

            return true;
        }

        public IFilterData this[string key]
        {
            get => this.GetValue(key);
            // Unlike Add, this overwrites an existing entry with the same key.
            internal set => this._dict[key] = value;
        }

        private IFilterData GetValue(string key)
        {
            if (this._dict.TryGetValue(key, out var member))
            {
                return member;
            }

            this._logger.Debug("Member with key " + key + " could not be found");
            return null;
        }

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
