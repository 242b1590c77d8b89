/*
 * Builds a web-scanner page from an administration model, adds it to the settings manager's cached
 * page list and saves the settings. The page comes purely from the web-scanner mapping profile.
 * The handler adds whatever Map returns without comparing its id against the pages already in the
 * list.
 */
using System.Threading;
using System.Threading.Tasks;
using WelroMex.API.Administration.Pages.WebScanner.Models;
using WelroMex.Administration;
using AutoMapper;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.WebScanner;
using MediatR;

namespace WelroMex.API.Administration.Pages.WebScanner.Requests
{
    internal static class CreateWebScannerPage
    {
        public class Request : IRequest
        {
            public WebScannerPage Page { get; }

            public Request(WebScannerPage page)
            {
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
                var page = await createPage(request);
                // The page is added before Save so that the saved settings include it.
                _settingsManager.Cached.AppPages.Add(page);
                await _settingsManager.Save();
                return Unit.Value;
            }

            async Task<WSAPage> createPage(Request request)
            {
                return Mapper.Map<WSAPage>(request.Page);
            }

            private static readonly IMapper Mapper = new MapperConfiguration(cfg => { cfg.AddProfile<AdministrationWebScannerPageProfile>(); }).CreateMapper();
        }
    }
}
