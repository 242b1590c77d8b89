/*
 * Filter step that calls a named method from the context, passing the previous step's result as
 * input and the parsed literals as arguments.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelroMex.Util.Filter.Data;
using WelroMex.New_Core.Types.Exceptions;

namespace WelroMex.Util.Filter.Runtime
{
    internal class MethodFilterNode : IFilterNode
    {
        private readonly string _methodName;
        private readonly IFilterData[] _arguments;

        public MethodFilterNode(string methodName, IEnumerable<IFilterPrimitive<object>> arguments = null)
        {
            _methodName = methodName;
            // The arguments are materialised once here, so every execution sees the same argument
            // objects.
            _arguments = arguments?.ToArray();
        }

        public async Task<IFilterData> Execute(IFilterContext context, IFilterData input)
        {
            IFilterMethod method;
            try
            {
                method = context.Methods[_methodName];
                // An unknown method name does not fail: the input passes through unchanged, so a
                // misspelt method leaves the value as it was.
                if (method == null)
                {
                    return input;
                }
            }
            catch (System.InvalidOperationException ex)
            {
                throw new FilterHelperException("Could not find requested method.", ex);
            }
            

            // Exceptions thrown by the method itself are not wrapped and reach the caller as they
            // are.
            return await method.Execute(input, _arguments);
        }
    }
}
