namespace PriraTor.WebApps.Administration.Pages
{
    /// <summary>
    /// Finds a page of one kind by id; null when there is none.
    /// </summary>
    public interface IPageLocator<out TPage> where TPage : IPage
    {
        TPage GetPage(string pageId);
    }
}
