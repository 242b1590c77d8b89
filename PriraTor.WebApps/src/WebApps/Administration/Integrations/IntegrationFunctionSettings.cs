namespace PriraTor.WebApps.Administration.Integrations
{
    /// <summary>
    /// What every stored use of an integration instance (e.g. an upload output) names: the
    /// instance.
    /// </summary>
    public abstract class IntegrationFunctionSettings
    {
        public string IntegrationId { get; set; }
    }
}
