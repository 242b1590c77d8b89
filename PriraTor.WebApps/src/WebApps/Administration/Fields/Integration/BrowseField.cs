namespace PriraTor.WebApps.Administration.Fields.Integration
{
    /// <summary>
    /// Picks a record by browsing an integration's containers.
    /// </summary>
    public class BrowseField : IntegrationField
    {
        public string ConnectorAction { get; set; }
        public string DefaultContainer { get; set; }
    }
}
