/*
 * Serves the site's custom logo through MediatR by checking an injected file-system abstraction
 * for one fixed PNG path, then returning an open stream with a content type derived from the file
 * name, or an empty response when no file exists.
 */
using System.Web.Hosting;
using System.IO;
using System.IO.Abstractions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using MediatR;

namespace WelroMex.MVC.Partial.Requests.Handlers
{
    public class GetLogoImageRequestHandler : IRequestHandler<GetLogoImageRequest, GetLogoImageResponse>
    {
        private readonly IFileSystem _filesystem;
        /// <summary>
        /// The app-relative path mapped to its physical path in the site.
        /// </summary>
        private static readonly string CustomPath = HostingEnvironment.MapPath("~/App_Data/Customisation/logo.png");

        public GetLogoImageRequestHandler(IFileSystem filesystem)
        {
            _filesystem = filesystem;
        }

        public async Task<GetLogoImageResponse> Handle(GetLogoImageRequest request, CancellationToken cancellationToken)
        {
            try
            {
                // No custom logo yields an empty response with null Data and ContentType rather
                // than an error.
                var imagePath = _filesystem.File.Exists(CustomPath) ? CustomPath : null;

                if (imagePath == null)
                {
                    return new GetLogoImageResponse();
                }

                // The handler opens this stream but does not dispose it, so whoever consumes Data
                // owns it and must close it.
                return new GetLogoImageResponse
                {
                    Data = _filesystem.FileStream.Create(imagePath, FileMode.Open),
                    ContentType = MimeMapping.GetMimeMapping(_filesystem.Path.GetFileName(imagePath))
                };
            }
            catch (FileNotFoundException)
            {
                // Covers a file removed between the Exists check and FileMode.Open, which throws
                // FileNotFoundException, turning it into a 404.
                throw new HttpException(404, "Logo not found");
            }
        }
    }
}
