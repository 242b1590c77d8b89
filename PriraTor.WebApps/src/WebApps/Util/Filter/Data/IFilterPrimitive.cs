/*
 * Filter data holding one typed Value; covariant T lets string primitives match
 * IFilterPrimitive<object>.
 */
namespace PriraTor.WebApps.Util.Filter.Data
{
    public interface IFilterPrimitive<out T> : IFilterStringable
    {
        T Value { get; }
    }
}
