/*
 * Declares generic hooks that run before and after a page update or creation. Each method is
 * constrained to reference types that implement IAppPage, and the four steps match those of
 * IPageServiceActions<T>.
 */
using WelroMex.Models.Settings.AppPages;
using WelroMex.New_Business.Types.Files.Exceptions;
using System.Collections.Concurrent;
using System.ComponentModel.Design;


namespace WelroMex.New_Business.Services
{
    internal interface IPageServiceActionResolver
    {
        void PrePageUpdate<TPage>(TPage page) where TPage : class, IAppPage;
        void PostPageUpdate<TPage>(TPage page) where TPage : class, IAppPage;

        void PrePageCreation<TPage>(TPage page) where TPage : class, IAppPage;
        void PostPageCreation<TPage>(TPage page) where TPage : class, IAppPage;
    }
}
