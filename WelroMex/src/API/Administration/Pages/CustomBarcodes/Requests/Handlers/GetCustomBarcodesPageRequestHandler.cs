/*
 * Looks up one custom barcode page by id among the app pages of the settings' Cached value and
 * returns it mapped to the administration model, answering 404 when none matches.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using AutoMapper;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.CustomBarcode;
using WelroMex.API.Administration.Pages.CustomBarcodes.Models;
using WelroMex.Administration;
using MediatR;

namespace WelroMex.API.Administration.Pages.CustomBarcodes.Requests.Handlers
{
    internal class GetCustomBarcodesPageRequestHandler : IRequestHandler<GetCustomBarcodesPageRequest, CustomBarcodesPage>
    {
        /// <summary>
        /// Built once for the class from the barcode page profile and shared by every handler
        /// instance.
        /// </summary>
        private static readonly IMapper Mapper = new MapperConfiguration(cfg => { cfg.AddProfile<AdministrationCustomBarcodesPageProfile>(); }).CreateMapper();

        private readonly SettingsManager _settings;

        public GetCustomBarcodesPageRequestHandler(SettingsManager settings)
        {
            _settings = settings;
        }

        public Task<CustomBarcodesPage> Handle(GetCustomBarcodesPageRequest request, CancellationToken cancellationToken)
        {
            // Only CBGPage entries are searched, so an id held by another kind of page is also a
            // 404; with duplicate ids the first one wins.
            var page = _settings.Cached.AppPages.OfType<CBGPage>().FirstOrDefault(p => p.Id == request.Id) ??
                       throw new HttpException(404, $"page {request.Id} could not be found");

            return Task.FromResult(Mapper.Map<CustomBarcodesPage>(page));
        }
    }
}
