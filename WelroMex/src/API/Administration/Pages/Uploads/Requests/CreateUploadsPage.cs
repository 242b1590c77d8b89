/*
 * Adds an uploads page built from an administration model to the cached settings and saves them.
 * createPage maps the model with AutoMapper, then awaits the field strategy to copy the model's
 * fields onto the new page's fields. Only the completed page is added, and Save runs after the
 * add, so the new page is included in what is persisted.
 */
using System.Threading;
using System.Threading.Tasks;
using WelroMex.API.Administration.Pages.Uploads.Models;
using WelroMex.API.Administration.Shared.Fields;
using WelroMex.Administration;
using AutoMapper;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Upload;
using MediatR;

namespace WelroMex.API.Administration.Pages.Uploads.Requests
{
    internal static class CreateUploadsPage
    {
        public class Request : IRequest
        {
            public UploadsPage Page { get; }

            public Request(UploadsPage page)
            {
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
                var page = await createPage(request);
                _settingsManager.Cached.AppPages.Add(page);
                await _settingsManager.Save();
                return Unit.Value;
            }

            async Task<FUAPage> createPage(Request request)
            {
                var model = request.Page;
                var page = Mapper.Map<FUAPage>(model);
                // Works on the Fields collection of the mapped page, so it has to follow Map.
                await _fieldStrategy.FromModel(model.Fields, page.Fields);

                return page;
            }

            private static readonly IMapper Mapper = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile<AdministrationUploadsPageProfile>();
            }).CreateMapper();
        }
    }
}
