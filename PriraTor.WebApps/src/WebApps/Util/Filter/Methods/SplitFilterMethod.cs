/*
 * Implements the "split" filter. It checks the input text, the separator text and a one-based
 * position, then returns the chosen piece wrapped as a primitive named "result".
 */
using System;
using System.Threading.Tasks;
using PriraTor.WebApps.Util.Exceptions;
using PriraTor.WebApps.Util.Filter.Data;

namespace PriraTor.WebApps.Util.Filter.Methods
{
    /// <summary>
    /// split(separator, n) gives the n-th piece, counting from 1: "a,b,c" with split(",",2) gives
    /// "b". Empty pieces count, and empty input gives empty text.
    /// </summary>
    internal class SplitFilterMethod : IFilterMethod
    {
        public string Name => "split";

        public Task<IFilterData> Execute(IFilterData input = null, params IFilterData[] args)
        {
            if (!((input as IFilterPrimitive<object>)?.Value is string value))
            {
                throw new FilterHelperException("Split can only operate on string types.");
            }

            if (args == null || args.Length < 2)
            {
                throw new FilterHelperException("Incorrect number of arguments");
            }

            if (!((args[0] as IFilterPrimitive<object>)?.Value is string separator))
            {
                throw new FilterHelperException("Can only split on string types.");
            }

            // The position is validated before the empty-input check, so split(",", 0) throws even
            // on empty text.
            var position = getPosition(args[1]);
            if (position < 1)
            {
                throw new FilterHelperException("Can only split on positive non-zero position");
            }

            if (value.Length == 0)
            {
                return result(value);
            }

            // StringSplitOptions.None keeps empty pieces: "a,,b" gives three pieces, so position 2
            // is "" and position 3 is "b"; "a,b,c" with position 4 throws below.
            var pieces = value.Split(new[] {separator}, StringSplitOptions.None);
            if (position > pieces.Length)
            {
                throw new FilterHelperException($"Split gives {pieces.Length} pieces, there is no piece {position}");
            }

            return result(pieces[position - 1]);
        }

        private static Task<IFilterData> result(string value) => Task.FromResult((IFilterData) new FilterPrimitive<string>("result", value));

        /// <summary>
        /// There are two cases because covariance does not cover value types. An
        /// IFilterPrimitive&lt;int&gt; never matches IFilterPrimitive&lt;object&gt;, so it is read
        /// directly, while a primitive typed as object that holds a boxed int is unboxed in the
        /// first case. Any other argument, such as the text "2", throws.
        /// </summary>
        private static int getPosition(IFilterData argument)
        {
            switch (argument)
            {
                case IFilterPrimitive<object> boxed when boxed.Value is int i:
                    return i;
                case IFilterPrimitive<int> typed:
                    return typed.Value;
            }

            throw new FilterHelperException("Cannot use index provided for filter");
        }
    }
}
