namespace PriraTor.WebApps.Authorization.Contracts.Pages.Forms
{
    /// <summary>
    /// Resource URI of a forms page.
    /// </summary>
    public static class FormsResource
    {
        public static string ForPage(string pageId)
        {
            return "http://webapps.prirator.com/resource/forms/page#" + pageId;
        }
    }
}
