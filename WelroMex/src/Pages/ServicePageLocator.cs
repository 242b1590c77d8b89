using PriraTor.WebApps.Administration.Pages;

namespace WelroMex.Pages
{
    /// <summary>
    /// Finds a page of any kind among the pages the site serves; the platform's page locator over
    /// the managed pages.
    /// </summary>
    public class ServicePageLocator : PageLocator
    {
        public ServicePageLocator(IPageManagementService pageManagement) : base(pageManagement)
        {
        }
    }
}
