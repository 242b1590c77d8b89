using PriraTor.WebApps.Authorization.Agents;

namespace PriraTor.WebApps.Authorization
{
    /// <summary>
    /// Grants (or, with Grant false, denies) an operation on a resource to an agent.
    /// </summary>
    public interface IPermission
    {
        IAgent Agent { get; }

        string Resource { get; }

        string Operation { get; }

        bool Grant { get; }
    }
}
