/*
 * Creates a barcode coversheet page. AutoMapper maps the request's page model to a BCGPage, and
 * the field strategy's FromModel receives the model fields and the new page's field collection.
 * The finished page is then appended to the cached AppPages and the settings are saved. If mapping
 * or field handling throws, nothing is added to the cache.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.BarcodeCoversheet;
using WelroMex.API.Administration.Pages.Barcodes.Models;
using WelroMex.API.Administration.Shared.Fields;
using WelroMex.Administration;
using MediatR;

namespace WelroMex.API.Administration.Pages.Barcodes.Requests.Handlers
{
    internal class CreateBarcodesPageRequestHandler : IRequestHandler<CreateBarcodesPageRequest>
    {
        /// <summary>
        /// Built once per type from the barcode page profile and shared by every instance.
        /// </summary>
        private static readonly IMapper Mapper = new MapperConfiguration(cfg => { cfg.AddProfile<AdministrationBarcodePageProfile>(); }).CreateMapper();
        private readonly SettingsManager _settingsManager;
        private readonly IFieldPostMapStrategy _fieldStrategy;

        public CreateBarcodesPageRequestHandler(SettingsManager settingsManager, IFieldPostMapStrategy fieldStrategy)
        {
            _settingsManager = settingsManager;
            _fieldStrategy = fieldStrategy;
        }

        public async Task<Unit> Handle(CreateBarcodesPageRequest request, CancellationToken cancellationToken)
        {
            var newPage = await createPage(request);

            // The cache changes before Save, so a failed save leaves the new page in memory.
            _settingsManager.Cached.AppPages.Add(newPage);

            await _settingsManager.Save();

            return Unit.Value;
        }

        private async Task<BCGPage> createPage(CreateBarcodesPageRequest request)
        {
            var page = request.Page;
            var newPage = Mapper.Map<BCGPage>(page);
            // Runs after Map because it targets the mapped page's Fields collection.
            await _fieldStrategy.FromModel(page.Fields, newPage.Fields);
            return newPage;
        }
    }
}
