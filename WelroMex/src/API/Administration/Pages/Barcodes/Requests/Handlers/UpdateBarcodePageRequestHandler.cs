/*
 * Updates a stored barcode coversheet page in place. The handler finds the BCGPage by Id in the
 * cached AppPages, maps the posted BarcodesPage onto it, hands the fields to the field strategy,
 * and saves the settings. Because the cached object itself is modified, nothing in the list has to
 * be replaced or added again.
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

namespace WelroMex.API.Administration.Pages.Barcodes.Requests.Handlers
{
    internal class UpdateBarcodePageRequestHandler : IRequestHandler<UpdateBarcodePageRequest>
    {
        private static readonly IMapper Mapper = new MapperConfiguration(cfg => { cfg.AddProfile<AdministrationBarcodePageProfile>(); }).CreateMapper();
        private readonly SettingsManager _settingsManager;
        private readonly IFieldPostMapStrategy _fieldStrategy;

        public UpdateBarcodePageRequestHandler(SettingsManager settingsManager, IFieldPostMapStrategy fieldStrategy)
        {
            _settingsManager = settingsManager;
            _fieldStrategy = fieldStrategy;
        }

        public async Task<Unit> Handle(UpdateBarcodePageRequest request, CancellationToken cancellationToken)
        {
            // getPage returns null when no BCGPage has this Id, and the request answers not found.
            var existingPage = getPage(request.Id) ?? throw new HttpException(404, $"page {request.Id} could not be found");
            await updatePage(existingPage, request.Page);
            // A failed save leaves the edited values in the cache.
            await _settingsManager.Save();

            return Unit.Value;
        }

        private async Task updatePage(BCGPage page, BarcodesPage model)
        {
            // Mapping onto the existing instance keeps that same object in AppPages.
            Mapper.Map(model, page);
            await _fieldStrategy.FromModel(model.Fields, page.Fields);
        }

        private BCGPage getPage(string existingId)
        {
            // Returns the first BCGPage with exactly this Id, or null; pages of other types are
            // skipped.
            return _settingsManager.Cached.AppPages.OfType<BCGPage>().FirstOrDefault(p => p.Id == existingId);
        }
    }
}
