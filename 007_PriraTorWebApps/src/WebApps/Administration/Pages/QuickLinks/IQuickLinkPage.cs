namespace PriraTor.WebApps.Administration.Pages.QuickLinks
{
    public interface IQuickLinkPage : IPage
    {
    }
}
