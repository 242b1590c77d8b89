using System.Security.Principal;

namespace PriraTor.WebApps.Core.Metadata
{
    /// <summary>
    /// What a page processor runs for: the requesting user.
    /// </summary>
    public interface IProcessorContext
    {
        IPrincipal User { get; }
    }
}
