/*
 * Runs a sequence of filter steps in order, feeding each step's result into the next.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WelroMex.Util.Filter.Runtime
{
    internal class WrappingFilterNode : IFilterNode
    {
        private readonly IEnumerable<IFilterNode> components;

        public WrappingFilterNode(IEnumerable<IFilterNode> components)
        {
            this.components = components;
        }

        /// <summary>
        /// The given input feeds the first step. With no steps, the input is returned as is. The
        /// sequence is enumerated on each call, so a deferred sequence is rebuilt every time.
        /// </summary>
        public async Task<IFilterData> Execute(IFilterContext context, IFilterData input)
        {
            IFilterData result = input;
            foreach (var component in components)
            {
                result = await component.Execute(context, result);
            }
            return result;
        }
    }
}
