/*
 * Finds the stored custom barcode page by id, overwrites its values from the request using the
 * same profile the read handler uses, and awaits the settings save before returning Unit.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using AutoMapper;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.CustomBarcode;
using WelroMex.Administration;
using MediatR;

namespace WelroMex.API.Administration.Pages.CustomBarcodes.Requests.Handlers
{
    /// <summary>
    /// Maps the posted page onto the stored custom barcode page with the route's id and saves the
    /// settings.
    /// </summary>
    internal class UpdateCustomBarcodesPageRequestHandler : IRequestHandler<UpdateCustomBarcodesPageRequest>
    {
        private static readonly IMapper Mapper = new MapperConfiguration(cfg => { cfg.AddProfile<AdministrationCustomBarcodesPageProfile>(); }).CreateMapper();

        private readonly SettingsManager _settingsManager;

        public UpdateCustomBarcodesPageRequestHandler(SettingsManager settingsManager)
        {
            _settingsManager = settingsManager;
        }

        public async Task<Unit> Handle(UpdateCustomBarcodesPageRequest request, CancellationToken cancellationToken)
        {
            // The page found here is the object held in Cached, not a copy, so the mapping below
            // changes the cached settings themselves.
            var page = _settingsManager.Cached.AppPages.OfType<CBGPage>().FirstOrDefault(p => p.Id == request.Id) ??
                       throw new HttpException(404, $"page {request.Id} could not be found");

            // Maps into the existing page rather than creating a new one; Save runs only
            // afterwards, so if it throws, the cached page already holds the new values.
            Mapper.Map(request.Page, page);
            await _settingsManager.Save();
            return Unit.Value;
        }
    }
}
