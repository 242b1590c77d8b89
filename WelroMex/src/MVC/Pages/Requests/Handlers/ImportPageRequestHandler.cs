/*
 * Hands the request's payload stream to the page service's ImportPages, with false as the second
 * argument, and then returns MediatR's Unit value.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using WelroMex.MVC.Pages.Requests;
using WelroMex.Pages;

namespace WelroMex.MVC.Pages.Requests.Handlers
{
    public class ImportPageRequestHandler : IRequestHandler<ImportPageRequest>
    {
        // Services
        private readonly IPageService _pageService;

        // Public ctor

        public ImportPageRequestHandler(
            IPageService pageService)
        {
            _pageService = pageService;
        }

        // implementation
        public async Task<Unit> Handle(
            ImportPageRequest request,
            CancellationToken cancellationToken)
        {
            // Runs synchronously inside the async method with nothing awaited, so the returned
            // task completes only once the import has returned.
            _pageService.ImportPages(request.Payload, false);
            return Unit.Value;
        }
    }
}
