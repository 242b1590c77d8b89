/*
 * Resolves the physical directory where output for a page is written. It does this by mapping the
 * RIA page's PendingDirectory virtual path through HostingEnvironment.MapPath. PageHelper accepts
 * only pages whose PageType is RIAPage. The generic module classes express the same lookup per
 * page class.
 */
using System;
using System.IO;
using System.Web.Hosting;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;

namespace WelroMex.WebAPI.Controllers.pages
{
    internal abstract class PageHelperModule<TPage> where TPage : class, IAppPage
    {
        public abstract DirectoryInfo GetDefaultTargetDirectory(TPage page);
        /// <summary>
        /// Exposes the page class the module handles, taken from the generic argument.
        /// </summary>
        public Type PageType => typeof(TPage);
    }

    internal sealed class RIAHelperModule : PageHelperModule<RIAPage>
    {
        public override DirectoryInfo GetDefaultTargetDirectory(RIAPage page)
        {
            var target = page.PendingDirectory;
            // MapPath turns an application-relative virtual path into a physical path on the
            // server.
            return new DirectoryInfo(HostingEnvironment.MapPath(target));
        }
    }

    public class PageHelper
    {
        public DirectoryInfo GetDefaultTargetForPage(IAppPage page)
        {
            // The guard tests the PageType value, not the runtime class. The cast below therefore
            // relies on pages that report RIAPage being RIAPage instances.
            if (page.PageType != PriraTor.WebApps.Administration.Infrastructure.Pages.PageType.RIAPage)
                throw new ArgumentOutOfRangeException();

            return new DirectoryInfo(HostingEnvironment.MapPath(((RIAPage)page).PendingDirectory));
        }
    }
}
