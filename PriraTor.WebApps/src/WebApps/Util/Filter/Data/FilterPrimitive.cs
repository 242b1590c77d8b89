using System;

namespace PriraTor.WebApps.Util.Filter.Data
{
    public class FilterPrimitive<T> : IFilterPrimitive<T>
    {
        public FilterPrimitive(string name, T value)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Value = value;
        }

        public string Name { get; }

        public T Value { get; }

        /// <summary>
        /// The value's text, without the name; a null value gives an empty string.
        /// </summary>
        public override string ToString() => Value?.ToString() ?? string.Empty;
    }
}
