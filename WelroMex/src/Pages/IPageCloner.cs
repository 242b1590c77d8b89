/*
 * Clones pages. The plain form handles any IAppPage, and the generic form returns the same page
 * type it receives.
 */
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;

namespace WelroMex.Pages
{
    public interface IPageCloner
    {
        IAppPage Clone(IAppPage page);
    }

    public interface IPageCloner<TPage> where TPage : IAppPage
    {
        TPage Clone(TPage page);
    }
}
