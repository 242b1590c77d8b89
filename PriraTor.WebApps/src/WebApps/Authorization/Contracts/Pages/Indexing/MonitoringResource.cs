namespace PriraTor.WebApps.Authorization.Contracts.Pages.Indexing
{
    /// <summary>
    /// Resource URI of a monitoring page (the page that watches the indexing folders).
    /// </summary>
    public static class MonitoringResource
    {
        public static string ForPage(string pageId)
        {
            return "http://webapps.prirator.com/resource/monitoring/page#" + pageId;
        }
    }
}
