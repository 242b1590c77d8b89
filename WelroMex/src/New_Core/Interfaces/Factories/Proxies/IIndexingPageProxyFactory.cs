/*
 * Adapts an app page into an indexing page.
 */
using WelroMex.Models.Settings.AppPages;

namespace WelroMex.New_Core.Interfaces.Factories.Proxies
{
    public interface IIndexingPageProxyFactory
    {
        IIndexingPage Create(IAppPage page);
    }
}
