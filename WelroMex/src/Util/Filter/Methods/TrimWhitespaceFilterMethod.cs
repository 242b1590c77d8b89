/*
 * Implements "trim", which removes leading and trailing whitespace from a string input.
 */
using System.Threading.Tasks;
using WelroMex.New_Core.Types.Exceptions;
using WelroMex.Util.Filter.Data;

namespace WelroMex.Util.Filter.Methods
{
    internal class TrimWhitespaceFilterMethod : IFilterMethod
    {
        public Task<IFilterData> Execute(IFilterData input, params IFilterData[] args)
        {
            // Only string-typed primitives are accepted, and any arguments are ignored.
            if (!(input is IFilterPrimitive<string> ifp))
            {
                throw new FilterHelperException("Can only operate on strings");
            }

            return Task.FromResult((IFilterData)new FilterPrimitive<string>("result", ifp.Value.Trim()));
        }
        
        /// <summary>
        /// This name is the key used to register the method and to call it from templates.
        /// </summary>
        public string Name { get; } = "trim";
    }
}
