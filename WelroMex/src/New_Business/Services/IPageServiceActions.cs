/*
 * Per-page-type hooks for before and after update and creation, where T fixes the page class,
 * unlike the resolver's method-level generics.
 */
using WelroMex.Models;
using WelroMex.Models.Settings.AppPages;
using WelroMex.New_Business.Types.Files.Exceptions;
using System.Collections.Concurrent;


namespace WelroMex.New_Business.Services
{
    internal interface IPageServiceActions<T> where T : class, IAppPage
    {
        void PrePageUpdate(T page);
        void PostPageUpdate(T page);

        void PrePageCreation(T page);
        void PostPageCreation(T page);
    }
}
