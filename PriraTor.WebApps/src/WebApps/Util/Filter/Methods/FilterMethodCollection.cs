/*
 * Holds filter methods in a dictionary keyed by Name, filled first from the constructor and then
 * by Add; lookups by name return null instead of throwing.
 */
using System.Collections;
using System.Collections.Generic;
using Serilog;

namespace PriraTor.WebApps.Util.Filter.Methods
{
    /// <summary>
    /// Methods keyed by their case-sensitive Name; the first method added under a name wins.
    /// </summary>
    internal sealed class FilterMethodCollection : IFilterMethodCollection
    {
        private readonly ILogger _logger = Log.ForContext<FilterMethodCollection>();
        /// <summary>
        /// Uses the default ordinal string comparer, so a lookup for "ToUpper" misses the "toUpper"
        /// method.
        /// </summary>
        private readonly Dictionary<string, IFilterMethod> _methods = new Dictionary<string, IFilterMethod>();

        internal FilterMethodCollection(IEnumerable<IFilterMethod> methods)
        {
            foreach (var method in methods)
            {
                Add(method);
            }
        }

        internal bool Add(IFilterMethod method)
        {
            if (_methods.ContainsKey(method.Name))
            {
                _logger.Debug("Method {name} already exists", method.Name);
                return false;
            }

            _methods.Add(method.Name, method);
            return true;
        }

        /// <summary>
        /// The null check is needed because Dictionary throws on a null key; an unknown or null
        /// name gives null, which MethodFilterNode treats as pass-through.
        /// </summary>
        public IFilterMethod this[string key] => key != null && _methods.TryGetValue(key, out var method) ? method : null;

        public IEnumerator<IFilterMethod> GetEnumerator() => _methods.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
