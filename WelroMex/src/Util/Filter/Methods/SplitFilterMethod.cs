/*
 * Implements "split". It splits the input string on a separator and returns one piece, chosen by a
 * 1-based position.
 */
using System.Threading.Tasks;
using WelroMex.New_Core.Types.Exceptions;
using WelroMex.Util.Filter.Data;

namespace WelroMex.Util.Filter.Methods
{
    public class SplitFilterMethod : IFilterMethod
    {
        public string Name => "split";
        public Task<IFilterData> Execute(IFilterData input, params IFilterData[] args)
        {
            // The input must be an object primitive holding a string; any other input throws.
            string value = (input as IFilterPrimitive<object>)?.Value as string;
            if (value == null)
            {
                throw new FilterHelperException("Split can only operate on string types.");
            }
            // Both a separator and a position are needed; extra arguments are ignored.
            if (args.Length < 2)
            {
                throw new FilterHelperException("Incorect number of arguments");
            }
            string splitAt = (args[0] as IFilterPrimitive<object>)?.Value as string;
            if (splitAt == null)
            {
                throw new FilterHelperException("Can only split on string types.");
            }

            // Example: input "a-b-c" with the arguments ("-", 2) splits into a, b and c, and
            // returns "b".
            int index = GetSplitIndex(args);
            if (index < 1)
            {
                throw new FilterHelperException("Can only split on positive non-zero position");
            }
            // An empty input returns an empty result for any valid separator and position.
            if (value == string.Empty)
            {
                return Task.FromResult((IFilterData)new FilterPrimitive<string>("result", value));
            }
            // StringSplitOptions.None keeps empty pieces, so "a--b" split on "-" at position 3
            // gives "b". A position past the last piece throws IndexOutOfRangeException.
            return Task.FromResult((IFilterData)new FilterPrimitive<string>("result", value.Split(new[] { splitAt }, System.StringSplitOptions.None)[index-1]));
        }

        private static int GetSplitIndex(IFilterData[] args)
        {
            switch (args[1])
            {
                // Template integer literals arrive as boxed ints inside object primitives; typed
                // int primitives are accepted too.
                case IFilterPrimitive<object> ifo when ifo.Value is int i:
                    return i;
                case IFilterPrimitive<int> ifi:
                    return ifi.Value;
            }
            throw new FilterHelperException("Cannot use index provided for filter");
        }
    }
}
