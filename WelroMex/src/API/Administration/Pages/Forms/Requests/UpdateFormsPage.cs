/*
 * Updates an existing forms page in place and saves the settings. The page is found by id among
 * the cached DFAPage entries. The posted model is mapped onto that same object, its fields are
 * rebuilt by the field strategy, and its payments are handed to the payment strategy before the
 * save.
 */
using System.Web;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using WelroMex.Administration;
using WelroMex.API.Administration.Pages.Forms.Models;
using WelroMex.API.Administration.Pages.Forms.Requests.Handlers;
using WelroMex.API.Administration.Shared.Fields;
using MediatR;

namespace WelroMex.API.Administration.Pages.Forms.Requests
{
    internal static class UpdateFormsPage
    {
        public class Request : IRequest
        {
            public string Id { get; }
            public FormsPage Page { get; }

            public Request(string id, FormsPage page)
            {
                Id = id;
                Page = page;
            }
        }

        public class Handler : IRequestHandler<Request>
        {
            private readonly SettingsManager _settingsManager;
            private readonly IFieldPostMapStrategy _fieldStrategy;
            private readonly IPaymentModelStrategy _paymentStrategy;

            public Handler(SettingsManager settingsManager,
                IFieldPostMapStrategy fieldStrategy,
                IPaymentModelStrategy paymentStrategy)
            {
                _settingsManager = settingsManager;
                _fieldStrategy = fieldStrategy;
                _paymentStrategy = paymentStrategy;
            }

            /// <summary>
            /// Uses the same profile as page creation, built once and shared by all handler
            /// instances.
            /// </summary>
            private static readonly IMapper Mapper =
                new MapperConfiguration(cfg => cfg.AddProfile<AdministrationFormsPageProfile>()).CreateMapper();

            public async Task<Unit> Handle(Request request, CancellationToken cancellationToken)
            {
                // If no forms page has this id, getPage returns null and the request is rejected as
                // not found.
                var page = getPage(request.Id);
                if (page == null)
                    throw new HttpException(404, $"Forms page '{request.Id}' was not found.");
                await updatePage(page, request.Page);
                await _settingsManager.Save();

                return Unit.Value;
            }

            private Task updatePage(PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Forms.DFAPage page,
                FormsPage model)
            {
                // Maps onto the existing instance, so the cached list needs no replacement and the
                // save writes the changed page.
                Mapper.Map(model, page);
                _fieldStrategy.FromModel(model.Fields, page.Fields);
                // Only the model's payment list is passed; the page itself is not given to the
                // payment strategy.
                _paymentStrategy.Process(model.Payments);
                return Task.CompletedTask;
            }

            private PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Forms.DFAPage getPage(string existingId)
            {
                // Only DFAPage entries are searched, so an id that belongs to another kind of page
                // also counts as not found. The id match is exact.
                return _settingsManager.Cached.AppPages
                    .OfType<PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Forms.DFAPage>()
                    .FirstOrDefault(p => p.Id == existingId);
            }
        }
    }
}
