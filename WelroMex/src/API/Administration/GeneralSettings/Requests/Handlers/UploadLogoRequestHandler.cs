/*
 * Saves one image posted in the current HTTP request as the site logo. It uses the injected
 * request to reach the uploaded files and a path resolver to turn the application-relative logo
 * path into a disk path. Wrong file counts raise HTTP 400. An empty file or one without a
 * recognised image extension gives false, and a successful save gives true.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using WelroMex.API.Administration.GeneralSettings.Requests;
using PriraTor.WebApps.Common.Infrastructure.Filesystem;
using MediatR;
using PriraTor.WebApps.Forms.Sessions;
using Serilog;
using ILogger = Serilog.ILogger;

namespace WelroMex.API.Administration.GeneralSettings.Requests.Handlers
{
    public class UploadLogoRequestHandler : IRequestHandler<UploadLogoRequest, bool>
    {
       
        /// <summary>
        /// The injected current request, not the MediatR message, is the source of the uploaded
        /// file.
        /// </summary>
        private readonly HttpRequestBase _request;
        private readonly ISessionService _sessionService;
        private readonly IPathResolverHelper _pathResolverHelper;
        private readonly ILogger _logger = Log.ForContext<UploadLogoRequestHandler>();

        public UploadLogoRequestHandler
        (
            HttpRequestBase request,
            ISessionService sessionService,
            IPathResolverHelper pathResolverHelper)
        {
            _request = request;
            _sessionService = sessionService;
            _pathResolverHelper = pathResolverHelper;
        }

        

        public async Task<bool> Handle(UploadLogoRequest request, CancellationToken cancellationToken)
        {
           
            // Zero files and two or more files both fail with status 400.
            if (_request.Files.Count != 1)
            {
                throw new HttpException(400, "Too many/few files being uploaded");
            }
            
            var file = _request.Files.Get(0);

            // Guards against a null entry even when the count is exactly one.
            if (file == null)
            {
                throw new HttpException(400, "Too many/few files being uploaded");
            }

            if (file != null && file.ContentLength > 0)
            {
                // The name is lower-cased and tested for ".png", ".jpg" or ".jpeg" anywhere in it,
                // so "Logo.JPEG" passes and "notes.txt" does not.
                if (file.FileName.ToLower().Contains(".png") ||file.FileName.ToLower().Contains(".jpg") || file.FileName.ToLower().Contains(".jpeg")  )
                {
                    // Every accepted upload is written to the same logo.png path whatever its real
                    // format, replacing any earlier logo.
                    var path = _pathResolverHelper.Resolve("~/App_Data/Customisation/logo.png");
                    file.SaveAs(path);
                    return true;
                }

                
            }
            
            // Reached for a zero-length file or an unaccepted name.
            return false;
        }
    }
}
