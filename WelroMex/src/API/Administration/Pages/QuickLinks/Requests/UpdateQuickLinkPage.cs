/*
 * Overwrites an existing quick-link page with the values of an administration model. The validator
 * needs a non-empty id and a model. The handler looks the id up among every page the page service
 * returns, maps the model onto that page, and passes the page and the request id to UpdatePage.
 * Lookup problems end the request with InvalidOperationException before anything is mapped.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.QuickLinks;
using WelroMex.API.Administration.Pages.QuickLinks.Models;
using WelroMex.Pages;
using FluentValidation;
using MediatR;
using Serilog;
using QLAPage = PriraTor.WebApps.Administration.Infrastructure.Models.Pages.QuickLinks.QLAPage;

namespace WelroMex.API.Administration.Pages.QuickLinks.Requests
{
    public static class UpdateQuickLinkPage
    {
        public class Request : IRequest
        {
            public string Id { get; }
            public QuickLinkPage Page { get; }

            public Request(string id, QuickLinkPage page)
            {
                Id = id;
                Page = page;
            }
        }

        public class Validator : AbstractValidator<Request>
        {
            public Validator()
            {
                RuleFor(m => m.Id).NotEmpty();
                RuleFor(m => m.Page).NotNull();
            }
        }

        public class Handler : IRequestHandler<Request, Unit>
        {
            private readonly IPageService _pageService;

            static IMapper createMapper()
            {
                return new MapperConfiguration(cfg => { cfg.AddProfile(new AdministrationQuickLinkPageProfile()); })
                    .CreateMapper();
            }

            static readonly IMapper Mapper = createMapper();

            readonly ILogger _logger = Log.ForContext<Handler>();

            public Handler(IPageService pageService)
            {
                _pageService = pageService;
            }

            public async Task<Unit> Handle(Request request, CancellationToken cancellationToken)
            {
                // The page must be found and type-checked before mapping, because Map writes into
                // that existing object rather than building a new one.
                var page = await getPage(request);
                await updatePage(page, request.Page);

                // The id handed over is request.Id, passed separately from the mapped page.
                _pageService.UpdatePage(page, request.Id);

                return Unit.Value;
            }

            Task updatePage(QLAPage page, QuickLinkPage model)
            {
                Mapper.Map(model, page);
                return Task.CompletedTask;
            }

            Task<QLAPage> getPage(Request request)
            {
                _logger.Debug("Getting existing page id: {id}", request.Id);
                // The query is deferred and compares pages of every kind, so Any, Count and First
                // each run it against the service's pages again.
                var existing = _pageService.GetPages().Where(p => p.Id == request.Id);
                if (!existing.Any())
                {
                    _logger.Warning("Page id: {id} could not be found", request.Id);
                    _logger.Debug("Dispatching not found response");
                    throw new InvalidOperationException("Page could not be found");
                }

                // Duplicates only log a warning, and the first match wins: two pages with the id
                // "home" lead to the first of them being updated.
                if (existing.Count() > 1)
                {
                    _logger.Warning("Multiple pages found. assuming first page");
                }

                // The type check comes after the first match is picked, so the request throws if
                // that match is not a quick-link page, even when a later duplicate would have been
                // one.
                var indexingPage = existing.First() as QLAPage;
                if (indexingPage != null)
                {
                    return Task.FromResult(indexingPage);
                }

                _logger.Warning("Page type is not a valid Indexing page");
                throw new InvalidOperationException("Invalid existing page type");
            }
        }
    }
}
