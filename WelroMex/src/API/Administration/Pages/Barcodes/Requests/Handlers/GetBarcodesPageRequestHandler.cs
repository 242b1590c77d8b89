/*
 * Returns one barcode coversheet page for the administration API. The handler looks up the BCGPage
 * with the requested Id in the cached AppPages, maps it to a BarcodesPage, and passes its fields
 * through the field strategy's ToModel. An unknown Id raises an HttpException with status 404.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using AutoMapper;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.BarcodeCoversheet;
using WelroMex.API.Administration.Pages.Barcodes.Models;
using WelroMex.API.Administration.Shared.Fields;
using WelroMex.Administration;
using MediatR;
using Serilog;

namespace WelroMex.API.Administration.Pages.Barcodes.Requests.Handlers
{
    internal class GetBarcodesPageRequestHandler : IRequestHandler<GetBarcodesPageRequest, BarcodesPage>
    {
        /// <summary>
        /// Built once when the type is first used; getMapper loads the same barcode page profile
        /// that the create and update handlers use.
        /// </summary>
        private static readonly IMapper Mapper = getMapper();

        private readonly SettingsManager _settings;
        private readonly IFieldPostMapStrategy _fieldStrategy;
        private readonly System.Web.Mvc.UrlHelper _urlHelper;
        private readonly ILogger _logger = Log.ForContext<GetBarcodesPageRequestHandler>();

        public GetBarcodesPageRequestHandler(SettingsManager settings, IFieldPostMapStrategy fieldStrategy, System.Web.Mvc.UrlHelper urlHelper)
        {
            _settings = settings;
            _fieldStrategy = fieldStrategy;
            _urlHelper = urlHelper;
        }

        public async Task<BarcodesPage> Handle(GetBarcodesPageRequest request, CancellationToken cancellationToken)
        {
            var bcgPage = getPage(request);
            var page = Mapper.Map<BarcodesPage>(bcgPage);
            // Fields go through the field strategy after the AutoMapper pass.
            await _fieldStrategy.ToModel(bcgPage.Fields, page.Fields);

            return page;
        }

        private static IMapper getMapper() => new MapperConfiguration(cfg => { cfg.AddProfile<AdministrationBarcodePageProfile>(); }).CreateMapper();

        private BCGPage getPage(GetBarcodesPageRequest request)
        {
            // OfType skips app pages of other kinds, so an Id that belongs to a non-barcode page
            // also gives 404. When Ids are duplicated, the first match in list order wins.
            var page = _settings.Cached.AppPages.OfType<BCGPage>().FirstOrDefault(p => p.Id == request.Id);
            if (page is null)
            {
                throw new HttpException(404, $"page {request.Id} could not be found");
            }

            return page;
        }
    }
}
