/*
 * Deletes the stored custom logo, if present, through an injected file-system abstraction. The
 * result is true when a file was removed and false when there was nothing to delete.
 */
using System.Web.Hosting;
using WelroMex.API.Administration.GeneralSettings.Requests;
using System.IO.Abstractions;
using System.Threading;
using System.Threading.Tasks;
using MediatR;


namespace WelroMex.API.Administration.GeneralSettings.Requests.Handlers
{
    public class RemoveLogoRequestHandler : IRequestHandler<RemoveLogoRequest,bool>
    {
        private readonly IFileSystem _filesystem;
        /// <summary>
        /// The path is mapped once for the whole type, the first time the type is used. It is the
        /// same location the upload handler writes to.
        /// </summary>
        private static readonly string CustomPath = HostingEnvironment.MapPath("~/App_Data/Customisation/logo.png");

        public RemoveLogoRequestHandler(IFileSystem filesystem)
        {
            _filesystem = filesystem;
        }


        /// <summary>
        /// There is no await, so this completes synchronously; a missing file is a normal false
        /// result, not an exception.
        /// </summary>
        public async Task<bool> Handle(RemoveLogoRequest request, CancellationToken cancellationToken)
        {
            if (!_filesystem.File.Exists(CustomPath))
            {
                return false;
            }
            _filesystem.File.Delete(CustomPath);
            return true;
        }
    }
}
