/*
 * Implements "format", which runs String.Format with the first argument as the format string. The
 * input, either a collection or a single primitive, supplies the values to insert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelroMex.New_Core.Types.Exceptions;
using WelroMex.Util.Filter.Data;

namespace WelroMex.Util.Filter.Methods
{
    public class FormatFilterMethod : IFilterMethod
    {
        public string Name => "format";
        public Task<IFilterData> Execute(IFilterData input, params IFilterData[] args)
        {
            // Only the first argument is used. With no arguments, First throws
            // InvalidOperationException.
            var format = GetDataString(args.First());
            // Every value must be a string. An int or other non-string element throws instead of
            // being formatted.
            var values = GetInputValues(input).Select(GetDataString).ToArray();

            // Example: an input collection of "a" and "b" with the format "{1}-{0}" gives "b-a".
            return Task.FromResult((IFilterData) new FilterPrimitive<string>("result", String.Format(format, values.Cast<object>().ToArray())));
        }

        private IEnumerable<IFilterData> GetInputValues(IFilterData input)
        {
            switch (input)
            {
                // A collection passes through as is, so its elements become the format's values in
                // order.
                case IFilterCollectionData ifcd:
                    return ifcd;
                case IFilterPrimitive<object> ifp:
                    return new[] { ifp };
            }
            throw new FilterHelperException("Data is not convertible to collection");
        }

        private static string GetDataString(IFilterData value)
        {
            switch (value)
            {
                case IFilterPrimitive<string> s:
                    return s.Value;
                // Arguments parsed from a template arrive as object primitives, so this case reads
                // strings that are held as object values.
                case IFilterPrimitive<object> o when o.Value is string s:
                    return s;
            }
            throw new FilterHelperException("Data not convertable to string");
        }
    }
}
