/*
 * Collects filter methods and data members and packages them into a filter context. The
 * constructor seeds both collections, and either sequence may be null, which gives an empty
 * collection. AddMethod and AddMember each return the builder itself, so calls can be chained.
 * Build hands the builder's own collection instances to a private context type.
 */
using System.Collections.Generic;
using System.Linq;
using WelroMex.New_Core.Types.Exceptions;
using WelroMex.Util.Filter.Methods;
using WelroMex.Util.Filter.Data;
using Serilog;

namespace WelroMex.Util.Filter.Configuration
{
    internal sealed class FilterContextBuilder
    {
        private readonly FilterMethodCollection _methods;
        private readonly FilterMemberCollection _members;
        private readonly ILogger _logger = Log.ForContext<FilterContextBuilder>();

        /// <summary>
        /// Both arguments default to null, so a builder can start empty and be filled through the
        /// Add calls.
        /// </summary>
        internal FilterContextBuilder(IEnumerable<IFilterMethod> methods = null, IEnumerable<IFilterData> members = null)
        {
            _logger.Information("Creating new log context");
            _methods = new FilterMethodCollection(methods ?? Enumerable.Empty<IFilterMethod>());
            _members = new FilterMemberCollection(members ?? Enumerable.Empty<IFilterData>());
        }

        /// <summary>
        /// The boolean returned by the collection is ignored. A method whose name is already
        /// present is dropped without an error, and the first one registered keeps the name.
        /// </summary>
        public FilterContextBuilder AddMethod(IFilterMethod method)
        {
            _logger.Information("Adding method \"" +method.Name + " to the current context\"");
            _methods.Add(method);
            return this;
        }

        public FilterContextBuilder AddMember(IFilterData member)
        {
            _logger.Information($"Adding member \"{member.Name}\" : \"{member}\" to the current context");
            _members.Add(member);
            return this;
        }

        /// <summary>
        /// The context holds the same method collection object as the builder, so methods added
        /// after Build also appear in contexts that were already built.
        /// </summary>
        public IFilterContext Build()
        {
            return new FilterContext(_methods, _members);
        }

        /// <summary>
        /// A read-only holder; templates resolve method names and member names through these two
        /// collections at run time.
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
