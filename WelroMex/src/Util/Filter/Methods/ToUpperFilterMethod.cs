/*
 * Implements "toUpper", which uppercases a string input using the current UI culture.
 */
using System.Globalization;
using System.Threading.Tasks;
using WelroMex.New_Core.Types.Exceptions;
using WelroMex.Util.Filter.Data;

namespace WelroMex.Util.Filter.Methods
{
    internal class ToUpperFilterMethod : IFilterMethod
    {
        public string Name => "toUpper";

        public Task<IFilterData> Execute(IFilterData input, params IFilterData[] args)
        {
            // Only string-typed primitives are accepted, and any arguments are ignored.
            if(!(input is IFilterPrimitive<string> ifp)){
                throw new FilterHelperException("Can only operate on strings");
            }
            // The result follows CurrentUICulture, so culture-specific casing rules apply.
            return Task.FromResult((IFilterData) new FilterPrimitive<string>("result",ifp.Value.ToUpper(CultureInfo.CurrentUICulture)));
        }
    }
}
