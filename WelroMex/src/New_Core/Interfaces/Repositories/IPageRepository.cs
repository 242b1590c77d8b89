/*
 * Reads pages, either all of them as an enumerable or one by id.
 */
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using System.Collections.Generic;

namespace WelroMex.New_Core.Interfaces.Repositories
{
    public interface IPageRepository
    {
        IEnumerable<IAppPage> GetPages();

        IAppPage GetPage(string pageId);
    }
}
