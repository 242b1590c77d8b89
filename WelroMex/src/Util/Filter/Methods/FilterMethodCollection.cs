/*
 * Stores filter methods keyed by their Name, so that a template's method name can be resolved to
 * its implementation. Enumerating the collection yields the registered methods.
 */
using System;
using System.Collections.Generic;
using WelroMex.Util.Filter.Data;
using Serilog;
using Serilog.Core;

namespace WelroMex.Util.Filter.Methods
{
    internal sealed class FilterMethodCollection : IFilterMethodCollection
    {
        private readonly ILogger _logger = Log.ForContext<FilterMemberCollection>();
        private readonly Dictionary<string, IFilterMethod> _dict =
            new Dictionary<string, IFilterMethod>();

        /// <summary>
        /// A null sequence gives an empty collection. Each method is passed through Add, so
        /// duplicates in the input are skipped.
        /// </summary>
        internal FilterMethodCollection(IEnumerable<IFilterMethod> filterMethods = null)
        {
            if (filterMethods == null)
                return;

            _logger.Debug("Creating method with existing methods.");
            foreach (var filterMethod in filterMethods)
            {
                Add(filterMethod);
            }
        }

        IEnumerator<IFilterMethod> IEnumerable<IFilterMethod>.GetEnumerator()
        {
            return _dict.Values.GetEnumerator();
        }

        /// <summary>
        /// Dictionary.Add throws when the name is already present. The catch turns that into a
        /// false return, so the first method registered under a name wins and later ones are
        /// ignored.
        /// </summary>
        internal bool Add(IFilterMethod method)
        {
            try
            {
                // Keys use the default string comparer, so lookups are case-sensitive: "toLower"
                // is found but "tolower" is not.
                _dict.Add(method.Name, method);
            }
            catch (Exception)
            {
                _logger.Debug("Method name " + method.Name + " already exists in this collection");
                return false;
            }
            return true;
        }

        /// <summary>
        /// A name that is not registered returns null rather than throwing. MethodFilterNode relies
        /// on this and passes the input through unchanged.
        /// </summary>
        public IFilterMethod this[string id] => GetValue(id);

        private IFilterMethod GetValue(string id)
        {
            IFilterMethod value;
            if (_dict.TryGetValue(id, out value))
            {
                return value;
            }
            _logger.Debug("Filter method keyed " + id + " could not be found");
            return null;
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return _dict.Values.GetEnumerator();
        }
    }
}
