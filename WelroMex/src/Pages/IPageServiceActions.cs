/*
 * Hooks around page creation and update for one page class T, with a pre and a post hook for each
 * operation.
 */
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;

namespace WelroMex.Pages
{
    internal interface IPageServiceActions<T> where T : class, IAppPage
    {
        void PrePageUpdate(T page);
        void PostPageUpdate(T page);
        void PrePageCreation(T page);
        void PostPageCreation(T page);
    }
}
