/*
 * Filter data wrapping a single typed value; it is covariant in T.
 */
namespace WelroMex.Util.Filter.Data
{
    public interface IFilterPrimitive<out T> : IFilterStringable
    {
        T Value { get; }
    }
}
