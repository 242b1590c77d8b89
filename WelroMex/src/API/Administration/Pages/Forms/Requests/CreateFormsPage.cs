/*
 * Adds a new forms page to the cached application pages and saves them. The posted page model is
 * mapped to a DFAPage with the forms-page profile. Its fields are then filled by the field
 * strategy from the model's fields, and the finished page is added before the save.
 */
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using WelroMex.Administration;
using WelroMex.API.Administration.Pages.Forms.Models;
using WelroMex.API.Administration.Shared.Fields;
using MediatR;

namespace WelroMex.API.Administration.Pages.Forms.Requests
{
    internal static class CreateFormsPage
    {
        public class Request : IRequest
        {
            public FormsPage Page { get; }

            public Request(FormsPage page)
            {
                Page = page;
            }
        }

        public class Handler : IRequestHandler<Request>
        {
            /// <summary>
            /// Built once per type and shared by all handler instances.
            /// </summary>
            private static readonly IMapper Mapper =
                new MapperConfiguration(cfg => cfg.AddProfile<AdministrationFormsPageProfile>()).CreateMapper();

            private readonly SettingsManager _settingsManager;
            private readonly IFieldPostMapStrategy _fieldStrategy;

            public Handler(SettingsManager settingsManager,
                IFieldPostMapStrategy fieldStrategy)
            {
                _settingsManager = settingsManager;
                _fieldStrategy = fieldStrategy;
            }

            public async Task<Unit> Handle(Request request, CancellationToken cancellationToken)
            {
                // createPage finishes, including the field mapping, before the page goes into the
                // list.
                _settingsManager.Cached.AppPages.Add(await createPage(request));
                await _settingsManager.Save();

                return Unit.Value;
            }

            private async Task<PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Forms.DFAPage> createPage(
                Request request)
            {
                var model = request.Page;
                var page = Mapper.Map<PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Forms.DFAPage>(
                    model);
                // The field strategy writes into the fields collection of the mapped page, after
                // the mapper has run.
                await _fieldStrategy.FromModel(model.Fields, page.Fields);
                return page;
            }
        }
    }
}
