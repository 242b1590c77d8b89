namespace PriraTor.WebApps.Integrations.EIS
{
    /// <summary>
    /// A configured connection of the site to an outside system through one connector type.
    /// </summary>
    public interface IIntegrationInstance
    {
        string Id { get; }

        string Name { get; set; }

        string Description { get; set; }

        IIntegrationType Type { get; }

        InstanceConnection Connection { get; }
    }
}
