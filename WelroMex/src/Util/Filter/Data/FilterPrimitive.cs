/*
 * Wraps one named, read-only value for filters; the name must not be null, but the value may be.
 */
using System;

namespace WelroMex.Util.Filter.Data
{
    internal class FilterPrimitive<T> : IFilterPrimitive<T>
    {
        public FilterPrimitive(string name, T value)
        {
            Value = value;
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public T Value { get; }
        public override string ToString()
        {
            // A null value gives an empty string instead of null.
            return Value?.ToString() ?? string.Empty;
        }

        public string Name { get; }
    }
}
