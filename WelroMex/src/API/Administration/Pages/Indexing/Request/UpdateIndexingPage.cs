/*
 * Updates a stored indexing page in several steps. The route id and the edited page travel
 * together in a Request, and the body is checked by IndexingPageValidator: a non-empty id without
 * whitespace and a non-empty name. The Handler then maps the model onto the matching RIAPage and
 * converts its fields through the field strategy. It hands the page to the page service under the
 * old id and finally clears legacy queue creation.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using FluentValidation;
using MediatR;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using WelroMex.API.Administration.Pages.Indexing.Models;
using WelroMex.API.Administration.Pages.Indexing.Models.Validation;
using WelroMex.API.Administration.Shared.Fields;
using WelroMex.API.Administration.Shared.Fields.Converters;
using WelroMex.Pages;

namespace WelroMex.API.Administration.Pages.Indexing.Request
{
    /// <summary>
    /// Writes an indexing page's settings onto the stored page of the given id; the page may take
    /// a new id from the body.
    /// </summary>
    internal static class UpdateIndexingPage
    {
        public class Request : IRequest
        {
            public string Id { get; }

            public IndexingPage Page { get; }

            public Request(string id, IndexingPage page)
            {
                Id = id;
                Page = page;
            }
        }

        public class Validator : AbstractValidator<Request>
        {
            public Validator()
            {
                RuleFor(m => m.Page)
                    .SetValidator(new IndexingPageValidator());
            }
        }

        public class Handler : IRequestHandler<Request>
        {
            /// <summary>
            /// Combines the indexing page profile with the field model profile; built once per
            /// class and shared by all handlers.
            /// </summary>
            private static readonly IMapper Mapper = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile<AdministrationIndexingPageProfile>();
                cfg.AddProfile<FieldModelProfile>();
            }).CreateMapper();

            private readonly IPageService _pageService;
            private readonly IFieldPostMapStrategy _fieldStrategy;
            private readonly LegacyQueueCreationFacade _legacyQueueCreationFacade;

            public Handler(IPageService pageService, IFieldPostMapStrategy fieldStrategy, LegacyQueueCreationFacade legacyQueueCreationFacade)
            {
                _pageService = pageService;
                _fieldStrategy = fieldStrategy;
                _legacyQueueCreationFacade = legacyQueueCreationFacade;
            }

            public async Task<Unit> Handle(Request request, CancellationToken cancellationToken)
            {
                // A missing id, or an id held by a page that is not an RIAPage, throws
                // InvalidOperationException rather than producing an HTTP 404.
                var page = _pageService.GetPages().OfType<RIAPage>().FirstOrDefault(p => p.Id == request.Id)
                           ?? throw new InvalidOperationException("Page not found");

                Mapper.Map(request.Page, page);
                // Fields are converted by the strategy after the main mapping, from the request's
                // fields into the page's existing field collection.
                await _fieldStrategy.FromModel(request.Page.Fields, page.Fields);

                // The route id is passed alongside the page because the mapping may already have
                // set page.Id to the id given in the body.
                _pageService.UpdatePage(page, request.Id);

                // Queue types may have changed, so users' queues are made again on their next visit.
                _legacyQueueCreationFacade.Clear();
                return Unit.Value;
            }
        }
    }
}
