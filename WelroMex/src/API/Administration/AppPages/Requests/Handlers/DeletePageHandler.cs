/*
 * Deletes a page by id through the page service and reports success. The result is true whenever
 * DeletePage returns without throwing, whether or not a page with that id existed.
 */
using System.Threading;
using System.Threading.Tasks;
using WelroMex.Pages;
using MediatR;

namespace WelroMex.API.Administration.AppPages.Requests.Handlers
{
    public static class DeletePageHandler
    {
        public  class Handler : IRequestHandler<DeletePageRequest, bool>
        {
            private readonly IPageService _pageService;

            public Handler(IPageService pageService)
            {
                _pageService = pageService;
            }

            public async Task<bool> Handle(DeletePageRequest request, CancellationToken cancellationToken)
            {
                _pageService.DeletePage(request.PageId);

                return true;
            }
        }
    }
}
