/*
 * Lists the files held in a page's upload session, turning each stored record into the same file
 * model that the other upload handlers return.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Upload;
using PriraTor.WebApps.App.Upload;
using MediatR;

namespace WelroMex.MVC.Pages.Upload.Requests.Handlers
{
    public class GetSessionFilesRequestHandler : IRequestHandler<GetSessionFilesRequest, GetSessionFilesResponse>
    {
        private readonly IUploadService _uploadService;
        private readonly IPageManagementService _pageManagement;
        private readonly UploadFileModelFactory _uploadFileModelFactory;

        public GetSessionFilesRequestHandler(IUploadService uploadService, IPageManagementService pageManagement, UploadFileModelFactory uploadFileModelFactory)
        {
            _uploadService = uploadService;
            _pageManagement = pageManagement;
            _uploadFileModelFactory = uploadFileModelFactory;
        }

        public async Task<GetSessionFilesResponse> Handle(GetSessionFilesRequest request, CancellationToken cancellationToken)
        {
            // Fetched once and captured by the projection below, so every file model uses the same
            // page.
            var page = getPage(request.PageId);

            var result = await _uploadService.GetSessionFiles(request.PageId, request.SessionId);

            return new GetSessionFilesResponse
            {
                Files = result.Select(file => _uploadFileModelFactory.GetFileModel(file, page, request.SessionId))
            };
        }

        private IUploadPage getPage(string pageId)
        {
            return _pageManagement.GetPage<IUploadPage>(pageId);
        }
    }
}
