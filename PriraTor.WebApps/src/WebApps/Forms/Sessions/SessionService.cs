using System;
using System.IO.Abstractions;
using PriraTor.WebApps.Common.Infrastructure.Filesystem;
using PriraTor.WebApps.Forms.Forms;
using PriraTor.WebApps.Forms.Sessions.Serialization;
using PriraTor.WebApps.Forms.Templates;

namespace PriraTor.WebApps.Forms.Sessions
{
    /// <summary>
    /// The form sessions kept under a folder of the site given by its path.
    /// </summary>
    public class SessionService : DirectSessionService
    {
        /// <param name="path">The sessions folder, app-relative ("~/...") or physical.</param>
        public SessionService(string path, IFileSystem filesystem, IPathResolverHelper pathResolver,
            Func<IFormStorageRepository> formStorage, ITemplateService templates)
            : base((DirectoryInfoBase)filesystem.DirectoryInfo.FromDirectoryName(path.StartsWith("~") ? pathResolver.Resolve(path) : path), formStorage, templates)
        {
        }
    }
}
