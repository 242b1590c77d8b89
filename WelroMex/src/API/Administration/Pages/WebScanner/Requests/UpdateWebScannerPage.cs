/*
 * Applies an administration model to an existing web-scanner page in the cached settings and saves
 * them. Handle looks the page up by id among web-scanner pages only and answers a missing one with
 * HttpException status 404. It then maps the model onto the found page and calls Save.
 */
using System.Web;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.API.Administration.Pages.WebScanner.Models;
using WelroMex.API.Administration.Shared.Fields;
using WelroMex.Administration;
using AutoMapper;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.WebScanner;
using MediatR;

namespace WelroMex.API.Administration.Pages.WebScanner.Requests
{
    internal static class UpdateWebScannerPage
    {
        public class Request : IRequest
        {
            public string Id { get; }
            public WebScannerPage Page { get; }

            public Request(string id, WebScannerPage page)
            {
                Id = id;
                Page = page;
            }
        }

        public class Handler : IRequestHandler<Request>
        {
            private readonly SettingsManager _settingsManager;

            public Handler(SettingsManager settingsManager)
            {
                _settingsManager = settingsManager;
            }

            public async Task<Unit> Handle(Request request, CancellationToken cancellationToken)
            {
                // getPage returns null for an unknown id or a page of another kind, and then nothing
                // is mapped or saved.
                var page = getPage(request.Id);
                if (page == null)
                    throw new HttpException(404, $"No web-scanner page with id '{request.Id}'.");
                // updatePage returns a completed task, so mapping is finished before Save starts
                // and the saved settings carry the new values.
                await updatePage(page, request.Page);
                await _settingsManager.Save();
                return Unit.Value;
            }

            Task updatePage(WSAPage page, WebScannerPage model)
            {
                // Writes into the page found in the cache instead of creating a new page.
                Mapper.Map(model, page);
                return Task.CompletedTask;
            }

            WSAPage getPage(string existingId)
            {
                // OfType filters before ids are compared, and FirstOrDefault takes the first match
                // when several pages of this kind share the id.
                return _settingsManager.Cached.AppPages.OfType<WSAPage>().FirstOrDefault(p => p.Id == existingId);
            }

            private static readonly IMapper Mapper = new MapperConfiguration(cfg => { cfg.AddProfile<AdministrationWebScannerPageProfile>(); }).CreateMapper();
        }
    }
}
