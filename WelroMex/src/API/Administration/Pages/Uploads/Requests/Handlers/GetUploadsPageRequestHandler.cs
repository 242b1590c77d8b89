/*
 * Answers GetUploadsPage requests by finding the matching upload page in cached settings, mapping
 * it to the API model, and then letting the field strategy convert its fields. A missing page
 * becomes an HTTP 404 before any mapping runs.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Serilog;

using AutoMapper;
using WelroMex.API.Administration.Pages.Uploads.Models;
using WelroMex.API.Administration.Shared.Fields;
using WelroMex.Administration;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Upload;
using System.Web;
using System.Web.Mvc;

namespace WelroMex.API.Administration.Pages.Uploads.Requests.Handlers
{
    internal class GetUploadsPageRequestHandler : IRequestHandler<GetUploadsPage, UploadsPage>
    {
        private readonly SettingsManager _settings;
        private readonly IFieldPostMapStrategy _fieldStrategy;
        private readonly UrlHelper _urlHelper;

        private readonly ILogger _logger = Log.ForContext<GetUploadsPageRequestHandler>();

        public GetUploadsPageRequestHandler(SettingsManager settings,
            IFieldPostMapStrategy fieldStrategy,
            UrlHelper urlHelper)
        {
            _settings = settings;
            _fieldStrategy = fieldStrategy;
            _urlHelper = urlHelper;
        }

        public async Task<UploadsPage> Handle(GetUploadsPage request, CancellationToken cancellationToken)
        {
            var page = getPage(request);
            var model = Mapper.Map<UploadsPage>(page);
            // Runs after mapping so the strategy fills the Fields of the model the mapper just
            // built.
            await _fieldStrategy.ToModel(page.Fields, model.Fields);

            return model;
        }

        /// <summary>
        /// Built once per process from the uploads profile and shared by all handler instances.
        /// </summary>
        private static readonly IMapper Mapper = getMapper();

        private static IMapper getMapper()
        {
            return new MapperConfiguration(cfg =>
            {
                cfg.AddProfile<AdministrationUploadsPageProfile>();
            }).CreateMapper();
        }

        private FUAPage getPage(GetUploadsPage request)
        {
            // Searches the cached page list, so it only sees what the cache holds; pages of other
            // types with the same Id are skipped.
            var page = _settings.Cached.AppPages
                .OfType<FUAPage>()
                .FirstOrDefault(p => p.Id == request.Id);

            if (page == null)
                throw new HttpException(404, $"page {request.Id} could not be found");

            return page;
        }
    }
}
