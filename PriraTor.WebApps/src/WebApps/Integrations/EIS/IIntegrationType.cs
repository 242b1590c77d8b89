namespace PriraTor.WebApps.Integrations.EIS
{
    /// <summary>
    /// A connector type offered by the integration service, and what its instances can do.
    /// </summary>
    public interface IIntegrationType
    {
        string Id { get; }

        string DisplayName { get; }

        bool Browsable { get; }

        bool Lookupable { get; }

        bool Searchable { get; }

        bool Uploadable { get; }
    }
}
