using System.Threading.Tasks;

namespace WelroMex.Util.Filter
{
    /// <summary>
    /// input defaults to null. Because args is params, a call with no arguments passes an empty
    /// array.
    /// </summary>
    public interface IFilterMethod
    {
        /// <summary>
        /// Name of the method
        /// </summary>
        string Name { get;}

        /// <summary>
        /// Execute the method with input
        /// </summary>
        /// <param name="input">Input data for the method if required</param>
        /// <param name="args">Arguments to be invoked</param>
        /// <returns></returns>
        Task<IFilterData> Execute(IFilterData input = null, params IFilterData[] args);
    }
}
