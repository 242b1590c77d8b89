namespace PriraTor.WebApps.Authorization.Agents
{
    /// <summary>
    /// Whom a permission applies to. The permission testers switch on the concrete agent type.
    /// </summary>
    public interface IAgent
    {
    }
}
