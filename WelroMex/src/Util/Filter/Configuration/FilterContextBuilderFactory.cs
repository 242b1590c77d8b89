/*
 * Provides ready-made filter context builders. Every call returns a new builder.
 */
using System.Collections.Generic;
using WelroMex.Util.Filter.Methods;
using WelroMex.Util.Filter.Data;

namespace WelroMex.Util.Filter.Configuration
{
    internal class FilterContextBuilderFactory
    {
        /// <summary>
        /// Registers the five built-in methods under their names: split, toLower, toUpper, trim and
        /// format. No data members are added.
        /// </summary>
        public FilterContextBuilder Default()
        {
            return new FilterContextBuilder(methods: new List<IFilterMethod>
            {
                new SplitFilterMethod(),
                new ToLowerFilterMethod(),
                new ToUpperFilterMethod(),
                new TrimWhitespaceFilterMethod(),
                new FormatFilterMethod()
            });
        }

        /// <summary>
        /// Has no methods, and because no members are passed the member collection starts empty
        /// too.
        /// </summary>
        public FilterContextBuilder Empty()
        {
            return new FilterContextBuilder(new List<IFilterMethod>());
        }
    }
}
