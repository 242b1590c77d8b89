using System.Threading.Tasks;

namespace PriraTor.WebApps.Util.Filter.Runtime
{
    /// <summary>
    /// One step of a parsed placeholder: turns the value from the previous step into a new one.
    /// </summary>
    internal interface IFilterNode
    {
        Task<IFilterData> Execute(IFilterContext context, IFilterData input);
    }
}
