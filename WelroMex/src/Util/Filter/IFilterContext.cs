using System.Runtime.CompilerServices;
using WelroMex.Util.Filter.Data;

namespace WelroMex.Util.Filter
{
    /// <summary>
    /// Filter execution context that provides the available methods and members as collections.
    /// </summary>
    public interface IFilterContext
    {
        IFilterMethodCollection Methods { get; }

        IFilterMemberCollection Members { get; }
    }
}
