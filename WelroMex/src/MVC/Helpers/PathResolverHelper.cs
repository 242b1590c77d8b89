using System.Web.Hosting;
using PriraTor.WebApps.Common.Infrastructure.Filesystem;

namespace WelroMex.MVC.Helpers
{
    public class PathResolverHelper : IPathResolverHelper
    {
        /// <summary>
        /// Maps a virtual path such as "~/App_Data/x" to its physical path on the server. Outside a request
        /// (in background jobs) Mono's MapPath gives null; the path is then taken from the site's root.
        /// </summary>
        public string Resolve(string path)
        {
            return HostingEnvironment.MapPath(path)
                   ?? System.IO.Path.Combine(HostingEnvironment.ApplicationPhysicalPath, path.TrimStart('~', '/'));
        }
    }
}
