namespace PriraTor.WebApps.Authorization.Contracts.Pages.QuickLinks
{
    /// <summary>
    /// Resource URI of a quick links page.
    /// </summary>
    public static class QuickLinkResource
    {
        public static string ForPage(string pageId)
        {
            return "http://webapps.prirator.com/resource/quickLink/page#" + pageId;
        }
    }
}
