using System.Linq;
using PriraTor.WebApps.Administration.Infrastructure.Pages;

namespace PriraTor.WebApps.Administration.Pages
{
    /// <summary>
    /// Finds a page of any kind among the managed pages.
    /// </summary>
    public class PageLocator : IPageLocator, IPageLocator<IPage>
    {
        private readonly IPageManagementService _pageManagement;

        public PageLocator(IPageManagementService pageManagement)
        {
            _pageManagement = pageManagement;
        }

        public IPage GetPage(string pageId)
        {
            return _pageManagement.GetPages().FirstOrDefault(p => p.Id == pageId);
        }
    }
}
