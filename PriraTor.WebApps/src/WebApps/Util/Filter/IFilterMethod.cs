using System.Threading.Tasks;

namespace PriraTor.WebApps.Util.Filter
{
    /// <summary>
    /// A function a placeholder can call by Name, e.g. {{name|toUpper()}}. The input is the value
    /// piped in.
    /// </summary>
    public interface IFilterMethod
    {
        string Name { get; }

        Task<IFilterData> Execute(IFilterData input = null, params IFilterData[] args);
    }
}
