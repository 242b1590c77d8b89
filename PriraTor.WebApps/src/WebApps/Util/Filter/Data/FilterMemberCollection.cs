/*
 * Stores filter values in a dictionary keyed by Name with case-sensitive comparison. The
 * constructor rejects duplicate names before storing anything. Add refuses a duplicate by
 * returning false. A lookup with a null or unknown key logs at Debug and returns null rather than
 * throwing. FilterObjectData forwards its members to this collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Serilog;

namespace PriraTor.WebApps.Util.Filter.Data
{
    /// <summary>
    /// Values keyed by their case-sensitive Name.
    /// </summary>
    internal class FilterMemberCollection : IFilterMemberCollection
    {
        private readonly ILogger _logger = Log.ForContext<FilterMemberCollection>();
        private readonly Dictionary<string, IFilterData> _members = new Dictionary<string, IFilterData>();

        /// <summary>
        /// Throws ArgumentException when two values share a name.
        /// </summary>
        public FilterMemberCollection(IEnumerable<IFilterData> data = null)
        {
            var list = data?.ToList() ?? new List<IFilterData>();
            // Names a, b, a give two distinct names against three items, so this throws before any
            // insertion and no partly filled collection is left.
            if (list.Select(d => d.Name).Distinct().Count() != list.Count)
            {
                throw new ArgumentException("Provided collection requires values with unique names", nameof(data));
            }

            foreach (var item in list)
            {
                // A null Name passes the distinct check but makes Dictionary.Add throw
                // ArgumentNullException.
                _members.Add(item.Name, item);
            }
        }

        /// <summary>
        /// False, keeping the existing value, when the name is already taken.
        /// </summary>
        public bool Add(IFilterData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // Checking first avoids the ArgumentException that Dictionary.Add raises on a
            // duplicate key.
            if (_members.ContainsKey(data.Name))
            {
                _logger.Debug("Member {name} already exists", data.Name);
                return false;
            }

            _members.Add(data.Name, data);
            return true;
        }

        public IFilterData this[string key]
        {
            get
            {
                // The null check comes first because TryGetValue throws on a null key.
                if (key != null && _members.TryGetValue(key, out var member))
                {
                    return member;
                }

                _logger.Debug("Member {key} could not be found", key);
                return null;
            }
        }

        /// <summary>
        /// Order follows the dictionary's values, which is not a documented order.
        /// </summary>
        public IEnumerator<IFilterData> GetEnumerator() => _members.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
