/*
 * Filter step for a numeric index written in brackets, such as items[0]. It returns the element at
 * that index of the incoming collection.
 */
using System;
using System.Threading.Tasks;
using WelroMex.Util.Filter.Data;

namespace WelroMex.Util.Filter.Runtime
{
    
    internal class CollectionValueFilterNode : IFilterNode
    {
        private readonly int _index;

        public CollectionValueFilterNode(int index)
        {
            // A negative literal such as [-1] parses as an integer but is rejected here, while the
            // template is being parsed.
            if(index < 0) throw new ArgumentException("Index must be positive", nameof(index));
            _index = index;
        }

        public Task<IFilterData> Execute(IFilterContext context, IFilterData input)
        {
            // The context is not used; only the output of the previous step is indexed.
            if (input is IFilterCollectionData data)
            {
                return Task.FromResult(data[_index]);
            }
            throw new ArgumentException("Cannot get property name of type that is not an object", nameof(input));
        }
    }
}
