/*
 * Updates an existing uploads page in the cached settings from an administration model and saves
 * the settings. The handler looks only among pages of the uploads kind and raises HttpException
 * with status 404 when the id is not there. It then maps the model onto the found page and lets
 * the field strategy copy the fields across before Save persists the change.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using WelroMex.API.Administration.Pages.Uploads.Models;
using WelroMex.API.Administration.Shared.Fields;
using WelroMex.Administration;
using AutoMapper;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Upload;
using MediatR;

namespace WelroMex.API.Administration.Pages.Uploads.Requests
{
    internal static class UpdateUploadsPage
    {
        public class Request : IRequest
        {
            public string Id { get; }
            public UploadsPage Page { get; }

            public Request(string id, UploadsPage page)
            {
                Id = id;
                Page = page;
            }
        }

        public class Handler : IRequestHandler<Request>
        {
            private readonly SettingsManager _settingsManager;
            private readonly IFieldPostMapStrategy _fieldStrategy;

            public Handler(SettingsManager settingsManager, IFieldPostMapStrategy fieldStrategy)
            {
                _settingsManager = settingsManager;
                _fieldStrategy = fieldStrategy;
            }

            public async Task<Unit> Handle(Request request, CancellationToken cancellationToken)
            {
                // The null-coalescing throw stops the request before any mapping or saving when
                // getPage finds nothing, including when the id belongs to a page of another kind.
                await updatePage(getPage(request.Id) ?? throw new HttpException(404, $"page {request.Id} could not be found"), request.Page);
                await _settingsManager.Save();
                return Unit.Value;
            }

            async Task updatePage(FUAPage page, UploadsPage model)
            {
                // Maps into the found page object rather than creating a new one; the fields are
                // converted afterwards from model.Fields.
                Mapper.Map(model, page);
                await _fieldStrategy.FromModel(model.Fields, page.Fields);
            }

            FUAPage getPage(string existingId)
            {
                return _settingsManager.Cached.AppPages.OfType<FUAPage>().FirstOrDefault(p => p.Id == existingId);
            }

            private static readonly IMapper Mapper = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile<AdministrationUploadsPageProfile>();
            }).CreateMapper();
        }
    }
}
