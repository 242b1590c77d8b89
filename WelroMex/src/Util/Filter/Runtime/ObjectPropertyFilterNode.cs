/*
 * Filter node that reads the property named by a fixed key from object input and returns its value
 * as an already-completed task, rejecting non-object input with an ArgumentException.
 */
using System;
using System.Threading.Tasks;
using WelroMex.Util.Filter.Data;

namespace WelroMex.Util.Filter.Runtime
{
    
    internal class ObjectPropertyFilterNode : IFilterNode
    {
        /// <summary>
        /// Set once by the constructor and used as the indexer key on every call to Execute.
        /// </summary>
        private readonly string key;
        
        public ObjectPropertyFilterNode(string key)
        {
            this.key = key;
        }

        public Task<IFilterData> Execute(IFilterContext context, IFilterData input)
        {
            if (!(input is IFilterObjectData obj))
            {
                throw new ArgumentException($"Cannot get property name of type that is not an object", nameof(input));
            }
            return Task.FromResult<IFilterData>(obj[key]);
        }
    }
}
