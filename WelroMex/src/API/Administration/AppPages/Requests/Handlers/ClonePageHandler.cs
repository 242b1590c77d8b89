/*
 * Handles a clone-page request. It finds the page whose Id matches the request among all pages,
 * passes it to the page cloner, and stores the copy through the page service. The result is the
 * stored copy converted to an API model. It is null when no page has the requested id, so callers
 * must read null as "not found".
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
    public static class ClonePageHandler
    {
        public class Handler : IRequestHandler<ClonePageRequest, AppPageModel>
        {
            private readonly IPageService _pageService;
            private readonly IPageCloner _pageCloner;

            public Handler(IPageService pageService, IPageCloner pageCloner)
            {
                _pageService = pageService;
                _pageCloner = pageCloner;
            }

            public async Task<AppPageModel> Handle(ClonePageRequest request, CancellationToken cancellationToken)
            {
                IAppPage page = _pageService.GetPages().FirstOrDefault(f => f.Id == request.PageId);

                if (page == null)
                {
                    return null;
                }

                // The model is built from what CreatePage returns, not from the cloner's output
                // directly.
                IAppPage newPage = _pageService.CreatePage(_pageCloner.Clone(page));

                return AppPageModel.ConvertToAppPageModel(newPage);
            }
        }
    }
}
