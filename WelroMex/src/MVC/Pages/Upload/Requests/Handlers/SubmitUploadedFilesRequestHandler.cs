/*
 * Finishes an upload. The posted form is turned into metadata for the page's fields, and the
 * session's files are committed with that metadata. The caller then gets the number and names of
 * the committed files. An unknown page id is answered with 404 before any metadata is built.
 */
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Upload;
using PriraTor.WebApps.App.Upload;
using PriraTor.WebApps.Metadata;
using WelroMex.MVC.Shared.Fields;
using MediatR;

namespace WelroMex.MVC.Pages.Upload.Requests.Handlers
{
    public class SubmitUploadedFilesRequestHandler : IRequestHandler<SubmitUploadedFilesRequest, SubmitUploadedFilesResponse>
    {
        private readonly IUploadService _uploadService;
        private readonly IFormMetadataFactory _metadataFactory;
        private readonly IPageManagementService _pageManagement;

        public SubmitUploadedFilesRequestHandler(IUploadService uploadService, IFormMetadataFactory metadataFactory, IPageManagementService pageManagement)
        {
            _uploadService = uploadService;
            _metadataFactory = metadataFactory;
            _pageManagement = pageManagement;
        }

        public async Task<SubmitUploadedFilesResponse> Handle(SubmitUploadedFilesRequest request, CancellationToken cancellationToken)
        {
            guard(request);

            var page = getPage(request.PageId);

            if (page == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            // The metadata is built before the commit so the files are stored with it.
            var metadata = await getMetadata(request.FormCollection, page, cancellationToken);

            var commit = await _uploadService.CommitSession(page.Id, request.SessionId, metadata, cancellationToken);

            // Count and the name list are both derived from the same commit result, so they
            // describe the same set of files.
            return new SubmitUploadedFilesResponse
            {
                Count = commit.Count(),
                Files = commit.Select(file => file.Name).ToList()
            };
        }

        private async Task<IMetadataCollection> getMetadata(System.Web.Mvc.FormCollection form, IUploadPage page, CancellationToken cancellationToken = default)
        {
            // The cancellation token is forwarded. The trailing false is the same factory option
            // for every submit.
            return await _metadataFactory.From(form, page.Fields, cancellationToken, false);
        }


        private IUploadPage getPage(string pageId)
        {
            return _pageManagement.GetPage<IUploadPage>(pageId);
        }

        private void guard(SubmitUploadedFilesRequest request)
        {
            // no-op
        }
    }
}
