/*
 * Implements IPageServiceActionResolver and takes the page service actions registered for IAppPage
 * as a constructor argument.
 */
using System.Collections.Generic;
using WelroMex.Models.Settings.AppPages;

namespace WelroMex.New_Business.Services
{
    internal class PageServiceActionResolver : IPageServiceActionResolver
    {
        public PageServiceActionResolver(IEnumerable<IPageServiceActions<IAppPage>> actions)
        {
        }
    }
}
