/*
 * Handles one file upload. The upload service adds the posted data to the page's session under the
 * given name. The stored file it returns is then turned into a single-entry file list by the model
 * factory, using the upload page looked up by the same id.
 */
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.App.Upload;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Upload;
using MediatR;

namespace WelroMex.MVC.Pages.Upload.Requests.Handlers
{
    public class UploadFilesRequestHandler : IRequestHandler<UploadFilesRequest, UploadFilesResponse>
    {
        private readonly IUploadService _uploadService;
        private readonly IPermissionsService _authz;
        private readonly IPrincipal _user;
        private readonly UploadFileModelFactory _uploadModelFactory;
        private readonly IPageManagementService _pageManagement;

        public UploadFilesRequestHandler(IPrincipal user, IUploadService uploadService, IPermissionsService authz, 
            UploadFileModelFactory uploadModelFactory, IPageManagementService pageManagement)
        {
            _user = user;
            _uploadService = uploadService;
            _authz = authz;
            _uploadModelFactory = uploadModelFactory;
            _pageManagement = pageManagement;
        }

        public async Task<UploadFilesResponse> Handle(UploadFilesRequest request, CancellationToken cancellationToken)
        {
            guard(request.PageId);

            // Only this storage call receives the cancellation token; the page lookup and model
            // building run whether or not it has been cancelled.
            var result = await _uploadService.AddFileToSession(request.PageId, request.SessionId, request.Name, request.Data, cancellationToken);
            var response = new UploadFilesResponse();
            // The page is looked up after the file is stored, and the factory uses its Id to build
            // the download, delete and thumbnail links.
            response.Files = new[] { _uploadModelFactory.GetFileModel(result, getPage(request.PageId), request.SessionId) };

            return response;
        }

        private IUploadPage getPage(string pageId)
        {
            return _pageManagement.GetPage<IUploadPage>(pageId);
        }

        private void guard(string pageId)
        {
        }

    }
}
