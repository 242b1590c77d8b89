using System.Threading.Tasks;
using WelroMex.Util.Filter.Data;

namespace WelroMex.Util.Filter.Runtime
{
    /// <summary>
    /// Interface that defines behaviups of node within a <see cref="FilterRuntime"/> Abstract Syntax Tree (AST)
    /// </summary>
    internal interface IFilterNode
    {
        /// <summary>
        /// When implemented in a derived class, executes the logic represented by this node and returns a value in the form of an <see cref="IFilterData"/> instance
        /// </summary>
        /// <param name="context">Current execution context</param>
        /// <param name="input">Input value to be passed to the node for the purpose of returning the node</param>
        /// <returns>Returns an <see cref="IFilterData"/> instance, which is the value the node resolves itself to</returns>
        Task<IFilterData> Execute(IFilterContext context, IFilterData input);
    }
}
