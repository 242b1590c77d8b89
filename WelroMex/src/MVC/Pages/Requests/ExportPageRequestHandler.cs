/*
 * Exports one page by id into a new memory stream and returns it with a download file name.
 */
using MediatR;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace WelroMex.MVC.Pages.Requests
{
    public class ExportPageRequestHandler : IRequestHandler<ExportPageRequest, ExportPageResponse>
    {
        private WelroMex.Pages.IPageService _pageService;

        public ExportPageRequestHandler(WelroMex.Pages.IPageService pageService)
        {
            _pageService = pageService;
        }

        public async Task<ExportPageResponse> Handle(ExportPageRequest request, CancellationToken cancellationToken)
        {
            // Not disposed here, because ownership passes to the response, whose Dispose closes
            // it.
            var memoryStream = new MemoryStream();

            _pageService.ExportPages(new[] { request.Id }, memoryStream, false);
            // Rewinds after writing so the reader starts at the first byte instead of the end.
            memoryStream.Position = 0;

            return new ExportPageResponse()
            {
                Name = $"EWA-Export-{request.Id}.ewx",
                Stream = memoryStream
            };
        }
    }
}
