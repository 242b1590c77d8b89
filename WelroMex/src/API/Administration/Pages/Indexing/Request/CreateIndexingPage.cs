/*
 * Handles creating an indexing page. It checks that no stored page already has the requested id,
 * maps the incoming model onto a new RIAPage, saves it through the page service, clears the legacy
 * queue facade and returns the saved page's id. A duplicate id throws before anything is built or
 * saved.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using FluentValidation;
using MediatR;
using Serilog;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Indexing.Services;
using WelroMex.API.Administration.Pages.Indexing.Models;
using WelroMex.API.Administration.Pages.Indexing.Models.Validation;
using WelroMex.API.Administration.Shared.Fields;
using WelroMex.API.Administration.Shared.Fields.Converters;
using WelroMex.Pages;
using WelroMex.Util.Mediator;

namespace WelroMex.API.Administration.Pages.Indexing.Request
{
    internal class CreateIndexingPage
    {
        public class Request : IApiRequest<string>
        {
            public IndexingPage Page { get; }

            public Request(IndexingPage page)
            {
                Page = page;
            }
        }

        /// <summary>
        /// Delegates every check on the Page property to IndexingPageValidator.
        /// </summary>
        public class Validator : AbstractValidator<Request>
        {
            public Validator()
            {
                RuleFor(m => m.Page)
                    .SetValidator(new IndexingPageValidator());
            }
        }

        public class Handler : IRequestHandler<Request, ApiResult<string>>
        {
            private readonly ILogger _logger = Log.ForContext<Handler>();

            private readonly IPageService _pageService;
            private readonly IFieldPostMapStrategy _fieldStrategy;
            private readonly LegacyQueueCreationFacade _legacyQueueCreationFacade;

            /// <summary>
            /// Built once when the type initialises and shared by all handler instances, combining
            /// the page and field mapping profiles.
            /// </summary>
            private static readonly IMapper Mapper = createMapper();

            private static IMapper createMapper()
            {
                return new MapperConfiguration(cfg =>
                {
                    cfg.AddProfile<AdministrationIndexingPageProfile>();
                    cfg.AddProfile<FieldModelProfile>();
                }).CreateMapper();
            }

            public Handler(
                IPageService pageService,
                IFieldPostMapStrategy fieldStrategy,
                IQueueService queueService,
                LegacyQueueCreationFacade legacyQueueCreationFacade)
            {
                _pageService = pageService;
                _fieldStrategy = fieldStrategy;
                _legacyQueueCreationFacade = legacyQueueCreationFacade;
            }

            public async Task<ApiResult<string>> Handle(Request request, CancellationToken cancellationToken)
            {
                // Runs first so that a duplicate id throws before a page is mapped or stored.
                await guardExisting(request);

                var page = new RIAPage();
                await updatePage(page, request.Page);

                _pageService.CreatePage(page);

                // Reached only when CreatePage returns without throwing.
                _legacyQueueCreationFacade.Clear();

                return ApiResult<string>.Success(((AppPage)page).Id);
            }

            private Task updatePage(RIAPage page, IndexingPage model)
            {
                // Maps into the page created in Handle instead of producing a new object; fields
                // are filled separately on the next line.
                Mapper.Map(model, page);

                // The strategy writes the converted model fields into the page's existing Fields
                // collection.
                _fieldStrategy.FromModel(model.Fields, page.Fields);

                // The work is synchronous; a completed task lets Handle await it.
                return Task.CompletedTask;
            }

            private Task guardExisting(Request request)
            {
                _logger.Debug("Checking for existing page id: {id}", request.Page.Id);

                // Scans every page from GetPages for an exact Id match; for example, a request id
                // "home" with a stored "home" leads to the throw below.
                if (!_pageService.GetPages().Where(p => p.Id == request.Page.Id).Any())
                {
                    return Task.CompletedTask;
                }

                _logger.Warning("Found existing page with id: {id}", request.Page.Id);

                // Propagates out of Handle, so no page is created and the facade is not cleared.
                throw new System.InvalidOperationException($"Page with id: {request.Page.Id} already found");
            }
        }
    }
}
