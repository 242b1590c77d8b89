/*
 * Returns every page known to the page service as an API model, in the order GetPages yields them.
 * An empty page list gives an empty list, never null, since the response list is always created
 * first.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.API.Administration.AppPages.Models;
using WelroMex.Pages;
using MediatR;

namespace WelroMex.API.Administration.AppPages.Requests.Handlers
{
    public static class GetAppPagesHandler
    {
        public class Handler : IRequestHandler<GetAppPagesRequest, List<AppPageModel>>
        {
            private readonly IPageService _pageService;

            public Handler(IPageService pageService)
            {
                _pageService = pageService;
            }

            public async Task<List<AppPageModel>> Handle(GetAppPagesRequest request, CancellationToken cancellationToken)
            {
                List<AppPageModel> response = new List<AppPageModel>();
                var pages = _pageService.GetPages();
                foreach (var p in pages)
                {
                    response.Add(AppPageModel.ConvertToAppPageModel(p));
                }
                return response;
            }
        }
    }
}
