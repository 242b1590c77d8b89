/*
 * Handles page creation by mapping the API page to a CBGPage, appending it to the cached settings'
 * page list and saving the settings.
 */
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.CustomBarcode;
using WelroMex.Administration;
using MediatR;

namespace WelroMex.API.Administration.Pages.CustomBarcodes.Requests.Handlers
{
    /// <summary>
    /// Adds the posted page to the cached settings and saves them.
    /// </summary>
    internal class CreateCustomBarcodesPageRequestHandler : IRequestHandler<CreateCustomBarcodesPageRequest>
    {
        /// <summary>
        /// Static, so the mapping configuration is built once per process and shared by every
        /// handler instance.
        /// </summary>
        private static readonly IMapper Mapper = new MapperConfiguration(cfg => { cfg.AddProfile<AdministrationCustomBarcodesPageProfile>(); }).CreateMapper();

        private readonly SettingsManager _settingsManager;

        public CreateCustomBarcodesPageRequestHandler(SettingsManager settingsManager)
        {
            _settingsManager = settingsManager;
        }

        public async Task<Unit> Handle(CreateCustomBarcodesPageRequest request, CancellationToken cancellationToken)
        {
            _settingsManager.Cached.AppPages.Add(Mapper.Map<CBGPage>(request.Page));
            // Saving after the add is what makes the new page part of the stored settings;
            // Unit.Value marks a request with no result.
            await _settingsManager.Save();
            return Unit.Value;
        }
    }
}
