using PriraTor.WebApps.Util.Filter.Methods;

namespace PriraTor.WebApps.Util.Filter
{
    public class FilterContextBuilderFactory
    {
        /// <summary>
        /// A builder holding the built-in methods: split, toLower, toUpper, trim and format.
        /// </summary>
        public FilterContextBuilder Default() => new FilterContextBuilder(new IFilterMethod[]
        {
            new SplitFilterMethod(),
            new ToLowerFilterMethod(),
            new ToUpperFilterMethod(),
            new TrimWhitespaceFilterMethod(),
            new FormatFilterMethod()
        });

        /// <summary>
        /// A builder with no methods; a method call in a placeholder then passes its input through.
        /// </summary>
        public FilterContextBuilder Empty() => new FilterContextBuilder();
    }
}
