/*
 * Filter step that starts a chain by fetching a named member from the context.
 */
using System;
using System.Threading.Tasks;
using WelroMex.New_Core.Types.Exceptions;
using WelroMex.Util.Filter.Data;
using Serilog;

namespace WelroMex.Util.Filter.Runtime
{
    internal class ContextLocatorFilterNode : IFilterNode
    {
        private readonly string _itemName;
        private readonly ILogger _logger = Log.ForContext<ContextLocatorFilterNode>();
        public ContextLocatorFilterNode(string itemName)
        {
            _itemName = itemName;
        }

        /// <summary>
        /// The incoming value is ignored, so a member lookup always restarts the chain from the
        /// context.
        /// </summary>
        public Task<IFilterData> Execute(IFilterContext context, IFilterData input)
        {
            _logger.Debug("Executing node");
            try
            {
                return Task.FromResult(context.Members[_itemName]);
            }
            catch (Exception ex)
            {
                throw new FilterHelperException("Failed to find key", ex);
            }
        }
    }
}
