/*
 * Builds a small preview of one file in an upload session. The handler looks the file up in the
 * session listing and answers 404 when no entry has that exact name. It then reads the bytes into
 * memory, scales them with WebImage, and returns the scaled bytes with an image content type and
 * the file's model. The response owns the returned stream and releases it on disposal.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Helpers;
using System.Web.Http;
using AutoMapper;
using PriraTor.WebApps.Administration.Pages;
using WelroMex.MVC.Pages.Upload.Requests.Handlers;
using MediatR;

namespace WelroMex.MVC.Pages.Upload.Requests
{
    public class GetSessionFileThumbnailRequest : IRequest<GetSessionFileThumbnailResponse>
    {
        public string PageId { get; }
        public string SessionId { get; }
        public string Name { get; }

        public GetSessionFileThumbnailRequest(string pageId, string sessionId, string name)
        {
            PageId = pageId;
            SessionId = sessionId;
            Name = name;
        }
    }

    public class GetSessionFileThumbnailResponse : IDisposable
    {
        public Stream Data { get; set; }
        public string ContentType { get; set; }
        public UploadFile File { get; set; }

        public void Dispose()
        {
            Data?.Dispose();
        }
    }

    public class GetSessionFileThumbnailRequestHandler : IRequestHandler<GetSessionFileThumbnailRequest, GetSessionFileThumbnailResponse>
    {
        private readonly PriraTor.WebApps.App.Upload.IUploadService _uploadService;
        private readonly UploadFileModelFactory _uploadFactory;
        private readonly IPageManagementService _pageManagement;

        public GetSessionFileThumbnailRequestHandler(PriraTor.WebApps.App.Upload.IUploadService uploadService, UploadFileModelFactory uploadFactory, IPageManagementService pageManagement)
        {
            _uploadService = uploadService;
            _uploadFactory = uploadFactory;
            _pageManagement = pageManagement;
        }
        public async Task<GetSessionFileThumbnailResponse> Handle(GetSessionFileThumbnailRequest request, CancellationToken cancellationToken)
        {
            guard();

            var page = _pageManagement.GetPage<PriraTor.WebApps.Administration.Pages.Upload.IUploadPage>(request.PageId);

            var sessionFiles = await _uploadService.GetSessionFiles(request.PageId, request.SessionId);
            // Name comparison is exact and case-sensitive, and the first match wins.
            var file = sessionFiles.FirstOrDefault(f => f.Name == request.Name);

            if (file == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            using (var ms = new MemoryStream())
            {
                await _uploadService.ReadFileFromSession(request.PageId, request.SessionId, request.Name, ms, cancellationToken);
                // The read leaves the position at the end, so rewinding lets WebImage load the
                // image from the start.
                ms.Position = 0;
                var webImage = new WebImage(ms);
                // Fits the image within 100x100, keeping the aspect ratio and never enlarging, so
                // 400x200 becomes 100x50 and 60x40 stays as it is.
                webImage = webImage.Resize(100, 100, true, true);

                return new GetSessionFileThumbnailResponse
                {
                    File = _uploadFactory.GetFileModel(file, page, request.SessionId),
                    Data = new MemoryStream(webImage.GetBytes(null)),
                    ContentType = "image/" + webImage.ImageFormat
                };
            }
        }

        private void guard()
        {
            // no-op
        }
    }
}
