using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PriraTor.WebApps.Util.Exceptions;
using PriraTor.WebApps.Util.Filter.Data;

namespace PriraTor.WebApps.Util.Filter.Runtime
{
    /// <summary>
    /// Runs its steps in order, each taking the previous result.
    /// </summary>
    internal class WrappingFilterNode : IFilterNode
    {
        private readonly IReadOnlyList<IFilterNode> _components;

        public WrappingFilterNode(IEnumerable<IFilterNode> components)
        {
            _components = components.ToList();
        }

        public async Task<IFilterData> Execute(IFilterContext context, IFilterData input)
        {
            var result = input;
            foreach (var component in _components)
            {
                result = await component.Execute(context, result);
            }

            return result;
        }
    }

    /// <summary>
    /// Starts over from the context member of the given name, whatever came before.
    /// </summary>
    internal class ContextLocatorFilterNode : IFilterNode
    {
        private readonly string _name;

        public ContextLocatorFilterNode(string name)
        {
            _name = name;
        }

        public Task<IFilterData> Execute(IFilterContext context, IFilterData input) => Task.FromResult(context.Members[_name]);
    }

    /// <summary>
    /// Calls the context method of the given name on the input; an unknown method passes the input
    /// through.
    /// </summary>
    internal class MethodFilterNode : IFilterNode
    {
        private readonly string _methodName;
        private readonly IFilterData[] _arguments;

        public MethodFilterNode(string methodName, IEnumerable<IFilterData> arguments)
        {
            _methodName = methodName;
            _arguments = arguments.ToArray();
        }

        public async Task<IFilterData> Execute(IFilterContext context, IFilterData input)
        {
            var method = context.Methods[_methodName];
            return method == null ? input : await method.Execute(input, _arguments);
        }
    }

    /// <summary>
    /// The member of the given name of an object value.
    /// </summary>
    internal class ObjectPropertyFilterNode : IFilterNode
    {
        private readonly string _key;

        public ObjectPropertyFilterNode(string key)
        {
            _key = key;
        }

        public Task<IFilterData> Execute(IFilterContext context, IFilterData input)
        {
            if (!(input is IFilterObjectData obj))
            {
                throw new FilterHelperException($"Cannot read \"{_key}\" of a value that is not an object");
            }

            return Task.FromResult(obj[_key]);
        }
    }

    /// <summary>
    /// The element at a zero-based position of a list value.
    /// </summary>
    internal class CollectionValueFilterNode : IFilterNode
    {
        private readonly int _index;

        public CollectionValueFilterNode(int index)
        {
            if (index < 0)
            {
                throw new FilterHelperException("Index must not be negative");
            }

            _index = index;
        }

        public Task<IFilterData> Execute(IFilterContext context, IFilterData input)
        {
            if (!(input is IFilterCollectionData collection))
            {
                throw new FilterHelperException($"Cannot read position {_index} of a value that is not a list");
            }

            return Task.FromResult(collection[_index]);
        }
    }
}
