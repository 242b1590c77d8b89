/*
 * Opens one file from a page's upload session and returns its content stream together with its
 * model. A missing file is reported as 404.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Upload;
using PriraTor.WebApps.App.Upload;
using MediatR;

namespace WelroMex.MVC.Pages.Upload.Requests.Handlers
{
    public class DownloadFileRequestHandler : IRequestHandler<DownloadFileRequest, DownloadFileResponse>
    {
        private readonly IUploadService _uploadService;
        private readonly UploadFileModelFactory _fileModelFactory;
        private readonly IPageManagementService _pageManagement;

        public DownloadFileRequestHandler(IUploadService uploadService, UploadFileModelFactory fileModelFactory, IPageManagementService pageManagement)
        {
            _uploadService = uploadService;
            _fileModelFactory = fileModelFactory;
            _pageManagement = pageManagement;
        }

        public async Task<DownloadFileResponse> Handle(DownloadFileRequest request, CancellationToken cancellationToken)
        {
            guard(request);
            var page = _pageManagement.GetPage<IUploadPage>(request.PageId);

            // The service returns a nullable pair. Item1 is the content stream, Item2 is the
            // stored file record, and null means there is no such file.
            var result = await _uploadService.ReadFileFromSession(request.PageId, request.SessionId, request.Name, cancellationToken);

            if (result == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            return new DownloadFileResponse
            {
                Data = result.Value.Item1,
                File = _fileModelFactory.GetFileModel(result.Value.Item2, page, request.SessionId)
            };
        }

        private void guard(DownloadFileRequest request)
        {
        }
    }
}
