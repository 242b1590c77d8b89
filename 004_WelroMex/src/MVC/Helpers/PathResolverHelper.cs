using System.Web.Hosting;
using PriraTor.WebApps.Common.Infrastructure.Filesystem;

namespace WelroMex.MVC.Helpers
{
    public class PathResolverHelper : IPathResolverHelper
    {
        /// <summary>
        /// Maps a virtual path such as "~/App_Data/x" to its physical path on the server.
        /// </summary>
        public string Resolve(string path)
        {
            return HostingEnvironment.MapPath(path);
        }
    }
}
