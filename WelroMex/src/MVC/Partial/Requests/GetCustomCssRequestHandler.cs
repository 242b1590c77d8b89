/*
 * Answers a custom stylesheet request from one fixed file location. When the file exists it is
 * opened read-only and returned as CSS content. Otherwise a response marked as not existing is
 * returned with no data.
 */
using System.Web.Hosting;
using System.IO;
using System.IO.Abstractions;
using System.Threading;
using System.Threading.Tasks;
using MediatR;

namespace WelroMex.MVC.Partial.Requests
{
    public class GetCustomCssRequestHandler : IRequestHandler<GetCustomCssRequest, GetCustomCssResponse>
    {
        /// <summary>
        /// The app-relative path mapped to its physical path in the site.
        /// </summary>
        private static readonly string CustomPath = HostingEnvironment.MapPath("~/App_Data/Customisation/custom.css");
        private readonly IFileSystem _filesystem;
        
        public GetCustomCssRequestHandler(IFileSystem filesystem)
        {
            _filesystem = filesystem;
        }
       
        public async Task<GetCustomCssResponse> Handle(GetCustomCssRequest request, CancellationToken cancellationToken)
        {
            // Existence is checked on every call, so adding or removing the file takes effect on
            // the next request. The stream is opened here but not read.
            if (_filesystem.File.Exists(CustomPath))
            {
                return new GetCustomCssResponse
                {
                    Data = _filesystem.FileStream.Create(CustomPath, FileMode.Open, FileAccess.Read),
                    ContentType = "text/css"
                };
            }

            return new GetCustomCssResponse(false);
        }
    }
}
