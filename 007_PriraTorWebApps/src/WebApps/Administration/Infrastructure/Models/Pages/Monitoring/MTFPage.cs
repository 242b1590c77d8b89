using PriraTor.WebApps.Administration.Infrastructure.Pages;

namespace PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Monitoring
{
    /// <summary>
    /// Monitoring page as stored in the settings.
    /// </summary>
    public class MTFPage : AppPage
    {
        public MTFPage()
        {
            PageType = PageType.MTFPage;
        }
    }
}
