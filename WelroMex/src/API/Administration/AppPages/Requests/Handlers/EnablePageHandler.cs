/*
 * Turns a page on. It finds the page by id among all pages, sets Enabled to true, persists it
 * through UpdatePage and returns the updated page as an API model. An id that matches no page
 * returns null without saving anything. Enabling an already enabled page repeats the save
 * harmlessly.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using WelroMex.API.Administration.AppPages.Models;
using WelroMex.Pages;
using MediatR;

namespace WelroMex.API.Administration.AppPages.Requests.Handlers
{
    public static class EnablePageHandler
    {
        public class Handler : IRequestHandler<EnablePageRequest, AppPageModel>
        {
            private readonly IPageService _pageService;

            public Handler(IPageService pageService)
            {
                _pageService = pageService;
            }

            public async Task<AppPageModel> Handle(EnablePageRequest request, CancellationToken cancellationToken)
            {
                IAppPage appPage = _pageService.GetPages().FirstOrDefault(p => p.Id == request.PageId);
                if (appPage == null)
                {
                    return null;
                }
                appPage.Enabled = true;
                _pageService.UpdatePage(appPage);
                return AppPageModel.ConvertToAppPageModel(appPage);
            }
        }
    }
}
