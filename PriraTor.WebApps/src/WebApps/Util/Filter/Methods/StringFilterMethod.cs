/*
 * Shares one Execute among the plain text filters. Each subclass passes its name and a string
 * function, and Execute checks for text input and wraps the function's output as a primitive named
 * "result". Arguments are ignored.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using PriraTor.WebApps.Util.Exceptions;
using PriraTor.WebApps.Util.Filter.Data;

namespace PriraTor.WebApps.Util.Filter.Methods
{
    /// <summary>
    /// A method that turns text input into new text; any other input throws.
    /// </summary>
    internal abstract class StringFilterMethod : IFilterMethod
    {
        private readonly Func<string, string> _transform;

        protected StringFilterMethod(string name, Func<string, string> transform)
        {
            Name = name;
            _transform = transform;
        }

        public string Name { get; }

        public Task<IFilterData> Execute(IFilterData input = null, params IFilterData[] args)
        {
            // Covariance lets a FilterPrimitive<string> match; null input or a non-text value
            // throws.
            if (!(input is IFilterPrimitive<object> primitive) || !(primitive.Value is string text))
            {
                throw new FilterHelperException($"{Name} can only operate on strings");
            }

            return Task.FromResult((IFilterData) new FilterPrimitive<string>("result", _transform(text)));
        }
    }

    internal class ToLowerFilterMethod : StringFilterMethod
    {
        /// <summary>
        /// Uses the thread's current UI culture, so results can differ by culture, as with the
        /// Turkish casing of "I".
        /// </summary>
        public ToLowerFilterMethod() : base("toLower", s => s.ToLower(CultureInfo.CurrentUICulture))
        {
        }
    }

    internal class ToUpperFilterMethod : StringFilterMethod
    {
        public ToUpperFilterMethod() : base("toUpper", s => s.ToUpper(CultureInfo.CurrentUICulture))
        {
        }
    }

    internal class TrimWhitespaceFilterMethod : StringFilterMethod
    {
        /// <summary>
        /// String.Trim with no arguments removes only leading and trailing whitespace, not inner
        /// spaces.
        /// </summary>
        public TrimWhitespaceFilterMethod() : base("trim", s => s.Trim())
        {
        }
    }
}
