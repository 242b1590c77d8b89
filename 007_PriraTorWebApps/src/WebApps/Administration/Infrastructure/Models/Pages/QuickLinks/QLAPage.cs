using PriraTor.WebApps.Administration.Infrastructure.Pages;

namespace PriraTor.WebApps.Administration.Infrastructure.Models.Pages.QuickLinks
{
    /// <summary>
    /// Quick link page as stored in the settings.
    /// </summary>
    public class QLAPage : AppPage
    {
        public QLAPage()
        {
            PageType = PageType.QLAPage;
        }
    }
}
