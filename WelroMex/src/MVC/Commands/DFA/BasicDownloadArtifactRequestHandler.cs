/*
 * Serves artifact downloads for DFA pages. Handle resolves the page named in the request, gets the
 * artifact stream from GetArtifact using that page and the artifact name, and returns the stream
 * under a pdf file name.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Hosting;
using WelroMex.Interfaces.Services;
using WelroMex.Models.Settings.AppPages;
using WelroMex.New_Business.Services;
using WelroMex.WebAPI.Commands.Account.Templates;
using MediatR;
using PriraTor.WebApps.FileSource;


namespace WelroMex.MVC.Commands.DFA
{
    public partial class BasicDownloadArtifactRequestHandler : IRequestHandler<DownloadArtifactRequest, IDownloadArtifactResponse>
    {
        private readonly IPageService _pageService;
        private readonly IFileSourceService _fileService;
        

        public BasicDownloadArtifactRequestHandler(IPageService pageService, IFileSourceService fileService)
        {
            _pageService = pageService;
            _fileService = fileService;
        }

        public async Task<IDownloadArtifactResponse> Handle(DownloadArtifactRequest message, CancellationToken cancellationToken)
        {
            // If no DFA page matches PageId, GetPage returns null and this becomes
            // AppPageNotFoundException, so GetArtifact is never called without a page.
            var page = _pageService.GetPages().GetPage<IDFAPage>(message.PageId) ??
                       throw new AppPageNotFoundException(message.PageId);


            // The file name only has its extension swapped: "receipt.docx" becomes "receipt.pdf"
            // and "receipt" becomes "receipt.pdf", whatever the artifact's own extension is.
            return new BasicDownloadArtifactResponse
            {
                Data = await GetArtifact(page, message.Artifact),
                Filename = Path.ChangeExtension(message.Artifact, "pdf")
            };
        }

        /// <summary>
        /// The response type is private, so callers see only IDownloadArtifactResponse.
        /// </summary>
        private class BasicDownloadArtifactResponse : IDownloadArtifactResponse
        {
            public Stream Data { get; set; }
            public string Filename { get; set; }
        }
    }
}
