/*
 * Defines a MediatR query for a web scanner page by Id and its handler. The handler looks up the
 * matching WSAPage in SettingsManager's cached app pages and maps it to the client model with a
 * mapper built once from AdministrationWebScannerPageProfile. A missing page raises an
 * HttpException with status 404.
 */
namespace WelroMex.API.Administration.Pages.WebScanner.Requests
{
    using MediatR;
    using Models;

    internal class GetWebScannerPage : IRequest<WebScannerPage>
    {
        public string Id { get; }

        public GetWebScannerPage(string id)
        {
            Id = id;
        }
    }
}

namespace WelroMex.API.Administration.Pages.WebScanner.Requests.Handlers
{
    using System.Linq;
    using System.Web;
    using System.Web.Mvc;
    using AutoMapper;
    using MediatR;
    using System.Threading.Tasks;
    using System.Threading;
    using WelroMex.Administration;
    using Models;
    using Serilog;
    using WelroMex.API.Administration.Shared.Fields;
    using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.WebScanner;

    internal class GetWebScannerPageRequestHandler : IRequestHandler<GetWebScannerPage, WebScannerPage>
    {
        private readonly SettingsManager _settings;
        private readonly IFieldPostMapStrategy _fieldStrategy;
        private readonly UrlHelper _urlHelper;
        private readonly ILogger _logger = Log.ForContext<GetWebScannerPageRequestHandler>();

        public GetWebScannerPageRequestHandler(SettingsManager settings, UrlHelper urlHelper)
        {
            _settings = settings;
            _urlHelper = urlHelper;
        }

        /// <summary>
        /// Works synchronously and wraps the mapped result in a completed task; the cancellation
        /// token is not consulted.
        /// </summary>
        public Task<WebScannerPage> Handle(GetWebScannerPage request, CancellationToken cancellationToken)
        {
            var page = getPage(request);

            return Task.FromResult(Mapper.Map<WebScannerPage>(page));
        }

        private static IMapper getMapper()
        {
            // The configuration holds only this one profile, so only its maps are available to
            // Mapper.
            var config = new MapperConfiguration(cfg => cfg.AddProfile<AdministrationWebScannerPageProfile>());
            return config.CreateMapper();
        }

        private WSAPage getPage(GetWebScannerPage request)
        {
            // Only pages of type WSAPage are considered, and Id must match exactly with
            // case-sensitive string equality; the first match wins.
            var page = _settings.Cached.AppPages.OfType<WSAPage>().FirstOrDefault(p => p.Id == request.Id);
            
            if (page == null)
            {
                throw new HttpException(404, $"page {request.Id} could not be found");
            }

            return page;
        }

        /// <summary>
        /// A static field, so the mapper is built once when the type is first used and is shared by
        /// every handler instance.
        /// </summary>
        private static readonly IMapper Mapper = getMapper();
    }
}
