/*
 * Reorders pages by passing the ids of the submitted pages, in the order they were submitted, to
 * the page service. It then returns the submitted list itself rather than rereading from the
 * service. For example, pages sent as B, A, C reach ReorderPages as [B, A, C].
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.API.Administration.AppPages.Models;
using WelroMex.Pages;
using MediatR;

namespace WelroMex.API.Administration.AppPages.Requests.Handlers
{
    public static class SetPagesOrderHandler
    {
        public class Handler : IRequestHandler<SetPagesOrderRequest, List<AppPageModel>>
        {
            private readonly IPageService _pageService;

            public Handler(IPageService pageService)
            {
                _pageService = pageService;
            }

            public async Task<List<AppPageModel>> Handle(SetPagesOrderRequest request, CancellationToken cancellationToken)
            {
                _pageService.ReorderPages(request.Pages.Select(p => p.Id).ToArray());
                return request.Pages;
            }
        }
    }
}
