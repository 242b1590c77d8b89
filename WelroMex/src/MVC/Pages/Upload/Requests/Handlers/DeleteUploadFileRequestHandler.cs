/*
 * Removes one file from a page's upload session and returns the model of the removed file. The
 * model is built against the page and session, like the models the other upload handlers return.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Upload;
using PriraTor.WebApps.App.Upload;
using MediatR;

namespace WelroMex.MVC.Pages.Upload.Requests.Handlers
{
    public class DeleteUploadFileRequestHandler : IRequestHandler<DeleteUploadFileRequest, UploadFile>
    {
        private readonly IUploadService _uploadService;
        private readonly UploadFileModelFactory _uploadModelFactory;
        private readonly IPageManagementService _pageManagement;

        public DeleteUploadFileRequestHandler(IUploadService uploadService, IPageManagementService pageManagement, UploadFileModelFactory uploadModelFactory)
        {
            _uploadService = uploadService;
            _pageManagement = pageManagement;
            _uploadModelFactory = uploadModelFactory;
        }

        public async Task<UploadFile> Handle(DeleteUploadFileRequest request, CancellationToken cancellationToken)
        {
            guard(request);
            // The page is looked up before the removal and is later passed to the model factory
            // together with the session id.
            var page = _pageManagement.GetPage<IUploadPage>(request.PageId);

            // The file record that the service returns for the removal is what the returned model
            // describes.
            var result = await _uploadService.RemoveFileFromSession(request.PageId, request.SessionId, request.Name, cancellationToken);

            return _uploadModelFactory.GetFileModel(result, page, request.SessionId);
        }

        private void guard(DeleteUploadFileRequest request)
        {
        }
    }
}
