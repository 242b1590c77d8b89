namespace PriraTor.WebApps.Common.Infrastructure.Filesystem
{
    public interface IPathResolverHelper
    {
        /// <summary>
        /// Turns an app-relative path such as "~/App_Data/x" into a physical path.
        /// </summary>
        string Resolve(string path);
    }
}
