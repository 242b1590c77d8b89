/*
 * Implements the "format" filter: the first argument is the format string, and the input's values
 * fill its numbered slots through string.Format. Each of those values must be text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PriraTor.WebApps.Util.Exceptions;
using PriraTor.WebApps.Util.Filter.Data;

namespace PriraTor.WebApps.Util.Filter.Methods
{
    /// <summary>
    /// format("{1}-{0}") formats the input values with the argument as format string: input
    /// ["a","b"] gives "b-a". A single value is the one-element list.
    /// </summary>
    internal class FormatFilterMethod : IFilterMethod
    {
        public string Name => "format";

        public Task<IFilterData> Execute(IFilterData input = null, params IFilterData[] args)
        {
            if (args == null || args.Length == 0)
            {
                throw new FilterHelperException("Format requires a format string");
            }

            var format = text(args[0]);
            // Each element must be text, so a list like ["a", 5] throws at the second element.
            // string.Format throws FormatException when the format names a slot past the values,
            // e.g. "{2}" with two values.
            var values = inputValues(input).Select(text).Cast<object>().ToArray();
            return Task.FromResult((IFilterData) new FilterPrimitive<string>("result", string.Format(format, values)));
        }

        private static IEnumerable<IFilterData> inputValues(IFilterData input)
        {
            switch (input)
            {
                case IFilterCollectionData collection:
                    return collection;
                // FilterPrimitive<string> matches here through covariance; a primitive of a value
                // type such as int does not, and ends in the exception below.
                case IFilterPrimitive<object> primitive:
                    return new[] {primitive};
            }

            throw new FilterHelperException("Data is not convertible to collection");
        }

        private static string text(IFilterData value)
        {
            if ((value as IFilterPrimitive<object>)?.Value is string s)
            {
                return s;
            }

            throw new FilterHelperException("Data not convertible to string");
        }
    }
}
