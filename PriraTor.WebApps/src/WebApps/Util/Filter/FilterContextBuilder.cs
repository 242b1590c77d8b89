/*
 * Accumulates filter methods and data members in two keyed collections and hands them out as an
 * IFilterContext. Builders come from the factory, since the constructor is internal. They are
 * filled by fluent AddMethod and AddMember calls, and Build wraps the same collection instances
 * rather than copies.
 */
using System.Collections.Generic;
using System.Linq;
using PriraTor.WebApps.Util.Filter.Data;
using PriraTor.WebApps.Util.Filter.Methods;
using Serilog;

namespace PriraTor.WebApps.Util.Filter
{
    /// <summary>
    /// Collects methods and members into a filter context. A name added twice keeps its first
    /// value.
    /// </summary>
    public sealed class FilterContextBuilder
    {
        private readonly ILogger _logger = Log.ForContext<FilterContextBuilder>();
        private readonly FilterMethodCollection _methods;
        private readonly FilterMemberCollection _members;

        /// <summary>
        /// A null sequence starts the method collection empty; the given methods go in through the
        /// same first-wins Add as later additions.
        /// </summary>
        internal FilterContextBuilder(IEnumerable<IFilterMethod> methods = null)
        {
            _methods = new FilterMethodCollection(methods ?? System.Linq.Enumerable.Empty<IFilterMethod>());
            _members = new FilterMemberCollection();
        }

        /// <summary>
        /// Returns this builder so calls chain; a duplicate name is dropped after a debug log from
        /// the collection, with no error.
        /// </summary>
        public FilterContextBuilder AddMethod(IFilterMethod method)
        {
            _logger.Debug("Adding method {method} to the filter context", method.Name);
            _methods.Add(method);
            return this;
        }

        public FilterContextBuilder AddMember(IFilterData member)
        {
            _logger.Debug("Adding member {member} to the filter context", member.Name);
            _members.Add(member);
            return this;
        }

        /// <summary>
        /// The context shares this builder's collections, so later additions show in it too.
        /// </summary>
        public IFilterContext Build() => new FilterContext(_methods, _members);

        /// <summary>
        /// Only a holder: both properties return the instances passed in, so lookups go straight to
        /// the builder's collections.
        /// </summary>
        private class FilterContext : IFilterContext
        {
            public FilterContext(IFilterMethodCollection methods, IFilterMemberCollection members)
            {
                Methods = methods;
                Members = members;
            }

            public IFilterMethodCollection Methods { get; }

            public IFilterMemberCollection Members { get; }
        }
    }
}
