/*
 * Answers a request for one indexing page by id. The validator rejects an empty id; the handler
 * then finds the first matching page among those the page service returns, maps it into the
 * administration model with AutoMapper, and lets the field strategy fill in the model's fields.
 * The mapper is built once per type and shared by every handler instance.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.API.Administration.Pages.Indexing.Models;
using WelroMex.API.Administration.Shared.Fields;
using WelroMex.Pages;
using AutoMapper;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using FluentValidation;
using MediatR;

namespace WelroMex.API.Administration.Pages.Indexing.Request
{
    internal static class GetIndexingPage
    {
        public class Request : IRequest<IndexingPage>
        {
            public string PageId { get; }

            public Request(string pageId)
            {
                PageId = pageId;
            }
        }

        public class Validator : AbstractValidator<Request>
        {
            public Validator()
            {
                RuleFor(request => request.PageId)
                    .NotEmpty()
                    .WithMessage("Id cannot be null or empty");
            }
        }

        public class Handler : IRequestHandler<Request, IndexingPage>
        {
            private readonly IPageService _pageService;
            private readonly IFieldPostMapStrategy _fieldVisitor;
            /// <summary>
            /// Built once, when the type is first used, from the indexing-page profile alone, so
            /// any mapping this handler needs must be declared in that profile.
            /// </summary>
            private static readonly IMapper Mapper = new MapperConfiguration(cfg =>
            {
                cfg.AddProfile(new AdministrationIndexingPageProfile());
            }).CreateMapper();

            public Handler(IPageService pageService, IFieldPostMapStrategy fieldVisitor)
            {
                _pageService = pageService;
                _fieldVisitor = fieldVisitor;
            }

            public Task<IndexingPage> Handle(Request request, CancellationToken cancellationToken)
            {
                // OfType drops pages of other kinds before the id is compared, so an id that
                // belongs to a page of another kind still ends in "Page not found".
                var page = _pageService.GetPages().OfType<RIAPage>().FirstOrDefault(p => p.Id == request.PageId);
                if (page == null)
                {
                    throw new InvalidOperationException("Page not found");
                }

                var model = Mapper.Map<IndexingPage>(page);
                // Runs after Map because it writes into model.Fields, which exists only on the
                // mapped result.
                _fieldVisitor.ToModel(page.Fields, model.Fields);
                return Task.FromResult(model);
            }
        }
    }
}
