using PriraTor.WebApps.Administration.Pages;

namespace PriraTor.WebApps.Administration.Infrastructure.Pages
{
    /// <summary>
    /// Finds a page of any kind by id; null when there is none.
    /// </summary>
    public interface IPageLocator
    {
        IPage GetPage(string pageId);
    }
}
